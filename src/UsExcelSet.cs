/*
 * The table, titles, keys, paths and flags for one Excel export are bundled as public mutable
 * fields with no logic.
 */
using System.Data;

namespace Us.Core.FrameWork.BrateBex
{
    public class UsExcelSet
    {
        public DataTable dt;
        public string sTitle;
        public string sTitleSub;
        public string sSheet;
        public string sShowName;
        public string sSavePath;
        public bool bExcelColumnIsAllString = false;
        /// <summary>
        /// This flag alone starts true; the other flags start false.
        /// </summary>
        public bool bExcelToClient = true;
        public bool Landscape = false;
        public bool bIsPrintPage = false;
        public string sExcelTitleKey;
        public string sExcelValueKey;
        public string sExcelWidthKey;
        public string sExcelTypeKey;
        public int iReapterRow = 0;
        /// <summary>
        /// These two strings start empty while the other string fields start null, so callers that
        /// test for null see a difference.
        /// </summary>
        public string sSheetJwNumber = "";
        public string sMustReplaceSkyTID = "";
        /// <summary>
        /// 模板文件路径(不含扩展名)，默认不用模板
        /// </summary>
        public string sSelfFilePath;
    }
}
