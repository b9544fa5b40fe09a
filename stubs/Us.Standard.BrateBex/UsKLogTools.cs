// Stand-in for the maker's base library (Us.Standard.*): the log, written to the console.
using System;

namespace Us.Standard.BrateBex
{
    /// <summary>
    /// 日志：D调试 W警告 E错误
    /// </summary>
    public class UsKLogTools
    {
        private static readonly object _lock = new object();

        public static void D(string sMsg)
        {
            UsLog("D", sMsg, null);
        }

        public static void D(string sMsg, Exception e)
        {
            UsLog("D", sMsg, e);
        }

        public static void W(string sMsg)
        {
            UsLog("W", sMsg, null);
        }

        public static void E(string sMsg)
        {
            UsLog("E", sMsg, null);
        }

        public static void E(string sMsg, Exception e)
        {
            UsLog("E", sMsg, e);
        }

        private static void UsLog(string sLevel, string sMsg, Exception e)
        {
            lock (_lock)
            {
                Console.WriteLine(UsKDateTools.BrateBexGetNow() + " [" + sLevel + "] " + sMsg + (e == null ? "" : " " + e));
            }
        }
    }
}
