/*
 * Runs a real station form against a hub played on a loopback TCP listener, and checks what the
 * station sends, what it writes to the database and what it shows. Run seeds the database, builds
 * the form and a Hub, starts the station and lets Hub answer the login before handing both to the
 * job. Hub.Expect pumps the form's message loop while it reads the hub side, so the station's
 * handlers and the socket reads run on one thread. Hub.Send writes to the connection of the last
 * matched message, which Run's Login sets before any job runs.
 */
extern alias station;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Windows.Forms;
using Xunit;
using GlobalClass = station::QwikAccessEditor.GlobalClass;
using Timer = System.Windows.Forms.Timer;

namespace PelviRio.Tests
{
    /// <summary>
    /// The station's jobs with the hub: the station started by its own constructor (StationForm), its hub
    /// link pointed at a hub played here on loopback (GlobalClass.hubPort), the user's clicks as the
    /// station's own click handlers.
    /// </summary>
    public class StationHubJobTests
    {
        /// <summary>
        /// The hub's end of the station protocol: messages end with ":AEStr", fields are NUL-separated. Every
        /// connection is greeted, but only the test's form is listened to (a form left by an earlier test may
        /// still reconnect: the reconnect timers are static fields).
        /// </summary>
        sealed class Hub : IDisposable
        {
            /// <summary>
            /// Port 0 lets the system choose a free port. The constructor publishes it in
            /// GlobalClass.hubPort so the station connects here.
            /// </summary>
            readonly TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            readonly StationForm st;
            /// <summary>
            /// Unparsed text for each accepted connection. Only sockets kept here are read or
            /// closed, so a socket that Drop removes is no longer read.
            /// </summary>
            readonly Dictionary<Socket, string> buffers = new Dictionary<Socket, string>();
            /// <summary>
            /// The connection on which the last matched message arrived; Send and Drop act on it.
            /// </summary>
            Socket s;

            public Hub(StationForm st)
            {
                this.st = st;
                listener.Start();
                GlobalClass.hubPort = ((IPEndPoint)listener.LocalEndpoint).Port;
            }

            /// <summary>
            /// The station names its entry, 1, and then the SQL password, and each is answered with
            /// "true". Any other text fails the assertion.
            /// </summary>
            public void Login()
            {
                Assert.Equal("ENTR 1", Expect("ENTR"));
                Send("ENTR true");
                Assert.Equal("PASS " + GlobalClass.sqlPwd, Expect("PASS"));
                Send("PASS true");
            }

            /// <summary>
            /// The fields must already be NUL-joined, e.g. with Msg.
            /// </summary>
            public void Send(string m) => s.Send(Encoding.UTF8.GetBytes(m + ":AEStr"));

            /// <summary>
            /// Closing the form's connection makes the station reconnect. A later Expect accepts
            /// the new socket, and Mine still matches it because it compares against tcpHub.
            /// </summary>
            public void Drop()
            {
                buffers.Remove(s);
                s.Close();
            }

            /// <summary>The next message starting with prefix (others before it are passed over).</summary>
            public string Expect(string prefix, int ms = 20000)
            {
                // Pump repeats the lambda while the form's messages are handled, until it returns
                // true or ms pass. The Inovonics test catches the timeout as an Xunit
                // TrueException.
                string found = null;
                st.Pump(() =>
                {
                    // Every pending connection is accepted and greeted on each pass, including
                    // those from forms of earlier tests.
                    while (listener.Pending())
                    {
                        Socket c = listener.AcceptSocket();
                        buffers[c] = "";
                        c.Send(Encoding.UTF8.GetBytes("CONN PelviRio Hub v1.0.0\r\n:AEStr"));
                    }
                    byte[] b = new byte[4096];
                    // ToList copies the keys before the loop writes to the dictionary.
                    foreach (Socket c in buffers.Keys.Where(Mine).ToList())
                    {
                        while (c.Available > 0) buffers[c] += Encoding.UTF8.GetString(b, 0, c.Receive(b));
                        // Each pass cuts one terminated message off the front (6 is the length of
                        // ":AEStr"), and messages that don't match are discarded. Once found is
                        // set, the increment still runs, so the match is consumed too. Example:
                        // "PING:AEStrCALL 1\01:AEStr" with prefix "CALL" drops PING and returns
                        // "CALL 1\01".
                        for (int end; found == null && (end = buffers[c].IndexOf(":AEStr")) >= 0; buffers[c] = buffers[c].Substring(end + 6))
                            if (buffers[c].StartsWith(prefix)) { found = buffers[c].Substring(0, end); s = c; }
                    }
                    return found != null;
                }, ms);
                return found;
            }

            bool Mine(Socket c)   // the connection of this test's form (tcpHub)
            {
                // Only the form's own socket has a remote port equal to tcpHub's local port. A
                // closed socket or a missing client throws, and that counts as not mine.
                try { return ((IPEndPoint)c.RemoteEndPoint).Port == ((IPEndPoint)st.Get<TcpClient>("tcpHub").Client.LocalEndPoint).Port; }
                catch (Exception) { return false; }
            }

            /// <summary>
            /// Closing every socket ends the station's link. hubPort goes back to 9286 so a later
            /// form doesn't aim at this stopped listener.
            /// </summary>
            public void Dispose()
            {
                foreach (Socket c in buffers.Keys) c.Close();
                buffers.Clear();
                listener.Stop();
                GlobalClass.hubPort = 9286;
            }
        }

        /// <summary>
        /// Entry 1 ("Lobby") on STR as station 1,1, with one resident whose button 1 calls STR devices 2,5 and 2,6,
        /// the schema upgraded as the station's start does, then sql; the station started and logged in to the hub.
        /// </summary>
        static void Run(string sql, Action<StationForm, Hub> job, bool yes = false)
        {
            // The Hub is built after the form but before Start, so hubPort already names the
            // listener when the station first connects.
            using (StationForm st = new StationForm())
            using (Hub hub = new Hub(st))
            {
                // The test's sql runs after these rows, so it can update them or add rows that
                // depend on them.
                st.Seed("Insert Into Entries (entryId, entryName, welcomeTime, usingModem, displayStaff, usingSerialCommPort, camera, minimize, voice, dName, dSuite, dFloor, " +
                    "dBuilding, dButton1, dButton2, dButton3, slideShow, slideChange, hideSlideText, holidayThemed, hideHolidayText, callBoxTime, usingSTR, strQwikID, strAddr1, " +
                    "strAddr2, canTurnOnDoorMon, hideKeyboard, sortBySuite, displayNotes, displayPhoto, firstNameSearch, canEditMailRoom, displayPackageIcon, messaging) Values " +
                    "(1, 'Lobby', 30, 0, 0, 0, 0, 0, 0, 1, 1, 0, 0, 1, 0, 0, 0, 5, 0, 0, 0, 30, 1, 1, '1', '1', 1, 0, 0, 0, 0, 0, 0, 0, 0);" +
                    "Insert Into Names (firstName, lastName, company, suite, floor, resType, priority, hide, sortField, inZone, button1Type, hideBut1, hideBut2, hideBut3, " +
                    "strOpenVoiceOnCall1) Values ('Ann', 'Baker', '', '101', '1', 'R', 0, 0, 'Baker', ',1,', 'S', 0, 0, 0, 0);" +
                    "Insert Into STRDevices (resId, button, strAddr1, strAddr2) Values (1, 1, '2', '5'), (1, 1, '2', '6');" + sql);
                // With yes, each dialog raised through st.Dialog gets DialogResult.Yes.
                if (yes) st.Dialog = f => { f.DialogResult = DialogResult.Yes; return true; };   // "Are you sure ...?"
                st.Start();
                // Login must finish first, so that Hub.s is the form's connection for the job's
                // first Send.
                hub.Login();
                job(st, hub);
            }
        }

        static object Scalar(string sql)
        {
            // Reads go through a connection of their own, apart from the form's.
            using (SqlConnection cn = new station::PelviRio.DatabaseConnection().cn)
            using (SqlCommand cmd = new SqlCommand(sql, cn))
                return cmd.ExecuteScalar();
        }

        /// <summary>
        /// Example: Msg("NEXT 2", 6) gives "NEXT 2\06".
        /// </summary>
        static string Msg(params object[] fields) => string.Join("\0", fields);

        static void Logged(StationForm st, string action) =>   // DBLog writes on a pool thread
            st.Pump(() => Convert.ToInt32(Scalar("Select Count(*) From Logs Where action = '" + action + "'")) > 0);

        /// <summary>A button's click, or the control's own handler (_Click, or a mouse one at x, y; _Mouse: down then up).</summary>
        static void Click(StationForm st, string control, string handler = null, int x = 20, int y = 20)
        {
            Control c = st.Get<Control>(control);
            if (handler == null) ((Button)c).PerformClick();
            else if (handler == "_Click")   // an icon: shown and inside its panel, where a user can reach it
            {
                // The failure message prints the bounds so a misplaced icon can be found.
                Assert.True(c.Visible && c.Parent.ClientRectangle.Contains(c.Bounds), control + " " + c.Bounds + " in " + c.Parent.ClientSize);
                // Handlers are called by name, e.g. picDoorMonitorOff_Click, with the control as
                // sender.
                st.Call(control + handler, c, EventArgs.Empty);
            }
            else foreach (string h in handler == "_Mouse" ? new[] { "_MouseDown", "_MouseUp" } : new[] { handler })
                st.Call(control + h, c, new MouseEventArgs(MouseButtons.Left, 1, x, y, 0));
        }

        [Fact]
        public void HubLinkLogsInKeepsAliveAndReconnects()
        {
            Run("", (st, hub) =>
            {
                // With a 200 ms interval the keep-alive PING comes within one Expect instead of
                // after a minute.
                st.Get<System.Timers.Timer>("tmrHubTest").Interval = 200;        // 60 s
                hub.Expect("PING");
                st.Get<System.Timers.Timer>("tmrHubReconnect").Interval = 200;   // 15 s
                // Dropping the link with the reconnect timer shortened makes the station log in
                // again on a new socket, which the second Login checks.
                hub.Drop();
                hub.Login();
                // Restored because these timers outlive the form, and a short interval would
                // affect later tests.
                st.Get<System.Timers.Timer>("tmrHubTest").Interval = 60000;
                st.Get<System.Timers.Timer>("tmrHubReconnect").Interval = 15000;
            });
        }

        [Fact]
        public void StrCallGoesThroughTheHubCallsTheNextDeviceAndIsCancelled()
        {
            Run("", (st, hub) =>
            {
                // Picks Ann Baker so that cmdCall1 calls her button 1.
                st.Call("ContactSelected", 1L, "R", false, false);   // Ann Baker picked in the directory
                // Another lobby holds line 3: the visitor closes the panel while waiting, and only its row stays.
                st.Exec("Insert Into CallQueue (entryId, line) Values (2, 3)");
                // A WinForms timer ticks on the UI thread while cmdCall1's handler is still
                // waiting. It disposes itself on its first tick, so cancel is clicked once.
                System.Windows.Forms.Timer close = new System.Windows.Forms.Timer { Interval = 1500 };
                close.Tick += delegate { close.Dispose(); Click(st, "cmdStatusCancel"); };
                close.Start();
                Click(st, "cmdCall1");
                // Cancelling while waiting leaves no queue row for entry 1; only entry 2's row
                // remains.
                Assert.Null(Scalar("Select line From CallQueue Where entryId = 1"));
                // With the queue empty, the second call goes straight to the hub.
                st.Exec("Delete From CallQueue");
                st.Call("ContactSelected", 1L, "R", false, false);
                Click(st, "cmdCall1");
                // The call goes to the first seeded device of the button, 2,5.
                Assert.Equal(Msg("CALL 1", 1, 2, 5, 1), hub.Expect("CALL"));
                Assert.Equal(3, Convert.ToInt32(Scalar("Select line From CallQueue Where entryId = 1")));
                hub.Send("STAT " + Msg(80, 0, 3));                   // the first device answers
                // After STAT the station moves on to the button's other device, 2,6.
                Assert.Equal(Msg("NEXT 2", 6), hub.Expect("NEXT"));
                Click(st, "cmdStatusCancel");
                hub.Expect("CANC");
                // Cancelling removes entry 1's queue row, which leaves the table empty.
                Assert.Null(Scalar("Select line From CallQueue"));
                Logged(st, "STR Call");
            });
        }

        [Fact]
        public void Tt33CallFromAStationWithoutStrAddressCallsEveryDeviceOfTheButton()
        {
            // tt33Station set and both STR addresses nulled switch the station to TT33 calls.
            Run("Update Entries Set tt33Station = 3, strAddr1 = Null, strAddr2 = Null", (st, hub) =>
            {
                st.Call("ContactSelected", 1L, "R", false, false);
                Click(st, "cmdCall1");
                // One TT33 message for each STRDevices row of button 1, in seeded order. Only the
                // first carries true.
                Assert.Equal(Msg("TT33 2", 2, 5, true), hub.Expect("TT33"));
                Assert.Equal(Msg("TT33 2", 2, 6, false), hub.Expect("TT33"));
                Logged(st, "STR TT33 Call");
            });
        }

        [Fact]
        public void StrCallDownIsListedCalledBackAndRemoved()
        {
            Run("", (st, hub) =>
            {
                hub.Send("CALD " + Msg(2, 5, 129, 2, ""));          // Ann's device calls two entries
                // CALD is handled by the form, so the test pumps until the caller-ID panel shows.
                st.Pump(() => st.Get<Control>("pnlCallerID").Visible);
                Assert.Equal("Baker, Ann", st.Get<IList>("callers").Cast<station::PelviRio.QwikID>().Single().displayName);
                // The incoming call is saved in QwikID under entry 1 with the caller's addresses.
                Assert.Equal("2", Scalar("Select strCallAddr1 From QwikID Where entryId = 1 And strCallAddr2 = '5'"));
                Click(st, "picCallerID", "_Mouse");                  // the row's call-back icon
                Assert.StartsWith(Msg("CALL 1", 1, 2, 5), hub.Expect("CALL"));
                Click(st, "picCallerID", "_Mouse", 640);             // its close icon
                // Closing marks the row removed instead of deleting it, and the panel hides once
                // no caller is left.
                Assert.Equal(true, Scalar("Select removed From QwikID"));
                Assert.False(st.Get<Control>("pnlCallerID").Visible);
            });
        }

        [Fact]
        public void StrInputCallIsShownInItsColourAcknowledgedAndClosed()
        {
            Run("Insert Into STRInputs (inputNum, disable, descr, contactType, displayAtEntries, logEvent, displayColor) Values (3, 0, 'Pull Cord', 'M', '1', 'Y', 'G')", (st, hub) =>
            {
                // Saved by the hub, then told: seeded before the start, the station would show it from the database
                // and the INPU, handled later, would show it again after the close.
                st.Exec("Insert Into STRInputCalls (callTime, strCallAddr1, strCallAddr2, inputNum) Values (GetDate(), '2', '5', 3)");
                // The id 1 in INPU is the identity of the row just inserted, which is why the
                // later assertions use id = 1.
                hub.Send("INPU " + Msg(1, 2, 5, 3, true, ""));
                st.Pump(() => st.Get<Control>("pnlSTRInput").Visible);
                Assert.Equal("Pull Cord", st.Get<Label>("lblSTRInputDescr").Text);
                // Display colour 'G' is drawn as this RGB.
                Assert.Equal(System.Drawing.Color.FromArgb(69, 218, 69), st.Get<Control>("picSTRPhoto").BackColor);   // green
                Click(st, "cmdSTRAckCall");
                Assert.Equal("ACKC 1", hub.Expect("ACKC"));
                Assert.Equal(true, Scalar("Select acknowledged From STRInputCalls Where id = 1 And entryId = 1"));
                Click(st, "cmdSTRClose");
                Assert.Equal("CLOS 1", hub.Expect("CLOS"));
                Assert.Equal(true, Scalar("Select closed From STRInputCalls Where id = 1"));
                // The panel hides through the form loop, not during the click.
                st.Pump(() => !st.Get<Control>("pnlSTRInput").Visible);
                Logged(st, "STR Input Call Closed");
            });
        }

        [Fact]
        public void InovonicsInputCallIsAcknowledgedWithAckiAndAnAckiFromElsewhereTakesItOff()
        {
            Run("Update Settings Set inovonicsPort = 6;" +
                "Insert Into InovonicsDeviceTypes (disable, descr, contactType, displayAtEntries, logEvent, displayColor) Values (0, 'Pendant', 'M', '1', 'Y', 'B');" +
                "Insert Into InovonicsDevices (id, deviceTypeID, input1) Values (4242, 1, 1);" +
                "Insert Into InovonicsResDevices (resId, deviceId) Values (1, 4242);" +
                "Insert Into InovonicsInputCalls (callTime, deviceId, callType) Values (GetDate(), 4242, '1');" +
                "Insert Into STRInputs (inputNum, disable, descr, contactType, displayAtEntries) Values (3, 0, 'Pull Cord', 'M', '1');" +
                "Insert Into STRInputCalls (callTime, strCallAddr1, strCallAddr2, inputNum) Values (GetDate(), '2', '5', 3)", (st, hub) =>   // rows saved by the hub
            {
                Label descr = st.Get<Label>("lblSTRInputDescr");
                // Both calls have id 1 in their own tables, and the station keeps them apart.
                hub.Send("INPU " + Msg(1, 2, 5, 3, true, ""));       // an STR call of the same id stays open
                st.Pump(() => descr.Text == "Pull Cord");
                // The Inovonics call is shown over the STR call.
                hub.Send("IN2U " + Msg(1, 4242, 1, true, ""));
                st.Pump(() => descr.Text == "Pendant");
                Assert.Equal(System.Drawing.Color.FromArgb(69, 69, 246), st.Get<Control>("picSTRPhoto").BackColor);   // blue
                Click(st, "cmdSTRAckCall");
                // Prefix "ACK" also matches ACKC, so the equality proves the station sent ACKI.
                Assert.Equal("ACKI 1", hub.Expect("ACK"));
                Click(st, "cmdSTRClose");
                Assert.Equal(true, Scalar("Select closed From InovonicsInputCalls Where id = 1 And acknowledged = 'True' And entryId = 1"));
                // The STR call was neither acknowledged nor closed by the Inovonics buttons.
                Assert.Equal(DBNull.Value, Scalar("Select acknowledged From STRInputCalls"));
                Assert.Equal("Pull Cord", descr.Text);                   // the STR call is shown again, not closed
                // With 500 ms, Expect must time out; any CLOS sent would make it return instead.
                Assert.Throws<Xunit.Sdk.TrueException>(() => hub.Expect("CLOS", 500));   // nor told closed

                st.Exec("Insert Into InovonicsInputCalls (callTime, deviceId, callType) Values (GetDate(), 4242, '1')");
                hub.Send("IN2U " + Msg(2, 4242, 1, true, ""));
                st.Pump(() => descr.Text == "Pendant");
                // Plays entry 2 acknowledging the second call: its row is updated, then the hub
                // relays ACKI 2.
                st.Exec("Update InovonicsInputCalls Set acknowledged = 1, entryId = 2 Where id = 2");   // by entry 2, which tells the hub
                hub.Send("ACKI 2");
                // On ACKI the station drops the call from its list and shows the STR call again.
                st.Pump(() => descr.Text == "Pull Cord" && st.Get<IList>("inovonicsInputCalls").Count == 0);
            });
        }

        [Fact]
        public void DoorMonitorIsTurnedOnShuntedAndReEnabled()
        {
            // A dmCode lets the resident's door monitor be controlled, and yes answers its
            // confirmations.
            Run("Update Names Set dmCode = '1234'", (st, hub) =>
            {
                string shuntEnd = "Select dmShuntEnd From STRDevices Where strAddr1 = '2' And strAddr2 = '5'";
                st.Call("ContactSelected", 1L, "R", false, false);
                Assert.True(st.Get<Control>("picDoorMonitorOff").Visible);
                Click(st, "picDoorMonitorOff", "_Click");
                // Turning the monitor on sends MLED for device 2,5 with true and records
                // doorMonOn.
                Assert.Equal(Msg("MLED 2", 5, true), hub.Expect("MLED"));
                Assert.Equal(true, Scalar("Select doorMonOn From STRDevices Where strAddr1 = '2' And strAddr2 = '5'"));
                Click(st, "picDoorMonitorOn", "_Click");
                Click(st, "cmdShunt0");                               // 30 minutes
                // One minute either side covers the gap between the station's clock reading and
                // this one.
                Assert.InRange((Convert.ToDateTime(Scalar(shuntEnd)) - DateTime.Now).TotalMinutes, 29, 31);
                Assert.True(st.Get<Control>("picDoorMonitorShunt").Visible);
                // Clicking the shunt icon ends the shunt early: the end time is cleared and the
                // monitor shows on again.
                Click(st, "picDoorMonitorShunt", "_Click");
                Assert.Equal(DBNull.Value, Scalar(shuntEnd));
                Assert.True(st.Get<Control>("picDoorMonitorOn").Visible);
            }, true);
        }

        [Fact]
        public void HubErrorsAreShownAndTheDatabaseIsReconnected()
        {
            Run("Update Settings Set inovonicsPort = 6", (st, hub) =>
            {
                Func<int> level = () => (int)st.Call("CheckForErrors");
                // Each item is "message:level". For example, "DERR 2:1" sends DERR 2 and waits
                // until CheckForErrors returns 1. Each fault is followed by its clearing message,
                // so every pair starts again from level 0.
                foreach (string[] m in "TRAN False:2|TRAN True:0|DERR 2:1|DERR 0:0|INVR False:2|INVR True:0|IERR 1:1|IERR 0:0".Split('|').Select(m => m.Split(':')))
                {
                    hub.Send(m[0]);
                    st.Pump(() => level() == int.Parse(m[1]));
                }
                hub.Send("TRAN False");
                st.Pump(() => level() == 2);
                // The error icon lies 160 pixels left of the header's right edge.
                Click(st, "picWelcome", "_MouseDown", st.Get<Control>("picWelcome").Width - 160, 40);   // the error icon
                Assert.True(st.Get<Control>("pnlErrors").Visible);
                hub.Send("TRAN True");

                string port = GlobalClass.sqlPort;
                GlobalClass.sqlPort = "1";                            // the database goes away
                // A 100 ms interval makes the database check run within the pump, and losing the
                // database raises the level to 2.
                st.Get<System.Timers.Timer>("tmrDatabase").Interval = 100;
                st.Pump(() => !GlobalClass.dbConnected && level() == 2);
                GlobalClass.sqlPort = port;
                // Set again after the port is restored, so the reconnect is tried soon.
                st.Get<System.Timers.Timer>("tmrDatabase").Interval = 100;
                st.Pump(() => GlobalClass.dbConnected && level() == 0);
                // Restored to a minute so the form's later checks run at their usual pace.
                st.Get<System.Timers.Timer>("tmrDatabase").Interval = 60000;
                System.Threading.Thread.Sleep(500);                   // a test running on the pool re-enables it
            });
        }

        [Fact]
        public void SettingsAreReloadedOnUpdeAndAtMidnight()
        {
            Run("", (st, hub) =>
            {
                // Read afresh on every pump pass, so a reload is seen as soon as it happens.
                Func<string> name = () => st.Get<station::PelviRio.Settings>("settings").entryName;
                st.Exec("Update Entries Set entryName = 'Main Lobby'");
                hub.Send("UPDE");
                // Waiting for the worker to be idle keeps the UPDE reload from overlapping the
                // midnight check.
                st.Pump(() => name() == "Main Lobby" && !st.Get<System.ComponentModel.BackgroundWorker>("bgwLoadSettings").IsBusy);

                Timer midnight = st.Get<Timer>("tmrLoadSettings");
                Assert.True(midnight.Enabled);
                // The timer is due about 10 s after 23:59:59 today. Example: at 22:00:00 there are
                // 7199 s left, so an interval of 7209000 ms gives 7209 - 7199 = 10.
                Assert.InRange(midnight.Interval / 1000 - (DateTime.Today.AddSeconds(86399) - DateTime.Now).TotalSeconds, 9, 11);
                st.Exec("Update Entries Set entryName = 'North Lobby'");
                midnight.Interval = 100;                              // midnight comes
                // An interval above 1000 ms shows the tick re-armed the timer for the next
                // midnight instead of leaving it at 100.
                st.Pump(() => name() == "North Lobby" && midnight.Enabled && midnight.Interval > 1000);
            });
        }

        [Fact]
        public void CallForwardingIsTurnedOnForTheEntriesThatForwardHereAndACallHereIsForwarded()
        {
            // Forwarding dials the target entry's number, so it needs the modem (never dialled here).
            Run("Update Entries Set usingModem = 1, phoneDevice = '9', talkListen = 0, displayTabs = 0, maxCallLen = 60, twoLines = 0, " +
                "callForwardingEntryId = 3, callForwardingAllowed = 1, callForwardingOn = 1;" +
                "Insert Into Entries (entryId, entryName, callForwardingEntryId, callForwardingAllowed, callForwardingOn, entryPhoneNum) Values " +
                "(2, 'Garage', 1, 1, 0, ''), (3, 'Concierge', 0, 0, 0, '5551234')", (st, hub) =>
            {
                Control header = st.Get<Control>("picDirHeader");
                // The forwarding icon sits 30 pixels from the header's right edge, at y 70.
                MouseEventArgs icon = new MouseEventArgs(MouseButtons.Left, 1, header.Width - 30, 70, 0);   // the forwarding icon
                st.Call("picDirHeader_MouseUp", header, icon);
                // The first click turns on forwarding for entry 2, whose callForwardingEntryId is
                // this entry. The second click turns it off.
                Assert.Equal(true, Scalar("Select callForwardingOn From Entries Where entryId = 2"));
                st.Call("picDirHeader_MouseUp", header, icon);
                Assert.Equal(false, Scalar("Select callForwardingOn From Entries Where entryId = 2"));

                st.Call("ContactSelected", 1L, "R", false, false);
                // Entry 1 forwards to entry 3 with forwarding on, so the call is forwarded and
                // logged as such.
                Click(st, "cmdCall1");                                // entry 1 forwards to the Concierge
                Logged(st, "Forwarded Call");
            }, true);
        }
    }
}
