using System;
using System.Data.SqlClient;
using System.Text.RegularExpressions;

namespace TelroLor
{
    /// <summary>
    /// A save error of SQL Server handed to the form: for 515 (NULL into a NOT NULL column) the
    /// table and column, for 2601 (duplicate key) the table and the index with the key value.
    /// A handler sets Zpracovano when it has dealt with it.
    /// </summary>
    public class PVDBManagerErrorArgs : EventArgs
    {
        private bool zpracovano = false;
        private string tablename = "";
        private string field = "";
        private string info = "";

        public PVDBManagerErrorArgs(SqlException e)
        {
            Match m;
            switch (e.Number)
            {
                case 515:
                    m = Regex.Match(e.Message, "column '([^']*)', table '([^']*)'");
                    if (m.Success)
                    {
                        field = m.Groups[1].Value;
                        tablename = PlainName(m.Groups[2].Value);
                    }
                    break;
                case 2601:
                    m = Regex.Match(e.Message, "object '([^']*)' with unique index '([^']*)'");
                    if (m.Success)
                    {
                        tablename = PlainName(m.Groups[1].Value);
                        info = m.Groups[2].Value;
                        Match v = Regex.Match(e.Message, @"duplicate key value is (\(.*\))");
                        if (v.Success)
                        {
                            info += " " + v.Groups[1].Value;
                        }
                    }
                    break;
            }
            info = (info == "" ? e.Message : info);
        }

        /// <summary>
        /// "KIN.dbo.firma" gives "firma".
        /// </summary>
        private static string PlainName(string cname)
        {
            return cname.Substring(cname.LastIndexOf('.') + 1);
        }

        public bool Zpracovano
        {
            get { return zpracovano; }
            set { zpracovano = value; }
        }
        public string TableName
        {
            get { return tablename; }
        }
        public string Field
        {
            get { return field; }
        }
        public string Info
        {
            get { return info; }
        }
    }
}
