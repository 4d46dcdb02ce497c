// Stands in for Microsoft SQL Server's network side: the TDS 7.4 protocol (PRELOGIN without encryption,
// LOGIN7, SQL batches, sp_executesql RPCs, attention) as System.Data.SqlClient speaks it.
using System.Globalization;
using System.Net.Sockets;
using System.Text;

namespace SqlServerStandIn
{
    class W
    {
        public MemoryStream M = new MemoryStream();
        public void U8(int v) => M.WriteByte((byte)v);
        public void U16(int v) { U8(v); U8(v >> 8); }
        public void U32(long v) { U16((int)(v & 0xFFFF)); U16((int)((v >> 16) & 0xFFFF)); }
        public void U64(ulong v) { U32((long)(v & 0xFFFFFFFF)); U32((long)(v >> 32)); }
        public void Bytes(byte[] b) => M.Write(b, 0, b.Length);
        public void BVar(string s) { U8(s.Length); Bytes(Encoding.Unicode.GetBytes(s)); }
        public void USVar(string s) { U16(s.Length); Bytes(Encoding.Unicode.GetBytes(s)); }
    }

    class TdsConn
    {
        static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };
        const int MORE = 1, ERROR = 2, COUNT = 0x10, ATTN = 0x20;
        readonly NetworkStream ns;
        readonly Session s = new Session();
        string loginDb = "master";
        int packetSize = 4096;

        public TdsConn(TcpClient c) { ns = c.GetStream(); }

        bool ReadFull(byte[] b, int n)
        {
            for (int got = 0; got < n;)
            {
                int k = ns.Read(b, got, n - got);
                if (k <= 0) return false;
                got += k;
            }
            return true;
        }

        (byte type, byte status, byte[] data) ReadMessage()
        {
            var all = new MemoryStream();
            byte[] h = new byte[8];
            byte type = 0, status = 0, first = 0;
            bool begun = false;
            while (true)
            {
                if (!ReadFull(h, 8)) return (0, 0, null);
                int len = (h[2] << 8) | h[3];
                byte[] body = new byte[len - 8];
                if (!ReadFull(body, body.Length)) return (0, 0, null);
                if (!begun) { type = h[0]; first = h[1]; begun = true; }
                status = h[1];
                all.Write(body, 0, body.Length);
                if ((status & 1) != 0) return (type, first, all.ToArray());
            }
        }

        void Send(byte type, byte[] payload)
        {
            int max = packetSize - 8, at = 0;
            byte id = 1;
            do
            {
                int n = Math.Min(max, payload.Length - at);
                byte[] p = new byte[n + 8];
                p[0] = type; p[1] = (byte)(at + n >= payload.Length ? 1 : 0);
                p[2] = (byte)((n + 8) >> 8); p[3] = (byte)(n + 8); p[6] = id++;
                Array.Copy(payload, at, p, 8, n);
                ns.Write(p, 0, p.Length);
                at += n;
            } while (at < payload.Length);
        }

        public void Run()
        {
            try
            {
                while (true)
                {
                    var (type, status, data) = ReadMessage();
                    if (data == null) return;
                    // A reset only restores the login database and clears the last identity; SQL
                    // Server's connection reset also drops temporary tables and restores session
                    // options.
                    if ((status & 0x18) != 0) { s.Db = loginDb; s.ScopeId = null; }
                    switch (type)
                    {
                        case 0x12: Send(4, Prelogin()); break;
                        case 0x10: if (!Login(data)) return; break;
                        case 0x01:
                            int h = BitConverter.ToInt32(data, 0);
                            Respond(Encoding.Unicode.GetString(data, h, data.Length - h), new Dictionary<string, object>(), false);
                            break;
                        case 0x03: Rpc(data); break;
                        case 0x06: { var w = new W(); Done(w, 0xFD, ATTN, 0, 0); Send(4, w.M.ToArray()); break; }
                        // Transaction manager requests get an empty DONE, so no transaction is
                        // begun, committed or rolled back, unlike SQL Server.
                        case 0x0E: { var w = new W(); Done(w, 0xFD, 0, 0, 0); Send(4, w.M.ToArray()); break; }
                        // Any other packet type, bulk load included, closes the connection; SQL
                        // Server accepts bulk loads.
                        default: return;
                    }
                }
            }
            catch (IOException) { }
            catch (SocketException) { }
            catch (ObjectDisposedException) { }
            finally { ns.Dispose(); }
        }

        static byte[] Prelogin()
        {
            var w = new W();
            // The encryption option says encryption is not supported, so a client that requires
            // encryption cannot connect, unlike SQL Server.
            byte[][] opts = { new byte[] { 15, 0, 0x07, 0xD0, 0, 0 }, new byte[] { 2 }, new byte[] { 0 }, new byte[0], new byte[] { 0 } };
            int off = opts.Length * 5 + 1;
            for (int i = 0; i < opts.Length; i++) { w.U8(i); w.U8(off >> 8); w.U8(off); w.U8(0); w.U8(opts[i].Length); off += opts[i].Length; }
            w.U8(0xFF);
            foreach (var o in opts) w.Bytes(o);
            return w.M.ToArray();
        }

        static string Field(byte[] d, int at, bool password = false)
        {
            int off = BitConverter.ToUInt16(d, at), len = BitConverter.ToUInt16(d, at + 2) * 2;
            byte[] b = new byte[len];
            Array.Copy(d, off, b, 0, len);
            if (password) for (int i = 0; i < len; i++) { int x = b[i] ^ 0xA5; b[i] = (byte)(((x & 0x0F) << 4) | (x >> 4)); }
            return Encoding.Unicode.GetString(b);
        }

        bool Login(byte[] d)
        {
            int size = BitConverter.ToInt32(d, 8);
            string user = Field(d, 40), pwd = Field(d, 44, true), db = Field(d, 68);
            var w = new W();
            // Only the password is checked and any user name is accepted; SQL Server also requires
            // that the login exists.
            if (pwd != Server.Password)
            {
                Error(w, 18456, 14, "Login failed for user '" + user + "'.");
                Done(w, 0xFD, ERROR, 0, 0);
                Send(4, w.M.ToArray());
                return false;
            }
            if (db != "" && Server.Open(db, false) == null)
            {
                Error(w, 4060, 11, "Cannot open database \"" + db + "\" requested by the login. The login failed.");
                Error(w, 18456, 14, "Login failed for user '" + user + "'.");
                Done(w, 0xFD, ERROR, 0, 0);
                Send(4, w.M.ToArray());
                return false;
            }
            if (db != "") loginDb = s.Db = Server.Open(db, false).Name;
            EnvDb(w, s.Db, "master");
            w.U8(0xE3); w.U16(8); w.U8(7); w.U8(5); w.Bytes(Collation); w.U8(0);
            w.U8(0xAD); w.U16(1 + 4 + 1 + 40 + 4); w.U8(1); w.Bytes(new byte[] { 0x74, 0, 0, 4 }); w.BVar("Microsoft SQL Server"); w.Bytes(new byte[] { 15, 0, 0x07, 0xD0 });
            int newSize = size <= 0 ? 4096 : Math.Clamp(size, 512, 32767);
            string sz = newSize.ToString(), old = packetSize.ToString();
            w.U8(0xE3); w.U16(1 + 1 + sz.Length * 2 + 1 + old.Length * 2); w.U8(4); w.BVar(sz); w.BVar(old);
            if ((d[27] & 0x10) != 0) { w.U8(0xAE); w.U8(0xFF); }
            Done(w, 0xFD, 0, 0, 0);
            Send(4, w.M.ToArray());
            packetSize = newSize;
            return true;
        }

        static void EnvDb(W w, string now, string old)
        {
            w.U8(0xE3); w.U16(1 + 1 + now.Length * 2 + 1 + old.Length * 2); w.U8(1); w.BVar(now); w.BVar(old);
        }

        static void Done(W w, int token, int status, int cmd, long count)
        {
            w.U8(token); w.U16(status); w.U16(cmd); w.U64((ulong)Math.Max(0, count));
        }

        static void Error(W w, int number, int cls, string msg)
        {
            string srv = "PelviRioSQL";
            w.U8(0xAA); w.U16(4 + 1 + 1 + 2 + msg.Length * 2 + 1 + srv.Length * 2 + 1 + 4);
            w.U32(number); w.U8(1); w.U8(cls); w.USVar(msg); w.BVar(srv); w.U8(0); w.U32(1);
        }

        // ------------------------------------------------------------------ RPC

        void Rpc(byte[] d)
        {
            int p = BitConverter.ToInt32(d, 0);
            int nameLen = BitConverter.ToUInt16(d, p); p += 2;
            string proc;
            if (nameLen == 0xFFFF) { proc = BitConverter.ToUInt16(d, p) == 10 ? "sp_executesql" : "#" + BitConverter.ToUInt16(d, p); p += 2; }
            else { proc = Encoding.Unicode.GetString(d, p, nameLen * 2); p += nameLen * 2; }
            p += 2;
            var vals = new List<(string name, object v)>();
            while (p < d.Length && d[p] != 0x80 && d[p] != 0xFF)
            {
                int nl = d[p++];
                string name = Encoding.Unicode.GetString(d, p, nl * 2).ToLowerInvariant(); p += nl * 2;
                // Status flags are skipped, so output parameters are never sent back; SQL Server
                // returns their values after the call.
                p++; // status flags
                vals.Add((name, Value(d, ref p)));
            }
            // Only sp_executesql, by name or procedure id 10, runs here; SQL Server would run any
            // stored procedure.
            if (!proc.Equals("sp_executesql", StringComparison.OrdinalIgnoreCase) || vals.Count == 0)
            {
                var w = new W();
                Error(w, 2812, 16, "Could not find stored procedure '" + proc + "'.");
                Done(w, 0xFE, ERROR, 0, 0);
                Send(4, w.M.ToArray());
                return;
            }
            var pars = new Dictionary<string, object>();
            // The parameter declarations in the second value are skipped, so values keep their
            // wire types instead of being converted to the declared types as in SQL Server.
            foreach (var v in vals.Skip(2)) pars[v.name] = v.v is string str ? TSql.LiteralValue(str) : v.v;
            Respond((string)vals[0].v, pars, true);
        }

        static object Value(byte[] d, ref int p)
        {
            byte t = d[p++];
            int len;
            switch (t)
            {
                case 0x30: return (long)d[p++];
                case 0x34: p += 2; return (long)BitConverter.ToInt16(d, p - 2);
                case 0x38: p += 4; return (long)BitConverter.ToInt32(d, p - 4);
                case 0x7F: p += 8; return BitConverter.ToInt64(d, p - 8);
                case 0x32: return d[p++] != 0 ? 1L : 0L;
                case 0x3B: p += 4; return (double)BitConverter.ToSingle(d, p - 4);
                case 0x3E: p += 8; return BitConverter.ToDouble(d, p - 8);
                case 0x3D: p += 8; return DateText(d, p - 8, 8);
                case 0x26: case 0x68: case 0x6D: case 0x6F: case 0x24: case 0x6E:
                    p++; len = d[p++];
                    if (len == 0) return null;
                    p += len;
                    int at = p - len;
                    switch (t)
                    {
                        case 0x26: return len == 1 ? d[at] : len == 2 ? BitConverter.ToInt16(d, at) : len == 4 ? BitConverter.ToInt32(d, at) : BitConverter.ToInt64(d, at);
                        case 0x68: return d[at] != 0 ? 1L : 0L;
                        case 0x6D: return len == 4 ? BitConverter.ToSingle(d, at) : BitConverter.ToDouble(d, at);
                        case 0x6F: return DateText(d, at, len);
                        case 0x24: return new Guid(new ReadOnlySpan<byte>(d, at, 16)).ToString();
                        default: return len == 4 ? BitConverter.ToInt32(d, at) / 10000.0 : (((long)BitConverter.ToInt32(d, at) << 32) | BitConverter.ToUInt32(d, at + 4)) / 10000.0;
                    }
                case 0x6A: case 0x6C:
                    {
                        p++; p++; int scale = d[p++]; len = d[p++];
                        if (len == 0) return null;
                        var mag = new System.Numerics.BigInteger(new ReadOnlySpan<byte>(d, p + 1, len - 1), true);
                        // Decimal and numeric parameters end up as double, so digits beyond double
                        // precision are lost; SQL Server keeps the exact decimal.
                        decimal v = (decimal)mag / (decimal)Math.Pow(10, scale);
                        if (d[p] == 0) v = -v;
                        p += len;
                        return (double)v;
                    }
                case 0xE7: case 0xEF: case 0xA7: case 0xAF: case 0xA5: case 0xAD:
                    {
                        int max = BitConverter.ToUInt16(d, p); p += 2;
                        bool text = t != 0xA5 && t != 0xAD;
                        if (text) p += 5;
                        byte[] b;
                        if (max == 0xFFFF) b = Plp(d, ref p);
                        else { len = BitConverter.ToUInt16(d, p); p += 2; if (len == 0xFFFF) return null; b = d.AsSpan(p, len).ToArray(); p += len; }
                        if (b == null) return null;
                        return !text ? b : t == 0xE7 || t == 0xEF ? Encoding.Unicode.GetString(b) : Encoding.Latin1.GetString(b);
                    }
                case 0x63: case 0x23: case 0x22:
                    {
                        p += 4;
                        if (t != 0x22) p += 5;
                        len = BitConverter.ToInt32(d, p); p += 4;
                        if (len < 0) return null;
                        byte[] b = d.AsSpan(p, len).ToArray(); p += len;
                        return t == 0x22 ? b : t == 0x63 ? Encoding.Unicode.GetString(b) : Encoding.Latin1.GetString(b);
                    }
                case 0x28:
                    len = d[p++];
                    if (len == 0) return null;
                    p += 3;
                    return new DateTime(1, 1, 1).AddDays(d[p - 3] | d[p - 2] << 8 | d[p - 1] << 16).ToString(TSql.DateFmt, CultureInfo.InvariantCulture);
                case 0x2A:
                    {
                        int scale = d[p++]; len = d[p++];
                        if (len == 0) return null;
                        int tl = len - 3;
                        long ticks = 0;
                        for (int i = tl - 1; i >= 0; i--) ticks = (ticks << 8) | d[p + i];
                        for (int i = scale; i < 7; i++) ticks *= 10;
                        int days = d[p + tl] | d[p + tl + 1] << 8 | d[p + tl + 2] << 16;
                        p += len;
                        return new DateTime(1, 1, 1).AddDays(days).AddTicks(ticks).ToString(TSql.DateFmt, CultureInfo.InvariantCulture);
                    }
            }
            throw new SqlError("The parameter type 0x" + t.ToString("X2") + " is not supported here.", 8016);
        }

        static byte[] Plp(byte[] d, ref int p)
        {
            ulong total = BitConverter.ToUInt64(d, p); p += 8;
            if (total == ulong.MaxValue) return null;
            var m = new MemoryStream();
            while (true)
            {
                int n = BitConverter.ToInt32(d, p); p += 4;
                if (n == 0) break;
                m.Write(d, p, n); p += n;
            }
            return m.ToArray();
        }

        static string DateText(byte[] d, int at, int len)
        {
            DateTime v = len == 4
                ? new DateTime(1900, 1, 1).AddDays(BitConverter.ToUInt16(d, at)).AddMinutes(BitConverter.ToUInt16(d, at + 2))
                : new DateTime(1900, 1, 1).AddDays(BitConverter.ToInt32(d, at)).AddMilliseconds(Math.Round(BitConverter.ToUInt32(d, at + 4) * 10 / 3.0));
            return v.ToString(TSql.DateFmt, CultureInfo.InvariantCulture);
        }

        // ------------------------------------------------------------------ results

        void Respond(string sql, Dictionary<string, object> pars, bool rpc)
        {
            var results = Server.Run(s, sql, pars, out SqlError err);
            var w = new W();
            for (int k = 0; k < results.Count; k++)
            {
                Result r = results[k];
                if (r.UseDb != null) EnvDb(w, r.UseDb, "master");
                if (r.Cols != null) Rows(w, r);
                bool last = k == results.Count - 1 && err == null && !rpc;
                Done(w, rpc ? 0xFF : 0xFD, (last ? 0 : MORE) | (r.Count >= 0 ? COUNT : 0), r.CurCmd, r.Count);
            }
            if (err != null)
            {
                Error(w, err.Number, 16, err.Message);
                if (!rpc) Done(w, 0xFD, ERROR, 0, 0);
            }
            if (rpc)
            {
                w.U8(0x79); w.U32(err == null ? 0 : 1);
                Done(w, 0xFE, err == null ? 0 : ERROR, 0, 0);
            }
            else if (results.Count == 0 && err == null) Done(w, 0xFD, 0, 0, 0);
            Send(4, w.M.ToArray());
        }

        // TDS type for a declared SQL Server type: (token type, length or -1 for max)
        static (byte t, int len) Tds(string type, List<object[]> rows, int col)
        {
            string b = type.Split('(')[0].Trim();
            string arg = type.Contains('(') ? type.Substring(type.IndexOf('(') + 1).TrimEnd(')') : "";
            switch (b)
            {
                case "bit": return (0x68, 1);
                case "tinyint": return (0x26, 1);
                case "smallint": return (0x26, 2);
                case "int": return (0x26, 4);
                case "bigint": return (0x26, 8);
                case "real": return (0x6D, 4);
                // Decimal, numeric and money columns are sent as 8-byte float, so the client reads
                // a double where SQL Server sends an exact decimal or money value.
                case "float": case "decimal": case "numeric": case "money": case "smallmoney": return (0x6D, 8);
                // Date, time and datetime2 columns all go out as datetime, so the client reads a
                // DateTime with datetime rounding where SQL Server sends a date, a TimeSpan or
                // full-precision datetime2.
                case "datetime": case "smalldatetime": case "date": case "datetime2": case "time": return (0x6F, 8);
                case "varbinary": case "binary": case "image": case "timestamp":
                    return (0xA5, b == "image" || arg == "max" || arg == "" ? -1 : Fit(int.Parse(arg), rows, col, 8000, 1));
            }
            int n = int.TryParse(arg.Split(',')[0], out int v) ? v : -1;
            // Char, varchar, text, uniqueidentifier and any other unlisted type go out as
            // nvarchar; SQL Server sends single-byte text and Guid values with their own types.
            return (0xE7, n <= 0 || n > 4000 || b == "ntext" || b == "text" || b == "xml" ? -1 : Fit(n, rows, col, 4000, 2) * 2);
        }

        static int Fit(int n, List<object[]> rows, int col, int cap, int unit)
        {
            foreach (var r in rows)
            {
                int l = r[col] is byte[] by ? by.Length : r[col] is string s ? s.Length : 0;
                if (l > n) n = l;
            }
            return n > cap ? -1 : Math.Max(n, 1);
        }

        static void Rows(W w, Result r)
        {
            var ti = r.Cols.Select((c, i) => Tds(c.Type, r.Rows, i)).ToList();
            w.U8(0x81); w.U16(r.Cols.Count);
            for (int i = 0; i < r.Cols.Count; i++)
            {
                w.U32(0); w.U16(0x0001);
                var (t, len) = ti[i];
                w.U8(t);
                if (t == 0xE7 || t == 0xA5) w.U16(len < 0 ? 0xFFFF : len); else w.U8(len);
                if (t == 0xE7) w.Bytes(Collation);
                w.BVar(r.Cols[i].Name);
            }
            foreach (var row in r.Rows)
            {
                w.U8(0xD1);
                for (int i = 0; i < row.Length; i++) Value(w, ti[i].t, ti[i].len, row[i]);
            }
        }

        static void Value(W w, byte t, int len, object v)
        {
            switch (t)
            {
                case 0x26:
                    {
                        long? l = ToLong(v);
                        if (l == null) { w.U8(0); return; }
                        w.U8(len);
                        for (int i = 0; i < len; i++) w.U8((int)(l.Value >> (8 * i)));
                        return;
                    }
                case 0x68:
                    {
                        long? l = ToLong(v);
                        if (l == null) w.U8(0); else { w.U8(1); w.U8(l.Value != 0 ? 1 : 0); }
                        return;
                    }
                case 0x6D:
                    {
                        double? x = v is double dd ? dd : v is long ll ? ll : v is string s && double.TryParse(s, NumberStyles.Any, CultureInfo.InvariantCulture, out double ds) ? ds : null;
                        if (x == null) { w.U8(0); return; }
                        w.U8(len);
                        w.Bytes(len == 4 ? BitConverter.GetBytes((float)x.Value) : BitConverter.GetBytes(x.Value));
                        return;
                    }
                case 0x6F:
                    {
                        if (!(v is string s) || !TSql.TryParseDate(s, out DateTime d)) { w.U8(0); return; }
                        int days = (int)(d.Date - new DateTime(1900, 1, 1)).TotalDays;
                        long ticks = (long)Math.Round(d.TimeOfDay.TotalMilliseconds * 0.3);
                        if (ticks >= 25920000) { days++; ticks = 0; }
                        w.U8(8); w.U32(days); w.U32(ticks);
                        return;
                    }
            }
            byte[] b = v == null ? null : v is byte[] by ? by
                : t == 0xE7 ? Encoding.Unicode.GetBytes(v is double dv ? dv.ToString(CultureInfo.InvariantCulture) : Convert.ToString(v, CultureInfo.InvariantCulture))
                : Encoding.UTF8.GetBytes(Convert.ToString(v, CultureInfo.InvariantCulture));
            if (t == 0xE7 && v is byte[] raw) b = Encoding.Unicode.GetBytes(Encoding.UTF8.GetString(raw));
            if (len >= 0)
            {
                if (b == null) w.U16(0xFFFF); else { w.U16(b.Length); w.Bytes(b); }
                return;
            }
            if (b == null) { w.U64(ulong.MaxValue); return; }
            w.U64((ulong)b.Length);
            if (b.Length > 0) { w.U32(b.Length); w.Bytes(b); }
            w.U32(0);
        }

        static long? ToLong(object v)
        {
            switch (v)
            {
                case long l: return l;
                case double d: return (long)d;
                case string s:
                    if (long.TryParse(s.Trim(), out long x)) return x;
                    if (s.Equals("True", StringComparison.OrdinalIgnoreCase)) return 1;
                    if (s.Equals("False", StringComparison.OrdinalIgnoreCase)) return 0;
                    if (double.TryParse(s, NumberStyles.Any, CultureInfo.InvariantCulture, out double y)) return (long)y;
                    return null;
            }
            return null;
        }
    }
}
