/*
 * Extension methods for strings, objects, DataTables, lists and ASP.NET Core sessions. Several use
 * BasicEntity.sStringSplit as the list separator: UsSplit and UsTrim split or trim on it, and
 * UsSplitIn wraps a list in it. Session objects are stored as JSON text through UsKJSONTools and
 * read back the same way.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Text;

using System.ComponentModel;
using Microsoft.AspNetCore.Mvc.ViewFeatures;
using Microsoft.AspNetCore.Http;
using System.Text.Json;
using Us.Standard.BrateBex;

namespace Us.Core.FrameWork.BrateBex
{
    /// <devdoc>
    ///    <para>相关方法的扩展</para>
    /// </devdoc>
    [Description("相关方法的扩展")] 
    public static class UsExten
    {
        public static string UsTrim(this string str)
        {
            // Trims any single character of sStringSplit from both ends, so a multi-character
            // separator is not trimmed as a whole sequence.
            return str.Trim(BasicEntity.sStringSplit.ToCharArray());
        }

        public static string[] UsSplit(this string str)
        {
            return str.Split(BasicEntity.sStringSplit.ToCharArray());
        }

        public static string UsSplitIn(this string str)
        {
            // Doubling each separator and adding one at each end gives every item its own
            // delimiters: with a comma, "a,b" becomes ",a,,b,", so a search for ",b," matches b
            // but not a longer name containing b.
            str = str.Replace(BasicEntity.sStringSplit, BasicEntity.sStringSplit + BasicEntity.sStringSplit);
            str = BasicEntity.sStringSplit + str + BasicEntity.sStringSplit;
            return str;
        }
        /// <summary>
        /// 截取指定长度的字符串
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="iLength"></param>
        /// <returns></returns>
        public static String UsStringLeft(this Object obj, int iLeft)
        {
            // Null and DBNull both give an empty string; otherwise the text is cut to at most
            // iLeft characters, so "abcdef" with 3 gives "abc".
            if (obj == null)
                return "";
            if (Convert.IsDBNull(obj))
            {
                return "";
            }

            if (obj.ToString().Length > iLeft)
            {
                return obj.ToString().Substring(0, iLeft);
            }
            else
            {
                return obj.ToString();
            }
        }

        /// <summary>
        /// 删除SQL的过滤器
        /// </summary>
        /// <param name="str">字符串对象</param>
        /// <returns>返回正常字符串</returns>
        public static string UsSQLBadChar(this string str)
        {
            // Each comma-separated token is removed in turn with a case-sensitive Replace,
            // including the word between; commas themselves are kept.
            String sReplace = "',*,~,#,&,^,?,\",;,/,^,between";

            var sArray = sReplace.Split(",".ToCharArray());
            for (int i = 0; i < sArray.Length; i++)
            {
                str = str.Replace(sArray[i], "");
            }

            return str;
        }

        /// <summary>
        /// 设置对象 Session
        /// </summary>
        /// <param name="session"></param>
        public static void SetObject(this ISession session, String key, object value)
        {
            session.SetString(key, Us.Standard.BrateBex.UsKJSONTools.SerializeObject(value, true));
        }

        public static T GetObject<T>(this ISession session, string key)
        {
            var value = session.GetString(key);

            // A missing key gives default(T), such as null for reference types and 0 for int.
            return value == null ? default : UsKJSONTools.DeserializeObject<T>(value);
        }


        /// <summary>
        /// 设置填充长度,填满0
        /// </summary>
        /// <param name="value"></param>
        /// <param name="totalWidth"></param>
        /// <returns></returns>
        public static string UsPadLeftChart(this string sKey, int iLength, char sString = '0')
        {
            // Pads only up to iLength: "7" with 3 gives "007", and a string already that long
            // comes back unchanged.
            sKey = sKey.PadLeft(iLength, sString);
            return sKey;

        }


        /// <summary>
        /// 将字符串改为JSON可以接收的格式
        /// </summary>
        /// <param name="sValue"></param>
        /// <returns></returns>
        public static string ExtToJSONFormat(this string sValue)
        {
            if (!String.IsNullOrEmpty(sValue))
            {
                // CRLF pairs are removed first, then quotes, backslashes and control characters
                // are escaped for a JavaScript or JSON string literal; null and empty pass through
                // as they are.
                sValue = System.Web.HttpUtility.JavaScriptStringEncode(sValue.Replace("\r\n", ""));

            }
            return sValue;
        }

        /// <summary>
        /// 获取当前DataTable行中的以 SPLIT的关键字
        /// </summary>
        /// <param name="drowkey"></param>
        /// <returns></returns>
        public static string ExtDataTableRowKeyList(this DataTable dt, String drowkey, string split = ",")
        {
            String sRow = "";
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                DataRow dr = dt.Rows[i];
                // Each cell goes through Ext_IsDBNull and the values are joined with split; an
                // empty table gives an empty string, and an unknown column makes the indexer
                // throw.
                String s1 = dr[drowkey].Ext_IsDBNull();
                if (i == 0)
                {
                    sRow = s1;
                }
                else
                {
                    sRow = sRow + split + s1;
                }
            }
            return sRow;
        }

        /// <summary>
        /// 将列表字符集合输出到字符串日志中
        /// </summary>
        /// <param name="list">通知列表</param>
        /// <param name="key">断开字符串</param>
        /// <returns>返回字符串</returns>
        public static string ToNUString(this List<String> list, string key = ",")
        {
            string returnStr = "";
            for (int i = 0; i < list.Count; i++)
            {
                if (i == 0)
                {
                    returnStr = list[i];
                }
                else
                {
                    returnStr = returnStr + key + list[i];
                }
            }

            return returnStr;
        }



    }

}
