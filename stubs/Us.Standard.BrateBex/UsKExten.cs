// Stand-in for the maker's base library (Us.Standard.*): string extensions, written from their callers.
using System;
using System.Collections.Generic;

namespace Us.Standard.BrateBex
{
    /// <summary>
    /// 字符串扩展
    /// </summary>
    public static class UsKExten
    {
        /// <summary>
        /// 转为日期，失败为DateTime.MinValue
        /// </summary>
        public static DateTime Ext_ToDateTime(this string str)
        {
            DateTime dt;
            if (!DateTime.TryParse(str, out dt))
            {
                dt = DateTime.MinValue;
            }
            return dt;
        }

        /// <summary>
        /// 按分隔符拆分为列表，去掉空项
        /// </summary>
        public static List<string> Ext_SplitList(string str, string sSplit)
        {
            return new List<string>(str.Split(sSplit, StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries));
        }

        /// <summary>
        /// null和DBNull为空字符串
        /// </summary>
        public static string Ext_IsDBNull(this object obj)
        {
            if (obj == null || Convert.IsDBNull(obj))
            {
                return "";
            }
            return obj.ToString();
        }

        /// <summary>
        /// 转为整数，失败为0
        /// </summary>
        public static int Ext_ToInt(this string str)
        {
            int i;
            if (!int.TryParse(str, out i))
            {
                i = 0;
            }
            return i;
        }

        /// <summary>
        /// true/1/on/yes 为真
        /// </summary>
        public static bool UsK_GetValue(this string str)
        {
            var s = (str ?? "").Trim().ToLower();
            return s == "true" || s == "1" || s == "on" || s == "yes";
        }

        /// <summary>
        /// 基础的HTML特殊字符转义(防XSS)
        /// </summary>
        public static string Ext_UsBadCharHTMLBasic(this string str)
        {
            if (string.IsNullOrEmpty(str))
            {
                return str;
            }
            return str.Replace("&", "&amp;").Replace("<", "&lt;").Replace(">", "&gt;").Replace("\"", "&quot;").Replace("'", "&#39;");
        }
    }
}
