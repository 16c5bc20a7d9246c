/*
 * Drives PVDBManager against the database of a StandIn fixture, covering ad hoc SQL, transactions,
 * key counters, writes with archive copies, DataRow and DataTable saves, record locks, attachments
 * and save-error events. xUnit builds a new class instance for each test and disposes it
 * afterwards, so every test starts from its own StandIn and Manager. Writes go through the
 * manager, and counts are read back through StandIn.Scalar via Count. The lock test adds a second
 * manager from db.Connect to act as another user.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using TelroLor;
using Xunit;

namespace Program.Tests
{
    // PVDBManager's jobs through the SQL Server stand-in.
    public class PVDBManagerTests : IDisposable
    {
        /// <summary>
        /// Created with each test instance and released by Dispose below when the test ends.
        /// </summary>
        private readonly StandIn db = new StandIn();
        private PVDBManager M { get { return db.Manager; } }

        public void Dispose()
        {
            db.Dispose();
        }

        /// <summary>
        /// Counts kontakt rows, optionally under a where clause; an empty string means all rows.
        /// count(*) comes back as int, hence the cast.
        /// </summary>
        private int Count(string where)
        {
            return (int)db.Scalar("select count(*) from kontakt" + (where == "" ? "" : " where " + where));
        }

        [Fact]
        public void ConnectsAndAClosedPortIsNoConnection()
        {
            PVDBManager closed = new PVDBManager();
            // The comma form is SQL Server's host,port syntax. Nothing answers on port 1, so
            // CreateConnection returns false instead of throwing, and IsConnect stays false.
            Assert.False(closed.CreateConnection("127.0.0.1,1", "KIN", "sa", "heslo"));
            Assert.False(closed.IsConnect);
        }

        [Fact]
        public void AdHocSqlReadsWhatItWrote()
        {
            Assert.Equal(1, M.ExecuteNonQuery("insert into kontakt (ikontaktkey,czkratka,cprijmeni,dnarozeni) values (1,'A','Novák','24.12.1980')"));
            Assert.Equal(1, M.ExecuteNonQuery("insert into kontakt (ikontaktkey,czkratka,cprijmeni) values (@k,@z,@p)",
                new[] { new SqlParameter("@k", 2), new SqlParameter("@z", "B"), new SqlParameter("@p", "Černá") }));

            Assert.Equal(2, Count(""));
            DataTable dt = M.GetTable("kontakt", "k", "ikontaktkey,cprijmeni", "czkratka<>'X'", "ikontaktkey desc");
            // Ordered by key descending, so key 2 comes first.
            Assert.Equal(new object[] { 2, 1 }, new[] { dt.Rows[0][0], dt.Rows[1][0] });
            Assert.Equal("Černá", dt.Rows[0]["cprijmeni"]);
            Assert.Equal(new DateTime(1980, 12, 24), M.GetTableRowByID("kontakt", "k", 1, "*").Rows[0]["dnarozeni"]);
            Assert.Single(M.GetTableRowsByID("kontakt", "k", "ikontaktkey", 2, "*", "").Rows);
            // Only Novák has a birth date; Černá's null date fails the comparison, so one row is
            // returned.
            Assert.Equal(1, M.GetTablebySQLCommand("x", "select * from kontakt where dnarozeni < '1.1.1990'").Rows.Count);
        }

        [Fact]
        public void TransactionKeepsOrUndoes()
        {
            M.BeginTransaction();
            M.ExecuteNonQuery("insert into kontakt (ikontaktkey,czkratka) values (1,'A')");
            // Inside the transaction, the manager's own command sees the uncommitted row.
            Assert.Equal(1, (int)M.ExecuteScalar(M.SqlCommand("select count(*) from kontakt")));
            M.EndTransaction();
            // EndTransaction commits, so the row survives past the transaction.
            Assert.Equal(1, Count(""));

            M.BeginTransaction();
            M.ExecuteNonQuery("delete from kontakt");
            M.RollbackTransaction();
            Assert.Equal(1, Count(""));

            // The isolation-level overload returns the transaction, which is handed back to
            // RollbackTransaction.
            SqlTransaction level = M.BeginTransaction(IsolationLevel.ReadCommitted);
            M.ExecuteNonQuery("delete from kontakt");
            M.RollbackTransaction(level);
            Assert.Equal(1, Count(""));
        }

        [Fact]
        public void KeysCountUpFromTheCounter()
        {
            Assert.Equal(1, M.GetKeyForTableName("kontakt"));
            Assert.Equal(2, M.GetKeyForTableName("kontakt"));
            // Reserving five keys returns the first of the block, 3, and uses up 3 to 7, so the
            // next single key is 8.
            Assert.Equal(3, M.GetKeysForTableName("kontakt", 5));
            Assert.Equal(8, M.GetKeyForTableName("kontakt"));

            M.ExecuteNonQuery("insert into kontakt (ikontaktkey,czkratka) values (40,'A')");
            // Refresh sets the counter to the highest key in the table, 40, so the next key issued
            // is 41.
            Assert.Equal(40, M.RefreshKeyforTableName("kontakt"));
            Assert.Equal(41, M.GetKeyForTableName("kontakt"));
        }

        [Fact]
        public void RowsAreWrittenWithArchiveCopies()
        {
            // Registers kontakt in tabulky before any archived write.
            M.ExecuteNonQuery("insert into tabulky (ctablename,calias,cseznampolozek,cvazbaparent) values ('kontakt','kontakt','','')");

            // No key column is given, yet the later calls find the row under key 1.
            Assert.Equal(1, M.InsertRow("kontakt", "czkratka,cprijmeni", "'A','Novák'", TypeofArchive.AddNew));
            Assert.Equal(1, M.UpdateRowByID("kontakt", "cprijmeni='Nová'", 1, TypeofArchive.Edit));
            // Without a TypeofArchive argument no archive row is written; the same holds for the
            // second InsertRow below.
            Assert.Equal(1, M.UpdateRowByID("kontakt", "cjmeno='Jana'", 1));
            Assert.Equal(1, M.UpdateRows("kontakt", "cjmeno='Eva'", "czkratka='A'", TypeofArchive.Edit));
            // Column 0 of the first query is cjmeno and of the second cprijmeni, giving "Eva
            // Nová".
            Assert.Equal("Eva Nová", M.GetTableRowByID("kontakt", "k", 1, "cjmeno,cprijmeni").Rows[0][0] + " " + M.GetTableRowByID("kontakt", "k", 1, "cprijmeni").Rows[0][0]);
            Assert.Equal(1, M.DeleteRowByID("kontakt", 1, TypeofArchive.Delete));
            Assert.Equal(1, M.InsertRow("kontakt", "czkratka,cprijmeni", "'B','Malý'"));
            Assert.Equal(1, M.DeleteRows("kontakt", "czkratka='B'", TypeofArchive.Delete));
            Assert.Equal(0, Count(""));

            DataTable archive = M.GetTablebySQLCommand("a", "select ctyparchiv,cprijmeni from a_kontakt order by iarchivkey");
            // Five copies: N for the insert, E for each archived update and D for each delete. The
            // unarchived update and insert add nothing.
            Assert.Equal(new object[] { "N", "E", "E", "D", "D" }, archive.Rows.Cast<DataRow>().Select(r => r[0]).ToArray());
            Assert.Equal("Nová", archive.Rows[3][1]);
            Assert.Equal("Malý", archive.Rows[4][1]);
        }

        [Fact]
        public void DataRowsAreInsertedUpdatedAndDeleted()
        {
            // The where 1=2 matches nothing, giving an empty table that still has kontakt's
            // columns for a new row.
            DataTable dt = M.GetTable("kontakt", "kontakt", "*", "1=2", "");
            DataRow dr = dt.NewRow();
            dr["ikontaktkey"] = 7;
            dr["czkratka"] = "A";
            dr["cprijmeni"] = "Malá";
            dt.Rows.Add(dr);
            Assert.Equal(1, M.DoInsertRow("kontakt", dr, ""));
            // AcceptChanges turns the added row Unchanged, so the edit below makes it Modified
            // rather than still Added.
            dt.AcceptChanges();
            dr["cprijmeni"] = "Velká";
            Assert.Equal(1, M.DoUpdateRow("kontakt", dr, ""));
            Assert.Equal("Velká", M.GetTableRowByID("kontakt", "k", 7, "cprijmeni").Rows[0][0]);
            // Delete marks the row Deleted; DoDeleteRow then removes it from the database.
            dr.Delete();
            Assert.Equal(1, M.DoDeleteRow("kontakt", dr));
            Assert.Equal(0, Count(""));
        }

        [Fact]
        public void DataTableSavesAddedModifiedAndDeletedRows()
        {
            M.ExecuteNonQuery("insert into kontakt (ikontaktkey,czkratka,cprijmeni) values (1,'A','Stará')");
            DataTable dt = M.GetTable("kontakt", "kontakt", "*", "", "ikontaktkey");
            dt.Rows[0]["cprijmeni"] = "Nová";
            DataRow added = dt.NewRow();
            added["ikontaktkey"] = 2;
            added["czkratka"] = "B";
            dt.Rows.Add(added);

            // One call saves the modified row and the added row together.
            Assert.True(M.UpdateRows("kontakt", dt, ""));
            Assert.Equal("Nová", M.GetTableRowByID("kontakt", "k", 1, "cprijmeni").Rows[0][0]);
            Assert.Equal(2, Count(""));

            // DataRow.Delete drops an Added row outright. The count falling to 1 therefore shows
            // the first save accepted its changes and left row 2 Unchanged.
            dt.Rows[1].Delete();
            Assert.True(M.UpdateRows("kontakt", dt, ""));
            Assert.Equal(1, Count(""));

            DataRow refused = dt.NewRow();
            refused["ikontaktkey"] = 1;
            dt.Rows.Add(refused);
            // Key 1 already exists, so the save fails, returns false and leaves the refused row in
            // Added state instead of accepting it.
            Assert.False(M.UpdateRows("kontakt", dt, ""));
            Assert.Equal(DataRowState.Added, refused.RowState);
        }

        [Fact]
        public void SecondUserIsRefusedWhileTheFirstHoldsTheLock()
        {
            M.ExecuteNonQuery("insert into kontakt (ikontaktkey,czkratka) values (5,'A')");
            M.ExecuteNonQuery("insert into uzivatele (iuzivatelid,clogin) values (1,'novak')");
            // LockTable works on a PVDBTable, so a form with kontakt as main table and key 5
            // supplies one.
            PVDBTableManager form = new PVDBTableManager();
            form.AddMainTable("kontakt", "kontakt", "*", "");
            form.IKeyforMainTable = 5;
            form.FillTable();
            PVDBTable tbl = form.GetInfoTable("kontakt");
            PVDBManager second = db.Connect();
            string warning = null;
            second.OnWarningExistLockTable += (s, e) => warning = e.Message;

            DateTime? t1, t2;
            // Locking hands out the timestamp that ExistLockTable and UnlockTable must be given
            // back.
            Assert.True(M.LockTable(tbl, 1, out t1));
            Assert.True(M.ExistLockTable(tbl, 1, t1));
            Assert.False(second.LockTable(tbl, 2, out t2));
            // The warning names the lock holder by the clogin stored for user 1 in uzivatele.
            Assert.Contains("novak", warning);
            DateTime? stamp; int user; string name;
            Assert.True(second.ActualLockTable(tbl, out stamp, out user, out name));
            Assert.Equal(1, user);
            // User 2 cannot release user 1's lock even with the right timestamp. Only the holder
            // can, after which user 2 can lock.
            Assert.False(second.UnlockTable(tbl, 2, t1));
            Assert.True(M.UnlockTable(tbl, 1, t1));
            Assert.True(second.LockTable(tbl, 2, out t2));
        }

        [Fact]
        public void AttachmentsAreReadByAliasAndOrder()
        {
            // One command is run twice with new parameter values; gattachment is typed Image so
            // the byte array goes in as binary.
            SqlCommand cmd = M.SqlCommand("insert into attachment (iattachmentkey,calias,ialiaskey,nporadi,gattachment) values (@k,'kontakt',5,@n,@g)");
            cmd.Parameters.AddWithValue("@k", 1);
            cmd.Parameters.AddWithValue("@n", 1);
            cmd.Parameters.Add("@g", SqlDbType.Image).Value = new byte[] { 1, 2, 3 };
            M.ExecuteNonQuery(cmd);
            cmd.Parameters["@k"].Value = 2;
            cmd.Parameters["@n"].Value = 2;
            cmd.Parameters["@g"].Value = new byte[] { 9 };
            M.ExecuteNonQuery(cmd);

            // Both attachments of kontakt 5 come back as one comma-separated string.
            Assert.Equal("1,2", M.GetAttachmentList("kontakt", 5));
            Assert.Equal(new byte[] { 9 }, M.GetAttachment("kontakt", 5, 2));
            // Number 0 returns the first attachment, and a key with no attachments returns null.
            Assert.Equal(new byte[] { 1, 2, 3 }, M.GetAttachment("kontakt", 5, 0));
            Assert.Null(M.GetAttachment("kontakt", 6, 0));
        }

        [Fact]
        public void SaveErrorsNameTheirTableAndField()
        {
            PVDBManagerErrorArgs rule = null, key = null;
            // The handlers record the event arguments and set Zpracovano. The failing statements
            // then return -1 instead of a row count.
            M.OnErrorRuleField += (s, e) => { rule = e; e.Zpracovano = true; };
            M.OnErrorPrimaryKey += (s, e) => { key = e; e.Zpracovano = true; };
            M.ExecuteNonQuery("insert into kontakt (ikontaktkey,czkratka,ckontaktid) values (1,'A','1')");

            // Missing czkratka raises OnErrorRuleField; the repeated ckontaktid then raises
            // OnErrorPrimaryKey with ix_kontakt_id in its Info.
            Assert.Equal(-1, M.ExecuteNonQuery("insert into kontakt (ikontaktkey,cprijmeni) values (2,'Bez zkratky')"));
            Assert.Equal(-1, M.ExecuteNonQuery("insert into kontakt (ikontaktkey,czkratka,ckontaktid) values (3,'A','1')"));

            Assert.Equal("kontakt", rule.TableName);
            Assert.Equal("czkratka", rule.Field);
            Assert.Equal("kontakt", key.TableName);
            Assert.Contains("ix_kontakt_id", key.Info);
        }
    }
}
