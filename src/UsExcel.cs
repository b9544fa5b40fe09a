/*
 * Builds, reads and decorates Excel workbooks through NPOI and OLE DB. An export starts at
 * UsExcelDataTable or UsExcelDataTable2016. These fill defaults into the passed UsExcelSet, load a
 * template or create a new workbook, and build styles. They then write optional title and subtitle
 * rows, a header row and one sheet row per DataTable row, typing each cell through
 * UsExcelColumnType and the ExtExcelTo converters. The saved file is reopened by UsExcelCenter
 * and, when asked, streamed to the current HTTP response by UsExportExcelOut. Reading goes from
 * UsExcelConnStringGet into UsExcelToDataTable; the other members merge cells, set borders, add
 * pictures and lines, and build styles from JSON.
 */
using System;
using System.IO;
using System.Data;
using NPOI.XSSF.UserModel;
using NPOI.SS.UserModel;
using System.Collections.Generic;
using System.Text;
using NPOI.HSSF.UserModel;
using NPOI.HSSF.Util;
using NPOI.SS.Util;
using Us.Core.FrameWork.Resources;
using Us.Standard.BrateBex.Core;
using Us.Standard.BrateBex;
using System.Data.OleDb;

namespace Us.Core.FrameWork.BrateBex
{
    /// <summary>
    /// Instance members share no state apart from the fields ExcelExt and iMinScore60. Each export
    /// call builds its own workbook, styles and file from the UsExcelSet it receives, so one
    /// instance can serve several exports in a row.
    /// </summary>
    public class UsExcel
    {
        /// <summary>
        /// Appended to default save paths, default show names and the template path, and searched
        /// for by UsExcelConnStringGet to choose a provider. It is a public mutable static, so
        /// assigning it changes every later call in the process, including exports already running
        /// on other threads.
        /// </summary>
        public static string ExcelExt = ".xlsx";
        /// <summary>
        /// 设置属性
        /// </summary>
        /// <param name="b"></param>
        private static void SetWorkbookProperties(XSSFWorkbook b)
        {
            var udsi = NPOI.HPSF.PropertySetFactory.CreateDocumentSummaryInformation();
            udsi.Company = "Sample Company.";

            //添加摘要
            var si = NPOI.HPSF.PropertySetFactory.CreateSummaryInformation();
            si.Title = "This is the title.";
            si.Subject = "Subject for this workbook.";
        }
        /// <summary>
        /// 是否是数字
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        public string UsExcelColumnType(string str)
        {
            // The default answer is Column_Is_Str. It is returned for null or empty input and for
            // text that fails both character tests.
            var rt = UsExcel_Column_Type.Column_Is_Str.ToString();
            if (string.IsNullOrEmpty(str))
            {
                return rt;
            }
            var isok = true;
            // First pass: every character must be in BrateBexConvert_NumString for the text to
            // count as a whole number.
            for (var i = 0; i < str.Length; i++)
            {
                if (CodeAreaTools.BrateBexConvert_NumString.IndexOf(str.Substring(i, 1)) < 0)
                {
                    isok = false;
                    break;
                }
            }
            if (isok)
            {
                // A string of allowed integer characters counts as Int only while it has at most
                // seven characters. A seven-character string gives Column_Is_Int, while an
                // eight-character one falls back to Column_Is_Str and is written as text.
                if (str.Length >= 8)
                {
                    return rt;
                }
                return UsExcel_Column_Type.Column_Is_Int.ToString();
            }
            isok = true;
            // Second pass, reached only when the integer test failed: every character must be in
            // BrateBexConvert_NumDouble.
            for (var i = 0; i < str.Length; i++)
            {
                if (CodeAreaTools.BrateBexConvert_NumDouble.IndexOf(str.Substring(i, 1)) < 0)
                {
                    isok = false;
                    break;
                }
            }
            if (isok)
            {
                // The split counts dots. A string like 1.2.3 splits into three parts and stays
                // text, while one dot or none gives at most two parts and is classed as Double.
                if (str.Split(".".ToCharArray()).Length > 2)
                {
                    return UsExcel_Column_Type.Column_Is_Str.ToString();
                }
                return UsExcel_Column_Type.Column_Is_Double.ToString();
            }
            return rt;
        }
        /// <summary>
        /// 是否是数字(默认为字符类型)
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        public UsExcel_Column_Type UsExcelColumnTypeV2(string str)
        {
            var et = UsExcel_Column_Type.Column_Is_Str;
            if (string.IsNullOrEmpty(str))
            {
                return et;
            }

            var isok = true;
            for (var i = 0; i < str.Length; i++)
            {
                if (CodeAreaTools.BrateBexConvert_NumString.IndexOf(str.Substring(i, 1)) < 0)
                {
                    isok = false;
                    break;
                }
            }
            if (isok)
            {
                if (str.Length >= 8)
                {
                    return UsExcel_Column_Type.Column_Is_Str;
                }
                return UsExcel_Column_Type.Column_Is_Int;
            }

            isok = true;
            for (var i = 0; i < str.Length; i++)
            {
                if (CodeAreaTools.BrateBexConvert_NumDouble.IndexOf(str.Substring(i, 1)) < 0)
                {
                    isok = false;
                    break;
                }
            }
            if (isok)
            {
                if (str.Split(".".ToCharArray()).Length > 2)
                {
                    return UsExcel_Column_Type.Column_Is_Str;
                }
                return UsExcel_Column_Type.Column_Is_Double;
            }

            return et;
        }
        /// <summary>
        /// Excel输出到客户端
        /// </summary>
        /// <param name="sFilePath"></param>
        /// <param name="sShowName"></param>
        public void UsExportExcelOut(string sFilePath, string sShowName)
        {
            // 没有当前请求时不输出
            if (UsHttpContext.Current == null)
            {
                return;
            }
            var response = UsHttpContext.Response;
            response.ContentType = "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet";
            // FileInfo.Length throws when the file does not exist, so the workbook must be fully
            // written before this method is called.
            response.ContentLength = new FileInfo(sFilePath).Length;
            response.Headers.ContentDisposition = new Microsoft.Net.Http.Headers.ContentDispositionHeaderValue("attachment") { FileNameStar = sShowName }.ToString();
            // The asynchronous send is waited on synchronously, so the calling thread blocks until
            // the whole file has been written to the response. A failure surfaces here as the
            // original exception, not wrapped.
            Microsoft.AspNetCore.Http.SendFileResponseExtensions.SendFileAsync(response, sFilePath).GetAwaiter().GetResult();
        }

        /// <summary>
        /// 设置合并单元格
        /// </summary>
        /// <param name="sheet"></param>
        /// <param name="rowstart"></param>
        /// <param name="rowend"></param>
        /// <param name="colstart"></param>
        /// <param name="colend"></param>
        public void UsExcelSetCellMerge(ISheet sheet, int rowstart, int rowend, int colstart, int colend)
        {
            if (colstart > colend)
            {
                // Swaps the two column bounds so the region always runs left to right.
                var ss = colend;
                colend = colstart;
                colstart = ss;
            }
            else if (rowstart == rowend && colstart == colend)
            {
                return;
            }
            var region = new CellRangeAddress(rowstart, rowend, colstart, colend);
            sheet.AddMergedRegion(region);
        }
        #region 合并单元格
        /// <summary>
        /// 设置合并单元格
        /// </summary>
        /// <param name="sheet"></param>
        /// <param name="rowstart"></param>
        /// <param name="rowend"></param>
        /// <param name="col"></param>
        public void UsExcelSetCellMergeText(ISheet sheet, int rowstart, int rowend, int col)
        {
            var sText = GetCellValue(sheet.GetRow(rowstart).GetCell(col));
            var sTextNow = "";
            var iTempStart = rowstart;
            for (var i = rowstart; i <= rowend; i++)
            {
                sTextNow = GetCellValue(sheet.GetRow(i).GetCell(col));
                // When the text changes, the run that just ended is merged when it spans more
                // than one row and its text is not empty. For rows 2 to 6 holding A, A, B, B, B
                // this merges rows 2 to 3 here and rows 4 to 6 after the loop.
                if (sText != sTextNow)
                {
                    var region = new CellRangeAddress(iTempStart, i - 1, col, col);
                    // i - 1 > iTempStart holds only when the finished run spans two or more rows,
                    // so single rows are never merged.
                    if (i - 1 > iTempStart && !string.IsNullOrEmpty(sText)) sheet.AddMergedRegion(region);
                    iTempStart = i;
                    sText = sTextNow;
                }
            }
            // A trailing run of empty or missing text is left unmerged, matching the rule inside
            // the loop.
            if (string.IsNullOrEmpty(sText)) return;
            // When the last run starts on rowend it is a single row and needs no region. For rows
            // 2 to 5 holding A, A, A, B, the loop merges rows 2 to 4 and this check then stops.
            if (iTempStart == rowend) return;
            var region1 = new CellRangeAddress(iTempStart, rowend, col, col);
            sheet.AddMergedRegion(region1);
        }
        #endregion
        #region 设置边框
        /// <summary>
        /// 设置边框
        /// </summary>
        /// <param name="sheet"></param>
        /// <param name="Style"></param>
        /// <param name="rowstart"></param>
        /// <param name="rowend"></param>
        /// <param name="colstart"></param>
        /// <param name="colend"></param>
        public void UsExcelSetCellBorder(ISheet sheet, ICellStyle Style, int rowstart, int rowend, int colstart, int colend)
        {
            for (var i = rowstart; i <= rowend; i++)
            {
                for (var j = colstart; j <= colend; j++)
                {
                    if (sheet.GetRow(i) == null)
                    {
                        sheet.CreateRow(i);
                    }
                    if (sheet.GetRow(i).GetCell(j) == null)
                    {
                        sheet.GetRow(i).CreateCell(j);
                    }
                    sheet.GetRow(i).GetCell(j).CellStyle = Style;
                }
            }
        }
        /// <summary>
        /// null转空
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public string UsExcelDBNull(object obj)
        {
            // Returns empty text for both null and DBNull.Value, and ToString() of any other
            // value.
            if (obj == null || Convert.IsDBNull(obj))
            {
                return "";
            }
            return obj.ToString();
        }
        #endregion
        #region Excel操作
        /// <summary>
        /// 是否64位进程
        /// </summary>
        /// <returns></returns>
        public static bool BrateBexSysIs64()
        {
            // IntPtr.Size is 8 in a 64-bit process and 4 in a 32-bit one. This tests the bitness
            // of the running process, not of the operating system; UsExcelConnStringGet uses it to
            // pick a provider.
            if (IntPtr.Size == 8)//64
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// EXCEL连接字符串的生成
        /// </summary>
        /// <param name="sPath"></param>
        /// <returns></returns>
        public static string UsExcelConnStringGet(string sPath)
        {
            var strConn = "";

            var sbconn = new StringBuilder();
            if (sPath.ToLower().IndexOf(ExcelExt) > 0)
            {
                sbconn.Append("Provider=Microsoft.ACE.OLEDB.16.0");
                sbconn.Append(";");
                sbconn.Append("Extended Properties=\"Excel 16.0; HDR=YES; IMEX=1\"");
                sbconn.Append(";");
            }
            else
            {
                if (BrateBexSysIs64())
                {
                    sbconn.Append("Provider=Microsoft.ACE.OLEDB.16.0");
                    sbconn.Append(";");
                    sbconn.Append("Extended Properties=\"Excel 16.0; HDR=YES; IMEX=1\"");
                    sbconn.Append(";");
                }
                else
                {
                    sbconn.Append("Provider=Microsoft.Jet.OLEDB.4.0");
                    sbconn.Append(";");
                    // The Jet branch ends its Extended Properties with a semicolon inside the same
                    // string, so both branches reach Data Source with exactly one separator.
                    sbconn.Append("Extended Properties=\"Excel 8.0; HDR=YES; IMEX=1\";");
                }
            }
            // For an existing path P with the ACE branch, the finished string is
            // Provider=Microsoft.ACE.OLEDB.16.0;Extended Properties="Excel 16.0; HDR=YES;
            // IMEX=1";Data Source=P.
            sbconn.Append("Data Source=");
            // A path that is not an existing file is passed through UsMapPath.UsPath before use;
            // an existing path is used as given.
            if (!File.Exists(sPath))
            {
                sPath = UsMapPath.UsPath(sPath);
            }
            sbconn.Append(sPath);
            strConn = sbconn.ToString();
            return strConn;
        }
        /// <summary>
        /// EXCEL连接字符串的生成 (没有引用NPOI.OOXML.dll时使用)
        /// </summary>
        /// <param name="sPath"></param>
        /// <param name="isOledb40"></param>
        /// <returns></returns>
        public static string UsExcelConnStringGet(string sPath, bool isOledb40)
        {
            var strConn = "";
            var sbconn = new StringBuilder();
            if (!isOledb40)
            {
                sbconn.Append("Provider=Microsoft.ACE.OLEDB.16.0");
                sbconn.Append(";");
                sbconn.Append("Extended Properties=\"Excel 16.0; HDR=YES; IMEX=1\"");
                sbconn.Append(";");
            }
            else
            {
                sbconn.Append("Provider=Microsoft.Jet.OLEDB.4.0");
                sbconn.Append(";");
                // Under Jet, Extended Properties for Excel 8.0 are added only when ".xls" is
                // found after the first character of the lowered path.
                if (sPath.ToLower().IndexOf(".xls") > 0)
                {
                    sbconn.Append("Extended Properties=\"Excel 8.0; HDR=YES;");
                    sbconn.Append(" IMEX=1\";");
                }
            }
            sbconn.Append("Data Source=");
            // Same path resolution rule as the other overload: non-existing paths go through
            // UsMapPath.UsPath.
            if (!File.Exists(sPath))
            {
                sPath = UsMapPath.UsPath(sPath);
            }
            sbconn.Append(sPath);
            strConn = sbconn.ToString();
            return strConn;
        }
        /// <summary>
        /// 读取Excel
        /// </summary>
        /// <param name="sSQL"></param>
        /// <param name="sExcelPath"></param>
        /// <returns></returns>
        public DataTable UsExcelToDataTable(string sSQL, string sExcelPath)
        {
            var sConn = UsExcelConnStringGet(sExcelPath);
            using var myConn = new OleDbConnection(sConn);

            // The whole statement is lower-cased, including sheet names and string literals inside
            // it, so a query may only rely on text that matches after lower-casing.
            sSQL = sSQL.ToLower();
            if (sSQL == "select")
            {
                // The connection is opened only here, to read the schema; for other queries Fill
                // opens and closes it itself. It is disposed when the method returns.
                if (myConn.State == ConnectionState.Broken || myConn.State == ConnectionState.Closed)
                {
                    myConn.Open();
                }
                var objDt = myConn.GetOleDbSchemaTable(OleDbSchemaGuid.Tables, null);
                var tableName = objDt.Rows[0]["Table_Name"].ToString().Trim();
                // The name is wrapped in brackets so table names with spaces or symbols still form
                // a valid statement.
                sSQL = "SELECT * FROM [" + tableName + "]";
            }
            var myCm = new OleDbCommand(sSQL, myConn);
            var myDa = new OleDbDataAdapter(myCm);

            var myDs = new DataSet();
            // A statement that returns no result set leaves the DataSet without tables, and
            // Tables[0] then throws.
            myDa.Fill(myDs);
            var dt = myDs.Tables[0];

            return dt;
        }
        /// <summary>
        /// Runs the same steps as the returning overload but assigns the result to the caller's
        /// variable through ref. Whatever table that variable held before is replaced, not filled
        /// in place.
        /// </summary>
        public void UsExcelToDataTable(string sSQL, string sExcelPath, ref DataTable dt)
        {
            var sConn = UsExcelConnStringGet(sExcelPath);
            using var myConn = new OleDbConnection(sConn);

            sSQL = sSQL.ToLower();
            if (sSQL == "select")
            {
                if (myConn.State == ConnectionState.Broken || myConn.State == ConnectionState.Closed)
                {
                    myConn.Open();
                }
                var objDt = myConn.GetOleDbSchemaTable(OleDbSchemaGuid.Tables, null);
                var tableName = objDt.Rows[0]["Table_Name"].ToString().Trim();
                sSQL = "SELECT * FROM [" + tableName + "]";
            }
            var myCm = new OleDbCommand(sSQL, myConn);
            var myDa = new OleDbDataAdapter(myCm);

            var myDs = new DataSet();
            myDa.Fill(myDs);
            dt = myDs.Tables[0];
        }
        /// <summary>
        /// 数据转换为Excel,用到了DataTable格式的
        /// </summary>
        /// <param name="uExcel"></param>
        public int UsExcelDataTable(ref UsExcelSet uExcel)
        {
            var iError = 0;
            var dt = uExcel.dt;
            // iRowStart holds the last row written and is incremented before each new row, so the
            // first row is 0. With a title and a subtitle, the header row lands on row 2 and data
            // starts on row 3; with neither, the header is row 0.
            int iRowStart = -1;
            #region 赋值
            //SHEET
            if (string.IsNullOrEmpty(uExcel.sSheet))
            {
                uExcel.sSheet = "sheet";
            }
            //SavePath
            var sSavePath = uExcel.sSavePath;
            if (string.IsNullOrEmpty(uExcel.sSavePath))
            {
                // The default file name is FileTmpSavePath plus a fixed prefix, today's date as
                // eight digits and ExcelExt. Two exports on one day without a save path therefore
                // target the same file, and the later one replaces the earlier.
                sSavePath = ExcelPath.FileTmpSavePath + "Gongwen-Excel" + UsKDateTools.Now().ToString("yyyyMMdd") + ExcelExt;
                uExcel.sSavePath = sSavePath;
            }
            // The path is mapped only after it is stored, so uExcel.sSavePath keeps the unmapped
            // form while the local variable holds the mapped one used for writing.
            sSavePath = UsMapPath.UsPath(sSavePath);
            //显示名字
            if (string.IsNullOrEmpty(uExcel.sShowName))
            {
                uExcel.sShowName = KRF_Tools.BrateBex_Spreadsheet + UsKDateTools.Now().ToString("yyyyMMdd") + ExcelExt;
            }
            #endregion
            #region 检查目录是否存在
            var sDirectory = System.IO.Path.GetDirectoryName(sSavePath);
            if (!Directory.Exists(sDirectory))
            {
                // CreateDirectory also creates any missing parent directories, so a deep temporary
                // path works on first use.
                Directory.CreateDirectory(sDirectory);
            }
            #endregion

            #region  摸版的创建
            IWorkbook workbook = null;
            ISheet sheet = null;

            var isTemplateFile = false;//是否用子模板
            // The template path is sSelfFilePath with ExcelExt appended, so callers give it
            // without an extension.
            var sFileString = UsMapPath.UsPath(uExcel.sSelfFilePath + ExcelExt);
            ICellStyle CellStyleValue = null;
            IFont fontCellStyleValue = null;

            ICellStyle CellStyleValueDouble = null;
            IFont fontCellStyleValueDouble = null;
            ICellStyle CellStyleValueDouble_2 = null;

            ICellStyle CellStyleRowHeadTitle = null;
            ICellStyle CellStyleTitle = null;
            IFont fontCellStyleTitle = null;

            ICellStyle CellStyleTitleChild = null;
            IFont fontCellStyleTitleChild = null;

            // With a template, the workbook is loaded from it and the sheet named by sSheet must
            // already exist there. GetSheet returns null for an unknown name, and the first use of
            // sheet would then throw. The output is written to sSavePath.
            if (File.Exists(sFileString))
            {
                var fs = new FileStream(sFileString, FileMode.Open, FileAccess.ReadWrite);
                workbook = new XSSFWorkbook(fs, false);
                sheet = workbook.GetSheet(uExcel.sSheet);
                isTemplateFile = true;
            }
            else
            {
                workbook = new XSSFWorkbook();
                sheet = workbook.CreateSheet(uExcel.sSheet);
            }
            //单元格样式1
            CellStyleValue = workbook.CreateCellStyle();
            CellStyleValue.Alignment = HorizontalAlignment.Center;
            CellStyleValue.VerticalAlignment = VerticalAlignment.Center;
            CellStyleValue.BorderBottom = BorderStyle.Thin;
            CellStyleValue.BorderLeft = BorderStyle.Thin;
            CellStyleValue.BorderRight = BorderStyle.Thin;
            CellStyleValue.BorderTop = BorderStyle.Thin;
            CellStyleValue.WrapText = true;
            fontCellStyleValue = workbook.CreateFont();
            fontCellStyleValue.FontHeightInPoints = 11;
            fontCellStyleValue.FontName = KRF_Tools.BrateBex_SimSun;
            CellStyleValue.SetFont(fontCellStyleValue);
            //单元格样式1
            CellStyleValueDouble = workbook.CreateCellStyle();
            CellStyleValueDouble.Alignment = HorizontalAlignment.Center;
            CellStyleValueDouble.VerticalAlignment = VerticalAlignment.Center;
            CellStyleValueDouble.BorderBottom = BorderStyle.Thin;
            CellStyleValueDouble.BorderLeft = BorderStyle.Thin;
            CellStyleValueDouble.BorderRight = BorderStyle.Thin;
            CellStyleValueDouble.BorderTop = BorderStyle.Thin;
            CellStyleValueDouble.WrapText = true;
            fontCellStyleValueDouble = workbook.CreateFont();
            fontCellStyleValueDouble.FontHeightInPoints = 11;
            fontCellStyleValueDouble.FontName = KRF_Tools.BrateBex_SimSun;
            CellStyleValueDouble.SetFont(fontCellStyleValueDouble);
            CellStyleValueDouble_2 = workbook.CreateCellStyle();
            // The number format is looked up among the built-in formats by the text in
            // KRF_Tools.Us_Sheet_Value_FormAt_1, so that text must match a built-in format
            // exactly.
            CellStyleValueDouble.DataFormat = HSSFDataFormat.GetBuiltinFormat(KRF_Tools.Us_Sheet_Value_FormAt_1);
            //标题样式
            CellStyleRowHeadTitle = workbook.CreateCellStyle();
            CellStyleRowHeadTitle.Alignment = HorizontalAlignment.Center;
            CellStyleRowHeadTitle.VerticalAlignment = VerticalAlignment.Center;
            CellStyleRowHeadTitle.BorderBottom = BorderStyle.Thin;
            CellStyleRowHeadTitle.BorderLeft = BorderStyle.Thin;
            CellStyleRowHeadTitle.BorderRight = BorderStyle.Thin;
            CellStyleRowHeadTitle.BorderTop = BorderStyle.Thin;
            CellStyleRowHeadTitle.WrapText = true;
            IFont fontCellStyleValue1 = workbook.CreateFont();
            fontCellStyleValue1.FontHeightInPoints = 11;
            fontCellStyleValue1.Color = HSSFColor.Black.Index;
            fontCellStyleValue1.FontName = KRF_Tools.BrateBex_SimSun;
            fontCellStyleValue1.IsBold = true;
            CellStyleRowHeadTitle.SetFont(fontCellStyleValue1);
            //样式3_标题
            CellStyleTitle = workbook.CreateCellStyle();
            CellStyleTitle.Alignment = HorizontalAlignment.Center;
            CellStyleTitle.VerticalAlignment = VerticalAlignment.Center;
            CellStyleTitle.BorderBottom = BorderStyle.None;
            CellStyleTitle.BorderLeft = BorderStyle.None;
            CellStyleTitle.BorderRight = BorderStyle.None;
            CellStyleTitle.BorderTop = BorderStyle.None;
            CellStyleTitle.WrapText = true;
            fontCellStyleTitle = workbook.CreateFont();
            fontCellStyleTitle.FontHeightInPoints = 20;
            fontCellStyleTitle.FontName = KRF_Tools.BrateBex_SimSun;
            CellStyleTitle.SetFont(fontCellStyleTitle);
            //样式4_标题
            CellStyleTitleChild = workbook.CreateCellStyle();
            CellStyleTitleChild.Alignment = HorizontalAlignment.Left;
            CellStyleTitleChild.VerticalAlignment = VerticalAlignment.Center;
            CellStyleTitleChild.BorderBottom = BorderStyle.None;
            CellStyleTitleChild.BorderLeft = BorderStyle.None;
            CellStyleTitleChild.BorderRight = BorderStyle.None;
            CellStyleTitleChild.BorderTop = BorderStyle.None;
            CellStyleTitleChild.WrapText = true;
            fontCellStyleTitleChild = workbook.CreateFont();
            fontCellStyleTitleChild.FontHeightInPoints = 11;
            fontCellStyleTitleChild.FontName = KRF_Tools.BrateBex_SimSun;
            CellStyleTitleChild.SetFont(fontCellStyleTitleChild);

            // Landscape is applied even when a template is used. The margins, copies, paper size
            // and fit settings that follow are applied only to new workbooks, so a template keeps
            // its own print setup.
            sheet.PrintSetup.Landscape = uExcel.Landscape;
            if (isTemplateFile == false)
            {
                //页面边距
                sheet.SetMargin(MarginType.RightMargin, 0.5);
                sheet.SetMargin(MarginType.TopMargin, 0.6);
                sheet.SetMargin(MarginType.LeftMargin, 0.4);
                sheet.SetMargin(MarginType.BottomMargin, 0.3);
                sheet.PrintSetup.Copies = 3; //份数 //必要
                sheet.PrintSetup.Landscape = uExcel.Landscape;//设置打印方向  
                sheet.PrintSetup.PaperSize = (short)PaperSize.A4; //打印A4纸  //默认纸张边框
                // With FitToPage on, printing scales the sheet to fit at most FitWidth pages
                // across and FitHeight pages down, here 3 across and 2 down.
                sheet.FitToPage = true; //设置自动调整打印参数（与下面两个函数一起使用才有作用）
                sheet.PrintSetup.FitHeight = 2; //2页高  //调整纸张宽高
                sheet.PrintSetup.FitWidth = 3; //3页宽  //调整纸张宽高

            }
            #endregion
            // The merge width for the title rows comes from the header key list, not from the
            // DataTable. An empty key still splits into one element, so iColumnCount is 1 and
            // UsExcelSetCellMerge then skips the merge.
            var iColumnCount = (uExcel.sExcelTitleKey.Split(',')).Length;
            #region 标题
            if (!string.IsNullOrEmpty(uExcel.sTitle))
            {
                iRowStart++;
                sheet.CreateRow(iRowStart);
                sheet.GetRow(iRowStart).Height = ExcelPath.ExcelHeightTitle;
                sheet.GetRow(iRowStart).CreateCell(0).SetCellValue(uExcel.sTitle);
                sheet.GetRow(iRowStart).GetCell(0).CellStyle = CellStyleTitle;

                UsExcelSetCellMerge(sheet, iRowStart, iRowStart, 0, iColumnCount - 1);
            }
            #endregion
            #region 表头小标题
            if (!string.IsNullOrEmpty(uExcel.sTitleSub))
            {
                iRowStart++;
                sheet.CreateRow(iRowStart);
                sheet.GetRow(iRowStart).Height = ExcelPath.ExcelHeightTitleChild;
                sheet.GetRow(iRowStart).CreateCell(0).SetCellValue(uExcel.sTitleSub);
                sheet.GetRow(iRowStart).GetCell(0).CellStyle = CellStyleTitleChild;
                UsExcelSetCellMerge(sheet, iRowStart, iRowStart, 0, iColumnCount - 1);//合并到四行标题
            }
            #endregion


            #region 长度准备
            string[] ArraySize = null;
            if (!string.IsNullOrEmpty(uExcel.sExcelWidthKey))
            {
                ArraySize = uExcel.sExcelWidthKey.Split(',');
            }
            else
            {
                ArraySize = (ExcelPath.ExcelCellWidthDefaultKey).Split(',');
            }
            #endregion

            #region 标签页 标题
            //标题set
            if (uExcel.sExcelTitleKey != "")
            {
                var aColumn = uExcel.sExcelTitleKey.Split(',');
                iRowStart++;
                sheet.CreateRow(iRowStart);
                // Row height is set in twentieths of a point, so 560 gives rows 28 points tall;
                // data rows use the same value.
                sheet.GetRow(iRowStart).Height = 560;
                for (var i = 0; i < aColumn.Length; i++)
                {
                    var sItem = aColumn[i];

                    sheet.GetRow(iRowStart).CreateCell(i).SetCellValue(sItem);
                    if (!string.IsNullOrEmpty(uExcel.sExcelWidthKey))
                    {
                        // Column widths are in 1/256 of a character, so a width entry of 12 gives
                        // 3072. sExcelWidthKey must have at least as many entries as the header
                        // list, or ArraySize[i] throws. An entry that does not parse becomes width
                        // 0 through ExtExcelToInt.
                        sheet.SetColumnWidth(i, ExtExcelToInt(ArraySize[i]) * 256);
                    }
                    else
                    {
                        // This narrow width is provisional. Without a width key, UsAutoWidth
                        // resizes the columns after the data rows are written.
                        sheet.SetColumnWidth(i, 4 * 256);
                    }
                    sheet.GetRow(iRowStart).GetCell(i).CellStyle = CellStyleRowHeadTitle;
                }
            }
            #endregion
            #region 标签页 数据
            var col = dt.Columns.Count;
            // The entries of sExcelValueKey name DataTable columns in output order, so columns can
            // be picked and reordered independently of the table. An empty entry leaves that cell
            // as empty text. A name the table lacks makes the row indexer throw.
            if (uExcel.sExcelValueKey != "")//使用KEY转数据
            {
                var aCell = uExcel.sExcelValueKey.Split(',');
                for (var i = 0; i < dt.Rows.Count; i++)
                {
                    iRowStart++;
                    sheet.CreateRow(iRowStart);
                    sheet.GetRow(iRowStart).Height = 560;
                    for (var j = 0; j < aCell.Length; j++)
                    {
                        var itemText = "";
                        var sFieldKey = "";

                        sFieldKey = aCell[j];
                        if (!string.IsNullOrEmpty(sFieldKey))
                        {
                            // DBNull values give empty text through ToString(), which classifies
                            // as text and writes an empty string cell.
                            itemText = dt.Rows[i][aCell[j]].ToString();
                        }

                        string dbType;
                        // bExcelColumnIsAllString writes every value as text. A code such as 007
                        // would otherwise become Int if its characters pass the integer test, and
                        // int.TryParse would then store it as 7.
                        if (uExcel.bExcelColumnIsAllString)
                            dbType = UsExcel_Column_Type.Column_Is_Str.ToString();
                        else
                            dbType = UsExcelColumnType(itemText);

                        if (dbType == UsExcel_Column_Type.Column_Is_Int.ToString())
                        {
                            // The Int text is parsed again with int.TryParse, and text that fails
                            // becomes 0. The integer is stored in the cell as a numeric value.
                            sheet.GetRow(iRowStart).CreateCell(j).SetCellValue(ExtExcelToInt(itemText));
                            sheet.GetRow(iRowStart).GetCell(j).CellStyle = CellStyleValue;
                        }
                        else if (dbType == UsExcel_Column_Type.Column_Is_Double.ToString())
                        {
                            var num = ExtExcelToDouble(itemText);
                            sheet.GetRow(iRowStart).CreateCell(j).SetCellValue(num);
                            sheet.GetRow(iRowStart).GetCell(j).CellStyle = CellStyleValueDouble;
                        }
                        else
                        {
                            sheet.GetRow(iRowStart).CreateCell(j).SetCellValue(itemText);
                            sheet.GetRow(iRowStart).GetCell(j).CellStyle = CellStyleValue;
                        }
                    }
                }
            }
            else//未使用KEY转数据
            {
                // Without a value key, every DataTable column is written in table order. The
                // header row comes from sExcelTitleKey and is not matched to these columns, so the
                // caller keeps the two in the same order.
                for (var i = 0; i < dt.Rows.Count; i++)
                {
                    iRowStart++;
                    sheet.CreateRow(iRowStart);
                    sheet.GetRow(iRowStart).Height = 560;
                    for (var j = 0; j < dt.Columns.Count; j++)
                    {

                        var itemText = dt.Rows[i][j].ToString();
                        string serverType;
                        if (uExcel.bExcelColumnIsAllString)
                            serverType = UsExcel_Column_Type.Column_Is_Str.ToString();
                        else
                            serverType = UsExcelColumnType(itemText);
                        if (serverType == UsExcel_Column_Type.Column_Is_Int.ToString())
                        {
                            sheet.GetRow(iRowStart).CreateCell(j).SetCellValue(ExtExcelToInt(itemText));
                            sheet.GetRow(iRowStart).GetCell(j).CellStyle = CellStyleValue;
                        }
                        else if (serverType == UsExcel_Column_Type.Column_Is_Double.ToString())
                        {
                            var num = ExtExcelToDouble(itemText);
                            sheet.GetRow(iRowStart).CreateCell(j).SetCellValue(num);
                            sheet.GetRow(iRowStart).GetCell(j).CellStyle = CellStyleValueDouble;
                        }
                        else
                        {
                            sheet.GetRow(iRowStart).CreateCell(j).SetCellValue(itemText);
                            sheet.GetRow(iRowStart).GetCell(j).CellStyle = CellStyleValue;
                        }
                    }
                }
            }
            #endregion



            #region 列宽判断设置
            // Automatic widths are applied only when no width key was given, so explicit widths
            // from sExcelWidthKey are never overridden.
            if (string.IsNullOrEmpty(uExcel.sExcelWidthKey))
            {
                UsAutoWidth(sheet, col);//自动列宽
            }

            #endregion
            #region 保存
            // ForceFormulaRecalculation asks Excel to recalculate all formulas when the file is
            // opened, which matters for template formulas that refer to the newly written cells.
            sheet.ForceFormulaRecalculation = true;
            // File.Create overwrites an existing file at the save path.
            var file = File.Create(sSavePath);
            workbook.Write(file);
            file.Close();
            #endregion
            #region 用户输出
            // UsExcelCenter reads the saved file back and rewrites it, so the stream must be
            // closed first and the file on disk must be complete. Sending to the client comes
            // after that rewrite, so the download already includes the centring.
            UsExcelCenter(sSavePath);//excel调整
            if (uExcel.bExcelToClient)
            {
                UsExportExcelOut(sSavePath, uExcel.sShowName);
            }
            #endregion

            return iError;
        }
        /// <summary>
        /// 自动宽度
        /// </summary>
        /// <param name="ffSheet"></param>
        /// <param name="iWidth"></param>
        public void UsAutoWidth(ISheet ffSheet, int iWidth)
        {
            for (var i = 0; i <= iWidth; ++i)
            {
                var sizeToBe = (int)(ffSheet.GetColumnWidth(i) / 256d);
                // Row 0 is skipped, and so is any missing row from 1 to LastRowNum.
                for (var rw = 1; rw <= ffSheet.LastRowNum; ++rw)
                {
                    var row = ffSheet.GetRow(rw);
                    var cell = row?.GetCell(i);
                    if (cell != null)
                    {
                        var value = cell.ToString();
                        var length = System.Text.Encoding.UTF8.GetBytes(value).Length;
                        if (sizeToBe < length + 1)
                        {
                            sizeToBe = length + 1;
                        }
                    }
                }

                if (sizeToBe > 30)
                {
                    sizeToBe = 30;
                }
                if (sizeToBe < 10)
                {
                    sizeToBe = 10;
                }
                ffSheet.SetColumnWidth(i, sizeToBe * 256); //Set the actual column width
            }
        }


        /// <summary>
        /// 数据转换为Excel
        /// </summary>
        /// <param name="dt"></param>
        public int UsExcelDataTable(DataTable dt, string sExcelTitleKey, string sExcelValueKey, string sExcelWidthKey, string sExcelTypeKey)
        {
            var uExcel = new UsExcelSet();
            uExcel.dt = dt;
            uExcel.sExcelTitleKey = sExcelTitleKey;
            uExcel.sExcelValueKey = sExcelValueKey;
            uExcel.sExcelWidthKey = sExcelWidthKey;
            uExcel.sExcelTypeKey = sExcelTypeKey;
            return UsExcelDataTable(ref uExcel);
        }
        /// <summary>
        /// 数据转换为Excel
        /// </summary>
        /// <param name="dt"></param>
        public int UsExcelDataTable(DataTable dt, string sExcelTitleKey, string sExcelValueKey)
        {
            // Passes empty width and type keys, so column widths come from UsAutoWidth.
            return UsExcelDataTable(dt, sExcelTitleKey, sExcelValueKey, "", "");
        }
        /// <summary>
        /// 导出
        /// </summary>
        /// <param name="dt"></param>
        public int UsExcelDataTable(DataTable dt)
        {
            // With empty title and value keys, no header row is written and the title merges span
            // one column. Every DataTable column is written in table order, and widths come from
            // UsAutoWidth.
            return UsExcelDataTable(dt, "", "");
        }

        /// <summary>
        /// Excel调整(居中)
        /// </summary>
        /// <param name="sPath"></param>
        public void UsExcelCenter(string sPath)
        {
            IWorkbook workbook;
            using (var fs = new FileStream(sPath, FileMode.Open, FileAccess.Read))
            {
                workbook = WorkbookFactory.Create(fs);
            }
            // 每个工作表打印时水平居中
            for (var i = 0; i < workbook.NumberOfSheets; i++)
            {
                workbook.GetSheetAt(i).HorizontallyCenter = true;
            }
            using (var fs = File.Create(sPath))
            {
                workbook.Write(fs);
            }
        }

        /// <summary>
        /// 转换为PDF
        /// </summary>
        /// <param name="sPath"></param>
        /// <param name="sDesPath">物理路径</param>
        /// <returns></returns>
        public int UsExcelToPdf(string sPath, ref string sDesPath)
        {
            var iError = 0;
            return iError;
        }

        /// <summary>
        /// EXCEL导出数据(DataTable操作)2016
        /// </summary>
        /// <param name="uExcel"></param>
        public int UsExcelDataTable2016(ref UsExcelSet uExcel)
        {
            var iError = 0;
            var dt = uExcel.dt;
            int iRowStart = -1;
            #region 赋值
            //SHEET
            if (string.IsNullOrEmpty(uExcel.sSheet))
            {
                uExcel.sSheet = "sheet";
            }
            //SavePath
            var sSavePath = uExcel.sSavePath;
            if (string.IsNullOrEmpty(uExcel.sSavePath))
            {
                // This uses the same default name rule as UsExcelDataTable, so both exports write
                // to the same default file on a given day.
                sSavePath = ExcelPath.FileTmpSavePath + "Gongwen-Excel" + UsKDateTools.Now().ToString("yyyyMMdd") + ExcelExt;

                uExcel.sSavePath = sSavePath;
            }
            sSavePath = UsMapPath.UsPath(sSavePath);
            //显示名字
            if (string.IsNullOrEmpty(uExcel.sShowName))
            {
                uExcel.sShowName = KRF_Tools.BrateBex_Spreadsheet + UsKDateTools.Now().ToString("yyyyMMdd") + ExcelExt;
            }
            #endregion
            #region 生成文件地址
            string sDirectory = System.IO.Path.GetDirectoryName(sSavePath);
            if (!Directory.Exists(sDirectory))
            {
                Directory.CreateDirectory(sDirectory);
            }
            #endregion

            #region  摸版的创建
            IWorkbook workbook = null;
            ISheet sheet = null;
            var isTemplateFile = false;//是否用子模板
            var sFileString = UsMapPath.UsPath(uExcel.sSelfFilePath + ExcelExt);
            ICellStyle CellStyleValue = null;
            IFont fontCellStyleValue = null;

            ICellStyle CellStyleValueDouble = null;
            IFont fontCellStyleValueDouble = null;
            ICellStyle CellStyleValueDouble_2 = null;

            ICellStyle CellStyleRowHeadTitle = null;
            ICellStyle CellStyleTitle = null;
            IFont fontCellStyleTitle = null;

            ICellStyle CellStyleTitleChild = null;
            IFont fontCellStyleTitleChild = null;

            // The template handling is unchanged: the named sheet must exist in the template, and
            // the output still goes to sSavePath.
            if (File.Exists(sFileString))
            {
                var fs = new FileStream(sFileString, FileMode.Open, FileAccess.ReadWrite);
                workbook = new XSSFWorkbook(fs, false);
                sheet = workbook.GetSheet(uExcel.sSheet);
                isTemplateFile = true;
            }
            else
            {
                workbook = new XSSFWorkbook();
                sheet = workbook.CreateSheet(uExcel.sSheet);
            }
            //单元格样式1
            CellStyleValue = workbook.CreateCellStyle();
            CellStyleValue.Alignment = HorizontalAlignment.Center;
            CellStyleValue.VerticalAlignment = VerticalAlignment.Center;
            CellStyleValue.BorderBottom = BorderStyle.Thin;
            CellStyleValue.BorderLeft = BorderStyle.Thin;
            CellStyleValue.BorderRight = BorderStyle.Thin;
            CellStyleValue.BorderTop = BorderStyle.Thin;
            CellStyleValue.WrapText = true;
            fontCellStyleValue = workbook.CreateFont();
            fontCellStyleValue.FontHeightInPoints = 11;
            fontCellStyleValue.FontName = KRF_Tools.BrateBex_SimSun;
            CellStyleValue.SetFont(fontCellStyleValue);
            //单元格样式1
            CellStyleValueDouble = workbook.CreateCellStyle();
            CellStyleValueDouble.Alignment = HorizontalAlignment.Center;
            CellStyleValueDouble.VerticalAlignment = VerticalAlignment.Center;
            CellStyleValueDouble.BorderBottom = BorderStyle.Thin;
            CellStyleValueDouble.BorderLeft = BorderStyle.Thin;
            CellStyleValueDouble.BorderRight = BorderStyle.Thin;
            CellStyleValueDouble.BorderTop = BorderStyle.Thin;
            CellStyleValueDouble.WrapText = true;
            fontCellStyleValueDouble = workbook.CreateFont();
            fontCellStyleValueDouble.FontHeightInPoints = 11;
            fontCellStyleValueDouble.FontName = KRF_Tools.BrateBex_SimSun;
            CellStyleValueDouble.SetFont(fontCellStyleValueDouble);
            CellStyleValueDouble_2 = workbook.CreateCellStyle();
            CellStyleValueDouble.DataFormat = HSSFDataFormat.GetBuiltinFormat(KRF_Tools.Us_Sheet_Value_FormAt_1);
            //标题样式
            CellStyleRowHeadTitle = workbook.CreateCellStyle();
            CellStyleRowHeadTitle.Alignment = HorizontalAlignment.Center;
            CellStyleRowHeadTitle.VerticalAlignment = VerticalAlignment.Center;
            CellStyleRowHeadTitle.BorderBottom = BorderStyle.Thin;
            CellStyleRowHeadTitle.BorderLeft = BorderStyle.Thin;
            CellStyleRowHeadTitle.BorderRight = BorderStyle.Thin;
            CellStyleRowHeadTitle.BorderTop = BorderStyle.Thin;
            CellStyleRowHeadTitle.WrapText = true;
            IFont fontCellStyleValue1 = workbook.CreateFont();
            fontCellStyleValue1.FontHeightInPoints = 11;
            fontCellStyleValue1.Color = HSSFColor.Black.Index;
            fontCellStyleValue1.FontName = KRF_Tools.BrateBex_SimSun;
            fontCellStyleValue1.IsBold = true;
            CellStyleRowHeadTitle.SetFont(fontCellStyleValue1);
            //样式3_标题
            CellStyleTitle = workbook.CreateCellStyle();
            CellStyleTitle.Alignment = HorizontalAlignment.Center;
            CellStyleTitle.VerticalAlignment = VerticalAlignment.Center;
            CellStyleTitle.BorderBottom = BorderStyle.None;
            CellStyleTitle.BorderLeft = BorderStyle.None;
            CellStyleTitle.BorderRight = BorderStyle.None;
            CellStyleTitle.BorderTop = BorderStyle.None;
            CellStyleTitle.WrapText = true;
            fontCellStyleTitle = workbook.CreateFont();
            fontCellStyleTitle.FontHeightInPoints = 20;
            fontCellStyleTitle.FontName = KRF_Tools.BrateBex_SimSun;
            CellStyleTitle.SetFont(fontCellStyleTitle);
            //样式4_标题
            CellStyleTitleChild = workbook.CreateCellStyle();
            CellStyleTitleChild.Alignment = HorizontalAlignment.Left;
            CellStyleTitleChild.VerticalAlignment = VerticalAlignment.Center;
            CellStyleTitleChild.BorderBottom = BorderStyle.None;
            CellStyleTitleChild.BorderLeft = BorderStyle.None;
            CellStyleTitleChild.BorderRight = BorderStyle.None;
            CellStyleTitleChild.BorderTop = BorderStyle.None;
            CellStyleTitleChild.WrapText = true;
            fontCellStyleTitleChild = workbook.CreateFont();
            fontCellStyleTitleChild.FontHeightInPoints = 11;
            fontCellStyleTitleChild.FontName = KRF_Tools.BrateBex_SimSun;
            CellStyleTitleChild.SetFont(fontCellStyleTitleChild);

            sheet.PrintSetup.Landscape = uExcel.Landscape;
            if (isTemplateFile == false)
            {
                //页面边距
                sheet.SetMargin(MarginType.LeftMargin, 0.3);
                sheet.SetMargin(MarginType.RightMargin, 0.3);
                sheet.SetMargin(MarginType.TopMargin, 0.6);
                sheet.SetMargin(MarginType.BottomMargin, 0.3);
                sheet.PrintSetup.Copies = 1; //份数 //必要
                sheet.PrintSetup.Landscape = uExcel.Landscape;//设置打印方向  
                sheet.PrintSetup.PaperSize = (short)PaperSize.A4; //打印A4纸  //默认纸张边框
                // With FitToPage off, the FitHeight and FitWidth values have no effect and the
                // sheet prints at Scale 100, its actual size.
                sheet.FitToPage = false; //设置自动调整打印参数（与下面两个函数一起使用才有作用）
                sheet.PrintSetup.FitHeight = 1; //页高  //调整纸张宽高(竖页)
                sheet.PrintSetup.FitWidth = 1; //页宽  //调整纸张宽高(竖页)
                sheet.PrintSetup.Scale = 100;
                sheet.HorizontallyCenter = true;//打印居中
                //打印标题函数，即，行固定
                if (uExcel.iReapterRow != 0)
                {
                    // RepeatingRows covers rows 0 to iReapterRow inclusive, so a value of 2
                    // repeats three rows at the top of every printed page. A title, a subtitle and
                    // the header occupy rows 0 to 2 when all three are present.
                    sheet.RepeatingRows = new CellRangeAddress(0, uExcel.iReapterRow, 0, int.MaxValue);
                }
            }
            #endregion
            var iColumnCount = (uExcel.sExcelTitleKey.Split(',')).Length;
            #region 标题
            if (!string.IsNullOrEmpty(uExcel.sTitle))
            {
                iRowStart++;
                sheet.CreateRow(iRowStart);
                sheet.GetRow(iRowStart).Height = ExcelPath.ExcelHeightTitle;
                sheet.GetRow(iRowStart).CreateCell(0).SetCellValue(uExcel.sTitle);
                sheet.GetRow(iRowStart).GetCell(0).CellStyle = CellStyleTitle;

                UsExcelSetCellMerge(sheet, iRowStart, iRowStart, 0, iColumnCount - 1);
            }
            #endregion
            #region 表头小标题
            if (!string.IsNullOrEmpty(uExcel.sTitleSub))
            {
                iRowStart++;
                sheet.CreateRow(iRowStart);
                sheet.GetRow(iRowStart).Height = ExcelPath.ExcelHeightTitleChild;
                sheet.GetRow(iRowStart).CreateCell(0).SetCellValue(uExcel.sTitleSub);
                sheet.GetRow(iRowStart).GetCell(0).CellStyle = CellStyleTitleChild;
                UsExcelSetCellMerge(sheet, iRowStart, iRowStart, 0, iColumnCount - 1);//合并到四行标题
            }
            #endregion

            #region 长度准备
            string[] ArraySize = null;
            if (!string.IsNullOrEmpty(uExcel.sExcelWidthKey))
            {
                ArraySize = uExcel.sExcelWidthKey.Split(',');
            }
            else
            {
                ArraySize = ExcelPath.ExcelCellWidthDefaultKey.Split(',');
            }
            #endregion
            #region 标签页 标题
            //标题set
            if (uExcel.sExcelTitleKey != "")
            {
                var aColumn = uExcel.sExcelTitleKey.Split(',');
                iRowStart++;
                sheet.CreateRow(iRowStart);
                sheet.GetRow(iRowStart).Height = 560;
                for (var i = 0; i < aColumn.Length; i++)
                {
                    var sItem = aColumn[i];

                    sheet.GetRow(iRowStart).CreateCell(i).SetCellValue(sItem);
                    if (!string.IsNullOrEmpty(uExcel.sExcelWidthKey))
                    {
                        sheet.SetColumnWidth(i, ExtExcelToInt(ArraySize[i]) * 256);
                    }
                    else
                    {
                        sheet.SetColumnWidth(i, 4 * 256);
                    }
                    sheet.GetRow(iRowStart).GetCell(i).CellStyle = CellStyleRowHeadTitle;
                }
            }
            #endregion
            #region 标签页 数据
            var col = dt.Columns.Count;
            if (uExcel.sExcelValueKey != "")//使用KEY转数据
            {

                // Holds the same list of DataTable column names that the other export calls aCell,
                // with the same rules for empty and unknown entries.
                var aColumn = uExcel.sExcelValueKey.Split(',');
                for (var i = 0; i < dt.Rows.Count; i++)
                {
                    iRowStart++;
                    sheet.CreateRow(iRowStart);
                    sheet.GetRow(iRowStart).Height = 560;
                    for (var j = 0; j < aColumn.Length; j++)
                    {
                        var itemText = "";
                        var sFieldKey = "";
                        sFieldKey = aColumn[j];
                        if (!string.IsNullOrEmpty(sFieldKey))
                        {
                            itemText = dt.Rows[i][aColumn[j]].ToString();
                        }

                        string dbType;
                        if (uExcel.bExcelColumnIsAllString)
                            dbType = UsExcel_Column_Type.Column_Is_Str.ToString();
                        else
                            dbType = UsExcelColumnType(itemText);

                        if (dbType == UsExcel_Column_Type.Column_Is_Int.ToString())
                        {
                            sheet.GetRow(iRowStart).CreateCell(j).SetCellValue(ExtExcelToInt(itemText));
                            sheet.GetRow(iRowStart).GetCell(j).CellStyle = CellStyleValue;
                        }
                        else if (dbType == UsExcel_Column_Type.Column_Is_Double.ToString())
                        {
                            var num = ExtExcelToDouble(itemText);
                            sheet.GetRow(iRowStart).CreateCell(j).SetCellValue(num);
                            sheet.GetRow(iRowStart).GetCell(j).CellStyle = CellStyleValueDouble;
                        }
                        else
                        {
                            sheet.GetRow(iRowStart).CreateCell(j).SetCellValue(itemText);
                            sheet.GetRow(iRowStart).GetCell(j).CellStyle = CellStyleValue;
                        }
                    }
                }
            }
            else//未使用KEY转数据
            {
                for (var i = 0; i < dt.Rows.Count; i++)
                {
                    iRowStart++;
                    sheet.CreateRow(iRowStart);
                    sheet.GetRow(iRowStart).Height = 560;
                    for (var j = 0; j < dt.Columns.Count; j++)
                    {

                        var itemText = dt.Rows[i][j].ToString();
                        string serverType;
                        if (uExcel.bExcelColumnIsAllString)
                            serverType = UsExcel_Column_Type.Column_Is_Str.ToString();
                        else
                            serverType = UsExcelColumnType(itemText);
                        if (serverType == UsExcel_Column_Type.Column_Is_Int.ToString())
                        {
                            sheet.GetRow(iRowStart).CreateCell(j).SetCellValue(ExtExcelToInt(itemText));
                            sheet.GetRow(iRowStart).GetCell(j).CellStyle = CellStyleValue;
                        }
                        else if (serverType == UsExcel_Column_Type.Column_Is_Double.ToString())
                        {
                            var num = ExtExcelToDouble(itemText);
                            sheet.GetRow(iRowStart).CreateCell(j).SetCellValue(num);
                            sheet.GetRow(iRowStart).GetCell(j).CellStyle = CellStyleValueDouble;
                        }
                        else
                        {
                            sheet.GetRow(iRowStart).CreateCell(j).SetCellValue(itemText);
                            sheet.GetRow(iRowStart).GetCell(j).CellStyle = CellStyleValue;
                        }
                    }
                }
            }
            #endregion



            #region 列宽判断设置
            if (string.IsNullOrEmpty(uExcel.sExcelWidthKey))
            {
                UsAutoWidth(sheet, col);//自动列宽
            }

            #endregion
            #region 保存
            sheet.ForceFormulaRecalculation = true;
            var file = File.Create(sSavePath);
            workbook.Write(file);
            file.Close();
            #endregion
            #region 用户输出
            // UsExcelCenter sets centring on every sheet again. For template sheets, which skip
            // the print setup above, this is where they get it.
            UsExcelCenter(sSavePath);//excel调整
            if (uExcel.bExcelToClient)
            {
                UsExportExcelOut(sSavePath, uExcel.sShowName);
            }
            #endregion

            return iError;
        }
        #endregion
        #region 插入图片,饼状图
        /// <summary>
        /// 插入饼状图
        /// </summary>
        /// <param name="sheet">工作表</param>
        /// <param name="workbook">Excel文档</param>
        /// <param name="picture_path">图片地址</param>
        /// <param name="row">行</param>
        /// <param name="col">列</param>
        public static void UsExcelAddPieChart(ISheet sheet, XSSFWorkbook workbook, string picture_path, int row, int col)
        {
            UsExcelAddPieChart(sheet, workbook, picture_path, row, col, row + 1, col + 1);
        }

        /// <summary>
        /// 插入饼状图
        /// </summary>
        /// <param name="sheet">工作表</param>
        /// <param name="workbook">Excel文档</param>
        /// <param name="picture_path">图片地址</param>
        /// <param name="row">起始行</param>
        /// <param name="col">起始列</param>
        /// <param name="row2">结束行</param>
        /// <param name="col2">结束列</param>
        public static void UsExcelAddPieChart(ISheet sheet, XSSFWorkbook workbook, string picture_path, int row, int col, int row2, int col2)
        {
            try
            {
                var bytes = UsK_ImagesTools.UsK_ReadImage_FromPath(picture_path);
                var picture_idx = workbook.AddPicture(bytes, PictureType.PNG);
                var patriarch = (XSSFDrawing)sheet.CreateDrawingPatriarch();
                var anchor = new XSSFClientAnchor(100, 100, 100, 50, col, row, col2, row2);

                patriarch.CreatePicture(anchor, picture_idx);

            }
            catch (Exception ex)
            {
                UsKLogTools.E("UsExcelAddPieChart异常", ex);
            }

        }

        /// <summary>
        /// 添加图片(字节流)
        /// </summary>
        /// <param name="sheet">工作表</param>
        /// <param name="workbook">Excel文档</param>
        /// <param name="bytes">图片</param>
        /// <param name="row">起始行</param>
        /// <param name="col">起始列</param>
        public static void UsExcelAddPieChart_V2(ISheet sheet, XSSFWorkbook workbook, Byte[] bytes, int row, int col)
        {
            UsExcelAddPieChart_V2(sheet, workbook, bytes, row, col, row + 1, col + 1);
        }

        /// <summary>
        /// 添加图片(字节流)
        /// </summary>
        /// <param name="sheet">工作表</param>
        /// <param name="workbook">Excel文档</param>
        /// <param name="bytes">图片</param>
        /// <param name="row">起始行</param>
        /// <param name="col">起始列</param>
        /// <param name="row2">结束行</param>
        /// <param name="col2">结束列</param>
        public static void UsExcelAddPieChart_V2(ISheet sheet, XSSFWorkbook workbook, Byte[] bytes, int row, int col, int row2, int col2)
        {
            try
            {
                var picture_idx = workbook.AddPicture(bytes, PictureType.PNG);
                var patriarch = (XSSFDrawing)sheet.CreateDrawingPatriarch();
                var anchor = new XSSFClientAnchor(100, 100, 100, 50, col, row, col2, row2);
                patriarch.CreatePicture(anchor, picture_idx);
            }
            catch (Exception ex)
            {
                UsKLogTools.E("UsExcelAddPieChart异常", ex);
            }

        }
        #endregion
        #region 插入直线

        /// <summary>
        /// 插入直线
        /// </summary>
        /// <param name="sheet1"></param>
        /// <param name="col1"></param>
        /// <param name="row1"></param>
        /// <param name="col2"></param>
        /// <param name="row2"></param>
        public static void UsExcelAddLine(ISheet sheet1, int col1, int row1, int col2, int row2)
        {
            var patriarch = (XSSFDrawing)sheet1.CreateDrawingPatriarch();
            var anchor = new XSSFClientAnchor(0, 0, 0, 0, col1, row1, col2, row2);
            var xssfSimpleShape = patriarch.CreateSimpleShape(anchor);
            xssfSimpleShape.ShapeType = (int)NPOI.SS.UserModel.ShapeTypes.Line;
            xssfSimpleShape.LineStyle = NPOI.SS.UserModel.LineStyle.Solid;
            xssfSimpleShape.LineWidth = 1.0;
            xssfSimpleShape.SetLineStyleColor(0, 0, 0);
        }
        /// <summary>
        /// 单元格是否存在
        /// </summary>
        /// <param name="sheet"></param>
        /// <param name="iRow"></param>
        /// <param name="iCell"></param>
        /// <returns></returns>
        public static bool UsExcelCellIsHave(ISheet sheet, int iRow, int iCell)
        {
            // Returns true only when both the row and the cell exist. A missing row returns false
            // before its cells are looked at.
            var isHave = true;
            if (sheet.GetRow(iRow) == null)
            {
                isHave = false;
                return isHave;
            }
            if (sheet.GetRow(iRow).GetCell(iCell) == null)
            {
                isHave = false;
            }
            return isHave;
        }
        #endregion
        /// <summary>
        /// 打印样式
        /// </summary>
        /// <param name="XSSFWorkbook"></param>
        /// <param name="entity"></param>
        public void ExtExcelPrintStyle(ref IWorkbook XSSFWorkbook, out ExcelConfig_OneStyle CellStyleTitle, out ExcelConfig_OneStyle CellStyleTitleChild,
            out ExcelConfig_OneStyle CellStyleRowTitle, out ExcelConfig_OneStyle CellStyleRowLine, out ExcelConfig_OneStyle CellStyleFoot,
            TB_ExtExcelPrintStyle entity)
        {
            //Style 主标题
            var CellStyleTitle_temp = ExtExcelSytleOne(ref XSSFWorkbook, new ExcelConfig_Style
            {
                fontname = KRF_Tools.BrateBex_SimHei,
                fontsize = 16,
                fontishcenter = false,
                isBorder = false,
            });
            //CL标题
            var rtJson = UsJSONTools.DeserializeJsonToObject<ExcelstyleJson>(entity.sCellStyleRowTitle);
            // isbold and isborder match only the exact lowercase text true, so True or 1 count as
            // false. fontsize and cellheight are cast to short unchecked, so values above 32767
            // wrap around.
            var CellStyleRowTitle_temp = ExtExcelSytleOne(ref XSSFWorkbook, new ExcelConfig_Style
            {
                fontname = rtJson.fontname,
                fontsize = (short)rtJson.fontsize,
                fontbold = rtJson.isbold == "true",
                Height = (short)rtJson.cellheight,
                isBorder = rtJson.isborder == "true",
                halignment = rtJson.halignment
            });
            //CL内容行(其实除开header外都算)
            rtJson = UsJSONTools.DeserializeJsonToObject<ExcelstyleJson>(entity.sCellStyleRowLine);
            var CellStyleRowLine_temp = ExtExcelSytleOne(ref XSSFWorkbook, new ExcelConfig_Style
            {
                fontname = rtJson.fontname,
                fontsize = (short)rtJson.fontsize,
                fontbold = rtJson.isbold == "true",
                Height = (short)rtJson.cellheight,
                isBorder = rtJson.isborder == "true",
                halignment = rtJson.halignment
            });
            //CL状态bar
            rtJson = UsJSONTools.DeserializeJsonToObject<ExcelstyleJson>(entity.sCellStyleFoot);
            var CellStyleFoot_temp = ExtExcelSytleOne(ref XSSFWorkbook, new ExcelConfig_Style
            {
                fontname = rtJson.fontname,
                fontsize = (short)rtJson.fontsize,
                fontbold = rtJson.isbold == "true",
                Height = (short)rtJson.cellheight,
                isBorder = rtJson.isborder == "true",
                halignment = rtJson.halignment
            });

            // 标题
            rtJson = UsJSONTools.DeserializeJsonToObject<ExcelstyleJson>(entity.sCellStyleTitle);
            var CellStyleTitle_temp2 = ExtExcelSytleOne(ref XSSFWorkbook, new ExcelConfig_Style
            {
                fontname = rtJson.fontname,
                fontsize = (short)rtJson.fontsize,
                fontbold = rtJson.isbold == "true",
                Height = (short)rtJson.cellheight,
                isBorder = rtJson.isborder == "true",
                halignment = rtJson.halignment

            });
            // 子标题
            rtJson = UsJSONTools.DeserializeJsonToObject<ExcelstyleJson>(entity.sCellStyleTitleChild);
            var CellStyleTitleChild_temp2 = ExtExcelSytleOne(ref XSSFWorkbook, new ExcelConfig_Style
            {
                fontname = rtJson.fontname,
                fontsize = (short)rtJson.fontsize,
                fontbold = rtJson.isbold == "true",
                Height = (short)rtJson.cellheight,
                isBorder = rtJson.isborder == "true",
                halignment = rtJson.halignment
            });
            CellStyleTitle = CellStyleTitle_temp2;
            CellStyleTitleChild = CellStyleTitleChild_temp2;
            CellStyleRowTitle = CellStyleRowTitle_temp;
            CellStyleRowLine = CellStyleRowLine_temp;
            CellStyleFoot = CellStyleFoot_temp;
        }
        /// <summary>
        /// 一种单元格样式
        /// </summary>
        /// <param name="XSSFWorkbook"></param>
        /// <param name="style"></param>
        public ExcelConfig_OneStyle ExtExcelSytleOne(ref IWorkbook XSSFWorkbook, ExcelConfig_Style style)
        {
            var s1Cell = XSSFWorkbook.CreateCellStyle();
            s1Cell.Alignment = HorizontalAlignment.Center;
            s1Cell.VerticalAlignment = VerticalAlignment.Center;
            if (style.halignment == 1)
            {
                s1Cell.Alignment = HorizontalAlignment.Left;
            }
            if (style.halignment == 3)
            {
                s1Cell.Alignment = HorizontalAlignment.Right;
            }
            s1Cell.BorderBottom = BorderStyle.None;
            s1Cell.BorderLeft = BorderStyle.None;
            s1Cell.BorderRight = BorderStyle.None;
            s1Cell.BorderTop = BorderStyle.None;
            if (style.isBorder == true)
            {
                s1Cell.BorderBottom = BorderStyle.Thin;
                s1Cell.BorderLeft = BorderStyle.Thin;
                s1Cell.BorderRight = BorderStyle.Thin;
                s1Cell.BorderTop = BorderStyle.Thin;
            }
            s1Cell.WrapText = true;
            var f1Cell = XSSFWorkbook.CreateFont();
            f1Cell.FontHeightInPoints = style.fontsize;//设置字体大小
            f1Cell.FontName = style.fontname;//设置字体
            f1Cell.IsBold = style.fontbold;//设置为粗体
            s1Cell.SetFont(f1Cell);
            var ests_temp = new ExcelConfig_OneStyle();
            ests_temp.CellStyle = s1Cell;
            ests_temp.Height = style.Height;
            return ests_temp;
        }

        /// <summary>
        /// 背景色样式
        /// </summary>
        /// <param name="XSSFWorkbook"></param>
        /// <param name="CellStyleRowLine"></param>
        /// <returns></returns>
        public ICellStyle ExtExcelStyleBGColor(ref IWorkbook XSSFWorkbook, ref ExcelConfig_OneStyle CellStyleRowLine)
        {
            // Clones the row-line style into a new style and adds a solid 25% grey fill, leaving
            // the source style and its cells unchanged.
            var cellStyle = XSSFWorkbook.CreateCellStyle();//作品样式
            cellStyle.CloneStyleFrom(CellStyleRowLine.CellStyle);
            cellStyle.FillForegroundColor = NPOI.HSSF.Util.HSSFColor.Grey25Percent.Index;
            cellStyle.FillPattern = NPOI.SS.UserModel.FillPattern.SolidForeground;
            return cellStyle;
        }

        /// <summary>
        /// 样式Copy
        /// </summary>
        /// <param name="XSSFWorkbook"></param>
        /// <param name="CellStyle"></param>
        /// <returns></returns>
        public ICellStyle ExtExcelStyleCopy(ref IWorkbook XSSFWorkbook, ref ICellStyle CellStyle)
        {
            // Returns an independent clone, so changes made to the copy do not reach cells that
            // use the original style.
            var cellstyle = XSSFWorkbook.CreateCellStyle();
            cellstyle.CloneStyleFrom(CellStyle);
            return cellstyle;
        }
        /// <summary>
        /// Style:竖排文字
        /// </summary>
        /// <param name="XSSFWorkbook"></param>
        /// <param name="CellStyleRowLine"></param>
        /// <returns></returns>
        public ICellStyle ExtExcelStyleFontVertical(ref IWorkbook XSSFWorkbook, ref ExcelConfig_OneStyle CellStyleRowLine)
        {
            // Clones the row-line style and sets a text rotation of -90 on the clone, leaving the
            // source style unchanged.
            var cellstyle = XSSFWorkbook.CreateCellStyle();
            cellstyle.CloneStyleFrom(CellStyleRowLine.CellStyle);
            cellstyle.Rotation = -90;
            return cellstyle;
        }


        /// <summary>
        /// 字符串转Double
        /// </summary>
        /// <param name="sValue"></param>
        /// <returns></returns>
        public double ExtExcelToDouble(string sValue)
        {
            // double.TryParse reads the text with the current culture's number format. Any text it
            // rejects yields 0, which the export then stores as a real 0 in the cell.
            var num = 0D;
            if (!double.TryParse(sValue, out num))
            {
                num = .0D;
            }
            return num;
        }
        /// <summary>
        /// 字符串转Int
        /// </summary>
        /// <param name="sValue"></param>
        /// <returns></returns>
        public int ExtExcelToInt(string sValue)
        {
            // int.TryParse fails on text beyond the int range and on any fraction, and both give
            // 0; for example, 3000000000 becomes 0. The export also uses this for width entries,
            // so a bad width becomes 0.
            var num = 0;
            if (!int.TryParse(sValue, out num))
            {
                num = 0;
            }
            return num;
        }
        /// <summary>
        /// 字符串转Single
        /// </summary>
        /// <param name="sValue"></param>
        /// <returns></returns>
        public float ExtExcelToSingle(string sValue)
        {
            // Parses with float.TryParse in the current culture and returns 0 for any text it
            // rejects.
            var num = 0f;
            if (!float.TryParse(sValue, out num))
            {
                num = 0;
            }
            return num;
        }
        /// <summary>
        /// 取单元格文本
        /// </summary>
        /// <param name="cell"></param>
        /// <returns></returns>
        public static string GetCellValue(ICell cell)
        {
            // A missing cell returns null, which differs from the empty text returned for blank,
            // error and formula cells. UsExcelSetCellMergeText's run comparison depends on that
            // difference.
            if (cell == null) return null;
            switch (cell.CellType)
            {
                case CellType.String:
                    return cell.StringCellValue;
                // Numeric cells with a date format are returned as DateTime text, and others as
                // the double's text; both follow the current culture.
                case CellType.Numeric:
                    if (DateUtil.IsCellDateFormatted(cell))
                    {
                        return cell.DateCellValue.ToString();
                    }
                    return cell.NumericCellValue.ToString();
                case CellType.Boolean:
                    return cell.BooleanCellValue.ToString();
                // Formula cells return empty text, so a formula's cached result is never read
                // here.
                case CellType.Formula:
                    return "";
            }
            return "";
        }

        /// <summary>
        /// Input for ExtExcelSytleOne. The defaults give an 11-point font named by
        /// KRF_Tools.BrateBex_SimSun, centred text, no border, normal weight and a Height of 600.
        /// </summary>
        public class ExcelConfig_Style
        {
            /// <summary>
            /// 字体名字
            /// </summary>
            public string fontname { get; set; } = KRF_Tools.BrateBex_SimSun;
            /// <summary>
            /// 文字大小
            /// </summary>
            public short fontsize { get; set; } = 11;
            /// <summary>
            /// 高度
            /// </summary>
            public short Height { get; set; } = 600;
            /// <summary>
            /// 是否外边框
            /// </summary>
            public bool isBorder { get; set; } = false;
            /// <summary>
            /// 字体是否加粗
            /// </summary>
            public bool fontbold { get; set; } = false;
            /// <summary>
            /// 字体是否居中
            /// </summary>
            public bool fontishcenter { get; set; }
            /// <summary>
            /// 1居左/2居中/3居右
            /// </summary>
            public int halignment { get; set; } = 2;

        }

        /// <summary>
        /// 样式配置
        /// </summary>
        public class ExcelConfig_OneStyle
        {
            /// <summary>
            /// 样式
            /// </summary>
            public NPOI.SS.UserModel.ICellStyle CellStyle { get; set; }
            /// <summary>
            /// 高度
            /// </summary>
            public short Height { get; set; } = 600;
        }
        /// <summary>
        /// Matches the JSON read by ExtExcelPrintStyle. isbold and isborder are strings compared
        /// with true, while fontsize, cellheight and halignment are numbers.
        /// </summary>
        public class ExcelstyleJson
        {
            /// <summary>
            /// 字体名字
            /// </summary>
            public string fontname { get; set; }
            /// <summary>
            /// 文字大小
            /// </summary>
            public int fontsize { get; set; }
            /// <summary>
            /// 页脚，左，中，右背景
            /// </summary>
            public string footcolor { get; set; }
            /// <summary>
            /// 行高
            /// </summary>
            public int cellheight { get; set; }
            /// <summary>
            /// 是否加粗
            /// </summary>
            public string isbold { get; set; }
            /// <summary>
            /// 是否外边框
            /// </summary>
            public string isborder { get; set; }
            /// <summary>
            /// 1居左/2居中/3居右
            /// </summary>
            public int halignment { get; set; }

        }

        /// <summary>
        /// 导出设置
        /// </summary>
        public class ExcelTempSet
        {
            /// <summary>
            /// 英文名
            /// </summary>
            public string en { get; set; }
            /// <summary>
            /// 中文名
            /// </summary>
            public string cn { get; set; }
            /// <summary>
            /// 标识
            /// </summary>
            public int sd { get; set; }
            /// <summary>
            /// 宽度
            /// </summary>
            public int w { get; set; }
        }

        public int iMinScore60 = 60;
        /// <summary>
        /// Static helpers for an automatic sequence column: the key that marks it, a test for that
        /// key, insertion of the matching column definition, and a map of replacement keys.
        /// </summary>
        public class ExcelAutoColumn
        {
            //自动序号
            public static string sautokey = "_autosort";
            /// <summary>
            /// 是否是列自动添加的KEY
            /// </summary>
            /// <param name="skey"></param>
            /// <returns></returns>
            public static bool IsAutoKey(string skey)
            {
                bool isok = false;
                // Uses plain == comparison, which is case-sensitive and false for null. sautokey
                // is a public mutable static, so changing it changes both this test and what
                // AddAutoKey inserts.
                if (skey == sautokey)
                {
                    isok = true;
                }
                return isok;
            }
            /// <summary>
            /// 添加自动添加的Key
            /// </summary>
            /// <param name="rowset"></param>
            public static void AddAutoKey(ref List<ExcelTempSet> rowset)
            {
                var ptmp = new ExcelTempSet();
                ptmp.en = ExcelAutoColumn.sautokey;
                ptmp.cn = KRF_Tools.BrateBex_Sequence;
                ptmp.sd = 0;
                ptmp.w = 6;
                // The sequence column is inserted first, so every existing entry moves one index
                // to the right. It has sd 0 and width 6, and calling this twice inserts two
                // copies.
                rowset.Insert(0, ptmp);
            }
            public static System.Collections.Generic.Dictionary<string, string> UReplaceKey(string sSchoolName)
            {
                var tdata = new System.Collections.Generic.Dictionary<string, string>();
                // The current time is taken once, so the three date values in the map describe the
                // same moment. Dictionary.Add throws if any two of the KRF_Tools keys are equal.
                var dtPubData = UsKDateTools.Now();
                tdata.Add(KRF_Tools.Us_Key_SchoolName, sSchoolName);
                tdata.Add(KRF_Tools.Us_Key_NowDate, dtPubData.ToString(KRF_Tools.BrateBex_DateFormatYearMonthDay));
                tdata.Add(KRF_Tools.Us_Key_NowD, dtPubData.ToString(KRF_Tools.BrateBex_DateFormatDayDd));
                tdata.Add(KRF_Tools.Us_Key_NowDateTime, dtPubData.ToString(KRF_Tools.BrateBex_DateTimeFormatFull));
                return tdata;
            }
        }
    }
}
