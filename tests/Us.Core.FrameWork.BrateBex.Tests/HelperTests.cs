/*
 * Checks the string, SQL-filter and DataTable helpers with small literal inputs, and each
 * assertion fixes one expected output. The table test works through one DataTable step by step, so
 * later assertions depend on the columns removed earlier.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Us.Core.FrameWork;
using Us.Core.FrameWork.BrateBex;
using Xunit;

namespace Us.Core.FrameWork.BrateBex.Tests
{
    public class HelperTests
    {
        [Fact]
        public void String_extensions_split_trim_cut_and_join()
        {
            Assert.Equal(new[] { "a", "b" }, "a,b".UsSplit());
            Assert.Equal("a", ",a,".UsTrim());
            // UsSplitIn turns each item into ",item," and joins the results, so "a,b" gives
            // ",a,,b,". UsCodeSplit below collapses such doubled commas back.
            Assert.Equal(",a,,b,", "a,b".UsSplitIn());
            Assert.Equal("abc", "abcdef".UsStringLeft(3));
            // A string shorter than the requested length comes back whole and is not padded.
            Assert.Equal("ab", "ab".UsStringLeft(3));
            // UsStringLeft is called here on an object, and DBNull gives "".
            Assert.Equal("", DBNull.Value.UsStringLeft(3));
            // Pads on the left with '0' up to the given width: "7" with width 3 gives "007".
            Assert.Equal("007", "7".UsPadLeftChart(3));
            // Line breaks are removed outright rather than escaped.
            Assert.Equal("ab", "a\r\nb".ExtToJSONFormat());
            Assert.Equal("a;b", new List<string> { "a", "b" }.ToNUString(";"));
        }

        [Fact]
        public void Sql_filters_strip_dangerous_characters()
        {
            // The quote, the semicolon and the asterisk are removed, while the space stays:
            // "O'Brien; 1*" becomes "OBrien 1".
            Assert.Equal("OBrien 1", "O'Brien; 1*".UsSQLBadChar());
            // The word "between" is removed but the spaces on both sides are kept, which leaves
            // two spaces.
            Assert.Equal("x  y", "x between y".UsSQLBadChar());
            Assert.Equal("ab", UsSQLTools.UsBadChar("a'/\"+?;b"));
            Assert.Equal("", UsSQLTools.UserIDBadChar(null));
            Assert.Equal(",a,b,", UsSQLTools.UsCodeSplit(",a,,b,"));
            // The cookie value must be the same on every call for the same inputs and must differ
            // between user ids.
            Assert.Equal(UsSQLTools.UsisLoginCheckCookies("u1", "t"), UsSQLTools.UsisLoginCheckCookies("u1", "t"));
            Assert.NotEqual(UsSQLTools.UsisLoginCheckCookies("u1", "t"), UsSQLTools.UsisLoginCheckCookies("u2", "t"));
        }

        [Fact]
        public void Table_helpers_remove_columns_and_join_keys()
        {
            var dt = new DataTable();
            foreach (var c in new[] { "id", "istatus", "vrowid", "name" })
            {
                dt.Columns.Add(c);
            }
            dt.Rows.Add("1", "", "", "a");
            dt.Rows.Add("2", "", "", "b");

            // UsDataTableRemoveDefault drops istatus and vrowid and keeps the other columns in
            // their original order.
            UsDataTableTools.UsDataTableRemoveDefault(ref dt);
            Assert.Equal(new[] { "id", "name" }, new[] { dt.Columns[0].ColumnName, dt.Columns[1].ColumnName });
            Assert.Equal(2, dt.Columns.Count);
            // Joins the "id" value of each row in row order, using the given separator.
            Assert.Equal("1|2", dt.ExtDataTableRowKeyList("id", "|"));

            UsDataTableTools.UsDataTableRemoveColumns(ref dt, "name");
            Assert.False(dt.Columns.Contains("name"));

            var page = new PaginationPage { dt = dt };
            // The PaginationPage overload works on page.dt, and here it removes the last column
            // that was left.
            UsDataTableTools.UsDataTableRemoveColumns(ref page, "id");
            Assert.Empty(page.dt.Columns);
            var empty = new PaginationPage();
            // A page with no table set must not throw. Nothing else is asserted.
            UsDataTableTools.UsDataTableRemoveColumns(ref empty, "id");
        }
    }
}
