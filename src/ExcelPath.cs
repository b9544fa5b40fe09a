/*
 * Process-wide Excel export defaults are kept in static fields, and a fixed set of substrings is
 * stripped out of paths. The fields are public and not readonly, so a change anywhere affects
 * every later reader.
 */
namespace Us.Core.FrameWork.BrateBex
{
    public class ExcelPath
    {
        /// <summary>
        /// Excel导出文件路径
        /// </summary>
        public static string FileTmpSavePath = EncodedStrings.Get(1425281921 ^ 597250793 ^ 2003654172);
        /// <summary>
        /// json备份文件目录
        /// </summary>
        public static string FileJsonBakPath = EncodedStrings.Get(1559692988 >> 3 ^ 194967375);

        public static short ExcelHeightTitle = 600;
        public static short ExcelHeightTitleChild = 600;
        public static short ExcelHeightTitleInfo = 400;

        /// <summary>
        /// 默认列宽(字符数)，逗号分隔
        /// </summary>
        public static string ExcelCellWidthDefaultKey = "20,20,20,20,20,20,20,20,20,20";



        /// <summary>
        /// Null or empty input comes back unchanged. Each Replace works on the result of the one
        /// before, so the removals run in the order written, and each one removes every occurrence.
        /// </summary>
        public static string FileReplaceError(string sPath)
        {
            if (!string.IsNullOrEmpty(sPath))
            {
                sPath = sPath
                    .Replace(EncodedStrings.Get(1369944981 ^ -740135805 ^ -2109355958), "")
                    .Replace(EncodedStrings.Get(-1244334242 - -1610221917 ^ 365893593), "")
                    .Replace(EncodedStrings.Get(672041350 ^ 672041682), "")
                    .Replace(EncodedStrings.Get(-272989238 >> 2 ^ -68241520), "")
                    .Replace(EncodedStrings.Get(unchecked(1843133225 + 1449334742) ^ -1002502761), "")
                    .Replace(EncodedStrings.Get(1583629601 ^ 1583632975), "");
            }
            return sPath;
        }
    }
}
