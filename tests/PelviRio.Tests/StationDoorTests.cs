/*
 * Drives a StationForm end to end against emulated hardware. Door links each serial port name COMn
 * in a fresh working folder to one end of a socat pty pair, with a python3 device script reading
 * the other end, and collects each script's stdout lines per port. It then seeds one entry, two
 * residents and their relays, codes and buttons into the database. Tests feed keys, mouse events
 * and clicks into protected WinForms handlers by reflection, and check the lines the scripts
 * print, form fields read by name and database row counts. Door must be disposed to stop every
 * process and restore the working folder.
 */
extern alias station;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;
using frmMain = station::PelviRio.frmMain;
using GlobalClass = station::QwikAccessEditor.GlobalClass;

namespace PelviRio.Tests
{
    /// <summary>
    /// A station (StationForm) whose serial ports are socat ptys named COMn in a working folder of its own,
    /// with the device stand-ins of stubs/devices on their other ends: relay boards on COM5 (spRelay) and
    /// COM6 (spRelay2), the modem on COM7, the DTMF decoder on COM8. Entry 1 uses all of them.
    /// </summary>
    public sealed class Door : IDisposable
    {
        public readonly StationForm St = new StationForm();
        /// <summary>
        /// Stdout lines of each device script, keyed by COM number; they are filled on thread-pool
        /// threads, so every reader locks the list.
        /// </summary>
        public readonly Dictionary<int, List<string>> Out = new Dictionary<int, List<string>>();
        /// <summary>
        /// Device script processes by COM number; Send writes to their redirected standard input.
        /// </summary>
        readonly Dictionary<int, Process> dev = new Dictionary<int, Process>();
        readonly List<Process> socats = new List<Process>();
        /// <summary>
        /// The working folder is process-wide, so the previous one is kept here and restored in
        /// Dispose.
        /// </summary>
        readonly string dir = Path.Combine(Path.GetTempPath(), "door" + Guid.NewGuid().ToString("N")), cwd = Environment.CurrentDirectory;

        /// <summary>
        /// A constructor that throws leaves nothing for a using block to dispose, so a failure
        /// partway through Setup disposes whatever was already started before rethrowing.
        /// </summary>
        public Door()
        {
            try { Setup(); }
            catch { Dispose(); throw; }
        }

        void Setup()
        {
            Directory.CreateDirectory(dir);
            Environment.CurrentDirectory = dir;   // Mono opens "COMn" in the working folder
            // Maps each port number to its device script. These numbers match serialCommPort 5,
            // serialCommPort2 6, phoneDevice '7' and dtmfCommPort 8 in the seeded entry row.
            var stands = new Dictionary<int, string> { { 5, "relay_board.py" }, { 6, "relay_board.py" }, { 7, "modem.py" }, { 8, "dtmf_decoder.py" } };
            foreach (var s in stands)
            {
                // socat joins two ptys, linking COMn for the station and COMn.dev for the script;
                // both are raw and without echo, so bytes pass through unchanged.
                socats.Add(Process.Start(new ProcessStartInfo("socat", "pty,link=COM" + s.Key + ",raw,echo=0 pty,link=COM" + s.Key + ".dev,raw,echo=0") { UseShellExecute = false }));
                // Waits up to 5 s (50 × 100 ms) for the script-side link to appear; if it never
                // does, setup simply goes on.
                for (int i = 0; i < 50 && !File.Exists(dir + "/COM" + s.Key + ".dev"); i++) Thread.Sleep(100);
                List<string> lines = Out[s.Key] = new List<string>();
                // With -u, python's stdout is unbuffered, so each printed line reaches Out as soon
                // as it is written.
                Process p = dev[s.Key] = Process.Start(new ProcessStartInfo("python3", "-u \"" + Path.Combine(SqlServerProcess.Root, "stubs", "devices", s.Value) + "\" COM" + s.Key + ".dev")
                    { UseShellExecute = false, RedirectStandardInput = true, RedirectStandardOutput = true });
                // A null Data marks the end of the stream and is skipped.
                p.OutputDataReceived += (o, e) => { if (e.Data != null) lock (lines) lines.Add(e.Data); };
                p.BeginOutputReadLine();
            }
            // Inserts entry 1 with its values in column order, and two residents (ids 1 and 2)
            // with three call buttons each. It also adds DTMF code 9 for relay 7, tenant code 4321
            // for resident 1, a switch labelled Gate on relay 8 and a welcome button on relay 5;
            // the tests below rely on these rows.
            St.Seed("Insert Into Entries (entryId, entryName, language, welcomeTime, usingModem, phoneDevice, talkListen, displayTabs, maxCallLen, twoLines, displayStaff, " +
                "usingSerialCommPort, serialCommPort, serialCommPort2, tenantAccess, taRelayBoard, taRelay, taRelayLength, usingCommonWires, switchConsole, dtmfCommPort, usingSTR, camera, " +
                "keyboardType, hideKeyboard, mesLine1, mesLine2, mesLine3, minimize, voice, sortBySuite, displayNotes, displayPhoto, firstNameSearch, canEditMailRoom, displayPackageIcon, " +
                "messaging, dName, dSuite, dFloor, dBuilding, slideShow, slideChange, hideSlideText, holidayThemed, hideHolidayText, dButton1, dButton2, dButton3, callBoxTime, usingWelcomeButton) " +
                "Values (1, 'Lobby', 'English', 60, 1, '7', 0, 0, 20, 0, 0, 1, 5, 6, 1, 1, 2, 1, 1, 1, 8, 0, 0, 'Q', 0, '', '', '', 1, 0, 0, 1, 1, 0, 0, 0, 0, 1, 1, 0, 0, 0, 5, 0, 0, 0, 1, 1, 1, 30, 1);" +
                "Insert Into Names (firstName, lastName, company, suite, floor, resType, priority, hide, sortField, inZone, hideBut1, hideBut2, hideBut3, button1Type, relay1Board, relay1, relay1Length, common1Wire, " +
                "button2Type, phone2, button3Type, relay3Board, relay3, relay3Length, common3Wire) Values " +
                "('Ann', 'Baker', '', '101', '1', 'R', 0, 0, 'Baker', ',1,', 0, 0, 0, 'R', '1', '3', 1, '', 'P', '5551234', 'R', '1', '4', 1, 'A')," +
                "('Carl', 'Dunn', '', '102', '1', 'R', 0, 0, 'Dunn', ',1,', 0, 0, 0, 'N', '1', '6', 0, '', 'R', '', 'R', '1', '5', 1, '2');" +
                "Insert Into DTMF (entryId, code, relayBoard, relay, relayLength) Values (1, '9', '1', '7', 1);" +
                "Insert Into TenantAccess (resId, code, descr, codeDates, codeDays, codeTimes) Values (1, '4321', 'Front door', 0, 0, 0);" +
                "Insert Into Switches (entryId, descr, relay, relayBoard, relayLength) Values (1, 'Gate', '8', '1', 0);" +
                "Insert Into WelcomeButton (entryId, relay, relayBoard, relayLength, buttonLabel) Values (1, '5', '1', 1, 'Deliveries')");
        }

        /// <summary>
        /// Reads a field or control of the form by name through St.Get.
        /// </summary>
        public T Get<T>(string field) => St.Get<T>(field);

        /// <summary>Keys typed on the station's keyboard (its OnKeyDown): letters, digits, "\r" for Return.</summary>
        public void Type(string keys)
        {
            // OnKeyDown is protected, so it is reached by reflection. Each char is cast straight
            // to Keys, which matches for upper-case letters, digits and Esc (for example 'D'
            // becomes Keys.D). Lower-case letters land on other keys.
            MethodInfo down = typeof(Form).GetMethod("OnKeyDown", BindingFlags.NonPublic | BindingFlags.Instance);
            foreach (char c in keys) down.Invoke(St.Form, new object[] { new KeyEventArgs(c == '\r' ? Keys.Return : (Keys)c) });
        }

        /// <summary>A touch on a control of the form at x, y (evt MouseDown or MouseUp), through its Designer's handlers.</summary>
        public void Touch(string control, string evt, int x, int y) => Touch(Get<Control>(control), evt, x, y);
        /// <summary>
        /// Looks up On{evt}(MouseEventArgs) on Control, so evt must name a mouse event such as
        /// MouseDown or MouseUp; a single left-button press is sent at x, y.
        /// </summary>
        public void Touch(Control c, string evt, int x, int y) =>
            typeof(Control).GetMethod("On" + evt, BindingFlags.NonPublic | BindingFlags.Instance, null, new[] { typeof(MouseEventArgs) }, null).Invoke(c, new object[] { new MouseEventArgs(MouseButtons.Left, 1, x, y, 0) });

        /// <summary>A touch on the directory's row (60 px each).</summary>
        public void Tap(int row)
        {
            // Rows are hit at their vertical middle: row 0 at y 30, row 1 at y 90.
            Touch("picDirectory", "MouseDown", 50, 30 + 60 * row);
            Touch("picDirectory", "MouseUp", 50, 30 + 60 * row);
        }

        /// <summary>A click on a control of the form, through the handlers its Designer attached.</summary>
        public void Click(string control) => Click(Get<Control>(control));
        /// <summary>
        /// Calling OnClick raises the Click handlers directly, without checking whether the control
        /// is visible or enabled.
        /// </summary>
        public void Click(Control c) => typeof(Control).GetMethod("OnClick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(c, new object[] { EventArgs.Empty });

        /// <summary>Return on the welcome screen, then a touch on the directory's row.</summary>
        public void Pick(int row)
        {
            Type("\r");
            Tap(row);
        }

        public void Wait(int ms)
        {
            // Sleeps in 10 ms steps while DoEvents keeps the form's message queue running, so its
            // timers and queued invokes still fire during the wait.
            for (Stopwatch sw = Stopwatch.StartNew(); sw.ElapsedMilliseconds < ms; Thread.Sleep(10)) Application.DoEvents();
        }

        /// <summary>
        /// where is pasted after From, so it names a table and may carry a Where clause; Count(*)
        /// comes back as int.
        /// </summary>
        public int Count(string where) => (int)Scalar("Select Count(*) From " + where);

        /// <summary>Pumps the station until the stand-in on COMn has printed a line containing text.</summary>
        public void Saw(int com, string text, int ms = 15000)
        {
            List<string> lines = Out[com];
            // Reads the list under the same lock that the output handler takes.
            Func<bool> seen = () => { lock (lines) return lines.Any(l => l.Contains(text)); };
            // Stops as soon as a line matches or ms elapses; on failure the assert message lists
            // every line seen on that port.
            for (Stopwatch sw = Stopwatch.StartNew(); !seen() && sw.ElapsedMilliseconds < ms; Thread.Sleep(10)) Application.DoEvents();
            lock (lines) Assert.True(seen(), "COM" + com + ": " + string.Join(" | ", lines));
        }

        /// <summary>
        /// Sends a command line to a device script, for example "tones 9" to the DTMF decoder or
        /// "line nocarrier" to the modem.
        /// </summary>
        public void Send(int com, string command) => dev[com].StandardInput.WriteLine(command);

        public object Scalar(string sql, object p = null)
        {
            // Opens a new connection per call, as sa, to database PelviRio on the SQL Server port
            // and password the station uses.
            using (SqlConnection cn = new SqlConnection("Data Source=127.0.0.1," + St.Sql.Port + ";User ID=sa;Password=" + St.Sql.Password + ";Initial Catalog=PelviRio"))
            using (SqlCommand cmd = new SqlCommand(sql, cn))
            {
                // Only a single parameter named @p is supported, and it is bound only when p is
                // not null.
                if (p != null) cmd.Parameters.AddWithValue("@p", p);
                cn.Open();
                return cmd.ExecuteScalar();
            }
        }

        public void Dispose()
        {
            try { St.Dispose(); }
            finally
            {
                // This runs even if St.Dispose throws. An InvalidOperationException from Kill,
                // such as for a process that has already exited, is ignored so that the remaining
                // processes are still stopped and disposed.
                foreach (Process p in dev.Values.Concat(socats)) { try { p.Kill(); p.WaitForExit(5000); } catch (InvalidOperationException) { } p.Dispose(); }
                // The working folder is restored before the delete, so the temporary folder is no
                // longer current.
                Environment.CurrentDirectory = cwd;
                // A folder that cannot be deleted is left behind instead of failing the test.
                try { Directory.Delete(dir, true); } catch (IOException) { }
            }
        }
    }

    public class StationDoorTests
    {
        /// <summary>
        /// The optional SQL runs after seeding but before St.Start, so the station reads the
        /// changed rows at startup; on failure the Door is disposed before rethrowing.
        /// </summary>
        static Door Start(string sql = null)
        {
            Door d = new Door();
            try { if (sql != null) d.St.Exec(sql); d.St.Start(); return d; }
            catch { d.Dispose(); throw; }
        }

        [Fact]
        public void TypedLettersNarrowTheDirectoryToTheMatchingName()
        {
            using (Door d = Start())
            {
                // Return leaves the welcome screen; D and U then narrow the directory to the
                // single resident matching those letters.
                d.Type("\rDU");
                d.St.Pump(() => d.Get<Control>("pnlDirectory").Visible && d.Get<System.Collections.IList>("names").Count == 1);
                Assert.Equal("Dunn, Carl", d.Get<System.Collections.IList>("names").Cast<station::PelviRio.Resident>().Single().name);
            }
        }

        [Fact]
        public void RelayCallButtonSendsTheRelayPacketAndTheRelayDropsAfterItsLength()
        {
            using (Door d = Start())
            {
                d.Pick(0);   // Baker, Ann
                d.Click("cmdCall1");
                // Button 1 of resident 1 is relay type, on board '1' with relay 3 and length 1.
                // The relay board script on COM5 reports it as board 0, with the packet bytes it
                // received, and then reports the drop to no relays.
                d.Saw(5, "set board 0 relays on: 3  [255 2 16 4 0 0 0 233]");
                d.Saw(5, "set board 0 relays on: none");
                Assert.Equal(1, d.Scalar("Select Count(*) From Logs Where action = 'Relay Call' And residentId = 1"));
            }
        }

        [Fact]
        public void DtmfCodeFromTheCalledResidentReleasesTheDoorAndEndsTheCall()
        {
            using (Door d = Start())
            {
                d.Pick(0);
                d.Click("cmdCall2");        // P 5551234
                // The modem script echoes what the station writes to it; here that is the dial of
                // button 2's number.
                d.Saw(7, "<- station: ATDT5551234");
                d.Saw(5, "relays on: 1,2 ");   // talk/listen relays take the line
                // The DTMF decoder script is told to report tone 9, which is the seeded DTMF code
                // for relay 7.
                d.Send(8, "tones 9");
                d.Saw(5, "relays on: 1,2,7 ");
                d.Saw(5, "relays on: 7 ");     // the call ends, the door relay stays for its length
                d.St.Pump(() => (int)d.Scalar("Select Count(*) From Logs Where action = 'DTMF Relay Call' And data = 'Tone 9'") == 1);
            }
        }

        [Fact]
        public void TenantCodeOnTheKeypadReleasesTheDoorAndIsLogged()
        {
            using (Door d = Start())
            {
                d.Pick(0);
                // The tenant access label shows because seeded code 4321 for resident 1 has no
                // date, day or time limits.
                Assert.True(d.Get<Control>("lblTenantAccess").Visible);
                d.Click("lblTenantAccess");
                d.Type("4321");
                // Relay 2 is the entry's taRelay on taRelayBoard 1.
                d.Saw(5, "set board 0 relays on: 2 ");
                d.St.Pump(() => (int)d.Scalar("Select Count(*) From Logs Where action = 'Tenant Access' And data = 'Front door' And residentId = 1") == 1);
            }
        }

        [Fact]
        public void TenantCodeOutsideItsDatesIsNotOfferedOnItsAllowedWeekdays()
        {
            // Every weekday is allowed, but codeDates limits the code to a fixed range that the
            // test expects today to fall outside. The code must therefore stay hidden while the
            // call panel still opens.
            using (Door d = Start("Update TenantAccess Set codeDates = 1, codeStartDate = '2020-01-01', codeEndDate = '2020-01-31', " +
                "codeDays = 1, codeMon = 1, codeTue = 1, codeWed = 1, codeThr = 1, codeFri = 1, codeSat = 1, codeSun = 1"))
            {
                d.Pick(0);
                Assert.True(d.Get<Control>("pnlCall").Visible);
                Assert.False(d.Get<Control>("lblTenantAccess").Visible);
            }
        }

        [Fact]
        public void EachCallButtonFollowsItsOwnDisplaySetting()
        {
            // Only dButton2 is cleared, so only the middle call button hides.
            using (Door d = Start("Update Entries Set dButton2 = 0"))
            {
                d.Pick(0);
                Assert.Equal(new[] { true, false, true }, new[] { "cmdCall1", "cmdCall2", "cmdCall3" }.Select(b => d.Get<Control>(b).Visible));
            }
        }

        [Fact]
        public void CommonWireLetterSwitchesItsRelayOnBoardOneAndPortTwoGoesToTheSecondPort()
        {
            using (Door d = Start())
            {
                d.Pick(0);
                d.Click("cmdCall3");        // R 1,4,1,A
                // Common wire 'A' switches relay 1 together with relay 4, in the same packet on
                // the first port.
                d.Saw(5, "set board 0 relays on: 1,4 ");
                d.Click("cmdStatusCancel");
                d.Pick(1);
                d.Click("cmdCall3");        // R 1,5,1,2
                // Common wire '2' sends resident 2's relay 5 to the second relay port, COM6.
                d.Saw(6, "set board 0 relays on: 5 ");
            }
        }

        [Fact]
        public void PhoneCallWaitsItsTurnInTheCallQueueThenHangsUpAtTheMaximumCallLength()
        {
            using (Door d = Start("Update Settings Set sharePhone = 1; Update Entries Set maxCallLen = 2; Insert Into CallQueue (entryId, line) Values (2, 1)"))
            {
                d.Pick(0);
                bool early = true;
                new Thread(() =>   // the station waits in its queue on the form's thread: entry 2 hangs up from here
                {
                    for (int i = 0; i < 300 && d.Count("CallQueue Where entryId = 1 And line = 1") == 0; i++) Thread.Sleep(100);
                    Thread.Sleep(2000);
                    lock (d.Out[7]) early = d.Out[7].Any(l => l.Contains("ATDT"));
                    // Removing entry 2's row frees the line for entry 1.
                    d.St.Exec("Delete From CallQueue Where entryId = 2");
                }) { IsBackground = true }.Start();
                d.Click("cmdCall2");
                d.Saw(7, "<- station: ATDT5551234");
                d.Saw(5, "relays on: 1,2 ");
                d.Saw(5, "set board 0 relays on: none");   // 3 s + 2 ticks of 1 s
                Assert.False(early);
                // Once the call ends, the station has removed its own queue row as well.
                Assert.Equal(0, d.Count("CallQueue"));
            }
        }

        [Fact]
        public void NoDialToneAndNoCarrierFromTheModemAreShownAndLogged()
        {
            using (Door d = Start())
            {
                // The modem script is set to report no dial tone, so the next call should log No
                // Dialtone.
                d.Send(7, "line nodialtone");
                d.Pick(0);
                d.Click("cmdCall2");
                d.St.Pump(() => d.Count("Logs Where action = 'No Dialtone'") == 1);
                // Cancel closes the failed call first; the second call then meets the modem's
                // no-carrier reply.
                d.Click("cmdStatusCancel");
                d.Send(7, "line nocarrier");
                d.Pick(0);
                d.Click("cmdCall2");
                d.St.Pump(() => d.Count("Logs Where action = 'No Carrier'") == 1);
                Assert.Equal("No Carrier Error from Modem!", d.Get<Control>("lblStatus").Text);
            }
        }

        [Fact]
        public void VikingBoxIsPulsedOnWhenTheCallConnectsAndOffByTheDoorCode()
        {
            // With talkListen 4, relay 1 is pulsed when the call connects, and the door code then
            // switches relay 2 together with door relay 7.
            using (Door d = Start("Update Entries Set talkListen = 4"))
            {
                d.Pick(0);
                d.Click("cmdCall2");
                d.Saw(5, "relays on: 1 ");
                d.Saw(5, "set board 0 relays on: none");  // half a second
                d.Send(8, "tones 9");
                d.Saw(5, "relays on: 2,7 ");
            }
        }

        [Fact]
        public void NpsCallClosesTheResidentAndTalkRelaysInOnePacketAndCancelOpensThem()
        {
            using (Door d = Start())
            {
                // Resident 2's button 1 is NPS type with relay 6 on board 1, so a single packet
                // closes relays 1, 2, 3, 4 and 6.
                d.Pick(1);
                d.Click("cmdCall1");        // N 1,6
                d.Saw(5, "relays on: 1,2,3,4,6 ");
                d.Click("cmdStatusCancel");
                d.Saw(5, "set board 0 relays on: none");
                Assert.Equal(1, d.Count("Logs Where action = 'NPS Call' And residentId = 2"));
            }
        }

        [Fact]
        public void DeliveryButtonOnTheWelcomeScreenSwitchesItsRelay()
        {
            using (Door d = Start())
            {
                Control w = d.Get<Control>("picWelcome");
                // This point near the bottom-right corner of the welcome picture is where the test
                // expects the Deliveries button, which is seeded on relay 5.
                d.Touch(w, "MouseDown", w.Width - 124, w.Height - 125);
                d.Saw(5, "relays on: 5 ");
                d.Saw(5, "set board 0 relays on: none");
            }
        }

        [Fact]
        public void SwitchConsoleTogglesItsRelayAndLed()
        {
            using (Door d = Start())
            {
                d.Type("\r");
                Control h = d.Get<Control>("picDirHeader");
                // A touch 20 px from the header's right edge and 45 px down opens the switch
                // console, which is enabled for the entry.
                d.Touch(h, "MouseUp", h.Width - 20, 45);
                Assert.True(d.Get<Control>("pnlSwitches").Visible);
                // The switch panel holds one control per Switches row; Gate is the seeded switch
                // on relay 8.
                Control gate = d.Get<Control>("pnlSwitches").Controls.Cast<Control>().Single(c => c.Text == "Gate");
                d.Click(gate);
                d.Saw(5, "relays on: 8 ");
                Assert.True(d.Get<bool>("switchConsoleLedOn"));
                d.Click(gate);
                d.Saw(5, "set board 0 relays on: none");
                Assert.False(d.Get<bool>("switchConsoleLedOn"));
            }
        }

        [Fact]
        public void WelcomeScreenShowsTheLocationRunsItsClockAndSlidesAndComesBackWhenIdle()
        {
            // slideChange 2 gives a 2000 ms slide interval, and welcomeTime 1 brings the welcome
            // screen back after a short idle time.
            using (Door d = Start("Update Settings Set name = 'Harbour View'; Update Entries Set slideShow = 1, slideChange = 2, welcomeTime = 1"))
            {
                Assert.Equal("Harbour View", d.Get<string>("locationName"));
                System.Windows.Forms.Timer slide = d.Get<System.Windows.Forms.Timer>("tmrSlide"), clock = d.Get<System.Windows.Forms.Timer>("tmrClock");
                Assert.True(slide.Enabled && slide.Interval == 2000);
                d.St.Pump(() => clock.Enabled && clock.Interval <= 60000);   // set when the clock is drawn
                d.Type("\r");
                Assert.True(d.Get<Control>("pnlDirectory").Visible);
                d.St.Pump(() => d.Get<Control>("picWelcome").Visible, 5000);
            }
        }

        [Fact]
        public void LanguageButtonOnTheWelcomeScreenPutsTheStationInThatLanguage()
        {
            using (Door d = Start("Insert Into Languages (entryId, language) Values (1, 'English'), (1, 'Spanish')"))
            {
                Control w = d.Get<Control>("picWelcome");
                // With two languages for entry 1, one button is drawn; its distance from the right
                // edge is 100 px on pictures narrower than 800 px and 124 px otherwise.
                d.Touch(w, "MouseDown", w.Width - (w.Width < 800 ? 100 : 124), w.Height / 2 - 20);   // the one button: Spanish
                station::PelviRio.Language lang = d.Get<station::PelviRio.Language>("language");
                Assert.Equal("Spanish", lang.currentLang);
                d.Pick(0);
                Assert.Equal("Cerrar", d.Get<Control>("cmdCancelCall").Text);
            }
        }

        [Fact]
        public void ContactCardOpensTheResidentsPhotoAndNotes()
        {
            using (Door d = new Door())
            {
                // The Door is created without St.Start, so the notes and the image from
                // TestImages.Jpeg are stored on resident 1 before the station loads them.
                d.Scalar("Update Names Set notes1 = 'Ring twice', photo = @p Where id = 1", TestImages.Jpeg(8, 6));
                d.St.Start();
                d.Pick(0);
                Assert.True(d.Get<Control>("pnlCall").Visible);
                Assert.Equal("Baker, Ann", d.Get<Control>("lblCallName").Text);
                d.St.Pump(() => d.Get<Control>("picPhotoId").Visible);   // once the photo is loaded
                d.Click("picPhotoId");
                Assert.True(d.Get<Control>("pnlContactPhotoTbl").Visible);
                Assert.IsType<PictureBox>(d.Get<Control>("tblContactPhoto").Controls[0]);
                d.Click("picNotes");
                Assert.True(d.Get<Control>("pnlNotes").Visible);
                Assert.Equal("Ring twice", d.Get<Control>("txtNotes1").Text);
            }
        }

        [Fact]
        public void DoorEventsAreLoggedWithTheVisitorPhotoFromTheEntryCamera()
        {
            // Finds a free loopback port for the camera script, the same way SqlServerProcess
            // finds its port.
            System.Net.Sockets.TcpListener free = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
            free.Start();
            int port = ((System.Net.IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();
            using (Process cam = Process.Start(new ProcessStartInfo("python3", "\"" + Path.Combine(SqlServerProcess.Root, "stubs", "devices", "camera.py") + "\" " + port) { UseShellExecute = false }))
            using (Door d = new Door())
            {
                try
                {
                    // The entry camera is pointed at the script's still.jpg, and the test expects
                    // that image in the photo column of the call's log row.
                    d.St.Exec("Update Entries Set camera = 1, ipCamURL = 'http://127.0.0.1:" + port + "/still.jpg'");
                    d.St.Start();
                    d.Pick(0);
                    d.Click("cmdCall1");
                    d.St.Pump(() => d.Count("Logs Where action = 'Relay Call' And photo Is Not Null") == 1);
                    Assert.Equal(0xFF, ((byte[])d.Scalar("Select photo From Logs Where action = 'Relay Call'"))[0]);   // a JPEG
                }
                finally { cam.Kill(); }
            }
        }

        [Fact]
        public void AdminKeywordsOpenTheZoneDialogCleanTheScreenAndExit()
        {
            using (Door d = Start())
            {
                List<string> dialogs = new List<string>();
                // Each form handed to St.Dialog is recorded by its type name, closed at once and
                // answered with true.
                d.St.Dialog = f => { dialogs.Add(f.GetType().Name); f.Close(); return true; };
                // Each keyword is typed in upper case from the welcome screen and confirmed with
                // Return.
                d.Type("\rZONE\r");
                d.St.Pump(() => dialogs.Contains("frmLoginZone"));
                d.Type("\rCLEAN\r");
                Assert.True(d.Get<bool>("clean"));
                System.Timers.Timer clean = d.Get<System.Timers.Timer>("tmrClean");
                Assert.True(clean.Enabled);
                // Shortening the clean timer's interval lets clean end after about 100 ms instead
                // of its full period.
                clean.Interval = 100;
                d.St.Pump(() => !d.Get<bool>("clean"));   // TimerCleanScreen ends it
                d.Type("\rEXIT\r");
                // EXIT is expected to hide the form.
                d.St.Pump(() => !d.St.Form.Visible);
            }
        }

        [Fact]
        public void SecurityCodeLocksTheDirectoryAndAWrongCodeIsLogged()
        {
            using (Door d = Start("Update Entries Set lockDirectory = 1; Insert Into TenantAccess (resId, code, numericalCode, accessType1, codeDates, codeDays, codeTimes) Values (2, '2580', '2580', 1, 0, 0, 0)"))
            {
                // Touches each digit button cmdSecCode<digit> with MouseUp, then clicks OK.
                Action<string> code = c => { foreach (char k in c) d.Touch("cmdSecCode" + k, "MouseUp", 5, 5); d.Click("cmdSecCodeOK"); };
                d.Type("\r");
                Control h = d.Get<Control>("picDirHeader");
                d.Touch(h, "MouseUp", h.Width - 62, 45);      // the lock, left of the switches
                Assert.True(d.Get<Control>("pnlSecCode").Visible);
                code("2580");
                Assert.True(d.Get<bool>("directoryLocked"));
                d.Type("\u001b\r");                      // Esc: welcome screen; Return asks for the code
                Assert.Equal("5b", d.Get<Control>("pnlSecCode").Tag);
                code("1111");
                // A wrong code shows a message, logs a row and keeps the directory closed.
                d.St.Pump(() => d.St.Messages.Contains("Invalid Security Code") && d.Count("Logs Where action = 'Invalid Security Code'") == 1);
                Assert.False(d.Get<Control>("pnlDirectory").Visible);
                d.Type("\r");
                code("2580");
                Assert.False(d.Get<bool>("directoryLocked"));
                Assert.True(d.Get<Control>("pnlDirectory").Visible);
            }
        }

        [Fact]
        public void DemoModeWithoutTheDongleCountsItsStarts()
        {
            using (Door d = new Door())
            {
                station::PelviRio.WinRegistry.SetRegistryKey("Aed Register", "484853", @"Software\Microsoft\Windows\CurrentVersion\App Management", null);  // 5 starts
                d.St.Start();
                // Without the dongle the station runs in demo mode; the stored registry value and
                // the remaining-starts message must both reflect one more start, and the dongle
                // timer must run.
                Assert.True(d.Get<bool>("inDemoMode"));
                Assert.Equal("484854", station::PelviRio.WinRegistry.GetRegistryKey("Aed Register", @"Software\Microsoft\Windows\CurrentVersion\App Management", null));
                Assert.Contains(d.St.Messages, m => m.Contains("You have 194 start(s) remaining"));
                Assert.True(d.Get<System.Windows.Forms.Timer>("tmrDongle").Enabled);
            }
        }

        [Fact]
        public void AgreementShowsAtFirstStartUntilItIsAccepted()
        {
            using (StationForm st = new StationForm())
            {
                // CheckForAgreement is private and static on PelviRio.Program; the test expects
                // true when the agreement is declined and false when startup may go on.
                MethodInfo check = typeof(frmMain).Assembly.GetType("PelviRio.Program").GetMethod("CheckForAgreement", BindingFlags.NonPublic | BindingFlags.Static);
                station::PelviRio.WinRegistry.SetRegistryKey("showAgreement", "True");
                string pick = "I Disagree";
                int shown = 0;
                // The agreement dialog is modal, so a WinForms timer on this thread finds it while
                // its loop runs and clicks the button whose text equals pick.
                System.Windows.Forms.Timer agree = new System.Windows.Forms.Timer { Interval = 100 };
                agree.Tick += delegate
                {
                    Form f = Application.OpenForms.Cast<Form>().FirstOrDefault(x => x.GetType().Name == "frmAgreement");
                    if (f != null) { shown++; ((Button)f.Controls.Cast<Control>().Single(c => c.Text == pick)).PerformClick(); }
                };
                agree.Start();
                Assert.True((bool)check.Invoke(null, null));      // declined: the station does not start
                pick = "I Agree";
                Assert.False((bool)check.Invoke(null, null));
                Assert.False((bool)check.Invoke(null, null));     // accepted: not shown again
                agree.Dispose();
                // The first two calls show the dialog, but after acceptance the third call does
                // not, so shown ends at 2.
                Assert.Equal(2, shown);
                Assert.Equal("True", station::PelviRio.WinRegistry.GetRegistryKey("agreementAccept"));
            }
        }
    }
}
