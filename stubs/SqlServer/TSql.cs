// Stands in for Microsoft SQL Server's T-SQL front end: splits batches into statements and turns the
// T-SQL the PelviRio programs send into SQLite SQL (names, literals, TOP, '+' on strings, functions).
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;

namespace SqlServerStandIn
{
    enum K { Word, Ident, Str, Num, Punct, Param }

    class Tok
    {
        public K Kind;
        public string Text;
        public Tok(K kind, string text) { Kind = kind; Text = text; }
        public bool Is(string w) => (Kind == K.Word || Kind == K.Punct) && string.Equals(Text, w, StringComparison.OrdinalIgnoreCase);
        public bool IsName => Kind == K.Word || Kind == K.Ident;
        public override string ToString() => Kind switch
        {
            K.Ident => "\"" + Text.Replace("\"", "\"\"") + "\"",
            K.Str => "'" + Text.Replace("'", "''") + "'",
            _ => Text
        };
    }

    class SqlError : Exception
    {
        public int Number;
        public SqlError(string msg, int number = 102) : base(msg) { Number = number; }
    }

    static class TSql
    {
        public static List<Tok> Tokenize(string s)
        {
            var r = new List<Tok>();
            int i = 0, n = s.Length;
            while (i < n)
            {
                char c = s[i];
                if (char.IsWhiteSpace(c)) { i++; continue; }
                if (c == '-' && i + 1 < n && s[i + 1] == '-') { while (i < n && s[i] != '\n') i++; continue; }
                if (c == '/' && i + 1 < n && s[i + 1] == '*') { int e = s.IndexOf("*/", i + 2); i = e < 0 ? n : e + 2; continue; }
                // The N prefix is dropped, so N'...' and '...' give the same text token; SQL
                // Server types the first as nvarchar and the second as varchar.
                if ((c == 'N' || c == 'n') && i + 1 < n && s[i + 1] == '\'') { i++; c = '\''; }
                if (c == '\'' || c == '[' || c == '"')
                {
                    char close = c == '[' ? ']' : c;
                    var sb = new StringBuilder();
                    i++;
                    while (true)
                    {
                        if (i >= n) throw new SqlError("Unclosed quotation mark after the character string '" + sb + "'.", 105);
                        if (s[i] == close)
                        {
                            if (i + 1 < n && s[i + 1] == close) { sb.Append(close); i += 2; continue; }
                            i++; break;
                        }
                        sb.Append(s[i++]);
                    }
                    r.Add(new Tok(c == '\'' ? K.Str : K.Ident, sb.ToString()));
                    continue;
                }
                if (char.IsLetter(c) || c == '_' || c == '#' || c == '@')
                {
                    int st = i++;
                    while (i < n && (char.IsLetterOrDigit(s[i]) || s[i] == '_' || s[i] == '@' || s[i] == '#' || s[i] == '$')) i++;
                    string w = s.Substring(st, i - st);
                    r.Add(w[0] == '@' && !w.StartsWith("@@") ? new Tok(K.Param, w.ToLowerInvariant()) : new Tok(K.Word, w));
                    continue;
                }
                if (char.IsDigit(c) || (c == '.' && i + 1 < n && char.IsDigit(s[i + 1])))
                {
                    int st = i;
                    while (i < n && (char.IsDigit(s[i]) || s[i] == '.')) i++;
                    if (i < n && (s[i] == 'e' || s[i] == 'E') && i + 1 < n && (char.IsDigit(s[i + 1]) || s[i + 1] == '-' || s[i + 1] == '+')) { i += 2; while (i < n && char.IsDigit(s[i])) i++; }
                    r.Add(new Tok(K.Num, s.Substring(st, i - st)));
                    continue;
                }
                string two = i + 1 < n ? s.Substring(i, 2) : "";
                if (two == "<>" || two == "<=" || two == ">=" || two == "!=" || two == "||") { r.Add(new Tok(K.Punct, two)); i += 2; continue; }
                r.Add(new Tok(K.Punct, c.ToString()));
                i++;
            }
            return r;
        }

        /// <summary>Splits a batch into statements: at ';' and where a new statement keyword starts.</summary>
        public static List<List<Tok>> Split(List<Tok> toks)
        {
            var all = new List<List<Tok>>();
            var cur = new List<Tok>();
            int depth = 0;
            for (int i = 0; i < toks.Count; i++)
            {
                Tok t = toks[i];
                if (t.Is("(")) depth++;
                else if (t.Is(")")) depth--;
                if (depth == 0 && t.Is(";")) { if (cur.Count > 0) all.Add(cur); cur = new List<Tok>(); continue; }
                // Only the keywords in StartsStatement end a statement without ';', so DECLARE
                // followed by SET stays one statement here, whereas SQL Server's parser separates
                // them.
                if (depth == 0 && cur.Count > 0 && t.Kind == K.Word && StartsStatement(cur, toks, i)) { all.Add(cur); cur = new List<Tok>(); }
                cur.Add(t);
            }
            if (cur.Count > 0) all.Add(cur);
            return all;
        }

        static bool StartsStatement(List<Tok> cur, List<Tok> toks, int i)
        {
            Tok t = toks[i], prev = toks[i - 1];
            string first = cur[0].Text.ToUpperInvariant();
            switch (t.Text.ToUpperInvariant())
            {
                case "CREATE": case "DROP": case "BACKUP": case "USE": case "TRUNCATE": case "INSERT":
                    return true;
                case "ALTER":
                    return !(i + 1 < toks.Count && toks[i + 1].Is("COLUMN"));
                case "UPDATE": case "DELETE":
                    return !prev.Is("ON") && !prev.Is("FOR");
                case "SELECT":
                    return first != "INSERT" && first != "CREATE" && !prev.Is("UNION") && !prev.Is("ALL") && !prev.Is("EXCEPT") && !prev.Is("INTERSECT");
            }
            return false;
        }

        static readonly string[] DateFormats = {
            "M/d/yyyy h:mm:ss tt", "M/d/yyyy h:mm tt", "M/d/yyyy H:mm:ss", "M/d/yyyy H:mm", "M/d/yyyy", "MM/dd/yyyy HH:mm:ss",
            "yyyy-MM-dd HH:mm:ss.FFFFFFF", "yyyy-MM-ddTHH:mm:ss.FFFFFFF", "yyyy-MM-dd HH:mm", "yyyy-MM-dd", "yyyyMMdd", "yyyyMMdd HH:mm:ss" };
        static readonly Regex DateLike = new Regex(@"^(\d{1,2}/\d{1,2}/\d{4}(\s+\d{1,2}:\d{2}(:\d{2})?(\s*[AaPp][Mm])?)?|\d{4}-\d{2}-\d{2}([ T]\d{2}:\d{2}(:\d{2}(\.\d+)?)?)?)$");
        static readonly Regex TimeLike = new Regex(@"^\d{1,2}:\d{2}(:\d{2})?\s*[AaPp][Mm]$");

        public const string DateFmt = "yyyy-MM-dd HH:mm:ss.fff";

        /// <summary>A date or time written as text (C# DateTime.ToString, en-US or invariant, or ISO) in the stored form.</summary>
        public static string NormalizeDate(string s)
        {
            s = s.Trim();
            if (TimeLike.IsMatch(s) && DateTime.TryParseExact(s, new[] { "h:mm tt", "h:mm:ss tt", "h:mmtt" }, CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime t))
                return new DateTime(1900, 1, 1).Add(t.TimeOfDay).ToString(DateFmt, CultureInfo.InvariantCulture);
            if (DateLike.IsMatch(s) && TryParseDate(s, out DateTime d)) return d.ToString(DateFmt, CultureInfo.InvariantCulture);
            return null;
        }

        public static bool TryParseDate(string s, out DateTime d)
        {
            s = s.Trim();
            if (DateTime.TryParseExact(s, DateFormats, CultureInfo.InvariantCulture, DateTimeStyles.AllowWhiteSpaces, out d)) return true;
            if (TimeLike.IsMatch(s) && DateTime.TryParse(s, CultureInfo.InvariantCulture, DateTimeStyles.None, out d)) { d = new DateTime(1900, 1, 1).Add(d.TimeOfDay); return true; }
            return DateTime.TryParse(s, CultureInfo.GetCultureInfo("en-US"), DateTimeStyles.None, out d);
        }

        /// <summary>A T-SQL literal string as it is stored: bit words as 0/1, dates in the stored form.</summary>
        public static object LiteralValue(string s)
        {
            // Every string literal or string parameter spelled True or False becomes 1 or 0, and
            // one that looks like a date or time becomes the stored date form, whatever column it
            // meets; SQL Server converts a string only when it meets a bit or date column.
            if (s.Equals("True", StringComparison.OrdinalIgnoreCase)) return 1L;
            if (s.Equals("False", StringComparison.OrdinalIgnoreCase)) return 0L;
            return NormalizeDate(s) ?? s;
        }

        /// <summary>Turns one T-SQL DML statement into SQLite SQL. textColumn says whether a name is a string column.</summary>
        public static string Translate(List<Tok> src, Func<string, bool> textColumn)
        {
            var t = new List<Tok>();
            // names: drop [dbo]. and map INFORMATION_SCHEMA.COLUMNS to the stand-in's view
            for (int i = 0; i < src.Count; i++)
            {
                Tok x = src[i];
                if (x.IsName && x.Text.Equals("dbo", StringComparison.OrdinalIgnoreCase) && i + 1 < src.Count && src[i + 1].Is(".") && t.Count > 0 && !t[^1].Is(".")) { i++; continue; }
                if (x.IsName && x.Text.Equals("INFORMATION_SCHEMA", StringComparison.OrdinalIgnoreCase) && i + 2 < src.Count && src[i + 1].Is("."))
                { t.Add(new Tok(K.Ident, "INFORMATION_SCHEMA_" + src[i + 2].Text.ToUpperInvariant())); i += 2; continue; }
                // @@IDENTITY becomes the same call as SCOPE_IDENTITY(); in SQL Server the two
                // differ when a trigger inserts into another table with an identity column.
                if (x.Kind == K.Word && x.Text.Equals("@@IDENTITY", StringComparison.OrdinalIgnoreCase)) { t.Add(new Tok(K.Word, "scope_identity")); t.Add(new Tok(K.Punct, "(")); t.Add(new Tok(K.Punct, ")")); continue; }
                if (x.Kind == K.Str)
                {
                    object v = LiteralValue(x.Text);
                    t.Add(v is long l ? new Tok(K.Num, l.ToString()) : new Tok(K.Str, (string)v));
                    continue;
                }
                t.Add(x);
            }
            var o = new List<Tok>();
            var tops = new List<(int depth, string n)>();
            int depth = 0;
            for (int i = 0; i < t.Count; i++)
            {
                Tok x = t[i];
                if (x.Is("(")) depth++;
                if (x.Is(")"))
                {
                    int at = tops.FindIndex(p => p.depth == depth);
                    if (at >= 0) { o.Add(new Tok(K.Word, "LIMIT")); o.Add(new Tok(K.Num, tops[at].n)); tops.RemoveAt(at); }
                    depth--;
                }
                // Only the row count after TOP is used; a following PERCENT or WITH TIES is passed
                // on unchanged, not honoured as in SQL Server.
                if (x.Is("TOP") && i > 0 && (t[i - 1].Is("SELECT") || t[i - 1].Is("DISTINCT")))
                {
                    if (t[i + 1].Is("(")) { tops.Add((depth, t[i + 2].ToString())); i += 3; }
                    else { tops.Add((depth, t[i + 1].ToString())); i += 1; }
                    continue;
                }
                if ((x.Is("DATEDIFF") || x.Is("DATEADD") || x.Is("DATEPART")) && i + 2 < t.Count && t[i + 1].Is("(") && t[i + 2].Kind == K.Word)
                {
                    o.Add(x); o.Add(t[i + 1]); o.Add(new Tok(K.Str, t[i + 2].Text.ToUpperInvariant())); i += 2;
                    continue;
                }
                // '+' becomes concatenation only beside a string literal or a name that textColumn
                // reports as text; SQL Server decides by the operands' types, so two string
                // parameters or a string function result are added as numbers here.
                if (x.Is("+") && (IsTextOperand(t, i - 1, textColumn, true) || IsTextOperand(t, i + 1, textColumn, false)))
                {
                    o.Add(new Tok(K.Punct, "||"));
                    continue;
                }
                o.Add(x);
            }
            foreach (var p in tops) { o.Add(new Tok(K.Word, "LIMIT")); o.Add(new Tok(K.Num, p.n)); }
            return string.Join(" ", o);
        }

        static bool IsTextOperand(List<Tok> t, int i, Func<string, bool> textColumn, bool before)
        {
            if (i < 0 || i >= t.Count) return false;
            Tok x = t[i];
            if (x.Kind == K.Str) return true;
            if (!x.IsName) return false;
            // for the operand after '+', a dotted name ends further on
            if (!before) { while (i + 2 < t.Count && t[i + 1].Is(".") && t[i + 2].IsName) i += 2; x = t[i]; }
            if (i + 1 < t.Count && t[i + 1].Is("(")) return false;
            return textColumn(x.Text);
        }

        /// <summary>Splits tokens at top-level commas.</summary>
        public static List<List<Tok>> Commas(List<Tok> t, int from, int to)
        {
            var r = new List<List<Tok>> { new List<Tok>() };
            int depth = 0;
            for (int i = from; i < to; i++)
            {
                if (t[i].Is("(")) depth++;
                if (t[i].Is(")")) depth--;
                if (depth == 0 && t[i].Is(",")) { r.Add(new List<Tok>()); continue; }
                r[^1].Add(t[i]);
            }
            return r;
        }

        public static int Close(List<Tok> t, int open)
        {
            int depth = 0;
            for (int i = open; i < t.Count; i++)
            {
                if (t[i].Is("(")) depth++;
                if (t[i].Is(")") && --depth == 0) return i;
            }
            throw new SqlError("Incorrect syntax: missing ')'.");
        }
    }
}
