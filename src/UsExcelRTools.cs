/*
 * An Excel workbook is read from disk into ADO.NET tables, and the NPOI HSSF or XSSF reader is
 * chosen by the lower-cased file extension. The public entry points pass either to a one-sheet
 * reader, which gives a DataTable for a named sheet, or to an all-sheets reader, which gives a
 * DataSet with one table per sheet. Every reader takes the first returned row as column names and
 * copies later cells as strings by position. Errors are caught and logged, and the caller gets
 * whatever was built before the failure, so an empty result can mean an unreadable file as well as
 * an empty sheet.
 */
using System;
using System.Collections;
using System.Data;
using System.IO;
using System.Reflection;

using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;
using Us.Standard.BrateBex;

namespace Us.Core.FrameWork.BrateBex
{
    public class UsExcelRTools
    {
         
        /// <summary>
        /// An extension that matches neither value returns a new table with no columns, and a path
        /// with no extension lands there too. A null path throws before any reading, since ToLower
        /// runs on the null extension.
        /// </summary>
        public static DataTable UsReadExcelFile(string filePath, string SheetName = "Sheet1")
        {
            string extensionName = Path.GetExtension(filePath).ToLower();
            DataTable dt = new DataTable();
            if (EncodedStrings.Get(-1842808694 ^ -1842810974) == extensionName)
            {
     
                dt = ReadExcelXLSX(filePath, SheetName);
            }
            else if (EncodedStrings.Get(-372253412 ^ -372258262) == extensionName)
            {
             
                dt = ReadExcelXLS(filePath, SheetName);
            }
            return dt;
        }

        /// <summary>
        /// 读取所有sheet
        /// </summary>
        /// <returns></returns>
        public static DataSet UsReadExcelFileDs(string filePath)
        {
            string extensionName = Path.GetExtension(filePath).ToLower();
            DataSet ds = new DataSet();
            if (EncodedStrings.Get(1047386471 ^ 1047383631) == extensionName)
            {

                ds = ReadExcelXLSXSheet(filePath);
            }
            else if (EncodedStrings.Get(1565955824 ^ 1565950406) == extensionName)
            {
       
                ds = ReadExcelXLSSheet(filePath);
            }
            return ds;
        }

        /// <summary>
        /// 读取XLS，填充到DataTable
        /// </summary>
        /// <param name="path"></param>
        /// <param name="SheetName"></param>
        /// <returns></returns>
        private static DataTable ReadExcelXLS(string path, string SheetName = "Sheet1")
        {
            HSSFWorkbook workbook = null;
            DataTable dt = new DataTable();
            try
            {
                // The file is opened for reading only, and the using block releases it when
                // reading ends, including when an exception is thrown.
                using (FileStream fs = new FileStream(path, FileMode.Open, FileAccess.Read))
                {
                    fs.Position = 0;
                    // A file whose content does not match the format implied by its extension
                    // makes the workbook constructor throw, which the catch logs.
                    workbook = new HSSFWorkbook(fs);

                    // When no sheet has this name, GetSheet returns null and the next call throws;
                    // the catch logs it and the still empty table is returned.
                    ISheet sheet = workbook.GetSheet(SheetName);
                    IEnumerator rows = sheet.GetRowEnumerator();
                    // The table is named after the requested sheet name, not read back from the
                    // workbook.
                    dt.TableName = SheetName;
                    // The first row the enumerator returns becomes the header, even when physical
                    // row zero is empty, and gives the column count.
                    rows.MoveNext();
                    HSSFRow headerRow = (HSSFRow)rows.Current;

                    // LastCellNum is one past the last used cell, so a header such as A..E gives
                    // five columns.
                    for (int j = 0; j < headerRow.LastCellNum; j++)
                    {
                        // Example: a header with Qty in A, nothing in B and Qty in C gives a
                        // column named Qty, then generated names ending in 1 and 2.
                        if (headerRow.GetCell(j) != null && !dt.Columns.Contains(headerRow.GetCell(j).ToString()))
                        {
                            dt.Columns.Add(headerRow.GetCell(j).ToString());
                        }
                        else
                        {
                            // A blank or repeated header cell gets a generated name ending in its
                            // index, which keeps column names unique for positional filling.
                            dt.Columns.Add(EncodedStrings.Get(unchecked(-21410628 - -1644870652) ^ 1623465978) + j.ToString());
                        }
                    }
                    // Data rows come from the same enumerator, which returns only rows present in
                    // the file, so table row numbers need not match sheet row numbers.
                    while (rows.MoveNext())
                    {
                        HSSFRow row = (HSSFRow)rows.Current;

                        // NewRow starts every column at its default, and the row is added to the
                        // table only after its cells are filled.
                        DataRow dr = dt.NewRow();
                        // Cells to the right of the header's columns are not read.
                        for (int i = 0; i < row.LastCellNum && i < dt.Columns.Count; i++)
                        {
                            ICell cell = row.GetCell(i);

                            // Columns past this row's own last cell are never assigned and keep
                            // their default, while a missing cell inside the range is set to null
                            // explicitly.
                            if (cell == null)
                            {
                                dr[i] = null;
                            }
                            else
                            {
                                // Values are copied as text through ToString, so numbers and dates
                                // come out as NPOI formats them, not as typed values.
                                dr[i] = cell.ToString();
                            }
                        }
                        dt.Rows.Add(dr);
                    }
                }
            }
            catch (Exception ex)
            {
                // The exception is logged by method name and not rethrown, so the caller gets a
                // possibly partial table instead of an error.
                UsKLogTools.E(MethodBase.GetCurrentMethod().Name, ex);
            }
            return dt;
        }


        /// <summary>
        /// 读取XLSX，填充到DataTable
        /// </summary>
        /// <param name="path"></param>
        /// <param name="SheetName"></param>
        /// <returns></returns>
        private static DataTable ReadExcelXLSX(string path, string SheetName = "Sheet1")
        {
            XSSFWorkbook workbook = null;
            DataTable dt = new DataTable();
            try
            {
                 
                using (FileStream fs = new FileStream(path, FileMode.Open, FileAccess.Read))
                {
                    fs.Position = 0;
                    workbook = new XSSFWorkbook(fs, false);
                     
                    // As in the XLS reader, a sheet name that is not found ends in the catch with
                    // an empty table.
                    ISheet sheet = workbook.GetSheet(SheetName);
                     
                    IEnumerator rows = sheet.GetRowEnumerator();
                    dt.TableName = SheetName;
                    rows.MoveNext();
                    XSSFRow headerRow = (XSSFRow)rows.Current;

                    // Header handling matches the XLS reader: missing or repeated header cells get
                    // a generated name ending in their index.
                    for (int j = 0; j < headerRow.LastCellNum; j++)
                    {
                        if (headerRow.GetCell(j) != null && !dt.Columns.Contains(headerRow.GetCell(j).ToString()))
                        {
                            dt.Columns.Add(headerRow.GetCell(j).ToString());
                        }
                        else
                        {
                            dt.Columns.Add(EncodedStrings.Get(-372253412 ^ -372258210) + j.ToString());
                        }
                    }
                    while (rows.MoveNext())
                    {
                        XSSFRow row = (XSSFRow)rows.Current;

                        DataRow dr = dt.NewRow();
                        for (int i = 0; i < row.LastCellNum && i < dt.Columns.Count; i++)
                        {
                            ICell cell = row.GetCell(i);

                            if (cell == null)
                            {
                                dr[i] = null;
                            }
                            else
                            {
                                // Only this reader converts date-formatted numeric cells through
                                // DateCellValue, whose ToString uses the current culture; the
                                // other three readers keep cell.ToString for such cells.
                                if (cell.CellType == CellType.Numeric && DateUtil.IsCellDateFormatted(cell))
                                {
                                    dr[i] = cell.DateCellValue.ToString();
                                }
                                else
                                {
                                    dr[i] = cell.ToString();
                                }
                            }
                        }
                        dt.Rows.Add(dr);
                    }
                }
            }
            catch (Exception ex)
            {
                UsKLogTools.E(MethodBase.GetCurrentMethod().Name, ex);
            }
            return dt;
        }

        /// <summary>
        /// 读取XLS，填充到DataTable
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        private static DataSet ReadExcelXLSSheet(string path)
        {
            HSSFWorkbook workbook = null;
            DataSet ds = new DataSet();
            try
            {
                using (FileStream fs = new FileStream(path, FileMode.Open, FileAccess.Read))
                {
                    fs.Position = 0;
                    workbook = new HSSFWorkbook(fs);



                    // Each sheet becomes one table, named after its sheet and kept in workbook
                    // order; an empty sheet gives an empty table. A failure in any sheet leaves
                    // the sheets after it unread.
                    for (int k = 0; k < workbook.NumberOfSheets; k++)
                    {

                        ISheet sheet = workbook.GetSheetAt(k);
                        IEnumerator rows = sheet.GetRowEnumerator();
                        DataTable dt = new DataTable();
                        dt.TableName = workbook.GetSheetName(k);
                        // Adding the empty table before moving on keeps DataSet table positions
                        // equal to sheet positions, as long as no sheet fails.
                        if (!rows.MoveNext())
                        {
                            ds.Tables.Add(dt);
                            continue;
                        }
                        HSSFRow headerRow = (HSSFRow)rows.Current;

                        for (int j = 0; j < headerRow.LastCellNum; j++)
                        {
                            if (headerRow.GetCell(j) != null && !dt.Columns.Contains(headerRow.GetCell(j).ToString()))
                            {
                                dt.Columns.Add(headerRow.GetCell(j).ToString());
                            }
                            else
                            {
                                dt.Columns.Add(EncodedStrings.Get(1536215305 ^ -984307698 ^ -1631291835) + j.ToString());
                            }
                        }
                        while (rows.MoveNext())
                        {
                            // headerRow is reused for each data row here; the header's cells were
                            // already read into columns, and the variable is not used for them
                            // again.
                            headerRow = (HSSFRow)rows.Current;

                            DataRow dr = dt.NewRow();
                            for (int i = 0; i < headerRow.LastCellNum && i < dt.Columns.Count; i++)
                            {
                                ICell cell = headerRow.GetCell(i);

                                if (cell == null)
                                {
                                    dr[i] = null;
                                }
                                else
                                {
                                    dr[i] = cell.ToString();
                                }
                            }
                            dt.Rows.Add(dr);
                        }

                        ds.Tables.Add(dt);
                    }
                }
            }
            catch (Exception ex)
            {
                // The failing sheet's table is never added, because ds.Tables.Add runs only after
                // all its rows are read, while tables added before it stay in the result.
                UsKLogTools.E(MethodBase.GetCurrentMethod().Name, ex);
            }
            return ds;
        }


        /// <summary>
        /// 读取XLSX，填充到DataTable
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        private static DataSet ReadExcelXLSXSheet(string path)
        {
            XSSFWorkbook workbook = null;
            DataSet ds = new DataSet();
            try
            {

                using (FileStream fs = new FileStream(path, FileMode.Open, FileAccess.Read))
                {
                    fs.Position = 0;
                    workbook = new XSSFWorkbook(fs, false);

                    // This loop mirrors the XLS all-sheets reader, with the same empty-sheet
                    // handling, and like it copies every cell through ToString with no date
                    // conversion.
                    for (int k = 0; k < workbook.NumberOfSheets; k++)
                    {
                        ISheet sheet = workbook.GetSheetAt(k);
                        IEnumerator rows = sheet.GetRowEnumerator();
                        DataTable dt = new DataTable();
                        dt.TableName = workbook.GetSheetName(k);
                        if (!rows.MoveNext())
                        {
                            ds.Tables.Add(dt);
                            continue;
                        }
                        XSSFRow headerRow = (XSSFRow)rows.Current;

                        for (int j = 0; j < headerRow.LastCellNum; j++)
                        {
                            if (headerRow.GetCell(j) != null && !dt.Columns.Contains(headerRow.GetCell(j).ToString()))
                            {
                                dt.Columns.Add(headerRow.GetCell(j).ToString());
                            }
                            else
                            {
                                dt.Columns.Add(EncodedStrings.Get(-664249287 ^ -664253573) + j.ToString());
                            }
                        }
                        while (rows.MoveNext())
                        {
                            headerRow = (XSSFRow)rows.Current;

                            DataRow dr = dt.NewRow();
                            // Cells beyond the header width are dropped and cells missing within
                            // it become null, as in the other readers.
                            for (int i = 0; i < headerRow.LastCellNum && i < dt.Columns.Count; i++)
                            {
                                ICell cell = headerRow.GetCell(i);

                                if (cell == null)
                                {
                                    dr[i] = null;
                                }
                                else
                                {
                                    dr[i] = cell.ToString();
                                }
                            }
                            dt.Rows.Add(dr);
                        }

                        ds.Tables.Add(dt);
                    }
                }

            }
            catch (Exception ex)
            {
                // As in the other readers, the exception is logged and the partly filled DataSet
                // is returned.
                UsKLogTools.E(MethodBase.GetCurrentMethod().Name, ex);
            }
            return ds;
        }

    }
}
