extern alias station;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.SqlClient;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Win32;
using Xunit;
using frmMain = station::PelviRio.frmMain;
using GlobalClass = station::QwikAccessEditor.GlobalClass;
using DBUpgrade = station::ValbeVio.DBUpgrade;

namespace PelviRio.Tests
{
    /// <summary>
    /// For station-job tests: the SQL Server stand-in, the station's GlobalClass pointed at it, frmMain built
    /// by its own constructor and pumped until a condition. Message boxes are closed as they open (their
    /// texts in Messages) unless Dialog handles the form (returns true). Dispose closes the form, stops the
    /// station's timers, restores the registry keys the station writes and stops the stand-in.
    /// </summary>
    public sealed class StationForm : IDisposable
    {
        const string Password = "Station-5";
        static readonly string[] Keys = { GlobalClass.registryLoc, @"Software\Microsoft\Windows\CurrentVersion\Run", @"Software\Microsoft\Windows\CurrentVersion\App Management" };
        public readonly SqlServerProcess Sql = new SqlServerProcess(Password);
        public readonly List<string> Messages = new List<string>();
        public Func<Form, bool> Dialog;
        public frmMain Form;
        readonly Dictionary<string, Dictionary<string, object>> saved = new Dictionary<string, Dictionary<string, object>>();
        System.Windows.Forms.Timer dialogs;
        SynchronizationContext previous;

        /// <summary>
        /// Posts to the thread that made it. Mono's WindowsFormsSynchronizationContext posts to the thread of the
        /// process's first control, and xunit runs each test on a pool thread of its own choosing: there the
        /// station's BackgroundWorkers (settings load, hub link) would never report back.
        /// </summary>
        sealed class ThisThread : SynchronizationContext
        {
            readonly Control control = new Control();
            public ThisThread() { control.CreateControl(); }
            public override void Post(SendOrPostCallback d, object state) => control.BeginInvoke(d, state);
            public override void Send(SendOrPostCallback d, object state) => control.Invoke(d, state);
            public override SynchronizationContext CreateCopy() => this;
        }

        public StationForm()
        {
            foreach (string k in Keys) Save(k);
            // The upgrade flags name the server and DB_ID, which every stand-in database shares: a flag left
            // by an earlier run would skip this database's upgrade.
            using (RegistryKey rk = Registry.CurrentUser.CreateSubKey(GlobalClass.registryLoc))
                foreach (string n in rk.GetValueNames().Where(n => n.StartsWith("CheckFor"))) rk.DeleteValue(n);
            GlobalClass.sqlServer = "127.0.0.1";
            GlobalClass.sqlPort = Sql.Port.ToString();
            GlobalClass.sqlUid = "sa";
            GlobalClass.sqlPwd = Password;
        }

        /// <summary>Runs SQL (test data) on the stand-in's PelviRio database.</summary>
        public void Exec(string sql)
        {
            using (SqlConnection cn = new SqlConnection("Data Source=127.0.0.1," + Sql.Port + ";User ID=sa;Password=" + Password + ";Initial Catalog=PelviRio"))
            using (SqlCommand cmd = new SqlCommand(sql, cn)) { cn.Open(); cmd.ExecuteNonQuery(); }
        }

        /// <summary>The schema upgraded as the station's start does (the constructor has cleared the once-only flags), then Exec(sql).</summary>
        public void Seed(string sql)
        {
            GlobalClass.dbConnected = true;
            DBUpgrade.CheckForLanguagesTable();
            DBUpgrade.CheckForV250FieldAdditions();
            DBUpgrade.CheckForV300FieldAdditions();
            DBUpgrade.CheckForV400FieldAdditions();
            DBUpgrade.CheckForV500FieldAdditions();
            Exec(sql);
        }

        /// <summary>new frmMain() and Show, as Application.Run does; then pumps until the settings are loaded.</summary>
        public void Start(bool waitForWelcome = true)
        {
            // AppAlreadyRunning would end this process (MsgBox exitAE) while another one of its name runs.
            string name = Process.GetCurrentProcess().ProcessName;
            for (int i = 0; Process.GetProcessesByName(name).Length > 1; i++)
            {
                if (i > 1200) throw new InvalidOperationException("another " + name + " process runs: the station would exit");
                Thread.Sleep(100);
            }
            WindowsFormsSynchronizationContext.AutoInstall = false;
            previous = SynchronizationContext.Current;
            SynchronizationContext.SetSynchronizationContext(new ThisThread());
            dialogs = new System.Windows.Forms.Timer { Interval = 100 };
            dialogs.Tick += delegate
            {
                foreach (Form f in Application.OpenForms.Cast<Form>().Where(f => f != Form && f.Modal).ToArray())
                {
                    if (Dialog != null && Dialog(f)) continue;
                    FieldInfo text = f.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
                    Messages.Add(text != null ? (string)text.GetValue(f) : f.Text);
                    f.Close();
                }
            };
            dialogs.Start();
            Form = new frmMain();
            Form.Show();
            if (waitForWelcome) Pump(() => !Get<Control>("pnlLoading").Visible && Get<Control>("picWelcome").Visible, 60000);
        }

        public T Get<T>(string field) => (T)Field(field).GetValue(Field(field).IsStatic ? null : Form);

        public object Call(string method, params object[] args) =>
            typeof(frmMain).GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance, null, args.Select(a => a.GetType()).ToArray(), null).Invoke(Form, args);

        /// <summary>Runs the form's message loop until done (asserted) or the time is up.</summary>
        public void Pump(Func<bool> done, int ms = 30000)
        {
            Stopwatch sw = Stopwatch.StartNew();
            while (!done() && sw.ElapsedMilliseconds < ms)
            {
                Application.DoEvents();
                Thread.Sleep(10);
            }
            Assert.True(done(), "station: " + string.Join(" | ", Messages));
        }

        static FieldInfo Field(string name) =>
            typeof(frmMain).GetField(name, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance | BindingFlags.Static);

        void Save(string key)
        {
            using (RegistryKey rk = Registry.CurrentUser.OpenSubKey(key))
            {
                if (rk == null) return;
                saved[key] = rk.GetValueNames().ToDictionary(n => n, n => rk.GetValue(n));
                foreach (string sub in rk.GetSubKeyNames()) Save(key + "\\" + sub);
            }
        }

        // In place: Mono keeps one handler per key and writes it out later; a deleted key would come back.
        void Restore(string key)
        {
            using (RegistryKey rk = Registry.CurrentUser.CreateSubKey(key))
            {
                saved.TryGetValue(key, out Dictionary<string, object> values);
                foreach (string n in rk.GetValueNames()) if (values == null || !values.ContainsKey(n)) rk.DeleteValue(n);
                if (values != null) foreach (KeyValuePair<string, object> v in values) rk.SetValue(v.Key, v.Value);
                foreach (string sub in rk.GetSubKeyNames()) Restore(key + "\\" + sub);
                rk.Flush();
            }
        }

        void StopTimers()
        {
            foreach (FieldInfo f in typeof(frmMain).GetFields(BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static).Where(f => typeof(System.Timers.Timer).IsAssignableFrom(f.FieldType)))
                ((System.Timers.Timer)f.GetValue(f.IsStatic ? null : Form))?.Stop();
        }

        public void Dispose()
        {
            try
            {
                if (Form != null)
                {
                    StopTimers();
                    Field("closeForm").SetValue(Form, true);
                    Form.Close();
                    // The close ends the form's links; their workers finish on this thread's message loop and
                    // re-arm the static timers (a hub reconnect), which would outlive the form, so let them end first.
                    BackgroundWorker[] workers = typeof(frmMain).GetFields(BindingFlags.NonPublic | BindingFlags.Instance)
                        .Where(f => f.FieldType == typeof(BackgroundWorker)).Select(f => (BackgroundWorker)f.GetValue(Form)).ToArray();
                    for (Stopwatch sw = Stopwatch.StartNew(); workers.Any(w => w != null && w.IsBusy) && sw.ElapsedMilliseconds < 5000; Thread.Sleep(10))
                        Application.DoEvents();
                    StopTimers();
                    Form.Dispose();
                }
                if (dialogs != null)
                {
                    dialogs.Dispose();
                    SynchronizationContext.SetSynchronizationContext(previous);
                    WindowsFormsSynchronizationContext.AutoInstall = true;
                }
            }
            finally
            {
                foreach (string k in Keys) Restore(k);
                GlobalClass.dbConnected = false;
                GlobalClass.entryId = 0;
                GlobalClass.databaseID = 0;
                Sql.Dispose();
            }
        }
    }

    public class StationStartTests
    {
        [Fact]
        public void StationStartsOnTheWelcomeScreenAndATouchListsTheNames()
        {
            using (StationForm st = new StationForm())
            {
                // A new zone as the README adds it: the base schema's defaults fill the rest of the row.
                st.Exec("Insert Into Entries (entryId, entryName) Values (1, N'Lobby')");
                st.Exec("Insert Into Names (firstName, lastName, company, suite, floor, resType, priority, hide, sortField, inZone) Values " +
                    "('Ann', 'Baker', '', '101', '1', 'R', 0, 0, 'Baker', ',1,'), ('', '', 'Acme Ltd', '202', '2', 'R', 0, 0, 'Acme Ltd', ',1,'), ('Hid', 'Den', '', '303', '3', 'R', 0, 1, 'Den', ',1,')");
                string log = GlobalClass.appDataPath + "QwikAccess Event Log " + DateTime.Now.ToString("yyyy-MM") + ".txt";
                long logged = File.Exists(log) ? new FileInfo(log).Length : 0;
                st.Start();
                Assert.True(GlobalClass.dbConnected);
                Assert.Equal(1, GlobalClass.entryId);
                // the KeyLok stand-in reports no dongle: demo mode, said once the settings are loaded
                st.Pump(() => st.Messages.Any(m => m.StartsWith("The Demo Version of PelviRio has been started.")));
                using (FileStream f = new FileStream(log, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                {
                    f.Position = logged;
                    Assert.DoesNotContain("LoadSettings Error", new StreamReader(f).ReadToEnd());
                }

                Control welcome = st.Get<Control>("picWelcome");
                st.Call("picWelcome_MouseDown", welcome, new MouseEventArgs(MouseButtons.Left, 1, welcome.Width / 2, welcome.Height / 2, 0));
                st.Pump(() => st.Get<Control>("pnlDirectory").Visible);
                IList names = st.Get<IList>("names");
                Assert.Equal(new[] { "Acme Ltd", "Baker, Ann" }, names.Cast<station::PelviRio.Resident>().Select(r => r.name));
            }
        }

        [Fact]
        public void FirstStartAsksForTheDatabaseLoginAndTheZone()
        {
            using (StationForm st = new StationForm())
            {
                st.Exec("Insert Into Entries (entryId, entryName) Values (1, 'Lobby'), (2, 'Garage')");
                GlobalClass.sqlServer = "";
                List<string> seen = new List<string>();
                st.Dialog = f =>
                {
                    TextBox[] t = f.Controls.OfType<TextBox>().ToArray();   // server, port, user, password
                    ComboBox zone = f.Controls.OfType<ComboBox>().Single();
                    Func<string, Button> button = text => f.Controls.OfType<Button>().Single(b => b.Text == text);
                    t[0].Text = "127.0.0.1";
                    t[1].Text = st.Sql.Port.ToString();
                    t[3].Text = "wrong";
                    button("Connect").PerformClick();
                    seen.Add(f.Controls.OfType<Label>().Last().Text + " " + zone.Items.Count);
                    t[3].Text = "Station-5";
                    button("Connect").PerformClick();
                    seen.AddRange(zone.Items.Cast<string>());
                    zone.SelectedIndex = 1;
                    button("OK").PerformClick();
                    return true;
                };
                st.Start();
                Assert.Equal(new[] { "Could not connect to the database. 0", "1 - Lobby", "2 - Garage" }, seen);
                Assert.Equal(2, GlobalClass.entryId);
                Assert.Equal("2", station::PelviRio.WinRegistry.GetRegistryKey("entryId"));
                Assert.Equal("Garage", st.Get<station::PelviRio.Settings>("settings").entryName);
                Assert.Equal("127.0.0.1", GlobalClass.sqlServer);
            }
        }
    }
}
