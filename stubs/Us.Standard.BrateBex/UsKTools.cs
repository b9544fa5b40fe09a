// Stand-in for the maker's base library (Us.Standard.*): small helpers, written from their callers.
using System;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Microsoft.AspNetCore.Http;

namespace Us.Standard.BrateBex
{
    public class UsKMD5Tools
    {
        /// <summary>
        /// MD5(内容+附加)，32位小写
        /// </summary>
        public static string MD5Encrypt2018(string str, string sKey)
        {
            return Convert.ToHexStringLower(MD5.HashData(Encoding.UTF8.GetBytes(str + sKey)));
        }
    }

    public class UsKBase64Tools
    {
        /// <summary>
        /// Base64解码为UTF8文本
        /// </summary>
        public static string Decrypt(string str)
        {
            return Encoding.UTF8.GetString(Convert.FromBase64String(str));
        }
    }

    public class UsKGUIDTools
    {
        /// <summary>
        /// 取GUID(不带-)的前iLength位，最多32位
        /// </summary>
        public static string UsGetGUID(int iLength)
        {
            var s = Guid.NewGuid().ToString("N").ToUpper();
            return s.Substring(0, Math.Min(Math.Max(iLength, 0), s.Length));
        }
    }

    public class UsKClientTools
    {
        /// <summary>
        /// 请求头为XMLHttpRequest的是AJAX请求
        /// </summary>
        public static bool Us_IsAjaxRequest(HttpRequest request, string sHeader)
        {
            return request.Headers[sHeader] == "XMLHttpRequest";
        }
    }

    public class UsKGSP_Tools
    {
        /// <summary>
        /// 输出错误信息的URL参数值
        /// </summary>
        public static string gsp = "usgsp";
    }

    public class UsKThreadPoolTools
    {
        public static bool QueueUserWorkItem(WaitCallback callBack, object state)
        {
            return ThreadPool.QueueUserWorkItem(callBack, state);
        }
    }
}

namespace Us.Standard.BrateBex.Core
{
    public class _BasicEntity
    {
        /// <summary>
        /// 登录Cookie名
        /// </summary>
        public static string UsCookieName = "UsKToken";

        /// <summary>
        /// 表格默认每页行数
        /// </summary>
        public static string sGridMaxRow = "20";
    }

    public class UsKBrowerTools
    {
        private static readonly Regex _mobile = new Regex("android|iphone|ipad|ipod|mobile|windows phone|blackberry|opera mini", RegexOptions.IgnoreCase);

        /// <summary>
        /// 按User-Agent判断是否手机浏览器
        /// </summary>
        public static bool UsK_IsMobileBrowser(HttpRequest request)
        {
            return _mobile.IsMatch(request.Headers.UserAgent.ToString());
        }
    }
}

namespace Us.Standard.BrateBex.Resources
{
    public class KRS_Common
    {
        public static string HTML_Success = "成功";
        public static string HTML_Fail = "失败";
    }
}
