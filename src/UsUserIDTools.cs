/*
 * Looks up the login token in the authorization header, then in a URL parameter, then in the login
 * cookie, and derives a user id from it without verifying it.
 */
using System;
using Us.Core.FrameWork.BrateBex;
using Us.Core.FrameWork.Resources;
using Us.Core.FrameWork.Utils;

namespace Us.Core.FrameWork.BrateBex
{
    public class UsUserIDTools
    {

        /// <summary>
        /// 【获取Token字符串】依次从Header、URL参数和Cookies中获取，无则返回空
        /// </summary>
        /// <returns></returns>
        public static string UsK_GetTokenStr(AttrType attrtype)
        {
            string sToken = "";
            sToken = UsURLTools.UsGetHeaderCore(SsoSupport.PBKEY_HeaderAuthorizationToken, "");
            // A null or empty value falls through to the next source, so the header wins whenever
            // it is set.
            if (string.IsNullOrEmpty(sToken))
            {
                sToken = UsURLTools.UsGetURLParaCore(SsoSupport.Lasturl_Query_key, "", true);
                if (string.IsNullOrEmpty(sToken))
                {
                    sToken = UsCookiesTools.KIOP_Cookies_GetLogin();
                }
            }
            return sToken;
        }


        /// <summary>
        /// 获取cookies的UserIDM，但没有用户信息校验
        /// </summary>
        /// <returns></returns>
        public static string UsK_GetUserIDNoCheck()
        {
            var sUserIDM = UsK_GetTokenStr(AttrType.View);
            // Splits on commas: "u1,abc" gives "u1", and a token with no comma is returned whole.
            string[] s = sUserIDM.Split(",".ToCharArray());
            if (s.Length > 1)
            {
                return s[0];
            }
            return sUserIDM;
        }
    }
}
