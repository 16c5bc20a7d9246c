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
            return SqlValues.ToDateTime(o is string ? (object)(string)o : o);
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

        [SqliteFunction(Name = "tsql_datediff", Arguments = 3, FuncType = FunctionType.Scalar)]
        public class DateDiff : SqliteFunction
        {
            public override object Invoke(object[] args)
            {
                DateTime? a = Date(args[1]), b = Date(args[2]);
                if (a == null || b == null) return DBNull.Value;
                switch (args[0].ToString().ToLowerInvariant())
                {
                    case "yy": case "yyyy": case "year": return (long)(b.Value.Year - a.Value.Year);
                    case "m": case "mm": case "month": return (long)((b.Value.Year - a.Value.Year) * 12 + b.Value.Month - a.Value.Month);
                    case "hh": case "hour": return (long)(b.Value.Date.AddHours(b.Value.Hour) - a.Value.Date.AddHours(a.Value.Hour)).TotalHours;
                    case "mi": case "n": case "minute": return (long)(new DateTime(b.Value.Year, b.Value.Month, b.Value.Day, b.Value.Hour, b.Value.Minute, 0) - new DateTime(a.Value.Year, a.Value.Month, a.Value.Day, a.Value.Hour, a.Value.Minute, 0)).TotalMinutes;
                    case "ss": case "s": case "second": return (long)(b.Value - a.Value).TotalSeconds;
                    default: return (long)(b.Value.Date - a.Value.Date).TotalDays;
                }
            }
        }

        [SqliteFunction(Name = "tsql_dateadd", Arguments = 3, FuncType = FunctionType.Scalar)]
        public class DateAdd : SqliteFunction
        {
            public override object Invoke(object[] args)
            {
                DateTime? d = Date(args[2]);
                if (d == null || IsNull(args[1])) return DBNull.Value;
                double n = Convert.ToDouble(args[1], CultureInfo.InvariantCulture);
                switch (args[0].ToString().ToLowerInvariant())
                {
                    case "yy": case "yyyy": case "year": return SqlValues.Canonical(d.Value.AddYears((int)n));
                    case "m": case "mm": case "month": return SqlValues.Canonical(d.Value.AddMonths((int)n));
                    case "hh": case "hour": return SqlValues.Canonical(d.Value.AddHours(n));
                    case "mi": case "n": case "minute": return SqlValues.Canonical(d.Value.AddMinutes(n));
                    case "ss": case "s": case "second": return SqlValues.Canonical(d.Value.AddSeconds(n));
                    default: return SqlValues.Canonical(d.Value.AddDays(n));
                }
            }
        }

        [SqliteFunction(Name = "tsql_datepart", Arguments = 2, FuncType = FunctionType.Scalar)]
        public class DatePart : SqliteFunction
        {
            public override object Invoke(object[] args)
            {
                DateTime? d = Date(args[1]);
                if (d == null) return DBNull.Value;
                switch (args[0].ToString().ToLowerInvariant())
                {
                    case "yy": case "yyyy": case "year": return (long)d.Value.Year;
                    case "m": case "mm": case "month": return (long)d.Value.Month;
                    case "hh": case "hour": return (long)d.Value.Hour;
                    case "mi": case "n": case "minute": return (long)d.Value.Minute;
                    case "dw": case "weekday": return (long)d.Value.DayOfWeek + 1;
                    default: return (long)d.Value.Day;
                }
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
                int n = Convert.ToInt32(args[1], CultureInfo.InvariantCulture);
                System.Text.StringBuilder sb = new System.Text.StringBuilder();
                for (int i = 0; i < n; i++) sb.Append(args[0]);
                return sb.ToString();
            }
        }

        // LEFT and RIGHT: the first or last n characters
        private static object Part(object[] args, bool left)
        {
            if (IsNull(args[0]) || IsNull(args[1])) return DBNull.Value;
            string s = Convert.ToString(args[0], CultureInfo.InvariantCulture);
            int n = Math.Max(0, Convert.ToInt32(args[1], CultureInfo.InvariantCulture));
            return s.Length <= n ? s : left ? s.Substring(0, n) : s.Substring(s.Length - n);
        }

        [SqliteFunction(Name = "tsql_left", Arguments = 2, FuncType = FunctionType.Scalar)]
        public class Left : SqliteFunction
        {
            public override object Invoke(object[] args) { return Part(args, true); }
        }

        [SqliteFunction(Name = "tsql_right", Arguments = 2, FuncType = FunctionType.Scalar)]
        public class Right : SqliteFunction
        {
            public override object Invoke(object[] args) { return Part(args, false); }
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

        [SqliteFunction(Name = "tsql_convert", Arguments = -1, FuncType = FunctionType.Scalar)]
        public class ConvertTo : SqliteFunction
        {
            public override object Invoke(object[] args)
            {
                string type = args[0].ToString().ToLowerInvariant();
                object v = args[1];
                if (IsNull(v)) return DBNull.Value;
                System.Text.RegularExpressions.Match m = System.Text.RegularExpressions.Regex.Match(type, @"^(\w+)\s*(?:\((\d+)\))?");
                string name = m.Groups[1].Value;
                if (name.Contains("char"))
                {
                    string s;
                    DateTime? d = v is string ? SqlValues.ParseDate((string)v) : null;
                    if (d != null && args.Length > 2)
                    {
                        switch (Convert.ToInt32(args[2]))
                        {
                            case 104: s = d.Value.ToString("dd.MM.yyyy", CultureInfo.InvariantCulture); break;
                            case 110: s = d.Value.ToString("MM-dd-yyyy", CultureInfo.InvariantCulture); break;
                            case 112: s = d.Value.ToString("yyyyMMdd", CultureInfo.InvariantCulture); break;
                            default: s = d.Value.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture); break;
                        }
                    }
                    else s = Convert.ToString(v, CultureInfo.InvariantCulture);
                    if (m.Groups[2].Success && s.Length > int.Parse(m.Groups[2].Value)) s = s.Substring(0, int.Parse(m.Groups[2].Value));
                    return s;
                }
                if (name == "datetime" || name == "date") { DateTime? d = Date(v); return d == null ? (object)DBNull.Value : SqlValues.Canonical(name == "date" ? d.Value.Date : d.Value); }
                if (name.Contains("int") || name == "bit") return Convert.ToInt64(Convert.ToDouble(v, CultureInfo.InvariantCulture));
                return Convert.ToDouble(v, CultureInfo.InvariantCulture);
            }
        }
    }
}
