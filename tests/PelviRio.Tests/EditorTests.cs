/*
 * Drives the editor's main form against a SQL Server process started from the SqlServer.dll under
 * stubs, and against a hub played over a loopback socket. Run finds the solution root and starts
 * that server unless it is given a port. It then points the editor's globals at the server,
 * answers the editor's PASS login and hands the form and the hub socket to each test; afterwards
 * it restores four registry values and stops the server. Tests call form methods, read the
 * editor's request with Read, answer with Send and wait with Pump, which keeps the form's message
 * loop running. EditorHubTests uses one shared database and calls the hub's private access checks
 * by reflection to confirm what the screens saved.
 */
extern alias editor;
extern alias hub;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.Serialization;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Xunit;
using frmMain = editor::QwikAccessEditor.frmMain;
using EditorGlobal = editor::QwikAccessEditor.GlobalClass;
using EditorRegistry = editor::QwikAccessEditor.WinRegistry;
using ValbeVio = hub::ValbeVio.ValbeVio;
using HubGlobal = hub::ValbeVio.GlobalClass;
using DBUpgrade = hub::ValbeVio.DBUpgrade;

namespace PelviRio.Tests
{
    public class EditorTests
    {
        [Fact]
        public void HubAnswersAreReadAndTagNumbersMatchTheHubs()
        {
            // A comma list of decimal numbers becomes a long array.
            Assert.Equal(new long[] { 0, 18, 52 }, frmMain.ParseCard("0,18,52"));
            // Any part that is not a number makes the whole answer null.
            Assert.Null(frmMain.ParseCard("0,x"));
            // Stored addresses are unpadded uppercase hex; the tag number reverses each nibble's bits.
            Assert.Equal("0000000008", frmMain.TagNumber("0", "0", "0", "1"));
            // TagHex turns a ten-digit tag number back into four unpadded hex parts.
            Assert.Equal(new[] { "A", "1F", "0", "FF" }, frmMain.TagHex("0093257983"));
            // 4294967296 is 2^32, one past the 32-bit range, so TagHex answers null.
            Assert.Null(frmMain.TagHex("4294967296"));
        }

        [Fact]
        public void SetupSavesTheCommPortAndTellsTheHub()
        {
            Run((f, s) =>
            {
                // The comm port saved here goes into the tinyint column strCommPort that Run adds
                // to Settings.
                f.numCommPort.Value = 3;
                f.SaveSetup();
                // SaveSetup tells the hub with a bare UPDH message.
                Assert.Equal("UPDH:AEStr", Read(s, "UPDH"));
                // A tinyint reads back as a byte, hence the (byte) cast.
                Assert.Equal((byte)3, frmMain.Query("Select strCommPort From Settings")[0][0]);
            });
        }

        [Fact]
        public void ProgrammedTagIsStoredForThePersonAndFoundBySearch()
        {
            Run((f, s) =>
            {
                f.txtLast.Text = "Lee";
                // Adding a person makes the editor send UPDA, which is read here so that the next
                // Read starts at PCRD.
                f.AddPerson();
                Read(s, "UPDA");
                Assert.True(f.StartProg("tag", 84));
                Read(s, "PCRD");
                // The hub's answer is the PCRD echo and then the card, both in one send. The first
                // value (1) is stored as "1", and the rest are stored as hex: 18, 52, 171 and 120
                // become "12", "34", "AB" and "78".
                Send(s, "PCRD:AEStr" + "CARD 1,18,52,171,120:AEStr");
                Pump(() => f.lvTags.Items.Count == 1);
                // resId 1 is the only person in the fresh database.
                object[] tag = frmMain.Query("Select resId, addr1, addr2, addr3, addr4, addr5, disabled From STRCardAccessTags")[0];
                Assert.Equal(new object[] { 1L, "1", "12", "34", "AB", "78", false }, tag);

                f.ShowSearch();
                Read(s, "SERC");
                // Searching by tag number: the hub answers with the same card values, and the form
                // shows the owner and the tag number built from the hex parts.
                Send(s, "SERC 0,18,52,171,120:AEStr");
                Pump(() => f.lblSearchPerson.Text == "Lee");
                Assert.Equal(frmMain.TagNumber("12", "34", "AB", "78"), f.txtSearch.Text);
            });
        }

        [Fact]
        public void ChangeDatabaseKeepsTheSavedLoginWhenTheNewOneIsRefused()
        {
            Run((f, s) =>
            {
                string port = EditorGlobal.sqlPort;
                f.txtServer.Text = "127.0.0.1";
                f.txtPort.Text = port;
                f.txtUser.Text = "sa";
                f.txtPwd.Text = "wrong";
                // SaveDb shows modal dialogs that would block the test. This WinForms timer still
                // ticks inside their message loop and closes every modal form it finds.
                System.Windows.Forms.Timer t = new System.Windows.Forms.Timer { Interval = 100 };
                t.Tick += (a, e) => { foreach (Form m in Application.OpenForms.Cast<Form>().Where(m => m.Modal).ToArray()) m.Close(); };
                t.Start();
                Assert.False(f.SaveDb());
                t.Dispose();
                // The refused login leaves the globals as Run set them, "Ed1tor" being Run's
                // default password.
                Assert.Equal(new[] { "127.0.0.1", port, "sa", "Ed1tor" }, new[] { EditorGlobal.sqlServer, EditorGlobal.sqlPort, EditorGlobal.sqlUid, EditorGlobal.sqlPwd });
            });
        }

        /// <summary>
        /// The editor pointed at a SQL Server stand-in of its own and logged in to a hub played here.
        /// </summary>
        /// (With a port, the stand-in already running there, its tables made by the hub's DBUpgrade.)
        internal static void Run(Action<frmMain, Socket> job, int port = 0, string password = "Ed1tor")
        {
            // Climbs from the test output folder until it reaches the folder holding PelviRio.sln.
            string root = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(root, "PelviRio.sln"))) root = Path.GetDirectoryName(root.TrimEnd('/', '\\'));
            // Several builds may exist, so the most recently written SqlServer.dll is used.
            string dll = Directory.GetFiles(Path.Combine(root, "stubs", "SqlServer", "bin"), "SqlServer.dll", SearchOption.AllDirectories).OrderByDescending(File.GetLastWriteTimeUtc).First();
            // Each run gets its own data folder, which the finally block deletes.
            string data = Path.Combine(Path.GetTempPath(), "editor-sql-" + Guid.NewGuid().ToString("N"));
            // Port 0 lets the OS pick a free loopback port for each listener.
            TcpListener sql = new TcpListener(IPAddress.Loopback, 0), hub = new TcpListener(IPAddress.Loopback, 0);
            Process server = null;
            if (port == 0)
            {
                // The listener is started and stopped only to learn a free port for the SQL
                // process.
                sql.Start();
                port = ((IPEndPoint)sql.LocalEndpoint).Port;
                sql.Stop();
                // Loads the PelviRio.sql script into the data folder and waits up to 60 s before
                // the server is started on it.
                using (Process load = Start(dll, "--data \"" + data + "\" --database PelviRio --script \"" + Path.Combine(root, "ValbeVio", "PelviRio.sql") + "\""))
                    Assert.True(load.WaitForExit(60000));
                server = Start(dll, "--port " + port + " --password " + password + " --data \"" + data + "\"");
            }
            // The editor may write these login values to the registry, so they are read now and
            // put back in finally.
            string[] keys = { "sqlServer", "sqlPort", "sqlUID", "sqlPWDq" };
            // A null here means the value was absent, and finally deletes it again.
            object[] saved = keys.Select(k => EditorRegistry.GetRegistryKey(k, null, null)).ToArray();
            try
            {
                EditorGlobal.sqlServer = "127.0.0.1";
                EditorGlobal.sqlPort = port.ToString();
                EditorGlobal.sqlUid = "sa";
                EditorGlobal.sqlPwd = password;
                // Only for a server started here: the ALTER also tests whether the server is up. A
                // null from Exec is retried every 100 ms, up to 150 times (about 15 s).
                for (int i = 0; server != null && frmMain.Exec("Alter Table Settings Add strCommPort tinyint NULL") == null; i++)
                {
                    Assert.True(i < 150, "no SQL stand-in");
                    Thread.Sleep(100);
                }
                // This table is created only in a database made here, for the tag tests.
                if (server != null) frmMain.Exec("Create Table STRCardAccessTags (id bigint IDENTITY(1,1) NOT NULL, resId bigint NOT NULL, addr1 nvarchar(2) NOT NULL, addr2 nvarchar(2) NOT NULL, " +
                    "addr3 nvarchar(2) NOT NULL, addr4 nvarchar(2) NOT NULL, addr5 nvarchar(2) NOT NULL, descr nvarchar(50) NULL, disabled bit NULL)");
                hub.Start();
                // HubConnect dials this port, so it must be set before the form connects.
                EditorGlobal.hubPort = ((IPEndPoint)hub.LocalEndpoint).Port;
                using (frmMain f = new frmMain())
                {
                    // Reading Handle creates the form's window without showing it.
                    IntPtr h = f.Handle;
                    f.HubConnect();
                    // Blocks until the editor's connection arrives.
                    using (Socket s = hub.AcceptSocket())
                    {
                        // A 20 s timeout makes a missing reply fail Read instead of hanging it.
                        s.ReceiveTimeout = 20000;
                        Assert.EndsWith("PASS " + password + ":AEStr", Read(s, "PASS"));
                        // The banner and the login result go out in one send, each message ending
                        // in ":AEStr".
                        Send(s, "CONN PelviRio Hub v1.0.0\r\n:AEStr" + "PASS true:AEStr");
                        Pump(() => f.hubLoggedIn);
                        job(f, s);
                    }
                }
            }
            finally
            {
                hub.Stop();
                for (int i = 0; i < keys.Length; i++)
                {
                    if (saved[i] == null) EditorRegistry.DeleteRegistryKey(keys[i], null, null);
                    else EditorRegistry.SetRegistryKey(keys[i], saved[i], null, null);
                }
                // Pooled connections are closed before the server process is killed.
                System.Data.SqlClient.SqlConnection.ClearAllPools();
                if (server != null)
                {
                    server.Kill();
                    server.WaitForExit(10000);
                    // Files may still be held after the kill, so an IOException here is ignored.
                    try { Directory.Delete(data, true); } catch (IOException) { }
                }
            }
        }

        /// <summary>
        /// The DLL path is quoted because the solution path may contain spaces.
        /// </summary>
        static Process Start(string dll, string args) =>
            Process.Start(new ProcessStartInfo("dotnet", "\"" + dll + "\" " + args) { UseShellExecute = false });

        internal static string Read(Socket s, string until)
        {
            StringBuilder sb = new StringBuilder();
            byte[] b = new byte[1024];
            // Reading stops only once the text holds the marker and also ends on a complete
            // ":AEStr" frame; for example "UPDH:AEStr" satisfies Read(s, "UPDH").
            while (!sb.ToString().Contains(until) || !sb.ToString().EndsWith(":AEStr"))
                sb.Append(Encoding.UTF8.GetString(b, 0, s.Receive(b)));
            return sb.ToString();
        }

        internal static void Send(Socket s, string msg)
        {
            s.Send(Encoding.UTF8.GetBytes(msg));
        }

        internal static void Pump(Func<bool> done)
        {
            // Polls every 10 ms for up to 20 s. DoEvents lets the form handle the hub replies it
            // is waiting for, and the final assert fails the test on timeout.
            Stopwatch sw = Stopwatch.StartNew();
            while (!done() && sw.ElapsedMilliseconds < 20000)
            {
                Application.DoEvents();
                Thread.Sleep(10);
            }
            Assert.True(done());
        }
    }
    /// <summary>
    /// What the editor's screens save, read by the hub's own access checks (hub code in-process, one database).
    /// </summary>
    public class EditorHubTests : IClassFixture<SqlStandIn>
    {
        [Fact]
        public void DeviceDoorTagAndCodeSavedOnTheScreensOpenTheDoorAtTheHub()
        {
            // The hub's schema upgrades run in order before the editor uses the shared database.
            // Because Run gets a port, it starts no server and adds no tables.
            DBUpgrade.CheckForLanguagesTable();
            DBUpgrade.CheckForV250FieldAdditions();
            DBUpgrade.CheckForV300FieldAdditions();
            DBUpgrade.CheckForV400FieldAdditions();
            DBUpgrade.CheckForV500FieldAdditions();
            EditorTests.Run((f, s) =>
            {
                // The form is shown because Box reads the check boxes' pixels from the screen.
                f.Show();
                f.ShowDevices();
                // The answer is queued before StartProg because the name prompt is modal and
                // blocks until the timer fills it.
                Answer("Front");
                f.StartProg("device", 13);
                EditorTests.Read(s, "PCRD");
                // The device is stored as address 18,52; the Garage device below is 18,53.
                EditorTests.Send(s, "PCRD:AEStrCARD 0,18,52:AEStr");
                EditorTests.Pump(() => f.lvDevices.Items.Count == 1);
                Answer("Garage");
                f.StartProg("device", 13);
                EditorTests.Read(s, "PCRD");
                EditorTests.Send(s, "PCRD:AEStrCARD 0,18,53:AEStr");
                EditorTests.Pump(() => f.lvDevices.Items.Count == 2);
                f.lvDevices.Items[0].Selected = true;
                // The two prompts for the door get 2 and 7, which Check returns as the door's
                // fourth and fifth out values.
                Answer("2", "7");
                f.ProgramDoor();
                EditorTests.Read(s, "PCRD");
                EditorTests.Send(s, "PCRD:AEStrCARD 1,64,65:AEStr");
                // The door is programmed once column 3 of the selected device shows its address.
                EditorTests.Pump(() => f.lvDevices.Items[0].SubItems[3].Text != "");
                f.ShowPeople();
                f.txtLast.Text = "Lee";
                f.AddPerson();
                EditorTests.Read(s, "UPDA");
                f.StartProg("tag", 84);
                EditorTests.Read(s, "PCRD");
                EditorTests.Send(s, "PCRD:AEStrCARD 1,18,52,171,120:AEStr");
                EditorTests.Pump(() => f.lvTags.Items.Count == 1);
                f.clbLoc.SetItemChecked(0, true);
                f.clbLoc.SetItemChecked(1, true);
                f.SaveTag();
                // Shown again (LoadTag) with both locations ticked, as saved, on the screen too: the second box
                // looks like the first.
                Assert.Equal(2, f.clbLoc.CheckedItems.Count);
                // The pixels are compared, not just the state: both boxes must be drawn ticked.
                EditorTests.Pump(() => Box(f.clbLoc, 0).SequenceEqual(Box(f.clbLoc, 1)));
                f.txtCode.Text = "12035";
                f.SaveCode();

                long resId = Convert.ToInt64(frmMain.Query("Select Max(id) From Names")[0][0]);
                object[] door = { "S", 64L, 65L, 2, 7, resId, "Front" };
                Assert.Equal(new object[] { true }.Concat(door).Concat(new[] { frmMain.TagNumber("12", "34", "AB", "78") }), Check("STRCardAccessAllowed", 18L, 52L, 1L, 18L, 52L, 171L, 120L));
                // The code 12035 is passed as its digits two to a byte, filled with F: 0x12, 0x03,
                // 0x5F, 0xFF, 0xFF.
                Assert.Equal(new object[] { true }.Concat(door), Check("STRAccessCodeAllowed", 18L, 52L, 0x12L, 0x03L, 0x5FL, 0xFFL, 0xFFL));

                // Days on, today's day off: the hub refuses the tag there.
                f.lvTags.Items[0].Selected = true;
                f.clbLoc.SelectedIndex = 0;
                f.schedTag.days.Checked = true;
                // Maps DayOfWeek to a Monday-first index: Monday (1) gives 0 and Sunday (0) gives
                // 6.
                f.schedTag.day[((int)DateTime.Today.DayOfWeek + 6) % 7].Checked = false;
                f.SaveTag();
                Assert.False((bool)Check("STRCardAccessAllowed", 18L, 52L, 1L, 18L, 52L, 171L, 120L)[0]);

                // Dates on with no start date: the check that fails refuses the tag and the code.
                frmMain.Exec("Update STRCardAccessTagLocations Set tagDays = 0, tagDates = 1, tagStartDate = Null");
                frmMain.Exec("Update TenantAccess Set codeDates = 1, codeStartDate = Null");
                Assert.False((bool)Check("STRCardAccessAllowed", 18L, 52L, 1L, 18L, 52L, 171L, 120L)[0]);
                Assert.False((bool)Check("STRAccessCodeAllowed", 18L, 52L, 0x12L, 0x03L, 0x5FL, 0xFFL, 0xFFL)[0]);
            }, int.Parse(HubGlobal.sqlPort), HubGlobal.sqlPwd);
        }

        /// <summary>
        /// The hub's check (a private method using only the database), its result and then its out values.
        /// </summary>
        static object[] Check(string method, params object[] args)
        {
            // The out parameters are passed as trailing nulls: 8 for the tag check and 7 for the
            // code check. Invoke writes their values back into this array.
            object[] a = args.Concat(new object[method == "STRCardAccessAllowed" ? 8 : 7]).ToArray();
            // The object is made without running ValbeVio's constructor, which the checks do not
            // need; SuppressFinalize keeps its finalizer from running on the unconstructed object.
            object hub = FormatterServices.GetUninitializedObject(typeof(ValbeVio));
            GC.SuppressFinalize(hub);
            object ok = typeof(ValbeVio).GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(hub, a);
            // The result comes first, then only the out values, skipping the arguments passed in.
            return new[] { ok }.Concat(a.Skip(args.Length)).ToArray();
        }

        /// <summary>
        /// The pixels on the screen of the check box of item i (the square at the left of its row).
        /// </summary>
        static int[] Box(CheckedListBox c, int i)
        {
            Rectangle r = c.RectangleToScreen(c.GetItemRectangle(i));
            // The item rectangle is cut to a square of the row height at its left, where the box
            // is drawn.
            return TestImages.OnScreen(new Rectangle(r.Location, new Size(r.Height, r.Height)));
        }

        /// <summary>
        /// Types each value into the next prompt the editor shows, and presses OK.
        /// </summary>
        static void Answer(params string[] values)
        {
            Queue<string> left = new Queue<string>(values);
            Form last = null;
            System.Windows.Forms.Timer t = new System.Windows.Forms.Timer { Interval = 100 };
            t.Tick += (a, e) =>
            {
                // The prompt just answered may still be open while it closes, so it is skipped by
                // comparing it with last.
                Form p = Application.OpenForms.Cast<Form>().FirstOrDefault(x => x.Modal && x != last);
                if (p == null) return;
                last = p;
                // Each prompt takes the next value in its first TextBox, and setting DialogResult
                // closes it as OK.
                p.Controls.OfType<TextBox>().First().Text = left.Dequeue();
                p.DialogResult = DialogResult.OK;
                // The timer is disposed after the last value is used, so later modal forms are
                // left alone.
                if (left.Count == 0) t.Dispose();
            };
            t.Start();
        }
    }
}
