/*
 * Runs the QwikAccess editor window, a single form that builds one hidden panel per screen,
 * switches between them with ShowPanel and rebuilds them all when the language changes. A
 * background thread holds a TCP link to the hub, logs in as an editor, splits incoming text on
 * termHub and hands each message to HubMessage on the UI thread. A five-second timer retries the
 * link after it drops. Card-programming answers are routed by progFor, which StartProg sets before
 * sending PCRD and EndProg clears. Static helpers convert hub tag numbers to and from stored hex
 * addresses and run parameterised statements, each on its own connection that is disposed before
 * returning.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Drawing;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Windows.Forms;

namespace QwikAccessEditor
{
    /// <summary>
    /// The QwikAccess editor: one form with a panel for each screen. Its texts come from Language,
    /// its rows go to the tables the PelviRio Hub reads, and it talks to the hub as an editor.
    /// </summary>
    public partial class frmMain : Form
    {
        internal Language lang = new Language();
        internal Panel pnlMain, pnlSetup, pnlDevices, pnlPeople, pnlSearch, pnlDb, pnlProg;
        Label lblHub, lblProg;
        /// <summary>
        /// hub and hubStream are written by the HubLink thread and read on the UI thread; hub is
        /// non-null only while a link exists, and HubConnect uses it as a guard.
        /// </summary>
        TcpClient hub;
        NetworkStream hubStream;
        internal bool hubLoggedIn;
        /// <summary>
        /// The panel last passed to ShowPanel; ShowMain and HubMessage compare it with pnlSearch to
        /// stop or start the hub's search feed (SERD/SERC).
        /// </summary>
        Panel shown;
        /// <summary>
        /// True from the start of HubConnect until the link is up or fails, so timer ticks during a
        /// slow connect start no second thread.
        /// </summary>
        bool hubConnecting;
        /// <summary>
        /// A Windows Forms timer, so its Tick, and the HubConnect it calls, run on the UI thread.
        /// </summary>
        System.Windows.Forms.Timer tmrHub = new System.Windows.Forms.Timer();
        // What a PCRD answer is for while the programming frame shows: "device", "door" or "tag".
        internal string progFor = "";

        public frmMain()
        {
            Text = "QwikAccess";
            ClientSize = new Size(900, 640);
            StartPosition = FormStartPosition.CenterScreen;
            lang.defaultLang = "English";
            BuildUI();
            // An empty server name opens the database screen on top of the main screen that
            // BuildUI just showed.
            if (GlobalClass.sqlServer == "")
                ShowDb();
            tmrHub.Interval = 5000;
            // HubConnect returns at once while a link exists or is being made, so these ticks only
            // reconnect after a drop.
            tmrHub.Tick += (s, e) => HubConnect();
            tmrHub.Enabled = true;
            Shown += (s, e) => HubConnect();
            // HubSend swallows errors, so QUIT is silently lost when no link is open.
            FormClosing += (s, e) => HubSend("QUIT");
            Disposed += (s, e) => { tmrHub.Dispose(); HubClose(); };
        }

        /// <summary>
        /// The phrase in the current language, or the English one where that language has none.
        /// </summary>
        internal string T(int index)
        {
            string s = lang.GetText(index);
            // A missing or empty phrase in the current language falls back to English.
            if (string.IsNullOrEmpty(s))
                s = lang.GetText(index, "English");
            return s;
        }

        #region Building the screens
        static T0 Add<T0>(Control parent, T0 c, int x, int y, int w, int h) where T0 : Control
        {
            c.SetBounds(x, y, w, h);
            parent.Controls.Add(c);
            return c;
        }

        static Label Lbl(Control parent, string text, int x, int y, int w, int h)
        {
            return Add(parent, new Label { Text = text, UseMnemonic = false }, x, y, w, h);
        }

        /// <summary>
        /// Buttons are always 30 pixels high; a null click adds no handler, as Prompt does for its
        /// dialog buttons.
        /// </summary>
        static Button Btn(Control parent, string text, int x, int y, int w, EventHandler click)
        {
            Button b = Add(parent, new Button { Text = text, UseMnemonic = false }, x, y, w, 30);
            if (click != null)
                b.Click += click;
            return b;
        }

        Panel Screen(int title)
        {
            Panel p = new Panel { Dock = DockStyle.Fill, Visible = false };
            Controls.Add(p);
            // A negative title gives a panel without a heading, as pnlMain uses.
            if (title >= 0)
                Lbl(p, T(title), 10, 10, 600, 28).Font = new Font(Font.FontFamily, 14, FontStyle.Bold);
            return p;
        }

        /// <summary>
        /// Builds every screen in the current language and shows the main screen.
        /// </summary>
        void BuildUI()
        {
            // Disposing a child removes it from Controls, so the loop ends once every old control
            // is gone, letting a language change rebuild everything.
            while (Controls.Count > 0)
                Controls[0].Dispose();
            // The programming frame is not in ShowPanel's list, so it overlays whichever screen is
            // shown and is hidden only by EndProg.
            pnlProg = new Panel { Dock = DockStyle.Fill, Visible = false, BackColor = SystemColors.Info };
            Controls.Add(pnlProg);
            lblProg = Lbl(pnlProg, "", 150, 200, 600, 80);
            Btn(pnlProg, T(44), 400, 300, 100, (s, e) => { HubSend("CANC"); EndProg(); });
            // Shows the not-connected phrase whenever the hub login is not confirmed.
            lblHub = new Label { Text = T(76), Dock = DockStyle.Bottom, Height = 24, ForeColor = Color.Red, Visible = !hubLoggedIn };
            Controls.Add(lblHub);

            pnlMain = Screen(-1);
            Lbl(pnlMain, T(6), 40, 40, 820, 60).Font = new Font(Font.FontFamily, 14);
            Button bl = Btn(pnlMain, T(1), 40, 120, 200, (s, e) => ((Control)s).ContextMenuStrip.Show((Control)s, 0, 30));
            bl.Image = Flag(lang.currentLang);
            bl.ImageAlign = ContentAlignment.MiddleLeft;
            bl.ContextMenuStrip = new ContextMenuStrip();
            foreach (string l in new[] { "English", "Spanish", "French", "German", "Russian" })
            {
                string name = l;
                // Each item sets the language and rebuilds the whole UI; its caption is phrase 0
                // in that item's own language.
                bl.ContextMenuStrip.Items.Add(lang.GetText(0, name), Flag(name), (s, e) => { lang.currentLang = name; BuildUI(); });
            }
            Btn(pnlMain, T(2), 40, 170, 200, (s, e) => ShowSetup());
            Btn(pnlMain, T(3), 40, 210, 200, (s, e) => ShowDevices());
            Btn(pnlMain, T(4), 40, 250, 200, (s, e) => ShowPeople());
            Btn(pnlMain, T(14), 40, 290, 200, (s, e) => ShowSearch());
            Btn(pnlMain, T(5), 40, 330, 200, (s, e) => ShowDb());
            Lbl(pnlMain, T(12) + ": " + GlobalClass.sqlServer + "," + GlobalClass.sqlPort, 40, 380, 600, 24);

            BuildSetup();
            BuildDevices();
            BuildPeople();
            BuildSearch();
            BuildDb();
            ShowPanel(pnlMain);
        }

        static Bitmap Flag(string language)
        {
            switch (language.ToUpper())
            {
                case "SPANISH": return Properties.Resources.flagSpain_16x16;
                case "FRENCH": return Properties.Resources.flagFrance_16x16;
                case "GERMAN": return Properties.Resources.flagGermany_16x16;
                case "RUSSIAN": return Properties.Resources.flagRussia_16x16;
                default: return Properties.Resources.flagUSA_16x16;
            }
        }

        void ShowPanel(Panel p)
        {
            // Leaves exactly one of the six screens visible.
            foreach (Panel x in new[] { pnlMain, pnlSetup, pnlDevices, pnlPeople, pnlSearch, pnlDb })
                x.Visible = x == p;
            p.BringToFront();
            shown = p;
        }

        internal void ShowMain()
        {
            // Leaving the search screen tells the hub to stop sending SERC.
            if (shown == pnlSearch)
                HubSend("SERD");
            ShowPanel(pnlMain);
        }

        /// <summary>
        /// A small dialog asking for one value; null when cancelled.
        /// </summary>
        internal string Prompt(string text, string value)
        {
            using (Form f = new Form { Text = "QwikAccess", FormBorderStyle = FormBorderStyle.FixedDialog, StartPosition = FormStartPosition.CenterParent, ClientSize = new Size(400, 130), MinimizeBox = false, MaximizeBox = false })
            {
                Lbl(f, text, 10, 10, 380, 40);
                TextBox t = Add(f, new TextBox { Text = value }, 10, 55, 380, 24);
                f.AcceptButton = Btn(f, T(7), 210, 90, 85, null);
                f.CancelButton = Btn(f, T(44), 305, 90, 85, null);
                ((Button)f.AcceptButton).DialogResult = DialogResult.OK;
                ((Button)f.CancelButton).DialogResult = DialogResult.Cancel;
                // Enter and Escape reach the two buttons through AcceptButton and CancelButton;
                // the typed value comes back trimmed.
                return f.ShowDialog(this) == DialogResult.OK ? t.Text.Trim() : null;
            }
        }

        void Msg(string text)
        {
            MessageBox.Show(this, text, "QwikAccess");
        }
        #endregion

        #region Hub link
        /// <summary>
        /// Connects to the hub on the database server's machine in the background, logs in as an
        /// editor (EDIT, then PASS with the database password) and hands each message to HubMessage.
        /// </summary>
        internal void HubConnect()
        {
            if (hub != null || hubConnecting)
                return;
            hubConnecting = true;
            // The hub is sought on the SQL Server host without its instance name: "srv\INST" gives
            // "srv".
            string host = GlobalClass.sqlServer.Split('\\')[0];
            if (host == "")
                host = GlobalClass.defaultSQLServer;
            new Thread(() =>
            {
                TcpClient c = new TcpClient();
                try
                {
                    c.Connect(host, GlobalClass.hubPort);
                    // hubStream is set before hub, so once hub is non-null HubSend has a stream.
                    hubStream = c.GetStream();
                    hub = c;
                    hubConnecting = false;
                    HubSend("EDIT");
                    // The login goes out before any read; the reply arrives later as a PASS
                    // message.
                    HubSend("PASS " + GlobalClass.sqlPwd);
                    StringBuilder data = new StringBuilder();
                    byte[] buf = new byte[4096];
                    int n, i;
                    while ((n = hubStream.Read(buf, 0, buf.Length)) > 0)
                    {
                        data.Append(Encoding.UTF8.GetString(buf, 0, n));
                        // One read may hold several messages, or only part of one; text up to each
                        // terminator is taken and the rest waits in data. For example "PASS true",
                        // a terminator and "CA" leaves "CA" for the next read.
                        while ((i = data.ToString().IndexOf(GlobalClass.termHub)) >= 0)
                        {
                            string m = data.ToString(0, i);
                            data.Remove(0, i + GlobalClass.termHub.Length);
                            // Empty messages between two terminators are dropped; the others are
                            // queued to the UI thread in order.
                            if (m != "")
                                OnUI(() => HubMessage(m));
                        }
                    }
                }
                catch { }
                c.Close();
                // When Connect itself fails, hub was never set to this client and stays as it is.
                if (hub == c)
                    hub = null;
                hubConnecting = false;
                // Losing the link also drops the login and closes any programming frame; the timer
                // then reconnects.
                OnUI(() => { hubLoggedIn = false; lblHub.Visible = true; EndProg(); });
            }) { IsBackground = true, Name = "HubLink" }.Start();
        }

        void OnUI(Action a)
        {
            try
            {
                // BeginInvoke queues without waiting; after disposal, or if it throws, the action
                // is lost.
                if (!IsDisposed)
                    BeginInvoke(a);
            }
            catch { }
        }

        internal void HubSend(string msg)
        {
            try
            {
                byte[] b = Encoding.UTF8.GetBytes(msg + GlobalClass.termHub);
                hubStream.Write(b, 0, b.Length);
            }
            catch { }
        }

        void HubClose()
        {
            try
            {
                // With no link hub is null and the exception is swallowed.
                hub.Close();
            }
            catch { }
        }

        internal void HubMessage(string m)
        {
            // For example "card 0,18,52" gives cmd "CARD" and data "0,18,52", skipping character 4
            // as the separator; messages under four characters match no case.
            string cmd = m.Length >= 4 ? m.Substring(0, 4).ToUpper() : m;
            string data = m.Length > 5 ? m.Substring(5) : "";
            switch (cmd)
            {
                case "PASS":
                    // Any reply other than "true", in any case, counts as a failed login.
                    hubLoggedIn = data.Trim().ToLower() == "true";
                    lblHub.Visible = !hubLoggedIn;
                    // After a reconnect the search feed is requested again if the search screen is
                    // open.
                    if (hubLoggedIn && shown == pnlSearch)
                        HubSend("SERC");
                    break;
                case "ALRD":
                case "NOHB":
                case "DISP":
                    EndProg();
                    break;
                case "CARD":
                case "ADDR":
                    ProgResult(cmd, ParseCard(data));
                    break;
                case "SERC":
                    long[] a = ParseCard(data);
                    // Only a five-field answer is used; fields 1 to 4 form the tag number and
                    // field 0 is ignored.
                    if (a != null && a.Length == 5)
                    {
                        txtSearch.Text = TagNumber(Hex(a[1]), Hex(a[2]), Hex(a[3]), Hex(a[4]));
                        DoSearch();
                    }
                    break;
            }
        }

        /// <summary>
        /// Asks the hub for card-access programming (PCRD) and shows the frame with the given
        /// phrase until the answer comes or Cancel is pressed.
        /// </summary>
        internal bool StartProg(string what, int phrase)
        {
            // Without a confirmed login nothing is sent and the caller gets false.
            if (!hubLoggedIn)
            {
                Msg(T(76));
                return false;
            }
            // progFor must be set before PCRD goes out, because the answer is routed by it.
            progFor = what;
            lblProg.Text = T(phrase);
            pnlProg.Visible = true;
            pnlProg.BringToFront();
            HubSend("PCRD");
            return true;
        }

        void EndProg()
        {
            progFor = "";
            if (pnlProg != null)
                pnlProg.Visible = false;
        }

        /// <summary>
        /// A device answers CARD type,addr1,addr2; a tag CARD a1,a2,a3,a4,a5; a door opener may
        /// also answer ADDR addr1,addr2. Either ends programming on the hub.
        /// </summary>
        void ProgResult(string cmd, long[] a)
        {
            // progFor is copied first because EndProg clears it.
            string what = progFor;
            EndProg();
            if (a == null)
                return;
            // Answers whose command or field count do not fit the context are dropped; for a door,
            // "CARD 0,5,9" calls SetDoor(5, 9), skipping the type field.
            if (what == "device" && cmd == "CARD" && a.Length == 3)
                AddDevice(a[0], a[1], a[2]);
            else if (what == "door" && cmd == "CARD" && a.Length == 3)
                SetDoor(a[1], a[2]);
            else if (what == "door" && cmd == "ADDR" && a.Length == 2)
                SetDoor(a[0], a[1]);
            else if (what == "tag" && cmd == "CARD" && a.Length == 5)
                AddTag(a);
        }
        #endregion

        #region Values as the hub reads them
        /// <summary>
        /// The decimal fields of a hub answer ("0,18,52"), or null if one is not a number.
        /// </summary>
        internal static long[] ParseCard(string data)
        {
            try
            {
                // An empty field makes ToInt64 throw, so "" or "1,,2" gives null.
                return Array.ConvertAll(data.Split(','), s => Convert.ToInt64(s.Trim()));
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Addresses are stored as the hub compares them: uppercase hex, unpadded ("A", "1F").
        /// </summary>
        internal static string Hex(long v)
        {
            // For example 31 gives "1F" and 10 gives "A".
            return v.ToString("X");
        }

        // Each hex digit with its 4 bits in reverse order, as the hub's tag number has them.
        static readonly int[] rev = { 0, 8, 4, 12, 2, 10, 6, 14, 1, 9, 5, 13, 3, 11, 7, 15 };

        /// <summary>
        /// The 10-digit tag number the hub logs, from the stored addr2..addr5.
        /// </summary>
        internal static string TagNumber(params string[] hex)
        {
            // Each byte keeps its nibble order with each nibble's bits reversed, and bytes are
            // packed high first. For "1","0","0","0", 1 becomes 8, so n = 8·256³ = 134217728 and
            // the result is "0134217728".
            long n = 0;
            foreach (string h in hex)
            {
                // Non-hex text throws FormatException; a value above FF makes b >> 4 exceed 15,
                // and indexing rev throws.
                int b = Convert.ToInt32(h, 16);
                n = n * 256 + rev[b >> 4] * 16 + rev[b & 15];
            }
            // Four bytes fit in 32 bits, at most 4294967295, which is ten digits, so D10 only
            // pads.
            return n.ToString("D10");
        }

        /// <summary>
        /// The stored addr2..addr5 of a typed tag number, or null if it is not one.
        /// </summary>
        internal static string[] TagHex(string number)
        {
            long n;
            // Only 0 to 4294967295 is accepted, so every result fits four bytes.
            if (!long.TryParse(number.Trim(), out n) || n < 0 || n > uint.MaxValue)
                return null;
            string[] h = new string[4];
            // The lowest byte fills h[3] first; reversing a nibble twice restores it, so
            // "0134217728" returns {"1","0","0","0"}.
            for (int i = 3; i >= 0; i--, n >>= 8)
            {
                int b = (int)(n & 255);
                h[i] = Hex(rev[b >> 4] * 16 + rev[b & 15]);
            }
            return h;
        }
        #endregion

        #region Database
        static SqlCommand Cmd(SqlConnection cn, string sql, object[] nv)
        {
            SqlCommand cmd = new SqlCommand(sql, cn);
            // A trailing odd element is ignored; a null value is sent as DBNull.
            for (int i = 0; i + 1 < nv.Length; i += 2)
                cmd.Parameters.AddWithValue((string)nv[i], nv[i + 1] ?? DBNull.Value);
            return cmd;
        }

        /// <summary>
        /// Runs a statement with its values as parameters (name, value, name, value ...). Returns
        /// the first column of the first row, if any; null on error.
        /// </summary>
        internal static object Exec(string sql, params object[] nv)
        {
            SqlConnection cn = new DatabaseConnection().cn;
            try
            {
                // ExecuteScalar gives null when no row comes back; mapping that to DBNull leaves
                // null meaning only an error.
                using (SqlCommand cmd = Cmd(cn, sql, nv))
                    return cmd.ExecuteScalar() ?? DBNull.Value;
            }
            catch (Exception ex)
            {
                GlobalClass.Log("frmMain Exec Error - " + ex.Message);
                return null;
            }
            finally
            {
                cn.Dispose();
            }
        }

        /// <summary>
        /// The rows of a query with parameters, each as its column values.
        /// </summary>
        internal static List<object[]> Query(string sql, params object[] nv)
        {
            List<object[]> rows = new List<object[]>();
            SqlConnection cn = new DatabaseConnection().cn;
            try
            {
                using (SqlCommand cmd = Cmd(cn, sql, nv))
                using (SqlDataReader rdr = cmd.ExecuteReader())
                    while (rdr.Read())
                    {
                        object[] r = new object[rdr.FieldCount];
                        rdr.GetValues(r);
                        rows.Add(r);
                    }
            }
            catch (Exception ex)
            {
                // On error the rows read so far are returned, so a failure looks like a short or
                // empty result.
                GlobalClass.Log("frmMain Query Error - " + ex.Message);
            }
            finally
            {
                cn.Dispose();
            }
            return rows;
        }

        /// <summary>
        /// The rows of a query without values, read through SQLSelect.
        /// </summary>
        internal static List<object[]> Select(string sql, string callFrom)
        {
            List<object[]> rows = new List<object[]>();
            SQLSelect q = new SQLSelect(sql, callFrom);
            try
            {
                // SQLSelect leaves rdr null when the query failed, giving an empty list.
                while (q.rdr != null && q.rdr.Read())
                {
                    object[] r = new object[q.rdr.FieldCount];
                    q.rdr.GetValues(r);
                    rows.Add(r);
                }
            }
            catch (Exception ex)
            {
                GlobalClass.Log(callFrom + " Error - " + ex.Message);
            }
            q.Close();
            return rows;
        }

        /// <summary>
        /// Inserts one row (columns and values as parameters) and returns its new id, 0 on error.
        /// </summary>
        internal static long Insert(string table, string[] cols, object[] vals)
        {
            string[] ps = new string[cols.Length];
            object[] nv = new object[cols.Length * 2];
            for (int i = 0; i < cols.Length; i++)
            {
                // Values become @p0, @p1 and so on, while table and column names go into the SQL
                // text as given; cols {"a","b"} give "(a, b) Values (@p0, @p1)".
                ps[i] = "@p" + i;
                nv[i * 2] = ps[i];
                nv[i * 2 + 1] = vals[i];
            }
            object id = Exec("Insert Into " + table + " (" + string.Join(", ", cols) + ") Values (" + string.Join(", ", ps) +
                "); Select Cast(SCOPE_IDENTITY() As bigint);", nv);
            // An error, or a table with no identity value, gives 0.
            return id == null || id == DBNull.Value ? 0 : Convert.ToInt64(id);
        }

        static string Str(object o)
        {
            return o == null || o == DBNull.Value ? "" : o.ToString();
        }
        #endregion
    }
}
