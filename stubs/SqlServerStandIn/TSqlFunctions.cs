// Stand-in for SQL Server (not SQL Server): the T-SQL functions that the programs call, as
// SQLite functions.
using System;
using System.Globalization;
using Mono.Data.Sqlite;

namespace SqlServerStandIn
{
    internal static class TSqlFunctions
    {
        private static bool registered;

        public static void Register()
        {
            if (registered) return;
            registered = true;
            foreach (Type t in typeof(TSqlFunctions).GetNestedTypes(System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public))
            {
                if (typeof(SqliteFunction).IsAssignableFrom(t)) SqliteFunction.RegisterFunction(t);
            }
        }

        private static bool IsNull(object o) { return o == null || o is DBNull; }

        private static DateTime? Date(object o)
        {
            if (IsNull(o)) return null;
            return SqlValues.ToDateTime(o);
        }

        /// <summary>
        /// Text as SQL Server's Czech_CI_AS compares it: Czech order, case ignored, trailing
        /// spaces ignored.
        /// </summary>
        [SqliteFunction(Name = "tsql", FuncType = FunctionType.Collation)]
        public class Collation : SqliteFunction
        {
            private static readonly CompareInfo Czech = new CultureInfo("cs-CZ").CompareInfo;
            public override int Compare(string a, string b) { return Czech.Compare(a.TrimEnd(' '), b.TrimEnd(' '), CompareOptions.IgnoreCase); }
        }

        [SqliteFunction(Name = "getdate", Arguments = 0, FuncType = FunctionType.Scalar)]
        public class GetDate : SqliteFunction
        {
            public override object Invoke(object[] args) { return SqlValues.Canonical(DateTime.Now); }
        }

        // DATEDIFF in days, the only unit the programs ask for
        [SqliteFunction(Name = "tsql_datediff", Arguments = 3, FuncType = FunctionType.Scalar)]
        public class DateDiff : SqliteFunction
        {
            public override object Invoke(object[] args)
            {
                // The first argument, the unit, is never read, so the result is always in whole
                // days between the two dates, whereas SQL Server's DATEDIFF counts in the unit it
                // is given.
                DateTime? a = Date(args[1]), b = Date(args[2]);
                if (a == null || b == null) return DBNull.Value;
                return (long)(b.Value.Date - a.Value.Date).TotalDays;
            }
        }

        [SqliteFunction(Name = "year", Arguments = 1, FuncType = FunctionType.Scalar)]
        public class Year : SqliteFunction
        {
            public override object Invoke(object[] args) { DateTime? d = Date(args[0]); return d == null ? (object)DBNull.Value : (long)d.Value.Year; }
        }

        [SqliteFunction(Name = "month", Arguments = 1, FuncType = FunctionType.Scalar)]
        public class Month : SqliteFunction
        {
            public override object Invoke(object[] args) { DateTime? d = Date(args[0]); return d == null ? (object)DBNull.Value : (long)d.Value.Month; }
        }

        [SqliteFunction(Name = "day", Arguments = 1, FuncType = FunctionType.Scalar)]
        public class Day : SqliteFunction
        {
            public override object Invoke(object[] args) { DateTime? d = Date(args[0]); return d == null ? (object)DBNull.Value : (long)d.Value.Day; }
        }

        [SqliteFunction(Name = "replicate", Arguments = 2, FuncType = FunctionType.Scalar)]
        public class Replicate : SqliteFunction
        {
            public override object Invoke(object[] args)
            {
                if (IsNull(args[0]) || IsNull(args[1])) return DBNull.Value;
                // A negative count yields an empty string here, where SQL Server's REPLICATE
                // returns NULL.
                int n = Convert.ToInt32(args[1], CultureInfo.InvariantCulture);
                System.Text.StringBuilder sb = new System.Text.StringBuilder();
                for (int i = 0; i < n; i++) sb.Append(args[0]);
                return sb.ToString();
            }
        }

        [SqliteFunction(Name = "object_id", Arguments = 1, FuncType = FunctionType.Scalar)]
        public class ObjectId : SqliteFunction
        {
            // The stand-in keeps no object ids.
            public override object Invoke(object[] args) { return DBNull.Value; }
        }

        [SqliteFunction(Name = "format", Arguments = 2, FuncType = FunctionType.Scalar)]
        public class Format : SqliteFunction
        {
            public override object Invoke(object[] args)
            {
                DateTime? d = Date(args[0]);
                if (d == null) return DBNull.Value;
                return d.Value.ToString(args[1].ToString(), CultureInfo.InvariantCulture);
            }
        }

        // CONVERT(char(n), value[, style]): the text cut to n characters; a date in style 110 is mm-dd-yyyy
        [SqliteFunction(Name = "tsql_convert", Arguments = -1, FuncType = FunctionType.Scalar)]
        public class ConvertTo : SqliteFunction
        {
            public override object Invoke(object[] args)
            {
                object v = args[1];
                if (IsNull(v)) return DBNull.Value;
                System.Text.RegularExpressions.Match m = System.Text.RegularExpressions.Regex.Match(args[0].ToString(), @"\((\d+)\)");
                DateTime? d = v is string ? SqlValues.ParseDate((string)v) : null;
                string s = d != null && args.Length > 2 && Convert.ToInt32(args[2]) == 110 ? d.Value.ToString("MM-dd-yyyy", CultureInfo.InvariantCulture) : Convert.ToString(v, CultureInfo.InvariantCulture);
                // Only the length in parentheses is used: a target type without one, such as int,
                // still gives text, and text shorter than n is not padded with spaces as SQL
                // Server's char(n) would pad it.
                if (m.Success && s.Length > int.Parse(m.Groups[1].Value)) s = s.Substring(0, int.Parse(m.Groups[1].Value));
                return s;
            }
        }
    }
}
