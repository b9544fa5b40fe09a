/*
 * Builds strings from an ASP.NET Core HttpRequest: the display URL, the encoded path and query,
 * the path without query, the query string, and the scheme and host. Each method reads only the
 * request passed in and keeps no state.
 */
using Microsoft.AspNetCore.Http;
using System;
using System.Linq;
using System.Text;

namespace Us.Core.FrameWork.BrateBex
{
    public class UsKURLTools
    {
        /// <summary>
        /// 获取当前访问的URL全路径
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        public static string UsK_GetURL_Display(Microsoft.AspNetCore.Http.HttpRequest request)
        {
            // GetDisplayUrl returns an unescaped form that is meant for showing to people, not for
            // use in headers or links.
            var result = Microsoft.AspNetCore.Http.Extensions.UriHelper.GetDisplayUrl(request);
            return result;
        }

        public static string UsK_GetURL_PathAndQuery(Microsoft.AspNetCore.Http.HttpRequest request)
        {
            var result = Microsoft.AspNetCore.Http.Extensions.UriHelper.GetEncodedPathAndQuery(request);
            return result;
        }

        public static string UsK_GetOth_URLNoPara(Microsoft.AspNetCore.Http.HttpRequest request)
        {
            string result = UsK_GetURL_PathAndQuery(request);
            int iIndex = result.IndexOf("?");
            // Cuts at the first question mark, so "/a/b?x=1" gives "/a/b"; a path without a query
            // comes back whole.
            if (iIndex > 0)
            {
                result = result.Substring(0, iIndex);
            }
            return result;
        }

        /// <summary>
        /// 获取URL中的param变量
        /// </summary>
        /// <param name="isClearWH">是否清除？，？号</param>
        /// <returns></returns>
        public static string UsK_GetOth_URLQuery(Microsoft.AspNetCore.Http.HttpRequest request, bool isClearWH = false)
        {
            // QueryString.ToString includes the leading question mark, as in "?x=1"; isClearWH
            // trims question marks from both ends to give "x=1".
            string result = request.QueryString.ToString();
            if (!String.IsNullOrEmpty(result))
            {
                if (isClearWH)
                {
                    result= result.Trim("?".ToCharArray());
                }
            }
            return result;
        }

        public static string UsK_GetOth_Host(Microsoft.AspNetCore.Http.HttpRequest request)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(request.Scheme).Append("://").Append(request.Host);
            return sb.ToString();
        }

        public static string UsK_GetOth_HostShort(Microsoft.AspNetCore.Http.HttpRequest request)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(request.Host);
            return sb.ToString();
        }
    }

}
