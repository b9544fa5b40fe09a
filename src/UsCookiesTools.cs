/*
 * Writes the login token as an HttpOnly cookie and reads it back through UsHttpContext.Current.
 * Setting the token also stores it in the request's Items. Reading checks the request cookies
 * first and Items second, so a token set earlier in the same request is found before the browser
 * has sent the cookie back.
 */
using System;
using System.ComponentModel;
using System.Linq;
using Microsoft.AspNetCore.Http;
using Us.Standard.BrateBex.Core;
using Us.Core.FrameWork.Utils;



namespace Us.Core.FrameWork.BrateBex
{
    /// <devdoc>
    ///    <para>相关的Cookies操作</para>
    /// </devdoc>
    [Description("相关的Cookies操作")] 
    public class UsCookiesTools
    {
        /// <summary>
        /// 清除用户登录的Cookies信息
        /// </summary>
        public static void UsClearLoginCookies()
        {
        }
        /// <summary>
        /// 设置客户端Cookies
        /// </summary>
        /// <param name="context"></param>
        public static void ClearCookiesAll(HttpContext contenxt, string sURLBase)
        {
        }


        public static void UpdateCookie(string cookie_name, string cookie_value)
        {
        }



        /// <summary>
        /// 获取客户端Cookies
        /// </summary>
        /// <param name="context"></param>
        public static String UsGetCookies2(String sMainKey, string sCKey)
        {
            return null;
        }
        /// <summary>
        /// 获取客户端Cookies
        /// </summary>
        /// <param name="context"></param>
        public static String UsGetCookies1( String sMainKey)
        {
            return null;
        }


        /// <summary>
        /// 设置客户端Cookies
        /// </summary>
        /// <param name="context"></param>
        public static void UsSetCookies2(String sMainKey, String sCKey, String sValue, String sDomain = "", Boolean bSecure = false)
        {
            return;
        }

        /// <summary>
        /// 设置客户端Cookies
        /// </summary>
        /// <param name="context"></param>
        public static void UsSetCookies1(String sCKey, String sValue, String sDomain = "", Boolean bSecure = false)
        {

            return;
        }

        /// <summary>
        /// KIOP 专用登录
        /// </summary>
        /// <param name="_LoginUserInfo"></param>
        public static void KIOP_Cookies_SetLogin(TokenSSOUserInfo _LoginUserInfo, string sDomain = "", bool bSecure = false)
        {
            // HttpOnly keeps the cookie from page scripts, SameSite Lax withholds it on cross-site
            // subrequests but sends it on top-level navigation, an empty domain becomes null so
            // the cookie stays host-only, and the expiry follows the token's expires value.
            var options = new CookieOptions
            {
                Secure = bSecure,
                HttpOnly = true,
                Domain = String.IsNullOrEmpty(sDomain) ? null : sDomain,
                SameSite = SameSiteMode.Lax,
                Expires = new DateTimeOffset(_LoginUserInfo.expires)
            };
            string sValue = _LoginUserInfo.token;

          

            // Both writes use _BasicEntity.UsCookieName, the same name the getter looks up in
            // cookies and in Items.
            UsHttpContext.Current.Response.Cookies.Append(_BasicEntity.UsCookieName, sValue, options);
            UsHttpContext.Current.Items[_BasicEntity.UsCookieName] = sValue;
        }





        /// <summary>
        /// 获取客户端Cookies
        /// </summary>
        /// <param name="context"></param>
        public static String KIOP_Cookies_GetLogin()
        {
            String sRet = "";
            // With no current HttpContext, such as outside a request, the getter returns an empty
            // string rather than throwing.
            if (UsHttpContext.Current == null)
            {
                return "";
            }

            bool isHaveThis = UsHttpContext.Current.Request.Cookies.ContainsKey(_BasicEntity.UsCookieName);
            if (isHaveThis)
            {
                UsHttpContext.Current.Request.Cookies.TryGetValue(_BasicEntity.UsCookieName, out sRet);
            }
            else
            {
                // Fallback for a token set by KIOP_Cookies_SetLogin earlier in this request; with
                // neither source present the result stays empty.
                if (UsHttpContext.Current.Items.ContainsKey(_BasicEntity.UsCookieName))
                {
                    sRet = UsHttpContext.Current.Items[_BasicEntity.UsCookieName].ToString();
                }

            }
            return sRet;
        }

    }
}
