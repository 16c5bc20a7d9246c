/*
 * Holds one column's metadata: its name, length, SQL and CLR type names, precision, scale,
 * nullability, caption and a set of PriznakField flags. The SQL type name is stored lowercase so
 * IsMoney can compare it directly, while IsString, IsNumeric and IsDateTime test the CLR type name
 * instead. The flags combine bitwise and are read, set and cleared only through IsPriznak,
 * PriznakSet and PriznakUnset.
 */
using System;

namespace TelroLor
{
    /// <summary>
    /// Metadata of one SQL Server column, as PVDBColumns reads it from the schema table.
    /// </summary>
    public class PVDBColumn
    {
        private string columnname;
        private int columnlength;
        private string columnsqldbtype = "";
        private string datatypename = "";
        private int precision;
        private int numericscale;
        private bool isidentity = false;
        private bool allowdbnull = false;
        private object defaultvalue = null;
        private string columncaption = "";
        private PriznakField priznak = PriznakField.None;

        public PVDBColumn(string name, int ordinal)
        {
            this.columnname = name;
        }

        public string ColumnName
        {
            get { return columnname; }
        }
        public int ColumnLength
        {
            get { return columnlength; }
            set { columnlength = value; }
        }
        /// <summary>
        /// Název SQL typu: money, int, varchar...
        /// </summary>
        public string ColumnSqlDBType
        {
            get { return columnsqldbtype; }
            // Lowercasing here is what lets IsMoney match plain lowercase names; setting "Money"
            // stores "money".
            set { columnsqldbtype = value.ToLower(); }
        }
        /// <summary>
        /// Název CLR typu: System.String, System.Int32...
        /// </summary>
        public string DataTypeName
        {
            get { return datatypename; }
            set { datatypename = value; }
        }
        public int Precision
        {
            get { return precision; }
            set { precision = value; }
        }
        public int NumericScale
        {
            get { return numericscale; }
            set { numericscale = value; }
        }
        public bool IsIdentity
        {
            set { isidentity = value; }
        }
        public bool AllowDBNull
        {
            get { return allowdbnull; }
            set { allowdbnull = value; }
        }
        public object DefaultValue
        {
            get { return defaultvalue; }
        }
        public string ColumnCaption
        {
            set { columncaption = value; }
        }
        public string ColumnCaptionOrName
        {
            // Falls back to the column name when no caption was set or the caption is empty, so a
            // display label comes back even without one.
            get { return string.IsNullOrEmpty(columncaption) ? columnname : columncaption; }
        }
        /// <summary>
        /// Výraz sloupce v SQL: jméno sloupce.
        /// </summary>
        public string SqlExpression
        {
            get { return columnname; }
        }

        public bool IsString
        {
            get { return datatypename == "System.String"; }
        }
        public bool IsNumeric
        {
            get
            {
                // This goes by the CLR type name, not the SQL one, so any SQL type that maps to
                // one of these seven CLR types counts as numeric.
                switch (datatypename)
                {
                    case "System.Decimal":
                    case "System.Int16":
                    case "System.Int32":
                    case "System.Int64":
                    case "System.Byte":
                    case "System.Double":
                    case "System.Single":
                        return true;
                }
                return false;
            }
        }
        public bool IsDateTime
        {
            get { return datatypename == "System.DateTime"; }
        }
        public bool IsMoney
        {
            get { return columnsqldbtype == "money" || columnsqldbtype == "smallmoney"; }
        }

        public bool IsPriznak(PriznakField pf)
        {
            // True only when every bit of pf is set. With flags A and B set, asking for A gives
            // true, but asking for A|C gives false.
            return (priznak & pf) == pf;
        }
        public void PriznakSet(PriznakField pf)
        {
            // This is a bitwise or, so setting a flag that is already set changes nothing.
            priznak = priznak | pf;
        }
        public void PriznakUnset(PriznakField pf)
        {
            // The check needs all bits of pf, so a combined pf that is only partly set leaves
            // every flag as it was.
            if (IsPriznak(pf))
            {
                priznak = priznak & ~pf;
            }
        }
    }
}
