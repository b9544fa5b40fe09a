/*
 * Reads values from the current request through UsHttpContext.Current: query, form and header
 * values with default fallbacks and character stripping, the site URL and port, the client IP, and
 * flags for AJAX and mobile browsers. UsURLToObjectOnly fills an object's properties from query
 * parameters named after them. UsURLToObject also fills a PaginationPage from page, pagesize, sidx
 * and sord. The query, form, header and client IP readers return an empty string when there is no
 * current HttpContext.
 */
using System;
using System.Reflection;
using System.ComponentModel;
using Microsoft.AspNetCore.Http;
using System.Linq;
using System.Text.Json;
using Us.Standard.BrateBex;

namespace Us.Core.FrameWork.BrateBex
{
    /// <devdoc>
    ///    <para>获取URL中相关的参数</para>
    /// </devdoc>
    [Description("获取URL中相关的参数")] 
    public class UsURLTools
    {
        /// <summary>
        /// URL的特殊字符转义
        /// </summary>
        /// <param name="sKey"></param>
        /// <returns></returns>
        public static string UsURLEncode(string sKey)
        {
            // HttpUtility.UrlEncode turns spaces into "+", and UsURLDecode reverses the encoding.
            sKey = System.Web.HttpUtility.UrlEncode(sKey);
            return sKey;
        }

        /// <summary>
        /// URL的特殊字符转义
        /// </summary>
        /// <param name="sKey"></param>
        /// <returns></returns>
        public static string UsURLDecode(string sKey)
        {
            sKey = System.Web.HttpUtility.UrlDecode(sKey);
            return sKey;
        }

        /// <summary>
        /// 获取URL的参数数据
        /// </summary>
        /// <param name="sKey">URL参数的名称</param>
        /// <param name="sDefault">默认值</param>
        /// <param name="isRepaceBadChar">是否需要去除特殊字符</param>
        /// <returns></returns>
        [Description("2020年调整的获取URL功能，准备迁移到.NET core里面，因此单独提出这个方法")]
        public static string UsGetURLParaCore(string sKey, string sDefault = "", bool isRepaceBadChar = true)
        {
            String s = "";

          
            if (UsHttpContext.Current == null)
            {
                return "";
            }

            // A repeated key gives its values joined with commas, and an absent key gives null,
            // which falls back to sDefault.
            s = UsHttpContext.Current.Request.Query[sKey];
            if (String.IsNullOrEmpty(s))
            {
                // The default is returned as given, without stripping or trimming.
                s = sDefault;
            }
            else
            {
                if (isRepaceBadChar)
                {
                    // Removes single quotes, # and --, then trims, so "a'b--c " becomes "abc".
                    s = s.Replace("'", "").Replace("#", "").Replace("--", "");
                    s = s.Trim();
                }
            }

            return s;
        }


        public static Object UsURLToObjectOnly(Object entity, bool isNoLeft = true)
        {
            // Each public property is matched to a query parameter named after its lowercased
            // name; with isNoLeft the first character is dropped too, so property sName reads
            // parameter "name".
            Type type = entity.GetType();
            for (int i = 0; i < type.GetProperties().Length; i++)
            {
                PropertyInfo pInfo = type.GetProperties()[i];
                string k1 = pInfo.Name.ToLower();
                if (isNoLeft)
                {
                    k1 = k1.Substring(1);
                }

                string sVal = "";
                sVal = UsHttpContext.Current.Request.Query[k1];
                if (!String.IsNullOrEmpty(sVal))
                {
                    try
                    {
                        // SetValue with a string succeeds only for properties that can hold a
                        // string; other types and read-only properties throw, and the empty catch
                        // leaves them unchanged, so no value is converted.
                        pInfo.SetValue(entity, sVal.Trim(), null);
                    }
                    catch { }
                }
            }
            return entity;
        }
        /// <summary>
        /// 将呼叫的url 传参，转换为一个xentity
        /// </summary>
        /// <param name="entity"></param>
        /// <returns></returns>
        public static Object UsURLToObject(Object entity, ref PaginationPage pPage, bool isNoLeft = true)
        {
            entity = UsURLToObjectOnly(entity, isNoLeft);

            // Paging defaults to page 1 with _BasicEntity.sGridMaxRow rows, sidx and sord default
            // to empty, and all four values get the same stripping as other query values.
            string sPage = UsURLTools.UsGetURLParaCore("page", "1", true);
            string sPageSize = UsURLTools.UsGetURLParaCore("pagesize", Us.Standard.BrateBex.Core._BasicEntity.sGridMaxRow, true);

            pPage.iPageIndex = sPage.Ext_ToInt();
            pPage.iPageSize = sPageSize.Ext_ToInt();
            pPage.sKeyID = UsURLTools.UsGetURLParaCore("sidx", "", true);
            pPage.sOrder = UsURLTools.UsGetURLParaCore("sord", "", true);
            return entity;
        }

        /// <summary>
        /// 获取请求header的参数数据
        /// </summary>
        /// <param name="sKey">header参数的名称</param>
        /// <param name="sDefault">默认值</param>
        /// <returns></returns>
        public static string UsGetHeaderCore(string sKey, string sDefault = "")
        {
            String s = "";


            if (UsHttpContext.Current == null)
            {
                return "";
            }


         
            s = UsHttpContext.Current.Request.Headers[sKey];
            if (String.IsNullOrEmpty(s))
            {
                s = sDefault;
            }
            else
            {
             
                // Header values lose single quotes and the literal text &lt; and &gt;, then are
                // trimmed; unlike query values, there is no switch to turn this off.
                s = s.Replace("'", "").Replace("&lt;", "").Replace("&gt;", "");
                s = s.Trim();

            }
            return s;
        }


        /// <summary>
        /// 获取是否是AJAX请求
        /// </summary>
        /// <returns></returns>
        public static Boolean UsGetIsAjax()
        {
            return Us.Standard.BrateBex.UsKClientTools.Us_IsAjaxRequest(UsHttpContext.Current.Request, "X-Requested-With");
        }

        /// <summary>
        ///  获取当前站点基础URL
        /// </summary>
        /// <returns></returns>
        public static String Us_Geg_URL()
        {
            String sCURL;
            String sCHost;
            sCURL = UsHttpContext.Current.Request.Scheme;
            sCHost = UsHttpContext.Current.Request.Host.Value;
            return sCURL + "://" + sCHost;
        }

        /// <summary>
        ///  获取当前站点port
        /// </summary>
        /// <returns></returns>
        public static String Us_Geg_Port()
        {
            String sCPort;
            // Host.Port is an int?, so a request without an explicit port gives an empty string
            // here, which is replaced by 443 when the site URL contains "https" and by 80
            // otherwise.
            sCPort = UsHttpContext.Current.Request.Host.Port.ToString();
            if (String.IsNullOrEmpty(sCPort))
            {
                String sURL = Us_Geg_URL();

                if (sURL.IndexOf("https") >= 0)
                {
                    sCPort = "443";
                }
                else
                {
                    sCPort = "80";
                }
            }

            return sCPort;
        }


        /// <summary>
        /// 判断用户使用的浏览器是否是手机浏览器
        /// </summary>
        /// <returns></returns>
        public static Boolean UsService_IsMobileBrowser()
        {
            Boolean isMobile = false;
            if (UsHttpContext.Current == null)
            {
                return isMobile;
            }

            isMobile = Us.Standard.BrateBex.Core.UsKBrowerTools.UsK_IsMobileBrowser(UsHttpContext.Current.Request);

            return isMobile;
        }

        /// <summary>
        /// 根据URL参数判断是否输出错误信息
        /// </summary>
        /// <returns></returns>
        public static Boolean ZsKGetCKTInfo_Error()
        {
            Boolean isError = false;
            // True only when this query parameter, after the usual stripping, equals one fixed
            // value.
            String sVal = UsGetURLParaCore("<ckt-param>", "", true);
            if (sVal == "<ckt-error-key>")
            {
                isError = true;
            }
            return isError;
        }

        /// <summary>
        /// 根据URL参数判断是否输出错误信息
        /// </summary>
        /// <returns></returns>
        public static Boolean GSPGetKey_Error()
        {
            Boolean isError = false;
            String sVal = UsGetURLParaCore("<gsp-param>", "", true);
            // Same pattern, except the stripped parameter is compared with UsKGSP_Tools.gsp.
            if (sVal == Us.Standard.BrateBex.UsKGSP_Tools.gsp)
            {
                isError = true;
            }
            return isError;
        }

        /// <summary>
        /// 获取表单的参数数据
        /// </summary>
        /// <param name="sKey">表单参数的名称</param>
        /// <param name="sDefault">默认值</param>
        /// <param name="isRepaceBadChar">是否需要去除特殊字符</param>
        /// <returns></returns>
        public static string UsGetFormParaCore(string sKey, string sDefault = "", bool isRepaceBadChar = true)
        {
            String s = "";

            if (UsHttpContext.Current == null)
            {
                return "";
            }

            // Request.Form throws InvalidOperationException when the request lacks a form content
            // type; values found get the same stripping as query values.
            s = UsHttpContext.Current.Request.Form[sKey];
            if (String.IsNullOrEmpty(s))
            {
                s = sDefault;
            }
            else
            {
                if (isRepaceBadChar)
                {
                    s = s.Replace("'", "").Replace("#", "").Replace("--", "");
                    s = s.Trim();
                }
            }
            return s;
        }

        /// <summary>
        /// 获取客户端IP
        /// </summary>
        /// <returns></returns>
        public static String UsGetClientIP()
        {
            String sIP = "";

            if (UsHttpContext.Current == null)
            {
                return "";
            }

            // Takes the first value of the first proxy header, then of the second, and only then
            // the connection's remote address, mapped to IPv4 so that an IPv4-mapped IPv6 address
            // prints in dotted form.
            sIP = UsHttpContext.Current.Request.Headers["<client-ip-header-1>"].FirstOrDefault();
            if (String.IsNullOrEmpty(sIP))
            {
                sIP = UsHttpContext.Current.Request.Headers["<client-ip-header-2>"].FirstOrDefault();
            }
            if (String.IsNullOrEmpty(sIP))
            {
                sIP = UsHttpContext.Current.Connection.RemoteIpAddress.MapToIPv4().ToString();
            }
            return sIP;
        }


    }

}
