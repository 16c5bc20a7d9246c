// Stand-in for SQL Server (not SQL Server): translates the T-SQL that the programs send into
// SQLite, only as far as their statements need it.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace SqlServerStandIn
{
    internal static class SqlTranslator
    {
        private enum T { Word, Str, Quoted, Num, Punct, Space }

        private class Tok
        {
            public T Type;
            public string Text;
            public Tok(T type, string text) { Type = type; Text = text; }
            public string Lower { get { return Text.ToLowerInvariant(); } }
            public bool Is(string word) { return Type == T.Word && string.Equals(Text, word, StringComparison.OrdinalIgnoreCase); }
            public bool IsP(string p) { return Type == T.Punct && Text == p; }
            public override string ToString() { return Text; }
        }

        private static List<Tok> Tokenize(string s)
        {
            List<Tok> list = new List<Tok>();
            int i = 0;
            while (i < s.Length)
            {
                char c = s[i];
                int start = i;
                if (char.IsWhiteSpace(c))
                {
                    while (i < s.Length && char.IsWhiteSpace(s[i])) i++;
                    list.Add(new Tok(T.Space, s.Substring(start, i - start)));
                }
                else if (c == '-' && i + 1 < s.Length && s[i + 1] == '-')
                {
                    while (i < s.Length && s[i] != '\n') i++;
                    list.Add(new Tok(T.Space, " "));
                }
                else if (c == '/' && i + 1 < s.Length && s[i + 1] == '*')
                {
                    int end = s.IndexOf("*/", i + 2, StringComparison.Ordinal);
                    i = end < 0 ? s.Length : end + 2;
                    list.Add(new Tok(T.Space, " "));
                }
                else if (c == '\'')
                {
                    i++;
                    while (i < s.Length)
                    {
                        if (s[i] == '\'')
                        {
                            if (i + 1 < s.Length && s[i + 1] == '\'') { i += 2; continue; }
                            i++;
                            break;
                        }
                        i++;
                    }
                    list.Add(new Tok(T.Str, s.Substring(start, i - start)));
                }
                else if (c == '"' || c == '[')
                {
                    char close = c == '"' ? '"' : ']';
                    // A doubled ]] or "" ends the name here, where SQL Server reads it as one
                    // escaped character inside the name.
                    int end = s.IndexOf(close, i + 1);
                    i = end < 0 ? s.Length : end + 1;
                    list.Add(new Tok(T.Quoted, s.Substring(start, i - start)));
                }
                else if (char.IsLetter(c) || c == '_' || c == '@' || c == '#')
                {
                    while (i < s.Length && (char.IsLetterOrDigit(s[i]) || s[i] == '_' || s[i] == '@' || s[i] == '#' || s[i] == '$')) i++;
                    string word = s.Substring(start, i - start);
                    if ((word == "N" || word == "n") && i < s.Length && s[i] == '\'') continue; // N'text'
                    list.Add(new Tok(T.Word, word));
                }
                else if (char.IsDigit(c))
                {
                    while (i < s.Length && (char.IsDigit(s[i]) || s[i] == '.')) i++;
                    list.Add(new Tok(T.Num, s.Substring(start, i - start)));
                }
                else
                {
                    i++;
                    if (i < s.Length && ((c == '<' && (s[i] == '>' || s[i] == '=')) || (c == '>' && s[i] == '=') || (c == '!' && s[i] == '=') || (c == ':' && s[i] == ':'))) i++;
                    list.Add(new Tok(T.Punct, s.Substring(start, i - start)));
                }
            }
            return list;
        }

        private static readonly string[] StatementStarts = { "insert", "update", "delete", "declare", "use", "create" };
        private static readonly string[] SetOptions = { "dateformat", "fmtonly" };

        /// <summary>
        /// Splits a batch into statements: at ';' and before a line that starts a new statement.
        /// </summary>
        public static List<string> SplitStatements(string batch)
        {
            List<string> result = new List<string>();
            List<Tok> toks = Tokenize(batch);
            StringBuilder current = new StringBuilder();
            string firstword = null;
            int depth = 0;
            bool linestart = true;
            Action finish = () =>
            {
                string s = current.ToString().Trim();
                if (s != "") result.Add(s);
                current.Length = 0;
                firstword = null;
            };
            for (int i = 0; i < toks.Count; i++)
            {
                Tok t = toks[i];
                if (t.Type == T.Space)
                {
                    if (t.Text.Contains("\n")) linestart = true;
                    current.Append(t.Text);
                    continue;
                }
                if (t.IsP(";") && depth == 0)
                {
                    finish();
                    linestart = true;
                    continue;
                }
                if (t.IsP("(")) depth++;
                if (t.IsP(")")) depth--;
                if (t.Type == T.Word && depth == 0 && firstword != null && (linestart && StartsStatement(toks, i, firstword) ||
                    t.Is("set") && firstword != "update" && SetOptions.Contains(NextWord(toks, i) ?? "")))
                {
                    finish();
                }
                if (firstword == null && t.Type == T.Word) firstword = t.Lower;
                current.Append(t.Text);
                linestart = false;
            }
            finish();
            return result;
        }

        private static bool StartsStatement(List<Tok> toks, int i, string firstword)
        {
            string w = toks[i].Lower;
            if (firstword == "set" || firstword == "use") return true;
            if (StatementStarts.Contains(w)) return true;
            string next = NextWord(toks, i);
            if (w == "set") return next != null && (SetOptions.Contains(next) || next.StartsWith("@"));
            if (w == "select") return firstword == "declare" || firstword == "set" || firstword == "create";
            return false;
        }

        private static string NextWord(List<Tok> toks, int i)
        {
            for (int j = i + 1; j < toks.Count; j++)
            {
                if (toks[j].Type == T.Space) continue;
                return toks[j].Type == T.Word ? toks[j].Lower : null;
            }
            return null;
        }

        private static int Next(List<Tok> toks, int i)
        {
            for (int j = i + 1; j < toks.Count; j++)
                if (toks[j].Type != T.Space) return j;
            return -1;
        }

        private static int Prev(List<Tok> toks, int i)
        {
            for (int j = i - 1; j >= 0; j--)
                if (toks[j].Type != T.Space) return j;
            return -1;
        }

        private static int Matching(List<Tok> toks, int open)
        {
            int depth = 0;
            for (int j = open; j < toks.Count; j++)
            {
                if (toks[j].IsP("(")) depth++;
                if (toks[j].IsP(")") && --depth == 0) return j;
            }
            return toks.Count - 1;
        }

        private static readonly Dictionary<string, string> Renamed = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            { "isnull", "ifnull" }
        };
        private static readonly string[] DatePartFunctions = { "datediff" };
        private static readonly string[] StringFunctions = { "rtrim", "replicate", "ifnull", "isnull", "tsql_convert", "format" };

        /// <summary>
        /// One T-SQL statement as SQLite runs it. casttypes receives the SQL Server type of each
        /// column that the select list casts ("cast(0 as money) as ycena").
        /// </summary>
        public static string Translate(string statement, Dictionary<string, string> casttypes)
        {
            // an IDENTITY key is SQLite's own row id
            statement = Regex.Replace(statement, @"\bint\s+identity\s*\(\s*\d+\s*,\s*\d+\s*\)\s+primary\s+key", "INTEGER PRIMARY KEY AUTOINCREMENT", RegexOptions.IgnoreCase);
            List<Tok> toks = Tokenize(statement);

            for (int i = 0; i < toks.Count; i++)
            {
                Tok t = toks[i];
                // db..table, db.dbo.table, dbo.table -> table
                if (t.Type == T.Word && i + 3 < toks.Count && toks[i + 1].IsP(".") && toks[i + 2].IsP(".") && toks[i + 3].Type == T.Word)
                {
                    toks.RemoveRange(i, 3);
                    continue;
                }
                if (t.Type == T.Word && i + 4 < toks.Count && toks[i + 1].IsP(".") && toks[i + 2].Is("dbo") && toks[i + 3].IsP("."))
                {
                    toks.RemoveRange(i, 4);
                    continue;
                }
                if (t.Is("dbo") && i + 1 < toks.Count && toks[i + 1].IsP(".") && (i == 0 || !toks[i - 1].IsP(".")))
                {
                    toks.RemoveRange(i, 2);
                    continue;
                }
                // ::fn_listextendedproperty (...) -> fn_listextendedproperty
                if (t.IsP("::"))
                {
                    int open = Next(toks, i + 1);
                    if (open > 0 && toks[open].IsP("("))
                    {
                        toks.RemoveRange(open, Matching(toks, open) - open + 1);
                    }
                    toks.RemoveAt(i);
                    i--;
                    continue;
                }
                if (t.Is("collate"))
                {
                    int name = Next(toks, i);
                    // The clause and its collation name are dropped, so the comparison uses the
                    // column's own collation, where SQL Server would use the named one.
                    toks.RemoveRange(i, name - i + 1);
                    i--;
                    continue;
                }
                if (t.Type == T.Word && Next(toks, i) > 0 && toks[Next(toks, i)].IsP("("))
                {
                    string rename;
                    if (Renamed.TryGetValue(t.Text, out rename)) t.Text = rename;
                    if (DatePartFunctions.Contains(t.Lower))
                    {
                        int part = Next(toks, Next(toks, i));
                        toks[part] = new Tok(T.Str, "'" + toks[part].Text + "'");
                        t.Text = "tsql_" + t.Lower;
                    }
                    if (t.Is("cast")) Cast(toks, i, casttypes);
                    if (t.Is("convert")) Convert(toks, i);
                }
                // LIKE with [ ] character sets is SQLite's GLOB
                if (t.Is("like") && Next(toks, i) > 0 && toks[Next(toks, i)].Type == T.Str && toks[Next(toks, i)].Text.Contains("["))
                {
                    // GLOB matches case-sensitively, unlike LIKE under the case-insensitive
                    // collation that SQL Server applies.
                    t.Text = "GLOB";
                    toks[Next(toks, i)].Text = Glob(toks[Next(toks, i)].Text);
                    continue;
                }
                if (t.Type == T.Str)
                {
                    string inner = t.Text.Substring(1, t.Text.Length - 2);
                    string date = SqlValues.FromText(inner);
                    if (date != inner) t.Text = "'" + date + "'";
                }
            }
            Concatenation(toks);
            Top(toks);
            string sql = string.Concat(toks.Select(x => x.Text));
            if (Regex.IsMatch(sql, @"^\s*create\s+table\b", RegexOptions.IgnoreCase))
            {
                // text columns compare as SQL Server's Czech_CI_AS does
                sql = Regex.Replace(sql, @"\b(n?(var)?char\s*\(\s*(\d+|max)\s*\)|n?text)(?=[\s,)])", "$1 COLLATE tsql", RegexOptions.IgnoreCase);
            }
            return sql;
        }

        private static string Glob(string literal)
        {
            StringBuilder sb = new StringBuilder();
            bool inset = false;
            foreach (char c in literal)
            {
                if (c == '[') inset = true;
                if (c == ']') inset = false;
                sb.Append(inset ? c.ToString() : c == '%' ? "*" : c == '_' ? "?" : c == '*' ? "[*]" : c == '?' ? "[?]" : c.ToString());
            }
            return sb.ToString();
        }

        private static string SqliteType(string tsqltype)
        {
            switch (tsqltype.ToLowerInvariant())
            {
                case "int": return "INTEGER";
                // money and numeric become REAL, a binary floating type, so sums can round where
                // SQL Server's exact decimal types would not.
                case "money": case "numeric": return "REAL";
                case "image": return "BLOB";
                // Every other type becomes TEXT, so a number cast to decimal, float or bigint
                // comes back as text rather than as a number.
                default: return "TEXT";
            }
        }

        // positions of the tokens that stand directly inside the parentheses open..close
        private static List<int> TopLevel(List<Tok> toks, int open, int close, Predicate<Tok> which)
        {
            List<int> found = new List<int>();
            int depth = 0;
            for (int j = open; j < close; j++)
            {
                if (toks[j].IsP("(")) depth++;
                if (toks[j].IsP(")")) depth--;
                if (depth == 1 && which(toks[j])) found.Add(j);
            }
            return found;
        }

        // cast(expr as type[(p[,s])]) [as] alias
        private static void Cast(List<Tok> toks, int i, Dictionary<string, string> casttypes)
        {
            int open = Next(toks, i);
            int close = Matching(toks, open);
            int asat = TopLevel(toks, open, close, t => t.Is("as")).DefaultIfEmpty(-1).Last();
            if (asat < 0) return;
            int typeat = Next(toks, asat);
            string tsqltype = string.Concat(toks.Skip(typeat).Take(close - typeat).Select(x => x.Text)).Trim();
            string name = toks[typeat].Text;
            toks.RemoveRange(typeat, close - typeat);
            toks.Insert(typeat, new Tok(T.Word, SqliteType(name)));
            close = typeat + 1;
            int alias = Next(toks, close);
            if (alias > 0 && toks[alias].Is("as")) alias = Next(toks, alias);
            if (alias > 0 && (toks[alias].Type == T.Word || toks[alias].Type == T.Quoted) && !new[] { "from", "where", "and", "or", "end", "then", "else", "when", "order", "group", "into" }.Contains(toks[alias].Lower))
            {
                casttypes[toks[alias].Text.Trim('[', ']', '"')] = tsqltype;
            }
        }

        // convert(type[(n)], expr[, style]) -> tsql_convert('type(n)', expr[, style])
        private static void Convert(List<Tok> toks, int i)
        {
            int open = Next(toks, i);
            int close = Matching(toks, open);
            int comma = TopLevel(toks, open, close, t => t.IsP(",")).DefaultIfEmpty(-1).First();
            if (comma < 0) return;
            string type = string.Concat(toks.Skip(open + 1).Take(comma - open - 1).Select(x => x.Text)).Trim();
            toks.RemoveRange(open + 1, comma - open - 1);
            toks.Insert(open + 1, new Tok(T.Str, "'" + type + "'"));
            toks[i].Text = "tsql_convert";
        }

        // T-SQL joins strings with '+': where a string literal or a string function stands beside it
        private static void Concatenation(List<Tok> toks)
        {
            for (int i = 0; i < toks.Count; i++)
            {
                if (!toks[i].IsP("+")) continue;
                int p = Prev(toks, i), n = Next(toks, i);
                bool stringbefore = p >= 0 && (toks[p].Type == T.Str || toks[p].IsP(")") && StringCallEndingAt(toks, p));
                bool stringafter = n >= 0 && (toks[n].Type == T.Str || toks[n].Type == T.Word && StringFunctions.Contains(toks[n].Lower));
                // A '+' between two string columns or variables stays SQLite's numeric addition,
                // where SQL Server would join the strings.
                if (stringbefore || stringafter) toks[i].Text = "||";
            }
        }

        private static bool StringCallEndingAt(List<Tok> toks, int close)
        {
            int depth = 0;
            for (int j = close; j >= 0; j--)
            {
                if (toks[j].IsP(")")) depth++;
                if (toks[j].IsP("(") && --depth == 0)
                {
                    int f = Prev(toks, j);
                    return f >= 0 && toks[f].Type == T.Word && StringFunctions.Contains(toks[f].Lower);
                }
            }
            return false;
        }

        // select [distinct] top n ... -> select [distinct] ... limit n, at the end of its own query
        private static void Top(List<Tok> toks)
        {
            Stack<KeyValuePair<int, string>> pending = new Stack<KeyValuePair<int, string>>();
            int depth = 0;
            for (int i = 0; i < toks.Count; i++)
            {
                Tok t = toks[i];
                if (t.IsP("(")) depth++;
                if (t.IsP(")"))
                {
                    while (pending.Count > 0 && pending.Peek().Key == depth)
                    {
                        toks.Insert(i, new Tok(T.Word, " LIMIT " + pending.Pop().Value + " "));
                        i++;
                    }
                    depth--;
                }
                if (t.Is("top"))
                {
                    int n = Next(toks, i);
                    if (n < 0) continue;
                    if (toks[n].IsP("("))
                    {
                        int close = Matching(toks, n);
                        pending.Push(new KeyValuePair<int, string>(depth, string.Concat(toks.Skip(n + 1).Take(close - n - 1).Select(x => x.Text))));
                        toks.RemoveRange(i, close - i + 1);
                    }
                    else
                    {
                        pending.Push(new KeyValuePair<int, string>(depth, toks[n].Text));
                        toks.RemoveRange(i, n - i + 1);
                    }
                    i--;
                }
            }
            while (pending.Count > 0)
            {
                toks.Add(new Tok(T.Word, " LIMIT " + pending.Pop().Value));
            }
        }
    }
}
