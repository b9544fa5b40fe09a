/*
 * One print-style record is carried as plain strings, including its id, its dates and its deletion
 * flag, so nothing is parsed or checked here and callers must convert those values themselves.
 */
namespace Us.Core.FrameWork.BrateBex
{
    public class TB_ExtExcelPrintStyle
    {
        public string iID { get; set; }

        public string sEPSID { get; set; }

        public string sEPSName { get; set; }

        public string sCellStyleTitle { get; set; }

        public string sCellStyleTitleChild { get; set; }

        public string sCellStyleFoot { get; set; }

        public string sCellStyleRowTitle { get; set; }

        public string sCellStyleRowLine { get; set; }

        public string sEPSNote { get; set; }

        public string dCreateDate { get; set; }

        public string sCreateBy { get; set; }

        public string dUpdateDate { get; set; }

        public string sUpdateBy { get; set; }

        public string sIsDel { get; set; }
    }
}
