// Stand-in for System.Data.OleDb and its Excel provider, which run on Windows only. It reads the workbook
// named by "Data Source" with NPOI: the first row gives the column names, every value is text.
// Only what UsExcel.UsExcelToDataTable calls is here: the sheet list and "SELECT * FROM [sheet]".
using System;
using System.Data;
using System.Data.Common;
using System.IO;
using System.Text.RegularExpressions;
using NPOI.SS.UserModel;

namespace System.Data.OleDb
{
    public static class OleDbSchemaGuid
    {
        public static readonly Guid Tables = new Guid("c8b52229-5cf3-11ce-ade5-00aa0044773d");
    }

    public class OleDbConnection : IDisposable
    {
        public OleDbConnection(string connectionString)
        {
            ConnectionString = connectionString;
        }

        public string ConnectionString { get; }

        public ConnectionState State { get; private set; } = ConnectionState.Closed;

        public void Open()
        {
            // Only sets State. Unlike OleDb, whose Open fails on a missing workbook, this stub
            // first touches the file in GetOleDbSchemaTable or Fill.
            State = ConnectionState.Open;
        }

        public void Dispose()
        {
            State = ConnectionState.Closed;
        }

        /// <summary>
        /// Lists the sheets, named as the provider names them ("Sheet1$"), in the column TABLE_NAME.
        /// </summary>
        public DataTable GetOleDbSchemaTable(Guid schema, object[] restrictions)
        {
            // Ignores schema and restrictions and runs on a closed connection. OleDb throws when
            // the connection is closed, and its Tables rowset has further columns such as
            // TABLE_TYPE.
            var dt = new DataTable();
            dt.Columns.Add("TABLE_NAME");
            var workbook = OpenWorkbook();
            for (var i = 0; i < workbook.NumberOfSheets; i++)
            {
                dt.Rows.Add(workbook.GetSheetName(i) + "$");
            }
            return dt;
        }

        internal IWorkbook OpenWorkbook()
        {
            var builder = new DbConnectionStringBuilder { ConnectionString = ConnectionString };
            using var fs = new FileStream((string)builder["Data Source"], FileMode.Open, FileAccess.Read);
            return WorkbookFactory.Create(fs);
        }
    }

    public class OleDbCommand
    {
        public OleDbCommand(string commandText, OleDbConnection connection)
        {
            CommandText = commandText;
            Connection = connection;
        }

        public string CommandText { get; }

        public OleDbConnection Connection { get; }
    }

    public class OleDbDataAdapter
    {
        private static readonly Regex _select = new Regex(@"^\s*select\s+\*\s+from\s+\[?([^\]]+?)\$?\]?\s*$", RegexOptions.IgnoreCase);

        private readonly OleDbCommand _command;

        public OleDbDataAdapter(OleDbCommand command)
        {
            _command = command;
        }

        /// <summary>
        /// Runs "SELECT * FROM [sheet$]" (sheet names match in any case) into a new table of the set.
        /// </summary>
        public int Fill(DataSet dataSet)
        {
            var match = _select.Match(_command.CommandText);
            if (!match.Success)
            {
                // OleDb passes other command text to the provider instead of throwing.
                throw new InvalidOperationException("Only SELECT * FROM [sheet] is supported: " + _command.CommandText);
            }
            var workbook = _command.Connection.OpenWorkbook();
            ISheet sheet = null;
            for (var i = 0; i < workbook.NumberOfSheets && sheet == null; i++)
            {
                if (string.Equals(workbook.GetSheetName(i), match.Groups[1].Value, StringComparison.OrdinalIgnoreCase))
                {
                    sheet = workbook.GetSheetAt(i);
                }
            }
            if (sheet == null)
            {
                throw new InvalidOperationException("No sheet named " + match.Groups[1].Value);
            }

            var formatter = new DataFormatter();
            var dt = new DataTable(sheet.SheetName);
            var header = sheet.GetRow(sheet.FirstRowNum);
            for (var j = 0; header != null && j < header.LastCellNum; j++)
            {
                var name = formatter.FormatCellValue(header.GetCell(j));
                dt.Columns.Add(string.IsNullOrEmpty(name) ? "F" + (j + 1) : name);
            }
            for (var r = sheet.FirstRowNum + 1; r <= sheet.LastRowNum; r++)
            {
                var row = sheet.GetRow(r);
                if (row == null)
                {
                    continue;
                }
                var dr = dt.NewRow();
                for (var j = 0; j < dt.Columns.Count; j++)
                {
                    dr[j] = formatter.FormatCellValue(row.GetCell(j));
                }
                dt.Rows.Add(dr);
            }
            dataSet.Tables.Add(dt);
            return dt.Rows.Count;
        }
    }
}
