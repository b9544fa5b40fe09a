using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using NPOI.SS.UserModel;
using NPOI.SS.Util;
using NPOI.XSSF.UserModel;
using Us.Core.FrameWork;
using Us.Core.FrameWork.BrateBex;
using Xunit;

namespace Us.Core.FrameWork.BrateBex.Tests
{
    public class ExcelTests
    {
        /// <summary>
        /// Two rows covering text, an integer, a decimal and an eight-digit number that the export
        /// keeps as text (see the column type cases below).
        /// </summary>
        private static DataTable Scores()
        {
            var dt = new DataTable();
            dt.Columns.Add("name");
            dt.Columns.Add("age");
            dt.Columns.Add("score");
            dt.Rows.Add("张三", "18", "90.5");
            dt.Rows.Add("李四", "20", "12345678");
            return dt;
        }

        /// <summary>
        /// The stream is disposed on return, so the workbook must be fully loaded by the
        /// constructor before the file is closed.
        /// </summary>
        private static XSSFWorkbook Read(string file)
        {
            using var fs = File.OpenRead(file);
            return new XSSFWorkbook(fs);
        }

        [Fact]
        public void UsExcelDataTable_sends_the_workbook_to_the_response()
        {
            // This request's response body is a MemoryStream, which the cast in the byte
            // comparison below depends on.
            var context = TestRequest.New();
            var set = new UsExcelSet
            {
                dt = Scores(),
                sTitle = "成绩表",
                sTitleSub = "一班",
                sExcelTitleKey = "姓名,年龄,分数",
                sExcelValueKey = "name,age,score",
                sExcelWidthKey = "",
                sSavePath = "exports/score.xlsx",
                sShowName = "成绩.xlsx"
            };

            // Zero is the success code.
            Assert.Equal(0, new UsExcel().UsExcelDataTable(ref set));

            var file = UsMapPath.UsPath("exports/score.xlsx");
            // The response must carry exactly the bytes written to sSavePath, not a separately
            // built copy.
            Assert.Equal(File.ReadAllBytes(file), ((MemoryStream)context.Response.Body).ToArray());
            Assert.StartsWith("application/vnd.openxmlformats", context.Response.ContentType);
            Assert.Contains("attachment", context.Response.Headers.ContentDisposition.ToString());
            // Layout expected on the sheet named "sheet": row 0 title, row 1 subtitle, row 2
            // headers, data from row 3.
            var sheet = Read(file).GetSheet("sheet");
            Assert.Equal("成绩表", sheet.GetRow(0).GetCell(0).StringCellValue);
            Assert.Equal("一班", sheet.GetRow(1).GetCell(0).StringCellValue);
            Assert.Equal("姓名", sheet.GetRow(2).GetCell(0).StringCellValue);
            Assert.Equal("张三", sheet.GetRow(3).GetCell(0).StringCellValue);
            // "18" and "90.5" become numeric cells, while "12345678" in the next row stays a
            // string cell, matching UsExcelColumnTypeV2.
            Assert.Equal(18, sheet.GetRow(3).GetCell(1).NumericCellValue);
            Assert.Equal(90.5, sheet.GetRow(3).GetCell(2).NumericCellValue);
            Assert.Equal(CellType.String, sheet.GetRow(4).GetCell(2).CellType);
            // Print settings are checked too: centred horizontally and three copies.
            Assert.True(sheet.HorizontallyCenter);
            Assert.Equal(3, sheet.PrintSetup.Copies);
        }

        [Fact]
        public void UsExcelDataTable2016_fills_a_template_and_without_a_request_sends_nothing()
        {
            // With no current request the export only writes the file and sends nothing.
            TestRequest.None();
            var template = UsMapPath.UsPath("templates/t2016.xlsx");
            // The template is written as "templates/t2016.xlsx", while sSelfFilePath names it
            // without the extension.
            Directory.CreateDirectory(Path.GetDirectoryName(template));
            var wb = new XSSFWorkbook();
            wb.CreateSheet("data");
            // A second sheet with a marker value shows that sheets other than sSheet survive the
            // fill.
            wb.CreateSheet("info").CreateRow(0).CreateCell(0).SetCellValue("kept");
            using (var fs = File.Create(template))
            {
                wb.Write(fs);
            }
            var set = new UsExcelSet
            {
                dt = Scores(),
                sSheet = "data",
                sSelfFilePath = "templates/t2016",
                sExcelTitleKey = "姓名,年龄,分数",
                sExcelValueKey = "",
                sExcelWidthKey = "12,8,8",
                sSavePath = "exports/t2016.xlsx"
            };

            Assert.Equal(0, new UsExcel().UsExcelDataTable2016(ref set));

            var result = Read(UsMapPath.UsPath("exports/t2016.xlsx"));
            Assert.Equal("kept", result.GetSheet("info").GetRow(0).GetCell(0).StringCellValue);
            // Without title rows, the header is row 0 and data starts at row 1, so the second
            // record lands in row 2.
            Assert.Equal("李四", result.GetSheet("data").GetRow(2).GetCell(0).StringCellValue);
            // Widths are given in characters and stored in 1/256 units: 12 becomes 3072.
            Assert.Equal(12 * 256, result.GetSheet("data").GetColumnWidth(0));
        }

        [Fact]
        public void Short_overloads_export_every_column()
        {
            TestRequest.None();
            // Both short overloads must succeed even when there is no request to send to.
            Assert.Equal(0, new UsExcel().UsExcelDataTable(Scores()));
            Assert.Equal(0, new UsExcel().UsExcelDataTable(Scores(), "a,b,c", "name,age,score"));
        }

        [Fact]
        public void Merges_swap_reversed_columns_skip_single_cells_and_follow_equal_text()
        {
            var excel = new UsExcel();
            ISheet Column(params string[] texts)
            {
                var column = new XSSFWorkbook().CreateSheet("s");
                foreach (var (i, text) in texts.Select((t, i) => (i, t)))
                {
                    column.CreateRow(i).CreateCell(0).SetCellValue(text);
                }
                return column;
            }
            // Column A holds two runs of equal text: rows 1–2 "A" and rows 3–5 "B".
            var sheet = Column("A", "A", "B", "B", "B");

            // Columns given as 3 then 1 are swapped, giving B1:D1; the next call spans a single
            // cell and adds no region.
            excel.UsExcelSetCellMerge(sheet, 0, 0, 3, 1);
            excel.UsExcelSetCellMerge(sheet, 1, 1, 2, 2);
            // A text merge over rows 0–4 joins each run of equal neighbours: A1:A2 and A3:A5.
            excel.UsExcelSetCellMergeText(sheet, 0, 4, 0);

            var regions = sheet.MergedRegions.Select(r => r.FormatAsString()).ToList();
            Assert.Equal(new[] { "B1:D1", "A1:A2", "A3:A5" }, regions);

            // Empty cells are not merged and a lone "乙" gets no region; only the two "丙" rows
            // merge.
            var lone = Column("", "", "乙", "丙", "丙");
            excel.UsExcelSetCellMergeText(lone, 0, 4, 0);
            Assert.Equal(new[] { "A4:A5" }, lone.MergedRegions.Select(r => r.FormatAsString()));
        }

        [Fact]
        public void Border_pictures_lines_and_cell_checks()
        {
            var excel = new UsExcel();
            var wb = new XSSFWorkbook();
            var sheet = wb.CreateSheet("s");
            var style = wb.CreateCellStyle();
            style.BorderTop = BorderStyle.Thin;

            // The style goes onto every cell in rows 1–2 and columns 1–2, creating cells as
            // needed, so C3 gets the thin top border.
            excel.UsExcelSetCellBorder(sheet, style, 1, 2, 1, 2);
            Assert.Equal(BorderStyle.Thin, sheet.GetRow(2).GetCell(2).CellStyle.BorderTop);
            // Cells exist only inside the bordered block: column 5 and row 9 were never created.
            Assert.True(UsExcel.UsExcelCellIsHave(sheet, 1, 1));
            Assert.False(UsExcel.UsExcelCellIsHave(sheet, 1, 5));
            Assert.False(UsExcel.UsExcelCellIsHave(sheet, 9, 0));

            var png = UsMapPath.UsPath(UsResourcesTools.usyiqingline);
            UsExcel.UsExcelAddPieChart(sheet, wb, png, 3, 0);
            // A missing image file adds nothing, so two pictures are expected in total.
            UsExcel.UsExcelAddPieChart(sheet, wb, "/no/such.png", 3, 0);
            UsExcel.UsExcelAddPieChart_V2(sheet, wb, File.ReadAllBytes(png), 5, 0);
            UsExcel.UsExcelAddLine(sheet, 0, 7, 3, 7);

            // The drawing already exists, so this returns it with the shapes added above.
            var shapes = ((XSSFDrawing)sheet.CreateDrawingPatriarch()).GetShapes();
            Assert.Equal(2, shapes.OfType<XSSFPicture>().Count());
            Assert.Equal((int)ShapeTypes.Line, shapes.OfType<XSSFSimpleShape>().Single().ShapeType);
            Assert.Equal(NPOI.OpenXmlFormats.Dml.ST_PresetLineDashVal.solid, shapes.OfType<XSSFSimpleShape>().Single().GetCTShape().spPr.ln.prstDash.val);
        }

        [Fact]
        public void Cell_values_widths_and_column_types()
        {
            var excel = new UsExcel();
            var sheet = new XSSFWorkbook().CreateSheet("s");
            var row0 = sheet.CreateRow(0);
            row0.CreateCell(0).SetCellValue("text");
            row0.CreateCell(1).SetCellValue(2.5);
            row0.CreateCell(2).SetCellValue(true);
            row0.CreateCell(3).SetCellFormula("1+1");
            Assert.Equal("text", UsExcel.GetCellValue(row0.GetCell(0)));
            Assert.Equal("2.5", UsExcel.GetCellValue(row0.GetCell(1)));
            Assert.Equal("True", UsExcel.GetCellValue(row0.GetCell(2)));
            // A formula cell reads as an empty string and a missing cell as null.
            Assert.Equal("", UsExcel.GetCellValue(row0.GetCell(3)));
            Assert.Null(UsExcel.GetCellValue(row0.GetCell(9)));

            sheet.CreateRow(1).CreateCell(0).SetCellValue(new string('x', 50));
            sheet.GetRow(1).CreateCell(1).SetCellValue("ab");
            // Widths are clamped: 50 characters give 30, two characters are raised to 10.
            excel.UsAutoWidth(sheet, 1);
            Assert.Equal(30 * 256, sheet.GetColumnWidth(0));
            Assert.Equal(10 * 256, sheet.GetColumnWidth(1));

            // Up to seven digits is an int, eight digits is text, one dot a double; two dots,
            // letters or an empty string are text.
            var cases = new Dictionary<string, UsExcel_Column_Type>
            {
                ["1234567"] = UsExcel_Column_Type.Column_Is_Int,
                ["12345678"] = UsExcel_Column_Type.Column_Is_Str,
                ["1.25"] = UsExcel_Column_Type.Column_Is_Double,
                ["1.2.3"] = UsExcel_Column_Type.Column_Is_Str,
                ["12a"] = UsExcel_Column_Type.Column_Is_Str,
                [""] = UsExcel_Column_Type.Column_Is_Str,
            };
            foreach (var c in cases)
            {
                Assert.Equal(c.Value, excel.UsExcelColumnTypeV2(c.Key));
                // The string variant returns the enum member name.
                Assert.Equal(c.Value.ToString(), excel.UsExcelColumnType(c.Key));
            }
        }

        [Fact]
        public void Print_styles_come_from_their_json()
        {
            IWorkbook wb = new XSSFWorkbook();
            // "halignment" 1 maps to Left and 3 to Right; isbold and isborder are the strings
            // "true" or "false".
            var json = "{\"fontname\":\"黑体\",\"fontsize\":14,\"cellheight\":500,\"isbold\":\"true\",\"isborder\":\"true\",\"halignment\":1}";
            var entity = new TB_ExtExcelPrintStyle
            {
                sCellStyleTitle = json,
                sCellStyleTitleChild = json.Replace("\"halignment\":1", "\"halignment\":3"),
                sCellStyleRowTitle = json,
                sCellStyleRowLine = json.Replace("\"true\"", "\"false\""),
                sCellStyleFoot = json
            };

            new UsExcel().ExtExcelPrintStyle(ref wb, out var title, out var child, out var rowTitle, out var rowLine, out var foot, entity);

            Assert.Equal(500, title.Height);
            Assert.Equal(HorizontalAlignment.Left, title.CellStyle.Alignment);
            Assert.Equal(HorizontalAlignment.Right, child.CellStyle.Alignment);
            Assert.True(title.CellStyle.GetFont(wb).IsBold);
            Assert.Equal(BorderStyle.Thin, rowTitle.CellStyle.BorderLeft);
            Assert.Equal(BorderStyle.None, rowLine.CellStyle.BorderLeft);
            Assert.False(rowLine.CellStyle.GetFont(wb).IsBold);

            // The colour call returns a new solid-filled style and leaves the row's own style
            // unfilled.
            var copy = new UsExcel().ExtExcelStyleBGColor(ref wb, ref rowLine);
            Assert.Equal(FillPattern.SolidForeground, copy.FillPattern);
            Assert.Equal(FillPattern.NoFill, rowLine.CellStyle.FillPattern);
        }

        [Fact]
        public void Auto_column_key_and_replace_keys()
        {
            var rows = new List<UsExcel.ExcelTempSet> { new UsExcel.ExcelTempSet { en = "name" } };
            // AddAutoKey marks the entry's key so IsAutoKey recognises it; the literal "_AutoSort"
            // is not recognised.
            UsExcel.ExcelAutoColumn.AddAutoKey(ref rows);
            Assert.True(UsExcel.ExcelAutoColumn.IsAutoKey(rows[0].en));
            Assert.False(UsExcel.ExcelAutoColumn.IsAutoKey("_AutoSort"));

            // Four key variants come back, the original text among them.
            var keys = UsExcel.ExcelAutoColumn.UReplaceKey("一中");
            Assert.Equal(4, keys.Count);
            Assert.Contains("一中", keys.Values);
        }

        [Fact]
        public void OleDb_reads_the_first_sheet_for_select_and_a_named_sheet_otherwise()
        {
            var file = Path.Combine(TestRequest.TempDir(), "book.xlsx");
            var wb = new XSSFWorkbook();
            foreach (var (name, value) in new[] { ("First", "a1"), ("Second", "b1") })
            {
                var sheet = wb.CreateSheet(name);
                sheet.CreateRow(0).CreateCell(0).SetCellValue("col");
                sheet.CreateRow(1).CreateCell(0).SetCellValue(value);
            }
            using (var fs = File.Create(file))
            {
                wb.Write(fs);
            }
            var excel = new UsExcel();

            // A bare "SELECT" reads the first sheet; a full query reads the named sheet. Row 0
            // supplies the column names.
            var first = excel.UsExcelToDataTable("SELECT", file);
            DataTable second = null;
            excel.UsExcelToDataTable("SELECT * FROM [Second$]", file, ref second);

            Assert.Equal("a1", first.Rows[0]["col"]);
            Assert.Equal("b1", second.Rows[0]["col"]);
        }

        [Fact]
        public void Connection_strings_pick_the_provider_and_map_missing_paths()
        {
            // .xlsx uses the ACE 16.0 provider, and a relative path is mapped through UsMapPath
            // into Data Source.
            Assert.Contains("Microsoft.ACE.OLEDB.16.0", UsExcel.UsExcelConnStringGet("/tmp/a.xlsx"));
            Assert.EndsWith("Data Source=" + UsMapPath.UsPath("up/a.xlsx"), UsExcel.UsExcelConnStringGet("up/a.xlsx"));
            // With the flag set, .xls uses Jet 4.0 with Excel 8.0, and .csv gets no Extended
            // Properties.
            var jet = UsExcel.UsExcelConnStringGet("/tmp/a.xls", true);
            Assert.Contains("Microsoft.Jet.OLEDB.4.0", jet);
            Assert.Contains("Excel 8.0", jet);
            Assert.DoesNotContain("Extended Properties", UsExcel.UsExcelConnStringGet("/tmp/a.csv", true));
        }

        [Fact]
        public void Built_in_images_load()
        {
            using var line = UsResourcesTools.UsGetusyiqingline();
            using var line2 = UsResourcesTools.UsGetusyiqingline2();
            Assert.True(line.Width > 0);
            Assert.True(line2.Height > 0);
        }
    }
}
