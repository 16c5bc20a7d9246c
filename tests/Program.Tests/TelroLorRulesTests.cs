/*
 * Unit tests that build TelroLor's filter, sort and column-set collections and data helpers in
 * memory, then assert the exact SQL fragments, XML round trip and value strings they produce. A
 * further test checks the VAT rate returned on either side of a rate change. Each test creates its
 * own objects, so no state or call order is shared between them, except that one test sets the
 * current thread's culture.
 */
using System;
using System.Data;
using TelroLor;
using TelroLor.Utility;
using Xunit;

namespace Program.Tests
{
    // The rules of TelroLor's filter, sort, column set and VAT classes, no database needed.
    public class TelroLorRulesTests
    {
        [Fact]
        public void FilterRendersWhereWithAndWithoutPageFilter()
        {
            var filter = new PVDBFilterCollection();
            // An empty collection renders as an empty string, not as a bare where keyword.
            Assert.Equal("", filter.GetFilterWHERE());
            filter.AddFilter("cpohyb='V'", TypeofFilter.SystemFilter);
            filter.AddFilter("ckod>'A'", TypeofFilter.PageFilter);
            // ReplaceFilter swaps the page filter in place, so the rendered text holds 'B' and not
            // 'A'; each part is wrapped in parentheses and joined with and.
            filter.ReplaceFilter("ckod>'B'", TypeofFilter.PageFilter);
            filter.AddFilter("nmnozstvi>0", TypeofFilter.UserFilter);

            Assert.Equal(" where (cpohyb='V') and (ckod>'B') and (nmnozstvi>0) ", filter.GetFilterWHERE());
            // Leaving out the page filter keeps the other two parts in the same order, and passing
            // a filter type renders only that type.
            Assert.Equal(" where (cpohyb='V') and (nmnozstvi>0) ", filter.GetFilterWHEREWithoutPageFilter());
            Assert.Equal(" where (cpohyb='V') ", filter.GetFilterWHERE(TypeofFilter.SystemFilter));
            filter.RemoveFilter(TypeofFilter.SystemFilter);
            // After the system filter is removed, the keyword-free form has no leading where and
            // no padding spaces.
            Assert.Equal("(ckod>'B') and (nmnozstvi>0)", filter.GetFilterWithoutKeyword());
        }

        [Fact]
        public void SortOrdersByFirstColumnThenKeyBothWays()
        {
            var order = new PVDBSortCollection();
            Assert.True(order.Empty);
            // The key column is appended after the first column and is rendered with the same
            // direction.
            order.SetOrder("cnazev", "isklkartakey", false);

            Assert.Equal("cnazev", order.GetFirstColumnName);
            Assert.False(order.GetFirstColumnOrder);
            Assert.Equal(" order by cnazev ASC,isklkartakey ASC ", order.GetOrderBySQLColumnNameWithKeyword(true));
            Assert.Equal(" order by cnazev DESC,isklkartakey DESC ", order.GetOrderBySQLColumnNameWithKeyword(false));
            // With no argument, the keyword-free form renders DESC after SetOrder was called with
            // false.
            Assert.Equal("cnazev DESC,isklkartakey DESC", order.GetOrderBySQLColumnNameWithoutKeyword());
        }

        [Fact]
        public void ColumnSetCollectionKeepsSortDirectionThroughXml()
        {
            var set = new PVDBColumnSetCollection();
            // Only the first column carries a sort direction, so after the XML round trip it is
            // the one reported as the sorted column.
            set.Columns.Add(new PVDBColumnSet("sklkarta.ckod", "Kód", 80, 0, SortOrder.Descending, 1));
            set.Columns.Add(new PVDBColumnSet("sklkarta.cnazev", "Název", 200, 1, SortOrder.None, 0, false));

            var back = new PVDBColumnSetCollection();
            back.SetbyXML(set.CreateXML());

            Assert.Equal(2, back.Columns.Count);
            Assert.Equal(SortOrder.Descending, back.SortedColumnSortDirection);
            Assert.Equal("sklkarta.ckod", back.SortedColumnPropertyName);
            // The qualified name is split at the dot into Alias and Field.
            Assert.Equal("ckod", back.Columns[0].Field);
            Assert.Equal("sklkarta", back.Columns[0].Alias);
            Assert.Equal(SortOrder.None, back.Columns[1].SortDirection);
            // The trailing false in the second constructor call survives the round trip as Visible
            // false.
            Assert.False(back.Columns[1].Visible);
            Assert.Equal(200, back.Columns[1].Width);
            Assert.Equal(1, back.Columns[0].DisplayIndex);
        }

        [Fact]
        public void DataToolsTakeEveryColumnTypeAndRowState()
        {
            DataTable dt = new DataTable("vaha");
            dt.Columns.Add("nvaha", typeof(double));
            dt.Columns.Add("datarowstate", typeof(string));
            dt.Rows.Add(1.5, "");
            dt.Rows.Add(2.5, "");
            // AcceptChanges makes both rows Unchanged, so the delete and the edit that follow give
            // the rows Deleted and Modified states.
            dt.AcceptChanges();
            dt.Rows[0].Delete();
            dt.Rows[1]["nvaha"] = 3.5;

            PVDBToolsforData.FillDataRowState(dt);
            // Only the modified row is read back, because a deleted row's fields cannot be read
            // through its default version.
            Assert.Equal("Modified", dt.Rows[1]["datarowstate"]);
            Assert.True(PVDBToolsforData.DataColumnIsNumeric(dt.Columns["nvaha"]));
            Assert.Null(PVDBToolsforData.GetAlias("ckod"));
            Assert.Equal("sklkarta", PVDBToolsforData.GetAlias("sklkarta.ckod"));

            // This culture uses a comma as its decimal separator, so the expected "12.5" shows
            // that Normalize writes a period regardless of culture. The setting stays on the
            // thread after the test.
            System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("cs-CZ");
            DataColumn ncena = dt.Columns.Add("ncena", typeof(decimal));
            DataColumn cnazev = dt.Columns.Add("cnazev", typeof(string));
            Assert.Equal("12.5", PVDBToolsforData.Normalize(12.5m, ncena));
            Assert.Equal("12.5", PVDBToolsforData.Normalize("12.5", ncena));
            // DBNull renders as the SQL literal null.
            Assert.Equal("null", PVDBToolsforData.Normalize(DBNull.Value, cnazev));
            PVDBColumn sloupec = new PVDBColumn("ncena", 0) { DataTypeName = "System.Decimal", ColumnSqlDBType = "decimal" };
            Assert.Equal("12.5", PVDBToolsforData.Normalize(12.5m, sloupec, TypeofNormalize.SQLValue));
            ncena.ExtendedProperties["Precision"] = 5;
            // With Precision set to 5, the standard value is five zeros.
            Assert.Equal("00000", PVDBToolsforData.DataColumnStandardValue(ncena));
            // An empty replacement leaves the string unchanged.
            Assert.Equal("A#B", PVString.StrTranSpec("A#B", '#', ""));
        }

        [Fact]
        public void VatRateChangesOnItsDate()
        {
            // Each pair of calls falls on the day before and the day after a rate change for that
            // type, so the two results differ.
            Assert.Equal(15m, EvneliaCenotvorba.EvneliaCenotvorba.GetDPHSazba(new DateTime(2023, 12, 31), 2));
            Assert.Equal(12m, EvneliaCenotvorba.EvneliaCenotvorba.GetDPHSazba(new DateTime(2024, 1, 1), 2));
            Assert.Equal(20m, EvneliaCenotvorba.EvneliaCenotvorba.GetDPHSazba(new DateTime(2012, 12, 31), 1));
            Assert.Equal(21m, EvneliaCenotvorba.EvneliaCenotvorba.GetDPHSazba(new DateTime(2013, 1, 1), 1));
            Assert.Equal(0m, EvneliaCenotvorba.EvneliaCenotvorba.GetDPHSazba(new DateTime(2004, 4, 30), 1));
        }
    }
}
