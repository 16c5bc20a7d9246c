/*
 * Turns values into SQL literal text, describes DataColumn types in SQL terms, splits
 * "alias.field" control sources and carries DataRow states through a data column. The Normalize
 * overloads choose the literal form by column kind. Strings are quoted with apostrophes doubled
 * unless IsQuotedLiteral finds them already quoted. Numbers get a dot as decimal separator,
 * booleans become 1 or 0, and dates become an ISO-style quoted text. The PVDBColumn overload also
 * produces bound values: digit masks, extreme dates and filled strings. FillDataRowState stores
 * each row's state as text in a "datarowstate" column, and SetDataRowState later re-marks the rows
 * from that text. SQLLike builds a LIKE condition with a chosen collation.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Globalization;

namespace TelroLor.Utility
{
    // BindingManagerBase
    public class BindingManagerBase
    {
        int count = 0;
        /// <summary>
        /// Position starts at -1. The setter only stores the value, and no code in this class
        /// raises PositionChanged.
        /// </summary>
        int position = -1;

        public event EventHandler PositionChanged = null;

        /// <summary>
        /// count is set only by its initializer, so Count always returns 0.
        /// </summary>
        public int Count { get { return count; } }
        public int Position { get { return position; } set { position = value; } } // vynechána rutina

        public void EndCurrentEdit()
        {
        }

        public void CancelCurrentEdit()
        {
        }
    }

    /// <summary>Statické metody pro práci s Data objektem</summary>
	public class PVDBToolsforData
    {

        /// <summary>
        /// Scans the rows in order and returns the index of the first row whose keyname column
        /// equals ialiaskey, or -1 when none matches. The value is unboxed with an (int) cast,
        /// which throws for DBNull or any non-Int32 content.
        /// </summary>
        public static int RowIndex(DataTable dt, int ialiaskey, string keyname)
        {
            int i, nvr=-1;

            for (i = 0; i < dt.Rows.Count; i++)
            {
                if((int)dt.Rows[i][keyname] == ialiaskey)
                {
                    return i;
                }
            }

            return nvr;
        }

        #region "Normalize"

        /// <summary>
        /// Pads a text to length and makes it a quoted SQL literal. For example, "ab" with length 4
        /// becomes "'ab  '", and "it's" with length 0 becomes "'it''s'".
        /// </summary>
        private static string Normalize(string retez, int length)
        {
            string lcretez = retez;

            if (retez == null)
            {
                // A null text becomes a quoted run of spaces. With length 3 that is "'   '", which
                // is already a literal, so the later steps return it as it is.
                lcretez = "'" + "".PadRight(length, ' ') + "'";
            }

            // PadRight only lengthens the text. Text longer than length is kept whole, not cut.
            if (length > 0) lcretez = lcretez.PadRight(length, ' ');

            // Reached only when the text is empty and length is 0. An empty literal is returned.
            if(lcretez.Length == 0)
            {
                return "''";
            }
            else if (!IsQuotedLiteral(lcretez))
            {
                // Inner apostrophes are doubled so that the literal ends where it should.
                return "'" + lcretez.Replace("'","''") +"'";
            }

            // Text that is already a complete literal passes through, so normalizing twice does
            // not add a second layer of quotes.
            return lcretez;
        }

        // řetězec je již celý SQL literál v apostrofech se zdvojenými vnitřními apostrofy
        private static bool IsQuotedLiteral(string retez)
        {
            // A literal needs at least two characters, opening and closing with an apostrophe.
            // "''" passes, and so does the empty literal.
            if (retez == null || retez.Length < 2 || retez[0] != '\'' || retez[retez.Length - 1] != '\'')
            {
                return false;
            }

            // Between the outer apostrophes, every apostrophe must be doubled. The pair is skipped
            // as one unit. "'it''s'" passes; "'a'b'" fails at the lone apostrophe.
            for (int i = 1; i < retez.Length - 1; i++)
            {
                if (retez[i] == '\'')
                {
                    // The bound stops the closing apostrophe from counting as the second half of a
                    // pair. "'a''" is rejected because its inner apostrophe has no partner before
                    // the end.
                    if (i + 1 < retez.Length - 1 && retez[i + 1] == '\'')
                    {
                        i++;
                    }
                    else
                    {
                        return false;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Produces npresicion copies of '9' when lmax is set, otherwise copies of '0', with no
        /// decimal point. For example, 5 gives "99999" or "00000".
        /// </summary>
        public static string NormalizeNumMask(int npresicion, int nscale, bool lmax)
        {
            return "".PadRight(npresicion, (lmax ? '9' : '0'));
        }

        // normalizace jenom na základě DataColumn
        public static string Normalize(object obj, DataColumn dc)
        {
            // Null and DBNull both become the unquoted SQL keyword null.
            if (obj == null || obj == DBNull.Value)
            {
                return "null";
            }
            else
            {
                string lcpom = "";

                if (DataColumnIsString(dc))
                {
                    // Only string objects are quoted here. A non-string object in a string column
                    // falls through to the empty result at the end.
                    if (obj is string)
                    {
                        lcpom = obj.ToString();
                        // An empty string gives the empty literal "''", not null.
                        if (lcpom != "")
                        {
                            if (IsQuotedLiteral(lcpom)) // aby náhodou nebyl normalizací zduplován
                            {
                                return lcpom;
                            }
                            else
                            {
                                return "'" + lcpom.Replace("'", "''") + "'";
                            }
                        }
                        else
                        {
                            return "''";
                        }
                    }
                }
                else if (DataColumnIsNumeric(dc))
                {
                    // test a normalizace možnost Integer i desetinné číslo, s tečkou do SQL
                    if(obj is string)
                    {
                        decimal pomint;

                        // Parsing is tried in the current culture first, then in the invariant
                        // culture. So "12,5" under a comma culture and "12.5" under any culture
                        // both pass.
                        if(!decimal.TryParse(obj.ToString(), out pomint) &&
                            !decimal.TryParse(obj.ToString(), NumberStyles.Number, CultureInfo.InvariantCulture, out pomint))
                        {
                            // Unparsable numeric text returns null instead of a literal. The
                            // caller has to handle the missing value.
                            return null;
                        }
                    }
                    
                    // Non-string numbers skip the parse check. The comma-to-dot swap covers
                    // cultures where ToString writes a decimal comma; for example, 12.5m printed
                    // as "12,5" becomes "12.5".
                    return obj.ToString().Replace(',', '.');
                }
                else if (DataColumnIsLogical(dc))
                {
                    // Comparison is case-insensitive. "True" and "true" give 1; every other text,
                    // including "1", gives 0.
                    return (obj.ToString().ToLower() == "true" ? "1" : "0");
                }
                else if (DataColumnIsDataTime(dc))
                {
                    if(obj is DateTime)
                    {
                        DateTime pom = Convert.ToDateTime(obj);

                        // DateTime values go through Normalize(DateTime), so they get the
                        // culture-independent ISO form.
                        return Normalize(pom);
                    }
                    else 
                    {
                        
                        if (obj is string)
                        {
                            DateTime p;

                            // Text is only checked with DateTime.TryParse in the current culture.
                            // Text that cannot be parsed returns null.
                            if(!DateTime.TryParse(obj.ToString(), out p))
                            {
                                return null;
                            }
                        }

                        // Text that passes the check is quoted exactly as typed. It is not
                        // converted to the ISO form, and its apostrophes are not doubled.
                        return "'" + obj.ToString() + "'";
                    }
                }

                // Column types other than string, number, boolean and date end up here with an
                // empty string.
                return "";
            }
        }

        // * sjednocena normalizace k TypeofField
        public static string Normalize(object obj, PVDBColumn col, TypeofNormalize ton)
        {
            // SQLVariable ignores obj and returns the bare column name, so the column itself can
            // be used in the SQL.
            if (ton == TypeofNormalize.SQLVariable)
            {
                return col.ColumnName;
            }

            // Each inner switch returns for MaxValue, MinValue and SQLValue. Any other ton breaks
            // out, passes the date and string checks and ends with null.
            if (col.IsNumeric) 
            {
                string lctype = col.ColumnSqlDBType;

                switch (lctype)
                {
                    case "money":
                        switch (ton)
                        {
                            case TypeofNormalize.MaxValue:
                                // Money bounds are fixed masks of 20 digits: twenty nines for the
                                // maximum and twenty zeros for the minimum.
                                return PVDBToolsforData.NormalizeNumMask(20, 4, true);
                            case TypeofNormalize.MinValue:
                                return PVDBToolsforData.NormalizeNumMask(20, 4, false);
                            case TypeofNormalize.SQLValue:
                                if (obj == null || obj.ToString() == "")
                                {
                                    // An empty or null amount gives "0.0000" padded on the left to
                                    // 21 characters, that is, 15 spaces in front.
                                    return "0.0000".PadLeft(21);
                                }
                                else
                                {
                                    if (obj is string)
                                    {
                                        decimal pommoney;

                                        // Same two-step parse as the DataColumn overload: current
                                        // culture, then invariant. Unparsable text gives null.
                                        if (!decimal.TryParse(obj.ToString(), out pommoney) &&
                                            !decimal.TryParse(obj.ToString(), NumberStyles.Number, CultureInfo.InvariantCulture, out pommoney))
                                        {
                                            return null;
                                        }
                                    }
                                    return obj.ToString().Replace(',', '.');
                                }
                        }
                        break;

                    case "int":
                    case "short":
                    case "byte":
                    case "decimal":
                        switch (ton)
                        {
                            case TypeofNormalize.MaxValue:
                                return PVDBToolsforData.NormalizeNumMask(20, 4, true);
                            case TypeofNormalize.MinValue:
                                return PVDBToolsforData.NormalizeNumMask(20, 4, false);
                            case TypeofNormalize.SQLValue:
                                if (obj == null || obj.ToString() == "")
                                {
                                    return "0";
                                }
                                else
                                {
                                    if(obj is string)
                                    {
                                        decimal pomdec;

                                        // Only the current culture is tried here. Text that parses
                                        // only under the invariant culture gives null.
                                        if(!decimal.TryParse(obj.ToString(), out pomdec))
                                        {
                                            return null;
                                        }
                                    }
                                    return obj.ToString().Replace(',', '.');
                                }
                        }
                        break;

                    default:
                        // Other numeric SQL types are handled only when the column has a scale
                        // above zero and obj is a boxed decimal or int. Any other combination
                        // breaks out and ends with null.
                        if (col.NumericScale > 0)
                        {
                            if (obj is decimal || obj is int)
                            {
                                switch (ton)
                                {
                                    case TypeofNormalize.MaxValue:
                                        // The mask follows the column's own Precision. For
                                        // example, precision 8 gives "99999999" as the maximum.
                                        return PVDBToolsforData.NormalizeNumMask(col.Precision, col.NumericScale, true);
                                    case TypeofNormalize.MinValue:
                                        return PVDBToolsforData.NormalizeNumMask(col.Precision, col.NumericScale, false);
                                    case TypeofNormalize.SQLValue:
                                        if (obj == null)
                                        {
                                            return "0";
                                        }
                                        else
                                        {
                                            return obj.ToString().Replace(',', '.');
                                        }
                                }
                            }
                        }
                        break;
                }
            }

            if (col.IsDateTime)
            {
                switch (ton)
                {
                    case TypeofNormalize.MaxValue:
                        // DateTime.MaxValue.ToString() uses the current culture, so the text of
                        // this bound depends on the machine's settings.
                        return "'" + DateTime.MaxValue.ToString() + "'";
                    case TypeofNormalize.MinValue:
                        return "'1.1.1900 0:00:00'";
                    case TypeofNormalize.SQLValue:
                        // Null, empty text and DBNull all give the empty literal "''". Text that
                        // is already a literal passes unchanged. Other text is quoted with its
                        // apostrophes doubled.
                        if (obj == null)
                        {
                            return "''";
                        }
                        else if (obj is string)
                        {
                            string pom = (string)obj;

                            if (pom == "")
                            {
                                return "''";
                            }
                            else if (IsQuotedLiteral(pom))
                            {
                                return pom.ToString();
                            }
                            else
                            {
                                return "'" + pom.ToString().Replace("'", "''") + "'";
                            }
                        }
                        else if (obj == System.DBNull.Value)
                        {
                            return "''";
                        }
                        else
                        {
                            // Any remaining object must be a boxed DateTime, because the cast
                            // throws for other types. It gets the ISO literal.
                            return PVDBToolsforData.Normalize((DateTime)obj);
                        }
                }
            }

            if (col.IsString)
            {
                switch (ton)
                {
                    case TypeofNormalize.MaxValue:
                        // The maximum string fills the whole ColumnLength with 'Ž'. For example,
                        // length 3 gives "'ŽŽŽ'".
                        return Normalize("".PadRight(col.ColumnLength, 'Ž'), col.ColumnLength);
                    case TypeofNormalize.MinValue:
                        // The minimum string is ColumnLength spaces, quoted.
                        return Normalize("".PadRight(col.ColumnLength, ' '), col.ColumnLength);
                    case TypeofNormalize.SQLValue:
                        {
                            if (obj == null)
                            {
                                return "''";
                            }
                            else
                            {
                                // The value is padded to the column length and quoted by
                                // Normalize(string, int). A longer text is kept whole.
                                return Normalize(obj.ToString(), col.ColumnLength);
                            }
                        }
                }
            }

            // Reached by SQLVarString, by a ton that no branch handles, or by a column that is
            // none of numeric, date or string.
            return null;
        }

        /// <summary>
        /// Each part is zero-padded, so hour 7 becomes "07". The result has the form
        /// 'yyyy-MM-ddTHH:mm:ss' regardless of culture. Fractions of a second are dropped.
        /// </summary>
        public static string Normalize(DateTime datetime)
        {
            return string.Format("'{0}-{1}-{2}T{3}:{4}:{5}'", datetime.Year.ToString().PadLeft(4, '0'), datetime.Month.ToString().PadLeft(2, '0'), datetime.Day.ToString().PadLeft(2, '0'),
                datetime.Hour.ToString().PadLeft(2, '0'), datetime.Minute.ToString().PadLeft(2, '0'), datetime.Second.ToString().PadLeft(2, '0'));
        }

        /// <summary>
        /// A missing value gives " null " with surrounding spaces, unlike the bare "null" of the
        /// DataColumn overload.
        /// </summary>
        public static string Normalize(DateTime? datetime)
        {
            if (datetime.HasValue)
            {
                return Normalize(datetime.Value);
            }
            else return " null ";
        }

        /// <summary>
        /// The decimal's ToString uses the current culture. A decimal comma is turned into a dot,
        /// so "1234,50" becomes "1234.50".
        /// </summary>
        public static string Normalize(decimal castka)
        {
            return castka.ToString().Replace(",", ".");
        }

        #endregion "Normalize"

        /// <summary>
        /// Returns the lowercased part before the first dot; "E.price" gives "e". Null, empty text,
        /// or text with no dot gives null.
        /// </summary>
        public static string GetAlias(string controlsource)
        {
            if ((controlsource == null) || (controlsource == ""))
            {
                return null;
            }
            else if (controlsource.IndexOf('.') < 0)
            {
                return null;
            }
            else return controlsource.Substring(0, controlsource.IndexOf('.')).ToLower();
        }


        /// <summary>
        /// Returns the lowercased part after the first dot. With no dot, IndexOf gives -1 and
        /// Substring(0) keeps the whole text, so "Price" gives "price".
        /// </summary>
        public static string GetField(string controlsource)
        {
            if (controlsource == null)
            {
                return null;
            }
            else return controlsource.Substring(controlsource.IndexOf('.') + 1).ToLower();
        }


        /// <summary>
        /// Compares lowercased names on both sides, so the match ignores case. Returns -1 for a
        /// null table or a missing column.
        /// </summary>
        public static int IndexColumn(DataTable dt, string field)
        {
            if(dt == null)
            {
                return -1;
            }

            field = field.ToLower();

            for (int i = 0; i < dt.Columns.Count; i++)
            {
                if (dt.Columns[i].ColumnName.ToLower() == field)
                {
                    return i;
                }
            }
            return -1;
        }

        /// <summary>
        /// Uses the same case-insensitive comparison as IndexColumn, but answers only whether the
        /// column exists.
        /// </summary>
        public static bool ExistsColumn(DataTable dt, string field)
        {
            if(dt == null)
            {
                return false;
            }
            // porovnávat vždycky croplower
            // "E.price" E je DataRelationMasterChildrenName
            field = field.ToLower();

            int i;
            bool nvr = false;

            for (i = 0; i < dt.Columns.Count; i++)
            {
                if (dt.Columns[i].ColumnName.ToLower() == field)
                {
                    nvr = true;
                    break;
                }
            }

            return nvr;
        }

        /// <summary>
        /// Accepts the English enum names only. Null or any other text gives None.
        /// </summary>
        public static SortOrder SortOrderfromString(string sortorder)
        {
            switch (sortorder)
            {
                case "Ascending":
                    return SortOrder.Ascending;
                case "Descending":
                    return SortOrder.Descending;
                case "None":
                    return SortOrder.None;
                default:
                    return SortOrder.None;

            }
        }

        /// <summary>
        /// Maps the column's .NET type to a SQL type name. The first letter of the column name
        /// chooses variants: a decimal column starting with Y becomes money, and a DateTime column
        /// starting with D becomes smalldatetime.
        /// </summary>
        public static string DataColumnSQLType(DataColumn dc)
        {
            string ltype = dc.DataType.ToString();
            string lcfield = dc.ColumnName;
            int louty = dc.MaxLength;
            int lzdec = 0;

            // MaxLength -1, Like fasle
            if (louty == -1)
            {
                // DataColumn.MaxLength is -1 when no limit is set. A string column then becomes
                // char(10).
                louty = 10;
            }

            char fc = lcfield.ToUpper()[0];

            switch (ltype)
            {
                case "System.Int32":
                    return "int";
                case "System.String":
                    return "char(" + louty.ToString() + ")";
                case "System.Boolean":
                    return "bit";
                case "System.Single":
                    return "real";
                case "System.Double":
                    return "float";
                case "System.DateTime":
                    if (fc == 'D')
                    {
                        return "smalldatetime";
                    }
                    else
                    {
                        return "variable";
                    }
                case "System.Decimal":
                    if (fc == 'Y')
                    {
                        return "money";
                    }
                    else
                    {
                        // Precision and scale come from the column's extended properties,
                        // defaulting to 10 and 0. Precision 12 with scale 2 gives "numeric(12,2)";
                        // with no properties set the result is "numeric(10)".
                        louty = DataColumnPrecision(dc);
                        lzdec = DataColumnNumericScale(dc);
                        if (louty > 0)
                        {
                            if (lzdec > 0)
                            {
                                return "numeric(" + louty.ToString() + "," + lzdec.ToString() + ")";
                            }
                            else
                            {
                                return "numeric(" + louty.ToString() + ")";
                            }
                        }
                        else
                        {
                            return "numeric";
                        }
                    }
                case "System.Int16":
                    return "int";
                case "System.Byte":
                    return "tinyint";
                default:
                    // Unmapped types return the full .NET type name, for example "System.Int64".
                    return ltype;
            }
        }


        /// <summary>
        /// Gives a sample value text for each column type, using the same first-letter rules as
        /// DataColumnSQLType. An unlimited string becomes the SQL expression Replicate(' ',150). A
        /// DateTime becomes today's ISO literal.
        /// </summary>
        public static string DataColumnStandardValue(DataColumn dc)
        {
            string ltype = dc.DataType.ToString();
            string lcfield = dc.ColumnName;
            int louty = dc.MaxLength;
            int lzdec = 0;

            // MaxLength -1, Like fasle
            if (louty == -1)
            {
                louty = 150;
            }

            char fc = lcfield.ToUpper()[0];

            switch (ltype)
            {
                case "System.Int32":
                    return "0";
                case "System.String":
                    return "Replicate(' '," + louty.ToString() + ")";
                case "System.Boolean":
                    return "1";
                case "System.Single":
                case "System.Double":
                    return "0000000000.000";
                case "System.DateTime":
                    return Normalize(DateTime.Today);
                case "System.Decimal":
                    if (fc == 'Y')
                    {
                        return "1000.00";
                    }
                    else
                    {
                        louty = DataColumnPrecision(dc);
                        lzdec = DataColumnNumericScale(dc);
                        if (louty > 0)
                        {
                            if (lzdec > 0)
                            {
                                // Integer digits are precision minus scale minus one, followed by
                                // the point and scale zeros. Precision 8 with scale 2 gives
                                // "00000" + ".00" = "00000.00", eight characters in all.
                                return "".PadRight(louty - lzdec - 1, '0') + ".".PadRight(lzdec + 1, '0');
                            }
                            else
                            {
                                // With no scale, the result is precision zeros. The default
                                // precision of 10 gives "0000000000".
                                return "".PadRight(louty, '0');
                            }
                        }
                        else
                        {
                            return "0";
                        }
                    }
                case "System.Int16":
                    return "2";
                case "System.Byte":
                    return "1";
                default:
                    return ltype;
            }
        }

        // DataColumn in report
        public static int DataColumnLength(DataColumn dc)
        {
            // Gives a display width per type. A DateTime column starting with T is 18 wide, other
            // dates 10. A Y decimal is 14 wide, other decimals use their precision. A string
            // column returns MaxLength as is, so an unlimited column gives -1.
            char fc = dc.ColumnName.ToUpper()[0];

            switch (dc.DataType.ToString())
            {
                case "System.Int32":
                    return 10;
                case "System.Int16":
                    return 10;
                case "System.String":
                    return dc.MaxLength;
                case "System.Boolean":
                    return 4;
                case "System.Single":
                case "System.Double":
                    return 14;
                case "System.DateTime":
                    if (fc == 'T')
                    {
                        return 18;
                    }
                    else
                    {
                        return 10;
                    }
                case "System.Decimal": // money
                    if (fc == 'Y')
                    {
                        return 14;
                    }
                    else
                    {
                        return DataColumnPrecision(dc);
                    }
                case "System.Byte":
                    return 3;
                default:
                    break;
            }

            // Types not listed in the switch get a width of 10.
            return 10;
        }

        // DataColumn
        public static bool DataColumnIsNumeric(DataColumn dc)
        {
            // Only these six types count as numeric. An Int64 column, for example, returns false.
            string lstring = dc.DataType.ToString();

            switch (lstring)
            {
                case "System.Int32":
                case "System.Single":
                case "System.Double":
                case "System.Decimal":
                case "System.Int16":
                case "System.Byte":
                    return true;
                default:
                    return false;
            }
        }

        // DataColumn
        public static bool DataColumnIsString(DataColumn dc)
        {
            string lstring = dc.DataType.ToString();

            switch (lstring)
            {
                case "System.String":
                    return true;
                default:
                    return false;
            }
        }

        // DataColumn
        public static bool DataColumnIsDataTime(DataColumn dc)
        {
            string lstring = dc.DataType.ToString();

            switch (lstring)
            {
                case "System.DateTime":
                    return true;
                default:
                    return false;
            }
        }

        // DataColumn
        public static bool DataColumnIsLogical(DataColumn dc)
        {
            string lstring = dc.DataType.ToString();

            switch (lstring)
            {
                case "System.Boolean":
                    return true;
                default:
                    return false;
            }
        }

        // DataColumn
        public static bool DataColumnIsMoney(DataColumn dc)
        {
            // Every decimal column counts, whatever its name. The Y-prefix rule of the other
            // methods is not applied here.
            string lstring = dc.DataType.ToString();

            switch (lstring)
            {
                case "System.Decimal":
                    return true;
                default:
                    return false;
            }
        }

        // DataColumn
        public static int DataColumnPrecision(DataColumn dc)
        {
            // SelectCommand.NumericPrecision
            object obj = dc.ExtendedProperties["Precision"];
            // The stored value is read through int.Parse of its text, so a non-integer value
            // throws. A missing property gives 10.
            if (obj != null)
            {
                return int.Parse(obj.ToString());
            }
            return 10;
        }

        // DataColumn
        public static int DataColumnNumericScale(DataColumn dc)
        {
            // SelectCommand.NumericPrecision
            object obj = dc.ExtendedProperties["NumericScale"];
            // A missing NumericScale property means scale 0.
            if (obj != null)
            {
                return int.Parse(obj.ToString());
            }
            return 0;
        }

        /// <summary>
        /// Writes each row's RowState name into the "datarowstate" column. A table without that
        /// column, or with no rows, is left alone.
        /// </summary>
        public static void FillDataRowState(DataTable datatable)
        {
            if (datatable == null || datatable.Rows.Count == 0)
            {
                return;
            }

            int lindex = datatable.Columns.IndexOf("datarowstate");

            if(lindex < 0)
            {
                return;
            }

            // The state name is read before the assignment. Writing into an Unchanged row marks it
            // Modified, yet the stored text still says "Unchanged".
            for (int i = 0; i < datatable.Rows.Count; i++)
            {
                // a deleted row has no current values to write into
                if (datatable.Rows[i].RowState != DataRowState.Deleted)
                    datatable.Rows[i][lindex] = datatable.Rows[i].RowState.ToString();
            }
        }

        /// <summary>
        /// Applies the table overload to every table of the set, in order.
        /// </summary>
        public static void FillDataRowState(DataSet datatset)
        {
            if (datatset == null)
            {
                return;
            }

            for (int i = 0; i < datatset.Tables.Count; i++)
            {
               FillDataRowState(datatset.Tables[i]);
            }
        }

        /// <summary>
        /// Applies the table overload to every table of the set, in order.
        /// </summary>
        public static void SetDataRowState(DataSet datatset)
        {
            if (datatset == null)
            {
                return;
            }

            for (int i = 0; i < datatset.Tables.Count; i++)
            {
                SetDataRowState(datatset.Tables[i]);
            }
        }

        /// <summary>
        /// Re-marks each row from the text stored by FillDataRowState. A table without that column,
        /// or with no rows, is left alone.
        /// </summary>
        public static void SetDataRowState(DataTable datatable)
        {
            if (datatable == null || datatable.Rows.Count == 0)
            {
                return;
            }

            int lindex = datatable.Columns.IndexOf("datarowstate");

            if (lindex < 0)
            {
                return;
            }

            for (int i = 0; i < datatable.Rows.Count; i++)
            {
                // Accepting first is required, because SetAdded and SetModified throw unless the
                // row is Unchanged. This also clears the Modified mark left by FillDataRowState.
                datatable.Rows[i].AcceptChanges();

                string lcrs = datatable.Rows[i][lindex].ToString();

                // "Unchanged" and any other text leave the row accepted.
                switch (lcrs)
                {
                    case "Added":
                        datatable.Rows[i].SetAdded();
                        break;
                    case "Deleted":
                        // On an accepted row, Delete only marks it Deleted and does not remove it,
                        // so the row count and the loop index stay valid.
                        datatable.Rows[i].Delete();
                        break;
                    case "Modified":
                        datatable.Rows[i].SetModified();
                        break;
                }
            }
        }

        /// <summary>
        /// Builds "cvar like '…%'" with a collation clause. With start false the mask may match
        /// anywhere; with start true it must match at the beginning. For example, ("name", "ab",
        /// false, false) gives "name like '%ab%'  COLLATE Czech_CI_AS ".
        /// </summary>
        public static string SQLLike(string cvar, string cmaska, bool casesensitive, bool ignoreCZznaku, bool start=false)
        {
            // ignoreCZznaku picks the SQL_Latin1 CP1251 collation instead of Czech_CI_AS.
            string lcczsensitive = (ignoreCZznaku ? " COLLATE SQL_Latin1_General_CP1251_CI_AS " : " COLLATE Czech_CI_AS ");

            if (casesensitive)
            {
                // Both collation names contain "_CI_", so this replacement turns either one into
                // its case-sensitive "_CS_" form.
                lcczsensitive = lcczsensitive.Replace("_CI_", "_CS_");
            }

            // Apostrophes in the mask are doubled. A null mask concatenates as empty text, giving
            // '%%' or '%'.
            return cvar + " like '" + (!start?"%":"") + (cmaska == null ? null : cmaska.Replace("'", "''")) + "%' " + lcczsensitive;
        }
    }
}
