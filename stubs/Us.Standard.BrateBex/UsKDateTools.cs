// Stand-in for the maker's base library (Us.Standard.*): date helpers, written from their callers.
using System;

namespace Us.Standard.BrateBex
{
    /// <summary>
    /// 日期格式类型
    /// </summary>
    public enum UsDateToolsFormat
    {
        yyyy_MM_dd_HH_mm_ss,
        yyyyMMdd,
    }

    /// <summary>
    /// 日期格式字符串
    /// </summary>
    public class UsDateToolsFormatStr
    {
        public const string yyyy_MM_dd_HH_mm_ss = "yyyy-MM-dd HH:mm:ss";
    }

    /// <summary>
    /// 日期操作
    /// </summary>
    public class UsKDateTools
    {
        /// <summary>
        /// 当前时间
        /// </summary>
        public static DateTime Now()
        {
            return DateTime.Now;
        }

        /// <summary>
        /// 当前时间文本 yyyy-MM-dd HH:mm:ss
        /// </summary>
        public static string BrateBexGetNow()
        {
            return Now().ToString(UsDateToolsFormatStr.yyyy_MM_dd_HH_mm_ss);
        }

        /// <summary>
        /// 今天(加上iDay天)的日期文本 yyyy-MM-dd
        /// </summary>
        public static string BrateBexGetDateNow(int iDay)
        {
            return Now().AddDays(iDay).ToString("yyyy-MM-dd");
        }

        /// <summary>
        /// 日期格式类型对应的格式文本
        /// </summary>
        public static string BrateBexGetDateFormatStr(UsDateToolsFormat dFormat)
        {
            if (dFormat == UsDateToolsFormat.yyyyMMdd)
            {
                return "yyyyMMdd";
            }
            return UsDateToolsFormatStr.yyyy_MM_dd_HH_mm_ss;
        }
    }
}
