using System;

namespace Us.Core.FrameWork.Utils
{
    /// <summary>
    /// 单点登录的参数名
    /// </summary>
    public class SsoSupport
    {
        /// <summary>
        /// 请求头中的Token
        /// </summary>
        public static string PBKEY_HeaderAuthorizationToken = "Authorization";

        /// <summary>
        /// URL参数中的Token
        /// </summary>
        public static string Lasturl_Query_key = "token";
    }

    /// <summary>
    /// 单点登录的用户信息
    /// </summary>
    public class TokenSSOUserInfo
    {
        public string userid { get; set; }
        public string token { get; set; }
        public DateTime expires { get; set; }
    }
}
