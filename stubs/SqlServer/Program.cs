// Stands in for Microsoft SQL Server (the server the PelviRio programs reach at host,port with
// System.Data.SqlClient): listens on 127.0.0.1, speaks TDS, keeps each database in a SQLite file.
//   dotnet SqlServer.dll --port 1433 --password <pwd> --data <folder> [--trace on]   (--trace prints each batch)
//   dotnet SqlServer.dll --data <folder> --database PelviRio --script file.sql   (as sqlcmd -i; then exits)
using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;

namespace SqlServerStandIn
{
    static class Server
    {
        public static string Password = "", Data = ".";
        public static bool Trace;
        static readonly object Gate = new object();
        static readonly Dictionary<string, Database> Dbs = new Dictionary<string, Database>(StringComparer.OrdinalIgnoreCase);

        /// <summary>The database of that name; created when create is set (master always exists).</summary>
        public static Database Open(string name, bool create)
        {
            lock (Gate)
            {
                if (Dbs.TryGetValue(name, out var db)) return db;
                string file = Directory.GetFiles(Data, "*.db").FirstOrDefault(f => Path.GetFileNameWithoutExtension(f).Equals(name, StringComparison.OrdinalIgnoreCase));
                if (file == null && !create && !name.Equals("master", StringComparison.OrdinalIgnoreCase)) return null;
                if (file != null) name = Path.GetFileNameWithoutExtension(file);
                int id = name.Equals("master", StringComparison.OrdinalIgnoreCase) ? 1 : 5 + Directory.GetFiles(Data, "*.db").Count(f => !Path.GetFileNameWithoutExtension(f).Equals("master", StringComparison.OrdinalIgnoreCase));
                return Dbs[name] = new Database(name, file ?? Path.Combine(Data, name + ".db"), id);
            }
        }

        /// <summary>Runs one batch; stops at the first error, returning the results before it.</summary>
        public static List<Result> Run(Session s, string batch, Dictionary<string, object> pars, out SqlError err)
        {
            var results = new List<Result>();
            err = null;
            // Every batch from every connection runs under this one lock, so sessions never
            // overlap; SQL Server runs them concurrently.
            lock (Gate)
            {
                try
                {
                    Database.Current = s;
                    // Any error ends the whole batch and later statements are skipped, while SQL
                    // Server goes on to the next statement after most statement-level errors, such
                    // as a constraint violation.
                    foreach (var st in TSql.Split(TSql.Tokenize(batch)))
                    {
                        string w0 = st[0].Text.ToUpperInvariant(), w1 = st.Count > 1 ? st[1].Text.ToUpperInvariant() : "";
                        if (w0 == "USE")
                        {
                            var db = Open(st[1].Text, false) ?? throw new SqlError("Database '" + st[1].Text + "' does not exist. Make sure that the name is entered correctly.", 911);
                            s.Db = db.Name;
                            results.Add(new Result { UseDb = db.Name });
                        }
                        else if (w0 == "CREATE" && w1 == "DATABASE")
                        {
                            if (Open(st[2].Text, false) != null) throw new SqlError("Database '" + st[2].Text + "' already exists. Choose a different database name.", 1801);
                            Open(st[2].Text, true);
                            results.Add(new Result());
                        }
                        else if (w0 == "BACKUP" && w1 == "DATABASE")
                        {
                            int to = st.FindIndex(x => x.Is("DISK"));
                            var db = Open(st[2].Text, false) ?? throw new SqlError("Database '" + st[2].Text + "' does not exist.", 911);
                            if (to < 0 || st[to + 2].Kind != K.Str) throw new SqlError("Incorrect syntax near 'BACKUP'.");
                            db.Backup(st[to + 2].Text);
                            results.Add(new Result());
                        }
                        else results.Add(Open(s.Db, false).Execute(st, pars, s));
                    }
                }
                catch (SqlError e) { err = e; }
                catch (Exception e) when (e is Microsoft.Data.Sqlite.SqliteException || e is InvalidOperationException || e is FormatException || e is ArgumentException)
                {
                    err = new SqlError(e.Message, 50000);
                }
                finally { Database.Current = null; }
            }
            if (Trace) Console.WriteLine("[" + s.Db + "] " + batch.Trim().Replace('\n', ' ') + (err != null ? "\n  -> Msg " + err.Number + ": " + err.Message : ""));
            return results;
        }

        static int Main(string[] args)
        {
            int port = 1433;
            string script = null, database = "master";
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                switch (args[i])
                {
                    case "--port": port = int.Parse(args[i + 1]); break;
                    case "--password": Password = args[i + 1]; break;
                    case "--data": Data = args[i + 1]; break;
                    case "--script": script = args[i + 1]; break;
                    case "--database": database = args[i + 1]; break;
                    case "--trace": Trace = args[i + 1] == "on"; break;
                }
            }
            Directory.CreateDirectory(Data);
            if (script != null)
            {
                var s = new Session { Db = Open(database, true).Name };
                int failed = 0;
                // Only a bare GO on its own line splits batches; sqlcmd also accepts a repeat
                // count after GO, which this split leaves inside the batch text.
                foreach (string batch in Regex.Split(File.ReadAllText(script), @"^\s*GO\s*$", RegexOptions.Multiline | RegexOptions.IgnoreCase))
                {
                    if (batch.Trim() == "") continue;
                    Run(s, batch, new Dictionary<string, object>(), out SqlError err);
                    if (err != null) { Console.Error.WriteLine("Msg " + err.Number + ": " + err.Message); failed++; }
                }
                return failed == 0 ? 0 : 1;
            }
            var listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Console.WriteLine("SQL Server stand-in listening on 127.0.0.1," + ((IPEndPoint)listener.LocalEndpoint).Port + ", data in " + Path.GetFullPath(Data));
            while (true)
            {
                TcpClient c = listener.AcceptTcpClient();
                new Thread(() => new TdsConn(c).Run()) { IsBackground = true }.Start();
            }
        }
    }
}
