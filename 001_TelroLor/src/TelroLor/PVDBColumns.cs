/*
 * Loads a table's column schema from SQL Server and keeps it as an editable list of PVDBColumn
 * objects. The constructor reads metadata from "Select * from" the table with a schema-only reader
 * and builds one column per schema row, with length, type names, precision, scale, identity and
 * nullability. The key column, named "I" plus the table name plus "KEY", gets the required and key
 * flags, and four fixed column names are hidden. Captions are then filled from MS_Description
 * extended properties. Commands and the connection state come from PVStatic.Manager, which the
 * constructor opens and later restores.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Text;
using System.Data.SqlClient;
using System.Data;
using TelroLor.Controls;
using LansaNor.Tools;

namespace TelroLor
{
    /// <summary>
    /// Most list members are explicit interface implementations. Callers of the class itself use
    /// the string and integer indexers, GetColumn, ExistsColumn and AddColumn.
    /// </summary>
    public class PVDBColumns : IList<PVDBColumn>
    {
        private List<PVDBColumn> columns;

        public void AddColumn(PVDBColumn col)
        {
            columns.Add(col);
        }

        public string Alias
        {
            get
            {
                return alias;
            }
            set { alias = value; }

        }
        public string KeyName
        {
            get { return keyname; }
        }

        public int EvneliaFieldLength(string cfield)
        {
            // Any exception from the name lookup, such as an unknown column, is turned into 0.
            try
            {
                return this[cfield].ColumnLength;
            }
            catch { return 0; }
        }
        public string TableName
        {
            get { return tablename; }
        }

        private string alias = "";
        private string tablename = "";
        private string keyname = "";

        public PVDBColumns(string tablename)
        {
            // " Orders" becomes "orders", which sets Alias to "orders" and KeyName to
            // "IordersKEY".
            this.tablename = tablename.ToLower().Trim();
            this.alias = this.tablename;
            keyname = "I" + this.tablename + "KEY";
            int i;
            SqlDataReader rdr = null;
            // The previous state is saved so the finally block can put the connection back as it
            // was.
            ConnectionState old = PVStatic.Manager.ConnectionState;
            SqlCommand cmd = PVStatic.Manager.SqlCommand("Select * from " + this.TableName);
            PVStatic.Manager.SetConnectionState(ConnectionState.Open);
            // The reader is closed and the connection state put back whatever happens below.
            try
            {
                // SchemaOnly returns column metadata without fetching rows. GetSchemaTable then
                // has one row per table column.
                rdr = cmd.ExecuteReader(CommandBehavior.SchemaOnly);
                System.Data.DataTable schemaTable = rdr.GetSchemaTable();

                // On an empty schema the constructor returns early, so columns stays null.
                if (schemaTable.Columns.Count < 1) return;

                // The capacity is taken from the number of metadata fields in the schema table,
                // which is only a starting size; the list grows as columns are added.
                columns = new List<PVDBColumn>(schemaTable.Columns.Count);

                for (i = 0; i < schemaTable.Rows.Count; i++)
                {
                    DataRow rI = schemaTable.Rows[i];

                    string cname = (string)rI["ColumnName"];

                    PVDBColumn ptcName = new PVDBColumn(cname, (int)rI["ColumnOrdinal"]);
                    // The name is lowercased for the comparisons that follow, while the PVDBColumn
                    // keeps its original casing.
                    cname = ptcName.ColumnName.ToLower();

                    ptcName.ColumnLength = (int)rI["ColumnSize"];
                    ptcName.ColumnSqlDBType = (string)rI["DataTypeName"];
                    ptcName.DataTypeName = rI["DataType"].ToString();

                    // The key match is case-insensitive, so "IORDERSKEY" matches. Alias still
                    // equals the table name at this point, so the inner test holds and the key
                    // column is hidden.
                    if (cname == this.KeyName.ToLower())
                    {
                        ptcName.PriznakSet(PriznakField.Povinne);
                        ptcName.PriznakSet(PriznakField.Key);
                        if (("i" + this.Alias + "key").ToLower() == this.KeyName.ToLower())
                        {
                            ptcName.PriznakUnset(PriznakField.Visible);
                        }
                    }
                    else
                    {
                        // These four names are hidden. Every other non-key column has its Visible
                        // flag set explicitly.
                        if (cname == "tstamp" || cname == "iuzivid" || cname == "ilockuzivid" || cname == "tlockdate")
                        {
                            ptcName.PriznakUnset(PriznakField.Visible);
                        }
                        else
                        {
                            ptcName.PriznakSet(PriznakField.Visible);
                        }

                    }
                    // Precision and scale are copied only when the schema has a value, and the
                    // casts expect Int16 values in the schema table.
                    if (!(rI["NumericPrecision"] is System.DBNull))
                    {
                        ptcName.Precision = (short)rI["NumericPrecision"];
                    }

                    if (!(rI["NumericScale"] is System.DBNull))
                    {
                        ptcName.NumericScale = (short)rI["NumericScale"];
                    }
                    // Only true values are copied; false leaves the PVDBColumn's defaults.
                    if ((bool)rI["IsIdentity"]) ptcName.IsIdentity = true;
                    if ((bool)rI["AllowDBNull"]) ptcName.AllowDBNull = true;

                    columns.Add(ptcName);
                }

                // The reader is closed before GetCaptionfromSQL runs a second command on the same
                // connection, because ADO.NET allows only one open reader per connection unless
                // multiple active result sets are enabled.
                rdr.Close();
                GetCaptionfromSQL();
            }
            finally
            {
                if (rdr != null) rdr.Close();
                PVStatic.Manager.SetConnectionState(old);
            }
        }


        public void GetCaptionfromSQL()
        {

            string ppole;

            SqlCommand cmd = PVStatic.Manager.SqlCommand(@"SELECT  colid,objname as cfield,value as ccaption 
                       FROM   ::fn_listextendedproperty (NULL, 'user', 'dbo', 'table', @tablename, 'column', default) as x 
                       inner join syscolumns on syscolumns.name = x.objname COLLATE Latin1_General_CI_AI 
                       where Object_id(@tablename)=id and x.name='MS_Description' ");
            cmd.Parameters.AddWithValue("@tablename", TableName);
            SqlDataReader rdr = cmd.ExecuteReader();
            try
            {
                if (rdr.HasRows)
                {
                    while (rdr.Read())
                    {
                        int pos = (int)rdr.GetSqlInt16(0);

                        // Rows with an empty description are skipped, so those columns keep their
                        // existing caption.
                        if (rdr.GetValue(2).ToString() != "")
                        {
                            string pole = rdr.GetString(1).TrimEnd(new char[] { ' ' });
                            ppole = rdr.GetString(2).TrimEnd(new char[] { ' ' });
                            // The lookup is case-insensitive and trimmed, and it throws
                            // ArgumentOutOfRangeException when a described column is not in the
                            // list.
                            this[pole].ColumnCaption = ppole;
                        }
                    }
                }
            }
            finally
            {
                rdr.Close();
            }
        }
        #region IList<PVDBColumn> Members

        void IList<PVDBColumn>.Insert(int nindex, PVDBColumn col)
        {
            columns.Insert(nindex, col);
        }

        void IList<PVDBColumn>.RemoveAt(int nindex)
        {
            columns.RemoveAt(nindex);
        }
        #endregion


        bool ICollection<PVDBColumn>.Contains(PVDBColumn col)
        {
            return columns.Contains(col);
        }

        void ICollection<PVDBColumn>.Clear()
        {
            columns.Clear();
        }

        bool ICollection<PVDBColumn>.Remove(PVDBColumn col)
        {
            // Reports removal by comparing the count before and after, because List.Remove matches
            // by Equals.
            int isize = columns.Count;
            columns.Remove(col);
            return (isize != columns.Count);
        }

        int ICollection<PVDBColumn>.Count
        {
            get { return columns.Count; }
        }
        void ICollection<PVDBColumn>.CopyTo(PVDBColumn[] col, int nindex)
        {
            columns.CopyTo(col, nindex);
        }

        bool ICollection<PVDBColumn>.IsReadOnly
        {
            get { return false; }
        }


        int IList<PVDBColumn>.IndexOf(PVDBColumn col)
        {
            // Matches on the exact, case-sensitive ColumnName, not on reference. Contains, by
            // contrast, uses Equals.
            for (int i = 0; i < columns.Count; i++)
            {
                if (col.ColumnName == columns[i].ColumnName)
                {
                    return i;
                }
            }
            return -1;

        }

        public bool SetPriznak(string cfield, PriznakField pf)
        {
            // Uses the case-insensitive GetColumn and returns false when no such column exists.
            PVDBColumn col = GetColumn(cfield);
            if (col == null)
            {
                return false;
            }
            col.PriznakSet(pf);
            return true;

        }
        void ICollection<PVDBColumn>.Add(PVDBColumn col)
        {
            columns.Add(col);
        }

        #region IList<PVDBColumn> Members

        public bool ExistsColumn(string cfield)
        {
            int i;

            bool nret = false;
            for (i = 0; i < ColumnCount; i++)
            {
                // An exact, case-sensitive comparison: "Name" is not found when the column is
                // "name", although GetColumn would find it.
                if (cfield == columns[i].ColumnName)
                {
                    nret = true;
                    break;
                }

            }
            return nret;
        }

        public PVDBColumn GetColumn(string cfield)
        {
            cfield = cfield.ToLower();
            for (int i = 0; i < ColumnCount; i++)
            {
                if (cfield == columns[i].ColumnName.ToLower())
                {
                    return columns[i];
                }

            }
            return null;
        }
        public PVDBColumn this[string cfield]
        {
            get
            {
                // The getter lowercases and trims the name and throws instead of returning null
                // when nothing matches.
                cfield = cfield.ToLower().Trim();
                PVDBColumn a;
                for (int i = 0; i < columns.Count; i++)
                {
                    a = this[i];
                    if (a.ColumnName.ToLower() == cfield)
                    {
                        return this[i];
                    }
                }
                throw new ArgumentOutOfRangeException("col get Mimo rozsah");
            }
            set
            {
                PVDBColumn a;
                for (int i = 0; i < columns.Count; i++)
                {
                    a = this[i];
                    // The setter compares the name exactly, without lowercasing or trimming. It
                    // replaces the column at the matching position or throws.
                    if (a.ColumnName == cfield)
                    {

                        this[i] = value;
                        return;
                    }
                }
                throw new ArgumentOutOfRangeException("col set MimoRozsah");

            }

        }

        public int ColumnCount
        {
            get
            {
                return columns.Count;
            }
        }

        public PVDBColumn this[int index]
        {
            get
            {
                // An index of -1 or one equal to Count throws ArgumentOutOfRangeException.
                if ((0 <= index) && (index < columns.Count))
                {
                    return columns[index];
                }
                else
                {
                    throw new ArgumentOutOfRangeException();
                }
            }

            set
            {
                if ((0 <= index) && (index < columns.Count))
                {
                    columns[index] = value;
                }
                else
                {
                    throw new ArgumentOutOfRangeException();
                }
            }
        }


        #endregion

        #region IEnumerable<PVDBColumn> Members

        public IEnumerator<PVDBColumn> GetEnumerator()
        {
            // Returns the underlying list's enumerator, so changing the list while enumerating
            // throws.
            return columns.GetEnumerator();
        }

        #endregion

        #region IEnumerable Members

        IEnumerator IEnumerable.GetEnumerator()
        {
            return columns.GetEnumerator();
        }
        #endregion
    }
}
