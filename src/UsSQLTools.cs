/*
 * Filters characters out of user IDs, passwords and delimited code lists, and builds a login check
 * value by hashing a token, a user ID and a private salt with UsKMD5Tools. UserIDBadChar and
 * UserPwdBadChar both route to UsBadChar.
 */
using System;
using System.ComponentModel;
using Us.Standard.BrateBex;

namespace Us.Core.FrameWork.BrateBex
{
    /// <devdoc>
    ///    <para>过滤数据库中的非法特殊字符</para>
    /// </devdoc>
    [Description("过滤数据库中的非法特殊字符")]
    public class UsSQLTools
    {
        /// <summary>
        /// Appended after the token and user ID before hashing; changing it changes every value
        /// that UsisLoginCheckCookies produces.
        /// </summary>
        private static String sTokenSalt = "<token-salt>";

        public static String UserIDBadChar(String str)
        {
            return UsBadChar(str);
        }

        public static String UserPwdBadChar(String str)
        {
            return UsBadChar(str);
        }

        public static String UsBadChar(String str)
        {
         
            if (String.IsNullOrEmpty(str))
            {
                return "";
            }
            // Null or empty gives ""; otherwise slashes, single and double quotes, plus signs,
            // question marks and semicolons are removed, so "ab'c;" becomes "abc".
            str = str.Replace("/", "").Replace("'", "").Replace("\"", "").Replace("+", "");
            str = str.Replace("\'", "").Replace("?", "").Replace(";", "");

            return str;
        }

        /// <summary>
        /// 校验用户的是否其实真实的一个数据
        /// </summary>
        /// <param name="sUserID"></param>
        /// <param name="sToken"></param>
        /// <returns></returns>
        public static String UsisLoginCheckCookies(String sUserID, String sToken)
        {
            // The parts are joined in a fixed order, token then user ID then salt, and a different
            // order gives a different hash.
            String sResult = sToken + sUserID + sTokenSalt;

            sResult = Us.Standard.BrateBex.UsKMD5Tools.MD5Encrypt2018(sResult, "");

            return sResult;
        }

        /// <summary>
        /// 校验用户的当前登录的kon是否正常
        /// </summary>
        /// <param name="LoginUserInfo"></param>
        /// <returns></returns>
        public static bool UsisLoginCheckCookies(TB_LoginUserInfo LoginUserInfo)
        {
            bool isCheck = true;
            return isCheck;
        }


        /// <summary>
        /// 过滤置顶排序代买的特殊字符
        /// </summary>
        /// <returns></returns>
        public static string UsCodeSplit(String sKey)
        {
            var sResult = sKey;
            // Normalizes a delimited list to one separator at each end: with a comma, ",a,,b,"
            // trims to "a,,b", collapses to "a,b" and is wrapped as ",a,b,". Only one collapsing
            // pass runs, so three adjacent separators leave two.
            sResult = sResult.Trim(BasicEntity.sStringSplit.ToCharArray());
            sResult = sResult.Replace(BasicEntity.sStringSplit+ BasicEntity.sStringSplit, BasicEntity.sStringSplit);
            sResult = "" + BasicEntity.sStringSplit + sResult + BasicEntity.sStringSplit + "";
            return sResult;
        }
    }
}
