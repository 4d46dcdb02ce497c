// Stands in for Microsoft SQL Server's storage: each database is a SQLite file (Microsoft.Data.Sqlite)
// in the data folder; the declared SQL Server column types are kept in the side table __columns.
using System.Data;
using System.Globalization;
using Microsoft.Data.Sqlite;

namespace SqlServerStandIn
{
    class Col { public string Name, Type; }

    class Result
    {
        public List<Col> Cols;              // null: no result set
        public List<object[]> Rows = new List<object[]>();
        public long Count = -1;             // rows affected or returned; -1: none
        public ushort CurCmd;
        public string UseDb;                // set by USE
    }

    class Session
    {
        public string Db = "master";
        public long? ScopeId;
    }

    class Database
    {
        public string Name;
        public SqliteConnection Cn;
        Dictionary<string, Dictionary<string, string>> types;
        [ThreadStatic] public static Session Current;

        public Database(string name, string file, int id)
        {
            Name = name;
            Cn = new SqliteConnection("Data Source=" + file + ";Pooling=False");
            Cn.Open();
            Run("CREATE TABLE IF NOT EXISTS __columns (tbl TEXT COLLATE NOCASE, col TEXT COLLATE NOCASE, ord INTEGER, type TEXT, nullable INTEGER, PRIMARY KEY (tbl, col))");
            // Lists only user tables, each with type 'U' and the sqlite_master rowid as id,
            // whereas SQL Server's sysobjects also holds views, procedures, constraints and system
            // objects.
            Run("CREATE VIEW IF NOT EXISTS sysobjects AS SELECT name COLLATE NOCASE AS name, 'U' AS type, 'U' AS xtype, rowid AS id FROM sqlite_master WHERE type = 'table' AND name NOT LIKE 'sqlite!_%' ESCAPE '!' AND name NOT LIKE '!_!_%' ESCAPE '!'");
            Run("CREATE VIEW IF NOT EXISTS INFORMATION_SCHEMA_COLUMNS AS SELECT '" + name + "' AS TABLE_CATALOG, 'dbo' AS TABLE_SCHEMA, tbl AS TABLE_NAME, col AS COLUMN_NAME, ord AS ORDINAL_POSITION, CASE WHEN nullable THEN 'YES' ELSE 'NO' END AS IS_NULLABLE, CASE WHEN instr(type, '(') > 0 THEN substr(type, 1, instr(type, '(') - 1) ELSE type END AS DATA_TYPE FROM __columns");
            if (Scalar("PRAGMA user_version") is long v && v == 0) Run("PRAGMA user_version = " + id);
            // Returns text in TSql.DateFmt rather than a datetime value, as dateadd does further
            // down.
            Cn.CreateFunction("getdate", () => DateTime.Now.ToString(TSql.DateFmt, CultureInfo.InvariantCulture), false);
            Cn.CreateFunction("scope_identity", () => Current?.ScopeId, false);
            Cn.CreateFunction("db_id", () => (long)Scalar("PRAGMA user_version"), false);
            // Gives b unchanged when a is null; SQL Server's ISNULL converts the result to the
            // type of its first argument.
            Cn.CreateFunction("isnull", (object a, object b) => a is null || a is DBNull ? b : a);
            Cn.CreateFunction("isnumeric", (object a) => a is long || a is double ? 1L : a is string s && double.TryParse(s.Trim(), NumberStyles.Any, CultureInfo.InvariantCulture, out _) ? 1L : 0L);
            Cn.CreateFunction("len", (object a) => a is null || a is DBNull ? (long?)null : a is byte[] b ? b.Length : Convert.ToString(a, CultureInfo.InvariantCulture).TrimEnd(' ').Length);
            Cn.CreateFunction("datediff", (string unit, object a, object b) => DateDiff(unit, a, b));
            Cn.CreateFunction("dateadd", (string unit, long n, object d) => DateAdd(unit, n, d));
        }

        void Run(string sql) { using var c = Cn.CreateCommand(); c.CommandText = sql; c.ExecuteNonQuery(); }
        object Scalar(string sql) { using var c = Cn.CreateCommand(); c.CommandText = sql; return c.ExecuteScalar(); }

        static DateTime? AsDate(object o) => o is string s && TSql.TryParseDate(s, out DateTime d) ? d : null;

        static long? DateDiff(string unit, object a, object b)
        {
            DateTime? x = AsDate(a), y = AsDate(b);
            if (x == null || y == null) return null;
            DateTime p = x.Value, q = y.Value;
            switch (unit)
            {
                case "YEAR": case "YY": case "YYYY": return q.Year - p.Year;
                case "MONTH": case "MM": case "M": return (q.Year - p.Year) * 12 + q.Month - p.Month;
                case "DAY": case "DD": case "D": return (long)(q.Date - p.Date).TotalDays;
                case "HOUR": case "HH": return Floor(q, 36000000000L) - Floor(p, 36000000000L);
                case "MINUTE": case "MI": case "N": return Floor(q, 600000000L) - Floor(p, 600000000L);
                case "SECOND": case "SS": case "S": return Floor(q, 10000000L) - Floor(p, 10000000L);
            }
            // Units such as WEEK, QUARTER or MILLISECOND, which SQL Server accepts, raise error
            // 155 here, as in dateadd.
            throw new SqlError("'" + unit + "' is not a recognized datediff option.", 155);
        }

        static long Floor(DateTime d, long unit) => d.Ticks / unit;

        static string DateAdd(string unit, long n, object d)
        {
            DateTime? x = AsDate(d);
            if (x == null) return null;
            DateTime r = unit switch
            {
                "YEAR" or "YY" or "YYYY" => x.Value.AddYears((int)n),
                "MONTH" or "MM" or "M" => x.Value.AddMonths((int)n),
                "DAY" or "DD" or "D" => x.Value.AddDays(n),
                "HOUR" or "HH" => x.Value.AddHours(n),
                "MINUTE" or "MI" or "N" => x.Value.AddMinutes(n),
                "SECOND" or "SS" or "S" => x.Value.AddSeconds(n),
                _ => throw new SqlError("'" + unit + "' is not a recognized dateadd option.", 155)
            };
            return r.ToString(TSql.DateFmt, CultureInfo.InvariantCulture);
        }

        // ---------------------------------------------------------------- declared types

        Dictionary<string, Dictionary<string, string>> Types()
        {
            if (types != null) return types;
            var t = new Dictionary<string, Dictionary<string, string>>(StringComparer.OrdinalIgnoreCase);
            using var c = Cn.CreateCommand();
            c.CommandText = "SELECT tbl, col, type FROM __columns";
            using var r = c.ExecuteReader();
            while (r.Read())
            {
                if (!t.TryGetValue(r.GetString(0), out var cols)) t[r.GetString(0)] = cols = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                cols[r.GetString(1)] = r.GetString(2);
            }
            return types = t;
        }

        public string TypeOf(string table, string col) =>
            table != null && col != null && Types().TryGetValue(table, out var cols) && cols.TryGetValue(col, out var ty) ? ty : null;

        /// <summary>The declared type of a column known only by name (first table that has it).</summary>
        public string TypeByName(string col)
        {
            foreach (var cols in Types().Values) if (cols.TryGetValue(col, out var ty)) return ty;
            return null;
        }

        public static bool IsText(string type) => type != null && (type.StartsWith("nvarchar") || type.StartsWith("varchar") || type.StartsWith("nchar") || type.StartsWith("char") || type == "ntext" || type == "text" || type == "sysname");
        public bool IsTextColumn(string col) => IsText(TypeByName(col));

        // ---------------------------------------------------------------- statements

        public Result Execute(List<Tok> st, Dictionary<string, object> pars, Session s)
        {
            string w0 = st[0].Text.ToUpperInvariant(), w1 = st.Count > 1 ? st[1].Text.ToUpperInvariant() : "";
            try
            {
                if (w0 == "CREATE" && w1 == "TABLE") return CreateTable(st);
                if (w0 == "CREATE" && st.Any(x => x.Is("INDEX"))) return CreateIndex(st);
                if (w0 == "ALTER" && w1 == "TABLE") return AlterTable(st);
                if (w0 == "DROP" && w1 == "TABLE") return DropTable(st);
                // TRUNCATE runs as DELETE, so the AUTOINCREMENT counter is not reset, unlike SQL
                // Server, which reseeds the identity.
                if (w0 == "TRUNCATE" && w1 == "TABLE") return Dml(new List<Tok> { new Tok(K.Word, "DELETE"), new Tok(K.Word, "FROM") }.Concat(st.Skip(2)).ToList(), pars, s);
                // Every SET statement is accepted and has no effect here, whereas SQL Server
                // applies options such as NOCOUNT or IDENTITY_INSERT.
                if (w0 == "SET") return new Result();
                if (w0 == "SELECT" || w0 == "INSERT" || w0 == "UPDATE" || w0 == "DELETE" || w0 == "WITH") return Dml(st, pars, s);
            }
            catch (SqliteException e) { throw Map(e); }
            // Any other statement, such as DECLARE, IF or EXEC, is reported as a syntax error,
            // though SQL Server would run it.
            throw new SqlError("Incorrect syntax near '" + st[0].Text + "'.", 156);
        }

        static SqlError Map(SqliteException e)
        {
            string m = e.Message;
            int i = m.IndexOf("no such table: ");
            if (i >= 0) return new SqlError("Invalid object name '" + m.Substring(i + 15).Trim('\'', '.') + "'.", 208);
            i = m.IndexOf("no such column: ");
            if (i >= 0) return new SqlError("Invalid column name '" + m.Substring(i + 16).Trim('\'', '.') + "'.", 207);
            i = m.IndexOf("duplicate column name: ");
            if (i >= 0) return new SqlError("Column names in each table must be unique. Column name '" + m.Substring(i + 23).Trim('\'', '.') + "' is specified more than once.", 2705);
            // Unlike SQL Server's message 2714, the object's name is not put in the text; SQLite's
            // own message follows in brackets.
            if (m.Contains("already exists")) return new SqlError("There is already an object named in the database. (" + m + ")", 2714);
            if (m.Contains("NOT NULL constraint failed")) return new SqlError("Cannot insert the value NULL into column. (" + m + ")", 515);
            // Every unique breach, also of a plain unique index, becomes 2627; SQL Server gives
            // 2601 for unique indexes.
            if (m.Contains("UNIQUE constraint failed")) return new SqlError("Violation of PRIMARY KEY constraint. Cannot insert duplicate key. (" + m + ")", 2627);
            return new SqlError(m, 102);
        }

        Result Dml(List<Tok> st, Dictionary<string, object> pars, Session s)
        {
            string sql = TSql.Translate(st, IsTextColumn);
            using var cmd = Cn.CreateCommand();
            cmd.CommandText = sql;
            foreach (var p in pars)
                if (st.Any(x => x.Kind == K.Param && x.Text == p.Key)) cmd.Parameters.AddWithValue(p.Key, p.Value ?? DBNull.Value);
            foreach (var x in st)
                if (x.Kind == K.Param && !cmd.Parameters.Contains(x.Text))
                    throw new SqlError("Must declare the scalar variable \"" + x.Text + "\".", 137);
            string w0 = st[0].Text.ToUpperInvariant();
            if (w0 != "SELECT" && w0 != "WITH")
            {
                var r = new Result { Count = cmd.ExecuteNonQuery(), CurCmd = (ushort)(w0 == "INSERT" ? 0xC3 : w0 == "UPDATE" ? 0xC5 : 0xC4) };
                // The new rowid is taken after any insert, even into a table without an identity
                // column, where SQL Server leaves SCOPE_IDENTITY unchanged.
                if (w0 == "INSERT" && r.Count > 0) s.ScopeId = (long)Scalar("SELECT last_insert_rowid()");
                return r;
            }
            var res = new Result { Cols = new List<Col>(), CurCmd = 0xC1 };
            using (var rd = cmd.ExecuteReader())
            {
                DataTable schema = rd.GetSchemaTable();
                var hint = SelectListTypes(st);
                while (rd.Read())
                {
                    var row = new object[rd.FieldCount];
                    for (int i = 0; i < row.Length; i++) row[i] = rd.IsDBNull(i) ? null : rd.GetValue(i);
                    res.Rows.Add(row);
                }
                for (int i = 0; i < rd.FieldCount; i++)
                {
                    string bt = schema.Rows[i]["BaseTableName"] as string, bc = schema.Rows[i]["BaseColumnName"] as string;
                    string ty = TypeOf(bt, bc) ?? (i < hint.Count ? hint[i].type : null) ?? Infer(res.Rows, i);
                    string name = rd.GetName(i);
                    if (i < hint.Count && !hint[i].named && string.IsNullOrEmpty(bc)) name = "";
                    res.Cols.Add(new Col { Name = name, Type = ty });
                }
            }
            res.Count = res.Rows.Count;
            return res;
        }

        static string Infer(List<object[]> rows, int i)
        {
            string t = null;
            foreach (var r in rows)
            {
                object v = r[i];
                if (v is string || v is byte[]) return v is string ? "nvarchar(max)" : "varbinary(max)";
                if (v is double) t = "float";
                else if (v is long l && t != "float") t = l < int.MinValue || l > int.MaxValue ? "bigint" : t ?? "int";
            }
            return t ?? "int";
        }

        /// <summary>Types that T-SQL gives the select list's expressions (Count, Cast, Max of a column ...).</summary>
        List<(string type, bool named)> SelectListTypes(List<Tok> st)
        {
            var r = new List<(string, bool)>();
            int i = 1;
            if (st[i].Is("DISTINCT")) i++;
            if (st[i].Is("TOP")) i += st[i + 1].Is("(") ? 4 : 2;
            int end = i, depth = 0;
            for (; end < st.Count; end++)
            {
                if (st[end].Is("(")) depth++;
                if (st[end].Is(")")) depth--;
                if (depth == 0 && (st[end].Is("FROM") || st[end].Is("WHERE") || st[end].Is("ORDER") || st[end].Is("GROUP"))) break;
            }
            // tables named after FROM / JOIN, to find a column's type by its name
            var from = new List<string>();
            for (int k = end; k + 1 < st.Count; k++)
                if (st[k].Is("FROM") || st[k].Is("JOIN")) { int n = k + 1; if (n + 2 < st.Count && st[n + 1].Is(".")) n += 2; from.Add(st[n].Text); }
            foreach (var item0 in TSql.Commas(st, i, end))
            {
                var item = item0;
                if (item.Count == 0 || item[^1].Is("*")) break;
                bool named = false;
                int asAt = item.FindLastIndex(x => x.Is("AS"));
                if (asAt > 0 && asAt == item.Count - 2) { item = item.Take(asAt).ToList(); named = true; }
                else if (item.Count >= 2 && item[^1].IsName && !item[^1].Is("END") && !item[^2].Is(".") && !"+-*/=%|".Contains(item[^2].Text)) { item = item.Take(item.Count - 1).ToList(); named = true; }
                bool plainName = item.All(x => x.IsName || x.Is(".")) && !item[0].Is("NULL");
                r.Add((ExprType(item, from), named || plainName));
            }
            return r;
        }

        string ExprType(List<Tok> e, List<string> from)
        {
            if (e.Count == 0) return null;
            if (e.Count == 1 && e[0].Kind == K.Num) return e[0].Text.Contains('.') ? "float" : "int";
            if (e.Count == 1 && e[0].Kind == K.Str) return "nvarchar(max)";
            if (e.Count == 1 && e[0].Is("NULL")) return "int";
            if (e.All(x => x.IsName || x.Is(".")))
                return (e.Count == 3 ? TypeOf(e[0].Text, e[2].Text) : null) ?? from.Select(t => TypeOf(t, e[^1].Text)).FirstOrDefault(t => t != null) ?? TypeByName(e[^1].Text);
            if (e.Count < 3 || !e[1].Is("(") || TSql.Close(e, 1) != e.Count - 1) return null;
            var inner = e.Skip(2).Take(e.Count - 3).ToList();
            switch (e[0].Text.ToUpperInvariant())
            {
                case "COUNT": case "LEN": case "DATEDIFF": case "ISNUMERIC": case "CHARINDEX": return "int";
                case "GETDATE": case "DATEADD": return "datetime";
                case "DB_ID": return "smallint";
                case "SCOPE_IDENTITY": return "bigint";
                case "CAST":
                    int a = inner.FindLastIndex(x => x.Is("AS"));
                    return a < 0 ? null : string.Concat(inner.Skip(a + 1).Select(x => x.Text)).ToLowerInvariant();
                case "MAX": case "MIN": case "SUM": case "AVG": case "ISNULL": case "UPPER": case "LOWER": case "LTRIM": case "RTRIM":
                    var args = TSql.Commas(inner, 0, inner.Count);
                    string t = ExprType(args[0], from);
                    return (e[0].Is("SUM") || e[0].Is("AVG")) && (t == "bit" || t == "tinyint" || t == "smallint") ? "int" : t;
            }
            return null;
        }

        // ---------------------------------------------------------------- DDL

        static string Affinity(string type)
        {
            string b = type.Split('(')[0];
            if (b.EndsWith("int") || b == "bit") return "INTEGER";
            if (b == "real" || b == "float" || b == "decimal" || b == "numeric" || b == "money" || b == "smallmoney") return "REAL";
            if (b.Contains("binary") || b == "image" || b == "timestamp") return "BLOB";
            return "TEXT COLLATE NOCASE";
        }

        class ColDef { public string Name, Type, Default; public bool Identity, NotNull, Pk; }

        static ColDef ParseCol(List<Tok> d)
        {
            var c = new ColDef { Name = d[0].Text, Type = d[1].Text.ToLowerInvariant() };
            int i = 2;
            if (i < d.Count && d[i].Is("("))
            {
                int j = TSql.Close(d, i);
                c.Type += "(" + string.Join(",", d.Skip(i + 1).Take(j - i - 1).Where(x => !x.Is(",")).Select(x => x.Text.ToLowerInvariant())) + ")";
                i = j + 1;
            }
            for (; i < d.Count; i++)
            {
                // IDENTITY's seed and increment are skipped, so IDENTITY(100,10) numbers from 1 by
                // 1 here; a COLLATE clause is skipped with its collation name, and every text
                // column compares case-insensitively through NOCASE instead.
                if (d[i].Is("IDENTITY")) { c.Identity = true; if (i + 1 < d.Count && d[i + 1].Is("(")) i = TSql.Close(d, i + 1); }
                else if (d[i].Is("NOT") && i + 1 < d.Count && d[i + 1].Is("NULL")) { c.NotNull = true; i++; }
                else if (d[i].Is("PRIMARY")) c.Pk = true;
                else if (d[i].Is("CONSTRAINT") || d[i].Is("COLLATE")) i++;
                else if (d[i].Is("DEFAULT"))
                {
                    int j = d[i + 1].Is("(") ? TSql.Close(d, i + 1) : i + 1;
                    var v = d.Skip(i + 1).Take(j - i).Where(x => !x.Is("(") && !x.Is(")")).ToList();
                    c.Default = v.Count == 1 ? (v[0].Kind == K.Str && TSql.LiteralValue(v[0].Text) is long l ? l.ToString() : v[0].ToString()) : null;
                    i = j;
                }
            }
            return c;
        }

        /// <summary>
        /// A NOT NULL column added by ALTER TABLE without a DEFAULT is stored nullable, though
        /// __columns records it NOT NULL; SQL Server enforces it.
        /// </summary>
        string SqliteCol(ColDef c, bool inCreate) =>
            "\"" + c.Name + "\" " + (c.Identity ? "INTEGER PRIMARY KEY AUTOINCREMENT" : Affinity(c.Type))
            + (c.NotNull && (inCreate || c.Default != null) ? " NOT NULL" : "") + (c.Default != null ? " DEFAULT " + c.Default : "");

        void Remember(string table, ColDef c, int ord)
        {
            using var cmd = Cn.CreateCommand();
            cmd.CommandText = "INSERT OR REPLACE INTO __columns (tbl, col, ord, type, nullable) VALUES (@t, @c, @o, @ty, @n)";
            cmd.Parameters.AddWithValue("@t", table); cmd.Parameters.AddWithValue("@c", c.Name); cmd.Parameters.AddWithValue("@o", ord);
            cmd.Parameters.AddWithValue("@ty", c.Type); cmd.Parameters.AddWithValue("@n", c.NotNull ? 0 : 1);
            cmd.ExecuteNonQuery();
            types = null;
        }

        static int NameAt(List<Tok> st, int i, out string name)
        {
            // [dbo].[X] or X
            if (i + 2 < st.Count && st[i + 1].Is(".")) i += 2;
            name = st[i].Text;
            return i + 1;
        }

        Result CreateTable(List<Tok> st)
        {
            int i = NameAt(st, 2, out string table);
            if (!st[i].Is("(")) throw new SqlError("Incorrect syntax near '" + st[i].Text + "'.");
            int close = TSql.Close(st, i);
            var cols = new List<ColDef>();
            var pk = new List<string>();
            foreach (var d in TSql.Commas(st, i + 1, close))
            {
                if (d.Count == 0) continue;
                // UNIQUE and FOREIGN KEY table constraints, and any named constraint but PRIMARY
                // KEY, are dropped and never enforced here.
                int k = d[0].Is("CONSTRAINT") ? 2 : 0;
                if (d[k].Is("PRIMARY"))
                {
                    int open = d.FindIndex(x => x.Is("("));
                    pk.AddRange(TSql.Commas(d, open + 1, TSql.Close(d, open)).Select(x => x[0].Text));
                }
                else if (k == 0 && !d[0].Is("UNIQUE") && !d[0].Is("FOREIGN")) cols.Add(ParseCol(d));
            }
            foreach (var c in cols.Where(c => c.Pk)) pk.Add(c.Name);
            var id = cols.FirstOrDefault(c => c.Identity);
            var parts = cols.Select(c => SqliteCol(c, true)).ToList();
            if (pk.Count > 0 && !(id != null && pk.Count == 1 && pk[0].Equals(id.Name, StringComparison.OrdinalIgnoreCase)))
                parts.Add((id != null ? "UNIQUE (" : "PRIMARY KEY (") + string.Join(", ", pk.Select(p => "\"" + p + "\"")) + ")");
            using (var tx = Cn.BeginTransaction())
            {
                using (var cmd = Cn.CreateCommand()) { cmd.CommandText = "CREATE TABLE \"" + table + "\" (" + string.Join(", ", parts) + ")"; cmd.ExecuteNonQuery(); }
                for (int o = 0; o < cols.Count; o++) Remember(table, cols[o], o + 1);
                tx.Commit();
            }
            return new Result();
        }

        Result CreateIndex(List<Tok> st)
        {
            int ix = st.FindIndex(x => x.Is("INDEX"));
            string name = st[ix + 1].Text;
            int i = NameAt(st, ix + 3, out string table);
            int close = TSql.Close(st, i);
            var cols = TSql.Commas(st, i + 1, close).Select(c => "\"" + c[0].Text + "\"" + (c.Count > 1 && c[1].Is("DESC") ? " DESC" : ""));
            // SQLite wants index names unique in the whole database, where SQL Server needs them
            // unique only per table.
            Run("CREATE " + (st.Take(ix).Any(x => x.Is("UNIQUE")) ? "UNIQUE " : "") + "INDEX \"" + name + "\" ON \"" + table + "\" (" + string.Join(", ", cols) + ")");
            return new Result();
        }

        Result AlterTable(List<Tok> st)
        {
            int i = NameAt(st, 2, out string table);
            if (!Types().ContainsKey(table)) throw new SqlError("Cannot find the object \"" + table + "\" because it does not exist or you do not have permissions.", 4902);
            if (st[i].Is("ADD"))
            {
                int ord = Types()[table].Count;
                foreach (var d in TSql.Commas(st, i + 1, st.Count))
                {
                    if (d.Count == 0 || d[0].Is("CONSTRAINT")) continue;
                    var c = ParseCol(d);
                    if (TypeOf(table, c.Name) != null) throw new SqlError("Column names in each table must be unique. Column name '" + c.Name + "' in table '" + table + "' is specified more than once.", 2705);
                    Run("ALTER TABLE \"" + table + "\" ADD COLUMN " + SqliteCol(c, false));
                    Remember(table, c, ++ord);
                }
                return new Result();
            }
            if (st[i].Is("ALTER") && st[i + 1].Is("COLUMN"))
            {
                var c = ParseCol(st.Skip(i + 2).ToList());
                if (TypeOf(table, c.Name) == null) throw new SqlError("Invalid column name '" + c.Name + "'.", 207);
                using var cmd = Cn.CreateCommand();
                // Only the recorded type and nullability change; the stored values and the SQLite
                // column stay as they were, unlike SQL Server, which converts the data and checks
                // NOT NULL.
                cmd.CommandText = "UPDATE __columns SET type = @ty, nullable = @n WHERE tbl = @t AND col = @c";
                cmd.Parameters.AddWithValue("@t", table); cmd.Parameters.AddWithValue("@c", c.Name);
                cmd.Parameters.AddWithValue("@ty", c.Type); cmd.Parameters.AddWithValue("@n", c.NotNull ? 0 : 1);
                cmd.ExecuteNonQuery();
                types = null;
                return new Result();
            }
            if (st[i].Is("DROP") && st[i + 1].Is("COLUMN"))
            {
                string col = st[i + 2].Text;
                Run("ALTER TABLE \"" + table + "\" DROP COLUMN \"" + col + "\"");
                using var cmd = Cn.CreateCommand();
                cmd.CommandText = "DELETE FROM __columns WHERE tbl = @t AND col = @c";
                cmd.Parameters.AddWithValue("@t", table); cmd.Parameters.AddWithValue("@c", col);
                cmd.ExecuteNonQuery();
                types = null;
                return new Result();
            }
            throw new SqlError("Incorrect syntax near '" + st[i].Text + "'.");
        }

        Result DropTable(List<Tok> st)
        {
            NameAt(st, 2, out string table);
            Run("DROP TABLE \"" + table.Replace("\"", "\"\"") + "\"");
            using var cmd = Cn.CreateCommand();
            cmd.CommandText = "DELETE FROM __columns WHERE tbl = @t";
            cmd.Parameters.AddWithValue("@t", table);
            cmd.ExecuteNonQuery();
            types = null;
            return new Result();
        }

        /// <summary>BACKUP DATABASE .. TO DISK = 'file': a full copy of the database file there.</summary>
        public void Backup(string path)
        {
            // Writes a copy of the SQLite file, not a SQL Server backup set; a drive letter is
            // dropped, so 'D:\x.bak' becomes '/x.bak'.
            path = path.Replace('\\', '/');
            if (path.Length > 1 && path[1] == ':') path = path.Substring(2);
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path)));
            using var dest = new SqliteConnection("Data Source=" + path + ";Pooling=False");
            dest.Open();
            Cn.BackupDatabase(dest);
        }
    }
}
