/*
 * Uses PVDBTableManager the way a form does, on the StandIn database, covering a paged, filtered
 * list and a master record with child tables that is moved, added, duplicated, edited, deleted,
 * locked and saved. Paging builds the list from kontakt rows. Orders builds an order form from
 * objednav with its objpol items and objparam parameters. Each test then calls navigation or edit
 * methods and checks the loaded DataTables, or reads the database back with Column. The key
 * counters and tabulky rows set up in Orders decide which keys and child saves the later asserts
 * expect.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using TelroLor;
using Xunit;

namespace Program.Tests
{
    // PVDBTableManager called as a form calls it, through the SQL Server stand-in.
    public class PVDBTableManagerTests : IDisposable
    {
        private readonly StandIn db = new StandIn();

        public void Dispose()
        {
            db.Dispose();
        }

        /// <summary>
        /// Runs a statement through the fixture's manager, outside any form.
        /// </summary>
        private void Sql(string sql)
        {
            db.Manager.ExecuteNonQuery(sql);
        }

        private PVDBTableManager Paging(int rows)
        {
            // Row i gets key 100-i, zkratka A for even i and surname P plus two digits, so P02 has
            // key 98, P12 key 88 and P44 key 56.
            for (int i = 1; i <= rows; i++)
                Sql(string.Format("insert into kontakt (ikontaktkey,czkratka,cprijmeni) values ({0},'{1}','P{2:00}')", 100 - i, i % 2 == 0 ? "A" : "B", i));
            PVDBTableManager list = new PVDBTableManager();
            list.TypeofTablePaging = TypeofTablePaging.Paging;
            list.AddPagingTable("kontakt", "kontakt", "ikontaktkey,czkratka,cprijmeni", "");
            // The list sorts by surname. With 5 rows a page, the 22 filtered rows make pages 1 to
            // 5, and the last page holds 2.
            list.Order.SetOrder("cprijmeni", "ikontaktkey", true);
            list.RowsOnPage = 5;
            // A SystemFilter stays in force when user conditions are removed later.
            list.Filter.AddFilter("czkratka='A'", TypeofFilter.SystemFilter);
            list.FillTable();
            return list;
        }

        private static string[] Names(PVDBTableManager list)
        {
            return list.DataTable("kontakt").Rows.Cast<DataRow>().Select(r => (string)r["cprijmeni"]).ToArray();
        }

        [Fact]
        public void PagingListMovesOverItsPages()
        {
            PVDBTableManager list = Paging(45); // 22 rows under the system filter: P02, P04 ... P44

            list.FirstPage();
            Assert.Equal(new[] { "P02", "P04", "P06", "P08", "P10" }, Names(list));
            Assert.Equal(new[] { 1, 5, 1 }, new[] { list.MinPage, list.MaxPage, list.ActualPage });
            list.NextPage();
            Assert.Equal("P12", Names(list)[0]);
            Assert.Equal(2, list.ActualPage);
            List<string> opened = new List<string>();
            // P12 is the first row of page 2 and the current row, so Edit and Preview carry its
            // key 88 and a new row carries 0.
            list.OnEditRow += (s, e) => opened.Add(e.TypeofEDN + " " + e.IKey);
            list.EditRow();
            list.PreviewRow();
            list.AddNewRow();
            Assert.Equal(new[] { "Edit 88", "Preview 88", "New 0" }, opened);
            list.LastPage();
            // Rows 21 and 22 of the sorted list.
            Assert.Equal(new[] { "P42", "P44" }, Names(list));
            Assert.Equal(5, list.ActualPage);
            list.PriorPage();
            Assert.Equal("P32", Names(list)[0]);
            // Page 3 holds rows 11 to 15.
            list.GetPage(3, SortOrder.Ascending);
            Assert.Equal(new[] { "P22", "P24", "P26", "P28", "P30" }, Names(list));
        }

        [Fact]
        public void FullTextFilterAndSearchFindTheirRows()
        {
            PVDBTableManager list = Paging(45);

            // The full-text filter narrows the 22 rows to the five surnames starting with P3, all
            // on one page.
            list.AddFullTextFilter("P3", "P3", TypeofFilter.UserFilter);
            Assert.Equal(new[] { "P30", "P32", "P34", "P36", "P38" }, Names(list));
            Assert.Equal(1, list.MaxPage);
            Assert.Equal(" where (czkratka='A') ", list.Filter.GetFilterWHERE(TypeofFilter.SystemFilter));
            // Removing the user condition restores all 22 rows and five pages.
            list.FilterRows(TypeofFind.DeleteUserCondition);
            Assert.Equal(5, list.MaxPage);

            // P23 is not in the list, yet the search moves to page 3, where it would sort between
            // P22 and P24.
            list.Search("cprijmeni", "P23");
            Assert.Equal(3, list.ActualPage);
            Assert.Equal("P22", Names(list)[0]);
        }

        private PVDBTableManager Orders()
        {
            // Order 2 has two items and a parameter row, order 3 has one item and order 1 has
            // none.
            Sql("insert into objednav (iobjednavkey,cobjed) values (1,'O1')");
            Sql("insert into objednav (iobjednavkey,cobjed) values (2,'O2')");
            Sql("insert into objednav (iobjednavkey,cobjed) values (3,'O3')");
            Sql("insert into objpol (iobjpolkey,iobjednavkey,ckod,nmnozstvi) values (10,2,'K1',1)");
            Sql("insert into objpol (iobjpolkey,iobjednavkey,ckod,nmnozstvi) values (11,2,'K2',2)");
            Sql("insert into objpol (iobjpolkey,iobjednavkey,ckod,nmnozstvi) values (12,3,'K3',3)");
            Sql("insert into objparam (iobjparamkey,iobjednavkey,ckodpara,cparam) values (20,2,'MONAN','Tým A')");
            // Counters at 3 and 12 make the next new keys 4 for an order and 13 for an item.
            Sql("insert into keys (keyname,value) values ('objednav',3)");
            Sql("insert into keys (keyname,value) values ('objpol',12)");
            // The objpol value in cseznampolozek lists objpol as objednav's item table.
            Sql("insert into tabulky (ctablename,calias,cseznampolozek,cvazbaparent) values ('objednav','objednav','objpol','')");
            Sql("insert into tabulky (ctablename,calias,cseznampolozek,cvazbaparent) values ('objpol','objpol','','')");
            PVDBTableManager form = new PVDBTableManager();
            form.AddMainTable("objednav", "objednav", "*", "");
            // objpol names no link columns; objparam names iobjednavkey on both sides.
            form.AddChildTable("objpol", "objpol", "objednav", "*", "");
            form.AddChildTable("objparam", "objparam", "objednav", "*", "", "iobjednavkey", "iobjednavkey");
            // Key 2 is the order that FillTable loads.
            form.IKeyforMainTable = 2;
            form.FillTable();
            return form;
        }

        private object[] Column(string sql)
        {
            // Returns the first column of every row the query yields.
            return db.Manager.GetTablebySQLCommand("x", sql).Rows.Cast<DataRow>().Select(r => r[0]).ToArray();
        }

        [Fact]
        public void MasterRecordMovesWithItsChildren()
        {
            PVDBTableManager form = Orders();
            List<string> events = new List<string>();
            form.OnEnterRowChild += (s, e) => events.Add("enter " + e.DataRow[1]);
            form.OnExitRowChild += (s, e) => events.Add("exit " + e.DataRow[1]);

            Assert.Equal(2, form.DataTable("objpol").Rows.Count);
            Assert.Equal("Tým A", form.DataTable("objparam").Rows[0]["cparam"]);

            // Moves within the child table only, from K1 to K2, the last row, firing exit for the
            // old row and enter for the new one. A further NextRow reports None.
            form.AliasActual = "objpol";
            Assert.Equal(WhatDataRead.Last, form.NextRow());
            Assert.Equal(new[] { "exit 2", "enter 2" }, events);
            Assert.Equal("K2", form.GetInfoTable("objpol").ActualDataRow["ckod"]);
            Assert.Equal(WhatDataRead.None, form.NextRow());

            form.AliasActual = "objednav";
            // Moving the master row reloads the children: order 3 brings K3, and order 1 brings
            // none.
            form.NextRow();
            Assert.Equal(3, form.IKeyforMainTable);
            Assert.Equal("K3", form.DataTable("objpol").Rows[0]["ckod"]);
            form.FirstRow();
            Assert.Equal(1, form.IKeyforMainTable);
            Assert.Empty(form.DataTable("objpol").Rows);
            form.LastRow();
            Assert.Equal(3, form.IKeyforMainTable);
            form.PriorRow();
            Assert.Equal(2, form.IKeyforMainTable);
            Sql("update objednav set cobjed='O2b' where iobjednavkey=2");
            // ReRead fetches the current record again, so the outside update shows; ReRead(3)
            // loads key 3 instead.
            form.ReRead();
            Assert.Equal("O2b", form.DataTable("objednav").Rows[0]["cobjed"]);
            form.ReRead(3);
            Assert.Equal("O3", form.DataTable("objednav").Rows[0]["cobjed"]);
        }

        [Fact]
        public void NewRecordWithItemGetsKeysOnSaveAndArchiveCopies()
        {
            PVDBTableManager form = Orders();
            form.AddNewRow();
            // A new master record has a negative key until it is saved.
            Assert.True(form.IKeyforMainTable < 0);
            form.DataTable("objednav").Rows[0]["cobjed"] = "O4";
            form.AliasActual = "objpol";
            form.AddNewRow();
            form.DataTable("objpol").Rows[0]["ckod"] = "K4";
            form.AliasActual = "objednav";

            // Saving issues key 4 from the counter, writes it into the new item's iobjednavkey and
            // gives the item key 13. It archives the order with N and copies the item into
            // a_objpol.
            Assert.True(form.SaveRow());

            Assert.Equal(4, form.IKeyforMainTable);
            Assert.Equal(new object[] { 4 }, Column("select iobjednavkey from objpol where ckod='K4'"));
            Assert.Equal(new object[] { 13 }, Column("select iobjpolkey from objpol where ckod='K4'"));
            Assert.Equal(new object[] { "N" }, Column("select ctyparchiv from a_objednav where iobjednavkey=4"));
            Assert.Equal(new object[] { "K4" }, Column("select ckod from a_objpol where iobjednavkey=4"));
        }

        [Fact]
        public void DuplicateCopiesTheRecordAndItsItems()
        {
            PVDBTableManager form = Orders();
            // The copy of order 2 and its items is saved as order 4. Order 2 keeps its two items
            // and is left without a lock.
            form.DuplicateRow();
            Assert.True(form.SaveRow());

            Assert.Equal(4, form.IKeyforMainTable);
            Assert.Equal(new object[] { DBNull.Value }, Column("select ilockuzivid from objednav where iobjednavkey=2"));
            Assert.Equal(new object[] { "O2" }, Column("select cobjed from objednav where iobjednavkey=4"));
            Assert.Equal(new object[] { "K1", "K2" }, Column("select ckod from objpol where iobjednavkey=4 order by ckod"));
            Assert.Equal(2, Column("select ckod from objpol where iobjednavkey=2").Length);
        }

        [Fact]
        public void EditSavesAndDeleteRemovesTheItemsToo()
        {
            PVDBTableManager form = Orders();
            form.DataTable("objednav").Rows[0]["cobjed"] = "O2x";
            form.AliasActual = "objpol";
            // Deletes the current item, K1, which stays in the DataTable as Deleted, so K2 is
            // still Rows[1] below.
            Assert.True(form.DeleteRow());
            form.DataTable("objpol").Rows[1]["nmnozstvi"] = 5m;
            form.AliasActual = "objednav";
            // UpdateTable saves the master and its items. Afterwards K1 is gone from the table,
            // and K2, now Rows[0], is Unchanged; the edit is archived as E.
            Assert.True(form.UpdateTable());
            Assert.Equal(DataRowState.Unchanged, form.DataTable("objpol").Rows[0].RowState);
            Assert.Equal(new object[] { "O2x" }, Column("select cobjed from objednav where iobjednavkey=2"));
            Assert.Equal(new object[] { "K2" }, Column("select ckod from objpol where iobjednavkey=2"));
            Assert.Equal(new object[] { "E" }, Column("select ctyparchiv from a_objednav where iobjednavkey=2"));

            // Deleting the master also deletes its items; order 3's K3 is untouched.
            Assert.True(form.DeleteRow());
            Assert.Empty(Column("select * from objednav where iobjednavkey=2"));
            Assert.Empty(Column("select * from objpol where iobjednavkey=2"));
            Assert.Equal(new object[] { "K3" }, Column("select ckod from objpol"));
        }

        [Fact]
        public void EditingLocksTheRecordUntilItEnds()
        {
            PVDBTableManager form = Orders();
            // Opening key 2 for editing locks it: ilockuzivid holds 9999, and another connection
            // locking as user 5 fails.
            form.GetDataRow(new PVDBFormEditArgs(2, TypeofEDN.Edit, null, null));
            Assert.True(form.EditAble);
            Assert.Equal(new object[] { 9999 }, Column("select ilockuzivid from objednav where iobjednavkey=2"));
            Assert.False(db.Connect().LockTable(form.GetInfoTable("objednav"), 5, out DateTime? refused));

            // LockTable succeeds while the form already holds the lock. Turning EditAble off
            // releases it and clears ilockuzivid.
            Assert.True(form.LockTable());
            form.EditAble = false;
            Assert.Equal(new object[] { DBNull.Value }, Column("select ilockuzivid from objednav where iobjednavkey=2"));
        }

        [Fact]
        public void SaveErrorBecomesTheFormsMessage()
        {
            PVDBTableManager form = new PVDBTableManager();
            form.AddMainTable("kontakt", "kontakt", "*", "");
            // Key 0 loads no record, which leaves an empty form for AddNewRow.
            form.IKeyforMainTable = 0;
            form.FillTable();
            form.AddNewRow();
            form.DataTable("kontakt").Rows[0]["cprijmeni"] = "Bez zkratky";

            // The missing czkratka fails the save. The form's message names the field, and nothing
            // is written.
            Assert.False(form.SaveRow());
            Assert.Contains("czkratka", form.LongZprava.GetMessage());
            Assert.Empty(Column("select * from kontakt"));
        }
    }
}
