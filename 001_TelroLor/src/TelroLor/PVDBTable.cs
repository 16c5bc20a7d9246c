/*
 * Wraps one SQL Server table as a DataTable and keeps its select list, key name, relation to a
 * mother table and edit permissions. InitTable fixes the names and the table type (Main, Children
 * or Foreign) from the mother alias and foreign keys. The CreateObsluha methods build a where
 * clause, FillTablewithWhere turns it into a select, and FillTable loads the rows into the
 * manager's shared DataSet or into a private DataTable. Update sends inserted, changed and deleted
 * rows row by row through the static Manager, and AcceptChanges(DataSet) then commits the rows in
 * memory. PVDBTable_PositionChanged calls the table manager's exit and enter hooks in a fixed
 * order.
 */
namespace TelroLor
{
    using System;
    using System.Text;
    using System.Data;
    using System.Data.SqlClient;
    using PVKernel;
    using System.Diagnostics;
    using System.ComponentModel;
    using static TelroLor.PVStatic;

    /// <summary>
    /// Informace o tabulce
    /// </summary>
    public class PVDBTable
    {
        #region Metody

        /// <summary>
        /// Základní konstruktor
        /// </summary>
        /// <param name="ctablename"></param>
        /// <param name="calias"></param>
        /// <param name="cfields"></param>
        /// <param name="cnofields"></param>
        /// <param name="tablemanager"></param>
        public PVDBTable(string ctablename, string calias, string cfields, string cnofields, PVDBTableManager tablemanager)
        {
            // Passes empty mother alias and keys, so InitTable classifies the table as Main.
            InitTable(ctablename, calias, cfields, cnofields, "", "", "", "", tablemanager);
        }


        /// <summary>
        /// Bez table manageru, konstruktor pro repair
        /// </summary>
        /// <param name="ctablename"></param>
        /// <param name="calias"></param>
        /// <param name="cfields"></param>
        /// <param name="cnofields"></param>
        public PVDBTable(string ctablename, string calias, string cfields, string cnofields)
        {
            // Without a table manager, FillTable fills a private DataTable, CreateObsluhaMain
            // filters on key 0, and TestandSetAllow turns every AllowNew, AllowEdit or AllowDelete
            // assignment into false.
            InitTable(ctablename, calias, cfields, cnofields, "", "", "", "");
        }


        /// <summary>
        /// Konstruktor pro vztah 1:N
        /// </summary>
        /// <param name="ctablename"></param>
        /// <param name="calias"></param>
        /// <param name="cfields"></param>
        /// <param name="cnofields"></param>
        /// <param name="ctablematka"></param>
        /// <param name="caliasmatka"></param>
        /// <param name="tablemanager"></param>
        public PVDBTable(string ctablename, string calias, string cfields, string cnofields, string ctablematka, string caliasmatka, PVDBTableManager tablemanager)
        {
            // Both keys are set to the mother's own key name, so InitTable always classifies this
            // table as Children. For example, mother "zeme" gives "izemekey" on both sides.
            InitTable(ctablename, calias, cfields, cnofields, ctablematka, caliasmatka, "i" + ctablematka + "key", "i" + ctablematka + "key", tablemanager);
        }


        /// <summary>
        ///  Konstruktor pro vztah 1:N pro překladové tabulky
        /// </summary>
        /// <param name="ctablename"></param>
        /// <param name="calias"></param>
        /// <param name="cfields"></param>
        /// <param name="cnofields"></param>
        /// <param name="ctablematka"></param>
        /// <param name="caliasmatka"></param>
        /// <param name="cforeignkey"></param>
        /// <param name="tablemanager"></param>
        public PVDBTable(string ctablename, string calias, string cfields, string cnofields, string ctablematka, string caliasmatka, string cforeignkey, PVDBTableManager tablemanager)
        {
            // The same key is used on both sides. If it equals "i" + mother table + "key", the
            // table becomes Children. Any other name, such as "ckodzeme" under mother "zeme",
            // makes it Foreign.
            InitTable(ctablename, calias, cfields, cnofields, ctablematka, caliasmatka, cforeignkey, cforeignkey, tablemanager);
        }


        /// <summary>
        /// Standardní konstrúktor pro vztah 1:M
        /// </summary>
        /// <param name="ctablename">tablename</param>
        /// <param name="calias">alias</param>
        /// <param name="cfields">Fields</param>
        /// <param name="cnofields">Nosave fields</param>
        /// <param name="ctablematka">Table matka</param>
        /// <param name="caliasmatka">Alias matka</param>
        /// <param name="cforeignkey">Foreign key</param>
        /// <param name="cforeignkeymatka">Foreign key pro tabulku matky</param>
        /// <param name="tablemanager">TableManager</param>
        public PVDBTable(string ctablename, string calias, string cfields, string cnofields, string ctablematka, string caliasmatka, string cforeignkey, string cforeignkeymatka, PVDBTableManager tablemanager)
        {
            // The only constructor that lets the child's key name differ from the mother's key
            // name. With two different names the table is Foreign unless the mother key matches
            // the "i" + mother + "key" pattern.
            InitTable(ctablename, calias, cfields, cnofields, ctablematka, caliasmatka, cforeignkey, cforeignkeymatka, tablemanager);
        }


        /// <summary>
        /// Konstruktor pro třídu, nastaví aliasy
        /// </summary>
        /// <param name="ctablename"></param>
        /// <param name="calias"></param>
        /// <param name="cfields"></param>
        /// <param name="cnofields"></param>
        /// <param name="ctablematka"></param>
        /// <param name="caliasmatka"></param>
        protected void InitTable(string ctablename, string calias, string cfields, string cnofields, string ctablematka, string caliasmatka, string cforeignkey, string cforeignkeymatka, PVDBTableManager tablemanager)
        {
            // fields keeps plain column names, while fieldsSQL keeps the select list. They start
            // out equal and diverge once CheckFields or AddColumn adds computed expressions.
            this.fields = cfields;
            this.fieldsSQL = cfields;
            this.tablemanager = tablemanager;
            this.nosavefields = cnofields.ToLower();
            // Everything is lowercased here, so later comparisons against "i" + name + "key"
            // patterns and the lowercase output of GetNameFields match regardless of how the
            // caller spelled the names.
            this.tablename = ctablename.ToLower();
            if (calias == "" || calias == null)
            {
                // With no alias given, the DataSet table name falls back to the lowercased SQL
                // table name.
                this.alias = this.TableName;
            }
            else
            {
                this.alias = calias.ToLower();
            }
            this.aliasmatka = caliasmatka.ToLower();
            this.tablematka = ctablematka.ToLower();
            this.foreignkey = cforeignkey.ToLower();
            this.foreignkeymatka = cforeignkeymatka.ToLower();
            this.sda = new SqlDataAdapter();
            // The primary key name is derived from the table name. For example, table "Osoba"
            // gives "iosobakey". Update, AcceptChanges and CreateObsluhaMain all rely on a column
            // of this name.
            this.keyname = "i" + this.TableName + "key";
            // An empty mother alias means a top-level table. Otherwise the mother-side key
            // decides: the mother's own primary key name means Children, anything else means
            // Foreign.
            if (this.AliasMatka == "" || this.AliasMatka == null)
            {
                this.tabletype = PVDBTableType.Main;
            }
            else
            {
                if (this.ForeignKeyMatka.ToLower() == "i" + this.TableMatka + "key")
                {
                    this.tabletype = PVDBTableType.Children;
                }
                else
                {
                    this.tabletype = PVDBTableType.Foreign;
                }
            }
        }



        /// <summary>
        /// Naplní sloupce Defaultními hodnotami
        /// </summary>
        public void FillDefaultValues()
        {
            // Runs over the loaded DataTable's columns, not over Columns, so the metadata only
            // reaches columns that were actually selected. Columns without metadata are skipped.
            for (int i = 0; i < this.DataTable.Columns.Count; i++)
            {
                DataColumn dccol;
                PVDBColumn col;
                dccol = this.DataTable.Columns[i];
                col = this.Columns.GetColumn(dccol.ColumnName);
                if (col == null)
                {
                    continue;
                }
                dccol.AllowDBNull = col.AllowDBNull;
                // A default whose text contains "()", such as a server function call, is not
                // copied, because the DataColumn would store that text as a literal value in new
                // rows.
                if (col.DefaultValue!=null && !col.DefaultValue.ToString().Contains("()" ))
                {
                    dccol.DefaultValue = col.DefaultValue;
                }
            }
        }
        /// <summary>
        /// Vnitřní funkce pro konstrukce třídy
        /// </summary>
        /// <param name="ctablename"></param>
        /// <param name="calias"></param>
        /// <param name="cfields"></param>
        /// <param name="cnofields"></param>
        /// <param name="ctablematka"></param>
        /// <param name="caliasmatka"></param>
        protected void InitTable(string ctablename, string calias, string cfields, string cnofields, string ctablematka, string caliasmatka, string cforeignkey, string cforeignkeymatka)
        {
            // Same steps as the other InitTable, except that tablemanager is forced to null. See
            // the constructor without a manager for what that changes.
            this.fields = cfields;
            this.fieldsSQL = cfields;
            this.tablemanager = null;
            this.nosavefields = cnofields.ToLower();
            this.tablename = ctablename.ToLower();
            if (calias == "" || calias == null)
            {
                this.alias = this.TableName;
            }
            else
            {
                this.alias = calias.ToLower();
            }
            this.aliasmatka = caliasmatka.ToLower();
            this.tablematka = ctablematka.ToLower();
            this.foreignkey = cforeignkey.ToLower();
            this.foreignkeymatka = cforeignkeymatka.ToLower();
            this.sda = new SqlDataAdapter();
            this.keyname = "i" + this.TableName + "key";
            if (this.AliasMatka == "" || this.AliasMatka == null)
            {
                this.tabletype = PVDBTableType.Main;
            }
            else
            {
                if (this.ForeignKeyMatka.ToLower() == "i" + this.TableMatka + "key")
                {
                    this.tabletype = PVDBTableType.Children;
                }
                else
                {
                    this.tabletype = PVDBTableType.Foreign;
                }
            }
        }


        /// <summary>
        /// Uloží se ta tabulka v Dataset
        /// </summary>
        /// <param name="ds">Dataset</param>
        /// <returns>true úspěch</returns>
        public bool Update(DataSet ds)
        {
            // Saves the DataSet table named by Alias, which need not be this object's own
            // DataTable reference.
            return Update(ds.Tables[this.Alias]);
        }


        /// <summary>
        /// Uloží se ta tabulka v Datatable
        /// </summary>
        /// <returns>true úspěch</returns>
        public bool Update()
        {
            return Update(this.DataTable);
        }


        /// <summary>
        /// Uloží se ta tabulka v Datatable
        /// </summary>
        /// <param name="dt"></param>
        /// <returns>true úspěch</returns>
        protected bool Update(DataTable dt)
        {


            // Rows are sent one at a time. Nothing here calls AcceptChanges, so the rows keep
            // their states until AcceptChanges(DataSet) is called after a successful save.
            int i, keyidx;
            int ires = -1, updatecol = -1;
            int idoupdate = 0;
            DataRow row;
            // A single timestamp is taken for the whole call, so every row saved together gets the
            // same tstamp.
            DateTime now = Manager.GetDateTime;
            DataRowState state;
            bool error = false;

            int iuzivid = this.UzivatelID;
            keyidx = dt.Columns[this.KeyName].Ordinal;
            for (i = 0; i < dt.Rows.Count; i++)
            {
                row = dt.Rows[i];
                state = row.RowState;
                if ((state == DataRowState.Unchanged) || (state == DataRowState.Detached))
                {
                    continue;
                }

                #region Kontrola Zámků
                // Only for modified rows of a Main table: clearing the lock columns in the saved
                // row releases the record lock as part of the same update. The code assumes
                // tlockdate exists whenever ilockuzivid does.
                if (this.TableType == PVDBTableType.Main)
                {
                    if ((state != DataRowState.Deleted) && (state != DataRowState.Added))
                    {
                        if (Utility.PVDBToolsforData.ExistsColumn(dt, "ilockuzivid"))
                        {
                            ires = dt.Columns["ilockuzivid"].Ordinal;
                            updatecol = dt.Columns["tlockdate"].Ordinal;

                            dt.Rows[i][ires] = DBNull.Value;
                            dt.Rows[i][updatecol] = DBNull.Value;
                        }
                    }
                }
                #endregion

                {
                    // Reset to -1, so a state that matches no case below counts as a failure.
                    idoupdate = -1;
                    if (state != DataRowState.Deleted)
                    {
                        // Deleted rows cannot be written to, so only added and modified rows get
                        // the user id and timestamp. Assigning them does not change an Added or
                        // Modified state.
                        row["iuzivid"] = iuzivid;
                        row["tstamp"] = now;
                    }
                    switch (row.RowState)
                    {
                        case DataRowState.Added:
                            idoupdate = this.Manager.DoInsertRow(this.tablename, row, nosavefields);
                            break;
                        case DataRowState.Deleted:
                            idoupdate = Manager.DoDeleteRow(this.tablename, row);
                            break;
                        case DataRowState.Modified:
                            idoupdate = Manager.DoUpdateRow(this.tablename, row, nosavefields);
                            break;
                    }
                    // A negative result stops the loop at once, leaving later rows unsaved.
                    if (idoupdate < 0)
                    {
                        error = true;
                        break;
                    }
                    // Zero affected rows is tolerated for a delete, which is only logged, but is
                    // an error for an insert or update. The loop still continues to the next row.
                    if (idoupdate == 0)
                    {
                        if (row.RowState == DataRowState.Deleted)
                        {
                            this.Manager.WriteLine("Deleted Nepodařilo se zpracovat " + this.Alias + " řádek " + i.ToString());
                        }
                        else
                        {
                            this.Manager.WriteError("Nepodařilo se zpracovat " + this.Alias + " řádek " + i.ToString());
                            error = true;
                        }
                    }
                }
            }
            return !error;
        }

        /// <summary>
        /// AcceptChanges jakoby by byly uloženy, rychlá metoda. Musí se akceptovat celá komplet tabulka
        /// </summary>
        /// <param name="ds"></param>
        /// <returns></returns>
        public bool AcceptChanges(DataSet ds)
        {
            int i;
            DataRow row;
            DataTable dt = ds.Tables[this.Alias];
            // now and error are never changed afterwards, so the method returns true in every
            // path.
            DateTime now = Manager.GetDateTime;
            DataRowState state;
            bool error = false;
            int keyidx;
            keyidx = dt.Columns[this.KeyName].Ordinal;
            // From the last row back: accepting a deleted row removes it from Rows, and no row
            // that is still to come slides into its place.
            for (i = dt.Rows.Count - 1; i >= 0; i--)
            {
                row = dt.Rows[i];
                state = row.RowState;
                if ((state == DataRowState.Unchanged) || (state == DataRowState.Detached))
                {
                    continue;
                }
                // Deleted rows are committed, which removes them from Rows. Other rows are
                // committed only once their key is positive. For example, an added row still
                // holding key -1 stays Added, while one that received key 57 becomes Unchanged.
                if (state == DataRowState.Deleted || (int)row[keyidx] > 0)
                {
                    row.AcceptChanges();
                }
            }
            return !error;
        }


        /// <summary>
        /// It fills the datatable table with SQL statement
        /// </summary>
        /// <param name="cwhere">dodatek k SQL</param>
        /// <returns>true OK</returns>
        private bool FillTablewithWhere(string cwhere)
        {
            string command = "";
            // "TOP" is a marker, not SQL. It yields "Select TOP 1 fields from table joins" with no
            // where clause.
            if (cwhere == "TOP")
            {
                command = string.Format("Select TOP 1 {0} from {1} {2}", this.FieldsSQL, this.TableName, this.Joins.GetJoins());
            }
            else
            {
                // Any other value is appended verbatim after the joins. For example, FieldsSQL
                // "a,b", table "osoba" and "where iosobakey=5" give "Select a,b from osoba
                // <joins> where iosobakey=5 ".
                command = string.Format("Select {0} from {1}  {2} {3} ",
                     this.FieldsSQL, this.TableName, this.Joins.GetJoins(), cwhere);
            }
            return FillTable(command);
        }


        /// <summary>
        /// Nastaví fields
        /// </summary>
        /// <param name="fields"></param>
        public void SetFields(string fields)
        {
            // Rebuilds both field lists from the given comma list, including the mandatory
            // columns.
            CheckFields(fields);
        }


        /// <summary>
        /// Doplní seznam z Columnset, aktuální seznam
        /// </summary>
        public void CheckFields(PVDBColumnSetCollection colset)
        {
            // Reads the names of the columns actually loaded, so the DataTable should already be
            // filled. With no table, every known colset column gets appended.
            string fieldurr = GetNameFields();
            for (int i = 0; i < colset.Columns.Count; i++)
            {
                string nazolscoldb = colset.Columns[i].DataPropertyName;
                if (Columns.ExistsColumn(nazolscoldb))
                {
                    // Skips a column already present either as a plain name or as the target of an
                    // "expr as name" item. The comparison is case-sensitive against the lowercase
                    // names returned by GetNameFields.
                    if (("," + fieldurr + ",").Contains("," + nazolscoldb + ","))
                    {
                        continue;
                    }

                    if (("," + fieldurr + ",").Contains(" as " + nazolscoldb + ","))
                    {
                        continue;
                    }
                    // Only the bare name is appended, even for a column that has a SQL expression,
                    // and the change takes effect on the next fill.
                    fields = fields + "," + nazolscoldb;
                    fieldsSQL = fieldsSQL + "," + nazolscoldb;

                    // Flags the column so that it counts as added for the grid and is shown.
                    Columns[nazolscoldb].PriznakSet(PriznakField.AddInGrid);
                    Columns[nazolscoldb].PriznakSet(PriznakField.Visible);
                }
            }
        }


        /// <summary>
        /// Kontroluje zda všechny povinné fields jsou vybrány. Mohou tam být sloupce aliasované funkcemi.
        /// Nedělá to tedy přímo z Alias v tabulce, tam je funkce.
        /// Provede se až po výběru tabulky.
        /// </summary>
        public void CheckFields()
        {
            CheckFields(GetNameFields());
        }

        /// <summary>
        /// Vybere sloupce z cfields. Pokud není povinný sloupce tak jej přidá.
        /// </summary>
        /// <param name="cfields"></param>
        public void CheckFields(string cfields)
        {
            int i;
            PVDBColumn column;
            var fieldsSQLB = new StringBuilder(300);
            // Items are not trimmed, so " b" is looked up with its leading space.
            string[] carkycfields = cfields.Split(',');
            // fields is rebuilt from scratch. fieldsSQL is replaced further down only if at least
            // one item survived.
            fields = "";
            for (i = 0; i < carkycfields.Length; i++)
            {
                // "*" goes into the SQL list but not into fields, because it names no single
                // column.
                if (carkycfields[i] == "*")
                {
                    fieldsSQLB.Append(",*");
                }
                else
                {
                    column = Columns.GetColumn(carkycfields[i]);
                    if (column != null)
                    {
                        fields = fields + (fields == "" ? "" : ",") + column.ColumnName;
                        // A computed column is selected as "expression as name", so the DataTable
                        // column still carries the plain name.
                        if (column.SqlExpression != column.ColumnName)
                        {
                            fieldsSQLB.Append("," + column.SqlExpression + " as " + column.ColumnName);
                        }
                        else
                        {
                            fieldsSQLB.Append("," + column.ColumnName);
                        }

                    }
                }
            }
            // Drops the leading comma. If nothing matched, the old fieldsSQL stays and the
            // mandatory columns are appended to it.
            if (fieldsSQLB.ToString().Length > 0)
            {
                fieldsSQL = fieldsSQLB.ToString().Substring(1);
            }
            // Every mandatory column missing from fields is added to both lists. For example,
            // "nazev,*" with mandatory "iosobakey" gives fields "nazev,iosobakey" and fieldsSQL
            // "nazev,*,iosobakey".
            for (i = 0; i < Columns.ColumnCount; i++)
            {
                if (Columns[i].IsPriznak(PriznakField.Povinne))
                {
                    if (!("," + fields.ToLower() + ",").Contains("," + Columns[i].ColumnName.ToLower() + ","))
                    {
                        fields = fields + (fields == "" ? "" : ",") + Columns[i].ColumnName;
                        fieldsSQL = fieldsSQL + (fieldsSQL == "" ? "" : ",") + Columns[i].SqlExpression +
                            (Columns[i].SqlExpression != Columns[i].ColumnName ? " as " + Columns[i].ColumnName : "");
                    }
                }
            }
        }

        public bool OpenTable()
        {
            // Loads the main row before the type is forced to Main, so that load runs with the
            // type set at construction.
            CreateObsluhaMain();
            this.tabletype = PVDBTableType.Main;
            if (this.Columns == null)
            {
                columns = new PVDBColumns(TableName);
                if (TableType == PVDBTableType.Main)
                {
                    // Record locking is offered only when both lock columns exist in the table
                    // metadata.
                    CanCreateLock = Columns.ExistsColumn("tlockdate") && Columns.ExistsColumn("ilockuzivid");
                }
                // Marks each loaded column as a default column and takes its .NET type name when
                // the metadata has none.
                for (int i = 0; i < this.datatable.Columns.Count; i++)
                {
                    PVDBColumn col = Columns.GetColumn(this.datatable.Columns[i].ColumnName);
                    if (col != null)
                    {
                        col.PriznakSet(PriznakField.Default);
                        if (col.DataTypeName == null || col.DataTypeName == "")
                        {
                            col.DataTypeName = this.datatable.Columns[i].DataType.FullName;
                        }
                    }
                }
            }
            if (this.DataTable.Columns.Count == 0)
            {
                Manager.WriteError("Nepodařilo se načíst " + this.Alias);
            }

            // Returns true even when nothing was loaded. An empty column set is only logged.
            return true;
        }
        internal bool FillTable(string command)
        {
            // The SQL text is wrapped by the Manager into a command, and that command becomes the
            // adapter's select for this fill.
            this.SqlAdapter.SelectCommand = Manager.SqlCommand(command);
            if ((TableManager != null))
            {
                // Existing rows are cleared first because SqlDataAdapter.Fill adds to a table that
                // already holds rows instead of replacing them.
                if (TableManager.DataSet.Tables.Contains(Alias))
                {
                    if (TableManager.DataSet.Tables[Alias].Rows.Count > 0)
                    {
                        TableManager.DataSet.Tables[Alias].Clear();
                    }
                }
                SqlAdapter.Fill(TableManager.DataSet, Alias);
                // Re-reads the table from the DataSet, because Fill creates it under Alias when it
                // is missing.
                this.datatable = TableManager.DataSet.Tables[Alias];
            }
            else
            {
                // The first fill creates the private table. Later fills clear only its rows and
                // keep its columns.
                if (this.DataTable == null)
                {
                    this.datatable = new DataTable(Alias);
                }
                else
                {
                    this.datatable.Rows.Clear();
                }
                SqlAdapter.Fill(DataTable);
            }
            // As a grid's currency manager does, a reloaded table stands on its first row.
            position = (this.datatable.Rows.Count > 0 ? 0 : -1);
            // Column metadata is built only on the first fill. Later fills with a different select
            // list do not refresh it.
            if (this.Columns == null)
            {
                columns = new PVDBColumns(TableName);
                if (TableType == PVDBTableType.Main)
                {
                    CanCreateLock = Columns.ExistsColumn("tlockdate") && Columns.ExistsColumn("ilockuzivid");
                }
                for (int i = 0; i < this.datatable.Columns.Count; i++)
                {
                    PVDBColumn col = Columns.GetColumn(this.datatable.Columns[i].ColumnName);
                    if (col != null)
                    {
                        col.PriznakSet(PriznakField.Default);
                        if (col.DataTypeName == null || col.DataTypeName == "")
                        {
                            col.DataTypeName = this.datatable.Columns[i].DataType.FullName;
                        }
                    }
                }
            }
            if (this.DataTable.Columns.Count == 0)
            {
                Manager.WriteError("Nepodařilo se načíst " + this.Alias);
            }

            // Returns true in every path, so callers must check DataTable.Columns to detect a
            // failed load.
            return true;
        }



        /// <summary>
        /// Přidá sloupec
        /// </summary>
        /// <param name="column"></param>
        public void AddColumn(PVDBColumn column)
        {
            // Registers the metadata first, then appends to both field lists. The new column is
            // selected on the next fill.
            Columns.AddColumn(column);
            if (this.Fields != "")
            {
                fields = fields + "," + column.ColumnName;
            }
            else
            {
                fields = column.ColumnName;
            }
            string sqlexpr = "";
            if (column.ColumnName == column.SqlExpression)
            {
                sqlexpr = column.ColumnName;
            }
            else
            {
                // A computed column is wrapped in parentheses unless it already starts with one.
                // For example, "a+b" for column "suma" becomes "(a+b) as suma".
                sqlexpr = column.SqlExpression;
                if (column.SqlExpression[0] != '(')
                {
                    sqlexpr = "(" + column.SqlExpression + ")";
                }
                sqlexpr = sqlexpr + " as " + column.ColumnName;
            }

            if (this.FieldsSQL != "")
            {
                fieldsSQL = fieldsSQL + "," + sqlexpr;
            }
            else
            {
                fieldsSQL = sqlexpr;
            }
        }
        public bool CreateObsluhaPaging()
        {
            string cwhere = "";
            // The format string has no placeholders, so cwhere becomes the marker "TOP", and
            // FillTablewithWhere selects the first row of the joined table.
            cwhere = string.Format("TOP", this.KeyName, this.TableManager.IKeyforMainTable);

            return FillTablewithWhere(cwhere);
        }
        public bool CreateObsluhaMain()
        {
            string cwhere = "";
            // Without a manager the filter is key 0. Otherwise it is the manager's current main
            // key. For example, key name "iosobakey" and key 12 give "where iosobakey=12".
            if (TableManager == null)
            {
                cwhere = string.Format("where {0}={1}", this.KeyName, 0);
            }
            else
            {
                cwhere = string.Format("where {0}={1}", this.KeyName, this.TableManager.IKeyforMainTable);
            }
            return FillTablewithWhere(cwhere);
        }
        public void Disable_PositionChanged()
        {
        }
        public void Enable_PositionChanged()
        {
        }
        /// <summary>
        /// Reacts to a move of this table's current row. position is read as it stands, since this
        /// handler does not change it. Exit hooks always run before enter hooks.
        /// </summary>
        public void PVDBTable_PositionChanged(object sender, EventArgs e)
        {
            if (TableType == PVDBTableType.Paging)
            {
                // InExit is true only while the manager's ExitRow runs, so code reached from there
                // can tell that an exit is in progress.
                if (position > -1)
                {
                    inexit = true;
                    this.TableManager.ExitRow();
                    inexit = false;
                }
            }
            // Child and foreign tables notify the manager only when the current row exists and is
            // neither deleted nor detached.
            bool tojevnitrRelaceorexit = TableType == PVDBTableType.Foreign || TableType == PVDBTableType.Children;
            tojevnitrRelaceorexit = tojevnitrRelaceorexit && (TableManager != null && position > -1 && DataTable.Rows.Count > position)
                && ((DataTable.Rows[position].RowState != DataRowState.Deleted) && (DataTable.Rows[position].RowState != DataRowState.Detached));
            if (tojevnitrRelaceorexit)
            {
                TableManager.ExitRowChild();
            }

            if (position > -1)
            {
                if (TableType != PVDBTableType.Main)
                {
                    PVDBTable tablemain = TableManager.GetInfoTable(TableManager.AliasMainTable);
                    if (tablemain != null)
                    {
                        int posmain = tablemain.Position;
                        if (posmain > -1)
                        {
                            DataRow rowmain = this.DataTable.Rows[posmain];
                        }
                    }
                }
            }

            // Same row checks as above. After the exit, every non-Main table with a valid current
            // row asks the manager to open its dependent relations.
            bool mustopenrelations = TableType != PVDBTableType.Main && TableManager != null && Position > -1 && (DataTable.Rows[Position].RowState != DataRowState.Deleted && DataTable.Rows[Position].RowState != DataRowState.Detached);
            if (mustopenrelations)
            {
                TableManager.EnterRowChild();
            }

            if (TableType == PVDBTableType.Paging)
            {
                if (Position > -1)
                {
                    TableManager.EnterRow();
                }
            }
        }
        public void PVDBTable_DataError(object sender, EventArgs e)
        {
            TableManager.Manager.WriteLine("PVDBTable_DataError");
        }
        public bool CreateObsluhaChildren(DataSet ds)
        {
            DataTable dt = ds.Tables[this.Alias];
            string cwhere = "";
            PVDBTable tablematka = TableManager.GetInfoTable(this.AliasMatka);
            // Under a Paging mother, the children of the single current main record are loaded.
            if (tablematka.TableType == PVDBTableType.Paging)
            {
                cwhere = " where " + this.ForeignKey + "=" + this.TableManager.IKeyforMainTable.ToString();
            }
            else
            {
                // Otherwise all mother keys currently loaded in the DataSet are collected into an
                // IN list, unquoted, so the key must be numeric. For example, mother keys 3 and 7
                // give " where iosobakey In (3,7)".
                DataTable dtmatka = ds.Tables[this.AliasMatka];
                int i;
                int idxforkeymatka = dtmatka.Columns[this.ForeignKeyMatka].Ordinal;
                for (i = 0; i < dtmatka.Rows.Count; i++)
                {
                    cwhere = cwhere + "," + dtmatka.Rows[i][idxforkeymatka].ToString();
                }
                // With no mother rows, -1 keeps the IN list syntactically valid, giving " where
                // key In (-1)".
                if (cwhere == "")
                {
                    cwhere = ",-1";
                }
                if (cwhere != "")
                {
                    cwhere = " where " + this.ForeignKey + " In (" + cwhere.Substring(1) + ")";
                }

            }
            return FillTablewithWhere(cwhere);
        }
        public bool CreateObsluhaForeign(DataSet ds)
        {
            // Like CreateObsluhaChildren, but the key type decides the quoting, so text and date
            // keys can be used.
            DataTable dt = ds.Tables[Alias];
            string cwhere = "";
            string cvalue;

            string datatypemainstring;
            DataTable dtmatka = ds.Tables[AliasMatka];
            int i, index;
            index = dtmatka.Columns[this.ForeignKeyMatka].Ordinal;
            datatypemainstring = dtmatka.Columns[index].DataType.ToString();
            for (i = 0; i < dtmatka.Rows.Count; i++)
            {
                cvalue = dtmatka.Rows[i][index].ToString();
                switch (datatypemainstring)
                {
                    // String and DateTime values are quoted, with embedded quotes doubled. For
                    // example, A'B becomes 'A''B'. DateTime values use the default ToString
                    // format.
                    case "System.String":
                    case "System.DateTime":
                        cvalue = "'" + cvalue.Replace("'", "''") + "'";
                        break;
                }
                cwhere = cwhere + "," + cvalue;
            }
            // An empty mother gets a placeholder literal for string and date keys. For any other
            // type cwhere stays empty, and the select runs without a where clause.
            if (cwhere == "")
            {
                switch (datatypemainstring)
                {
                    case "System.String":
                        cwhere = ",'+-*$'";
                        break;
                    case "System.DateTime":
                        cwhere = ",''";
                        break;
                }
            }
            if (cwhere != "")
            {
                cwhere = " where " + this.ForeignKey + " In (" + cwhere.Substring(1) + ")";
            }
            return FillTablewithWhere(cwhere);
        }
        public override string ToString()
        {
            return Alias;
        }


        protected bool TestandSetAllow(bool allow)
        {
            // Without a manager every permission request yields false.
            if (this.TableManager == null) return false;
            bool alowreturn = allow;
            // A true request is refused when the mother table is read-only.
            if ((this.AliasMatka != "") && (allow == true))
            {
                PVDBTable tablematka = this.TableManager.GetInfoTable(this.AliasMatka);
                if ((tablematka != null) && (tablematka.AllowEdit == false)) alowreturn = false;
            }
            // A refused or false permission, for any of AllowNew, AllowEdit or AllowDelete,
            // switches AllowEdit off on every direct child. That setter repeats this step, so the
            // change cascades down the whole tree.
            if (alowreturn == false)
            {
                for (int i = 0; i < this.TableManager.InfoTables.Count; i++)
                {
                    PVDBTable tabledeti = this.TableManager.InfoTables[i];
                    if ((tabledeti.AliasMatka == this.Alias) && (tabledeti.AllowEdit == true))
                    {
                        tabledeti.AllowEdit = false;
                    }
                }
            }
            return alowreturn;
        }


        /// <summary>
        /// Vrátí popis chyb v řádcích tabulky
        /// </summary>
        /// <returns>text chyb</returns>
        public string ShowError()
        {
            if (this.DataTable == null)
            {
                return "DataTable pro tabulku " + this.Alias + " je null";
            }
            int i, k;
            StringBuilder errors = new StringBuilder(10000);
            DataTable dt = this.DataTable;
            DataRow row;
            string line = "";
            // Each faulty row produces one line: "R: " and its index, followed by the names of its
            // faulty columns written back to back.
            if (dt.HasErrors)
            {
                for (i = 0; i < dt.Rows.Count; i++)
                {
                    if (dt.Rows[i].HasErrors)
                    {
                        row = dt.Rows[i];
                        line = "R: " + i.ToString() + " ";
                        DataColumn[] colserror = row.GetColumnsInError();
                        for (k = 0; k < colserror.Length; k++)
                        {
                            line += colserror[k]?.ToString();
                        }
                        errors.AppendLine(line);
                    }
                }
            }
            return errors.ToString();
        }


        /// <summary>
        /// Doplní informace o sloupcích do datatable
        /// </summary>
        /// <param name="datatableinfo"></param>
        public void FillInfotoDataTable(DataTable datatableinfo)
        {
            // Copies metadata onto any DataTable whose columns share names with this table, for
            // example one used only for display.
            for (int i = 0; i < datatableinfo.Columns.Count; i++)
            {
                PVDBColumn col = this.Columns.GetColumn(datatableinfo.Columns[i].ColumnName);
                if (col != null)
                {
                    if (col.IsString)
                    {
                        // Setting MaxLength can throw, for instance when existing values are
                        // longer. Such a failure is only written to debug output.
                        try
                        {
                            datatableinfo.Columns[i].MaxLength = col.ColumnLength;
                        }
                        catch
                        {
                            Debug.WriteLine("Problém MaxLength " + datatableinfo.Columns[i].ColumnName + " Délka: " + col.ColumnLength.ToString());
                        }
                    }
                    // ExtendedProperties.Add rejects an existing key, so this should run once per
                    // DataTable.
                    datatableinfo.Columns[i].ExtendedProperties.Add("NumericScale", col.NumericScale);
                    datatableinfo.Columns[i].ExtendedProperties.Add("Precision", col.Precision);
                    datatableinfo.Columns[i].Caption = col.ColumnCaptionOrName;
                    datatableinfo.Columns[i].AllowDBNull = col.AllowDBNull;
                }
            }
        }



        #endregion

        #region Properties

        /// <summary>
        /// Null until the first FillTable. With a manager it is the DataSet's table named Alias.
        /// </summary>
        private DataTable datatable = null;


        /// <summary>
        /// The index of the current row in datatable, with -1 meaning no current row. It is set
        /// through Setposition and reset by FillTable.
        /// </summary>
        private int position = -1;

        /// <summary>
        /// zpatku k tabulce matce
        /// </summary>
        private string aliasmatka = "";
        /// <summary>
        /// zpatku k tabulce matce, vlastní tabulka
        /// </summary>
        private string tablematka = "";
        /// <summary>
        /// Typ tabulky
        /// </summary>
        private PVDBTableType tabletype = PVDBTableType.None;

        /// <summary>
        /// The Allow flags start true and, apart from allowmove, pass through TestandSetAllow when
        /// assigned.
        /// </summary>
        private bool allownew = true;
        /// <summary>
        /// Jestli lze smazat, lze nastavit
        /// </summary>
        private bool allowdelete = true;
        /// <summary>
        /// Jestli je to v BoMove, lze nastavit
        /// </summary>
        private bool allowmove = true;
        /// <summary>
        /// Jestli je to v BoEdit,lze nastavit
        /// </summary>
        private bool allowedit = true;
        /// <summary>
        /// Set when column metadata is first built, and true only for a Main table that has both
        /// lock columns.
        /// </summary>
        private bool cancreatelock = false;
        /// <summary>
        /// Backs InExit and is raised only around TableManager.ExitRow in
        /// PVDBTable_PositionChanged.
        /// </summary>
        private bool inexit = false;
        

        private PVDBTableManager tablemanager;

        /// <summary>
        /// UzivID 
        /// </summary>
        public int UzivatelID
        {
            get
            {
                // Read from the static Manager on every access. Update reads it once per call.
                return PVStatic.Manager.UzivatelID;
            }
        }


        /// <summary>
        /// Jestli se zkouší akutálně exitovat, je to kvůli tomu, aby mohl
        /// potom zpětně dojít k změně tohoto PVDBTable pokud by nedošlo k changovat by to potom znova neprsnul
        /// </summary>
        internal bool InExit
        {
            get { return inexit; }
            set { inexit = value; }
        }



        public PVKernel.PVApplication Aplikace
        {
            get { return PVStatic.Aplikace; }
        }

        /// <summary>
        /// Reference na Manager
        /// </summary>
        public PVDBManager Manager
        {
            get { return PVStatic.Manager; }
        }

        internal void SetTableType(PVDBTableType tabletype)
        {
            this.tabletype = tabletype;
        }
        public DataRow ActualDataRow
        {
            get
            {
                // Null instead of an exception when there is no table or the position is out of
                // range.
                return (datatable != null && position > -1 && position < datatable.Rows.Count) ? datatable.Rows[position] : null;
            }
        }

        internal void Setposition(int position)
        {
            // Stores the value without range checking. ActualDataRow and PVDBTable_PositionChanged
            // guard the index themselves.
            this.position = position;
        }
        internal int Getposition()
        {
            return position;
        }

        public bool CanCreateLock { get => cancreatelock; set => cancreatelock = value; }
        /// <summary>
        /// Columns v tabulce, kolekce
        /// </summary>
        public PVDBColumns Columns { get => columns; }


        /// <summary>
        /// Jestli lze přidávat
        /// </summary>
        [System.ComponentModel.Browsable(true)]
        [System.ComponentModel.Category("PVData")]
        [System.ComponentModel.Description("Může se přidávat řádek")]

        public bool AllowNew
        {
            get { return allownew; }
            // The stored value is the outcome of TestandSetAllow, so reading AllowNew back may
            // give false after assigning true.
            set { allownew = TestandSetAllow(value); }
        }
        /// <summary>
        /// jestli lze editovat
        /// </summary>
        [System.ComponentModel.Browsable(true)]
        [System.ComponentModel.Description("Může se Editovat")]
        [System.ComponentModel.Category("PVData")]
        public bool AllowEdit
        {
            get { return allowedit; }
            set { allowedit = TestandSetAllow(value); }

        }
        /// <summary>
        /// jestli lze řádek TestandSetAllow
        /// </summary>
        [System.ComponentModel.Browsable(true)]
        [System.ComponentModel.Description("Může se rušit")]
        [System.ComponentModel.Category("PVData")]
        public bool AllowDelete
        {

            get { return allowdelete; }
            set { allowdelete = TestandSetAllow(value); }
        }
        /// <summary>
        /// jestli se lze pohybovat
        /// </summary>
        [System.ComponentModel.Browsable(true)]
        [System.ComponentModel.Category("PVData")]
        [System.ComponentModel.Description("Lze se přesunovat")]

        public bool AllowMove
        {
            get { return allowmove; }
            // The only Allow flag stored as given, without the mother check or cascade.
            set { allowmove = value; }
        }

        /// <summary>
        /// Typ tabulky
        /// </summary>
        public PVDBTableType TableType
        {
            get { return tabletype; }
        }


        /// <summary>
        /// foreignkeymatka
        /// </summary>
        public string ForeignKeyMatka
        {
            get { return foreignkeymatka; }
        }
        /// <summary>
        /// zpatku k tabulce matce
        /// </summary>
        public string TableMatka
        {
            get { return tablematka; }
        }

        /// <summary>
        /// Cizi klic který je v této tabulce, používá se pro překladovou tabulku
        /// </summary>
        public string ForeignKey
        {
            get { return foreignkey; }
        }


        /// <summary>
        /// The Class DataTable
        /// </summary>
        public DataTable DataTable
        {
            get { return datatable; }
        }


        /// <summary>
        /// Fields v tabulce, oddělené čárkou
        /// </summary>
        public string Fields
        {
            get { return fields; }
        }

        public string GetNameFields()
        {
            // Returns an empty string when there is nothing loaded yet.
            if (DataTable == null || DataTable.Columns.Count == 0)
            {
                return "";
            }
            string fields = "";
            string columnname;
            for (int i = 0; i < DataTable.Columns.Count; i++)
            {
                columnname = DataTable.Columns[i].ColumnName.ToLower();

                // Lowercased and without duplicates, in DataTable order. For example, columns
                // "Nazev", "iOsobaKey" give "nazev,iosobakey".
                if (!("," + fields.ToLower() + ",").Contains("," + columnname + ","))
                {
                    fields = fields + "," + columnname;
                }
            }
            return fields.Substring(1);
        }
        /// <summary>
        /// FieldsSQL v tabulce
        /// </summary>
        public string FieldsSQL
        {
            get { return fieldsSQL; }
        }
        /// <summary>
        /// Fields, oddělené čárkou, kterední pro uložení
        /// </summary>
        public string NoSaveFields
        {
            get { return nosavefields; }
            set { nosavefields = value; }
        }
        /// <summary>
        /// The Class SqlDataAdapter
        /// </summary>
        public SqlDataAdapter SqlAdapter
        {
            get { return sda; }
        }
        /// <summary>
        /// Alias v dataset, ale funguje to tak, že toto jméno mají tabulky v SQL
        /// </summary>
        public string Alias
        {
            get { return alias; }
        }
        public string KeyName
        {
            get
            {
                return keyname;
            }

        }
        /// <summary>
        /// Jméno tabulky v SQL serveru
        /// </summary>
        public string TableName
        {
            get { return tablename; }
        }
        /// <summary>
        ///     Alias Matka
        /// </summary>
        public string AliasMatka
        {
            get
            {
                return aliasmatka;
            }
        }

        /// <summary>
        /// Ukazuje jestli pozice jde online nebo naposledy zaúčtováno
        /// V této třídě to použito není
        /// </summary>
        public int Position
        {
            get { return position; }
        }

        /// <summary>
        /// Null for tables created by the constructor without a manager.
        /// </summary>
        public PVDBTableManager TableManager { get => tablemanager; }
        /// <summary>
        /// Join bloky 
        /// </summary>
        public PVDBJoinCollection Joins
        {
            get { return joins; }
            set { joins = value; }
        }

        /// <summary>
        /// Jméno tabulky v SQL serveru
        /// </summary>
        private string tablename;

        private string keyname;
        private string foreignkey;
        private string foreignkeymatka;

        private string alias;
        /// <summary>
        /// Columns
        /// </summary>
        private PVDBColumns columns;
        /// <summary>
        /// fields oddělené čárkou, kterední pro update
        /// </summary>
        private string fields;
        /// <summary>
        /// nofields oddělené čárkou, kterední pro update
        /// </summary>
        private string nosavefields;
        /// <summary>
        /// fieldsSQL oddělené čárkou, kterední pro update
        /// </summary>
        private string fieldsSQL;
        /// <summary>
        /// The Class SqlData
        /// </summary>
        private SqlDataAdapter sda;

        /// <summary>
        /// Starts as an empty collection, so FillTablewithWhere can call GetJoins before any join
        /// is set.
        /// </summary>
        private PVDBJoinCollection joins = new PVDBJoinCollection();
        #endregion

    }

}
