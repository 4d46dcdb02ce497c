extern alias hub;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Xunit;
using ValbeVio = hub::ValbeVio.ValbeVio;
using HubSerialPort = hub::ValbeVio.SerialPort;
using HandleClient = hub::ValbeVio.HandleClient;
using GlobalClass = hub::ValbeVio.GlobalClass;
using DBUpgrade = hub::ValbeVio.DBUpgrade;
using SQLSelect = hub::ValbeVio.SQLSelect;
using WinRegistry = hub::ValbeVio.WinRegistry;

namespace PelviRio.Tests
{
    // The hub's jobs on one service object built as Program.Main builds it, with the SQL Server stand-in.
    // Where the hub would read a COM port number or the mail settings from the database, the test opens
    // the service's own port on a pty (socat; Mono needs stubs/serial/ptyshim.so in LD_PRELOAD) or calls
    // the private method the settings feed, by reflection.
    [Collection("hub")]
    public class HubJobTests : IClassFixture<HubJobTests.Hub>, IClassFixture<SqlStandIn>, IDisposable
    {
        public class Hub
        {
            public readonly ValbeVio Service = new ValbeVio();

            // Its 1 s start-up timer is stopped: the tests open the ports, and each test sets up its own rows.
            public Hub() { ((System.Timers.Timer)typeof(ValbeVio).GetField("tmrDatabase", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null)).Enabled = false; }
        }

        private readonly ValbeVio service;
        private readonly List<Action> undo = new List<Action>();
        // The schema upgrade the service runs at start (once per database: the steps keep registry flags).
        public HubJobTests(Hub hub)
        {
            service = hub.Service;
            DBUpgrade.CheckForLanguagesTable();
            DBUpgrade.CheckForV250FieldAdditions();
            DBUpgrade.CheckForV300FieldAdditions();
            DBUpgrade.CheckForV400FieldAdditions();
            DBUpgrade.CheckForV500FieldAdditions();
        }
        public void Dispose() { undo.ForEach(a => a()); }

        private object Call(string method, params object[] args)
        {
            return typeof(ValbeVio).GetMethods(BindingFlags.Instance | BindingFlags.NonPublic).Single(m => m.Name == method && m.GetParameters().Length == args.Length).Invoke(service, args);
        }

        // The device end of a pty pair whose other end the hub's serial port (field) has opened.
        private System.IO.Ports.SerialPort Device(string field)
        {
            string dir = Path.Combine(Path.GetTempPath(), "hubjob" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            Process socat = Process.Start(new ProcessStartInfo("socat", "pty,link=" + dir + "/COM1,raw,echo=0 pty,link=" + dir + "/dev,raw,echo=0") { UseShellExecute = false });
            HubSerialPort port = (HubSerialPort)typeof(ValbeVio).GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(service);
            System.IO.Ports.SerialPort dev = new System.IO.Ports.SerialPort(dir + "/dev") { ReadTimeout = 5000 };
            undo.Add(() => { dev.Close(); port.Close(); socat.Kill(); socat.WaitForExit(); Directory.Delete(dir, true); });
            for (int i = 0; i < 50 && !File.Exists(dir + "/dev"); i++) Thread.Sleep(100);
            port.PortName = dir + "/COM1";
            try { port.Open(); }
            catch (IOException e) { throw new IOException(e.Message + " - Mono needs LD_PRELOAD=stubs/serial/ptyshim.so (README)", e); }
            dev.Open();
            return dev;
        }

        private static byte[] Read(System.IO.Ports.SerialPort dev, int count)
        {
            byte[] b = new byte[count];
            for (int n = 0; n < count; ) n += dev.Read(b, n, count - n);
            return b;
        }

        [Fact]
        public void StrTranslatorPingBringsTheLinkUpAndACallRequestGetsAFramedOk()
        {
            // (A handshake would start the hub's ping cycle, which retries the database while the tests run.)
            System.IO.Ports.SerialPort dev = Device("spSTR");
            dev.Write(new byte[] { 1, 40 }, 0, 2); // ping, cut in two
            Thread.Sleep(200);
            dev.Write(new byte[] { 215, 4, 48, 1, 2, 1, 203 }, 0, 7); // its checksum; call request 48 from 1,2
            Assert.Equal(new byte[] { 1, 16, 239 }, Read(dev, 3)); // OK
            Assert.True(service.strTranConnected);
        }

        [Fact]
        public void PageGoesOutFramedWithItsChecksum()
        {
            System.IO.Ports.SerialPort dev = Device("spPager");
            service.SendPage("1234", "Door open");
            // (31 + sum of "1234A14Door open") % 4096 = 0x4F5, sent as '4' '?' '5'
            Assert.Equal("\u00021234A14\rDoor open\r\u00034?5\r\u001bPG1\r", Encoding.ASCII.GetString(Read(dev, 29)));
        }

        [Fact]
        public void EditorLogsInWithTheSqlPasswordAndAWrongOneIsRefused()
        {
            NetworkStream s = Client(new Hashtable(), 1);
            Send(s, "EDIT:AEStrPASS " + GlobalClass.sqlPwd + ":AEStr");
            Assert.Equal(new[] { "CONN PelviRio Hub v1.0.0" + Environment.NewLine, "EDIT", "PASS true" }, Messages(s, ":AEStr", 3));
            Send(s, "PASS " + GlobalClass.sqlPwd + "x:AEStr");
            Assert.Equal(new[] { "PASS false" }, Messages(s, ":AEStr", 1));
            Assert.Equal(0, s.Read(new byte[1], 0, 1)); // and the hub hangs up

            // With no password set at the hub, an empty one is refused as well.
            object password = WinRegistry.GetRegistryKey("sqlPWDq");
            WinRegistry.SetRegistryKey("sqlPWDq", "");
            undo.Add(() => WinRegistry.SetRegistryKey("sqlPWDq", password));
            s = Client(new Hashtable(), 2);
            Send(s, "EDIT:AEStrPASS:AEStr");
            Assert.Equal(new[] { "CONN PelviRio Hub v1.0.0" + Environment.NewLine, "EDIT", "PASS false" }, Messages(s, ":AEStr", 3));
        }

        [Fact]
        public void InovonicsInput2AndTamperQueueWithTheirOwnStateAndReplayWhenTheStationLogsIn()
        {
            Assert.True(GlobalClass.SQLExecute("Insert Into Entries (entryId, entryName) Values (1, 'Lobby');" +
                "Insert Into InovonicsDeviceTypes (disable, contactType, displayAtEntries, delaySeconds) Values ('False', 'M', '1', 0);" +
                "Insert Into InovonicsDevices (id, deviceTypeID) Values (1193046, 1)"));
            System.IO.Ports.SerialPort dev = Device("spInovonics");
            byte[] frame = { 0x72, 16, 0, 0x12, 0x34, 0x56, 0, 0, 0, 0, 0, 0, 0, 0, 2, 32, 0 }; // device 0x123456: input 2 and tamper set
            dev.Write(frame, 0, frame.Length);
            for (int i = 0; i < 100 && Pending() < 2; i++) Thread.Sleep(100); // no station logged in: both calls wait
            NetworkStream s = Client(ValbeVio.clientsList, 9001);
            Send(s, "ENTR 1:AEStrPASS " + GlobalClass.sqlPwd + ":AEStr");
            string[] m = Messages(s, "IN2P ", 2);
            Assert.Contains(m, x => x.StartsWith("IN2P ") && x.Contains("\01193046\02\0True\0"));
            Assert.Contains(m, x => x.StartsWith("IN2P ") && x.Contains("\01193046\0T\0True\0"));
            for (int i = 0; i < 100 && Pending() > 0; i++) Thread.Sleep(100); // each row goes after its call is sent
            Assert.Equal(0, Pending());
        }

        private static int Pending()
        {
            return (int)Scalar("Select Count(*) From InovonicsPendingCalls");
        }

        // The first column of the first row (null: no row).
        private static object Scalar(string sql)
        {
            SQLSelect q = new SQLSelect(sql);
            object v = q.rdr.Read() ? q.rdr[0] : null;
            q.Close();
            return v;
        }

        // A resident (Names row) with these columns; its id.
        private static long Resident(string columns, string values)
        {
            Assert.True(GlobalClass.SQLExecute("Insert Into Names (" + columns + ") Values (" + values + ")"));
            return Convert.ToInt64(Scalar("Select Max(ID) From Names"));
        }

        // An STR packet as STRSendPacket frames it: length, command and data, checksum (255 - sum % 256).
        private static byte[] Frame(params byte[] body)
        {
            return new[] { (byte)(body.Length) }.Concat(body).Concat(new[] { (byte)(255 - body.Sum(b => b) % 256) }).ToArray();
        }

        // A station logged in as entry id (its Entries row added with these extra columns), its login messages read.
        private NetworkStream Station(int id, string columns = "", string values = "")
        {
            Assert.True(GlobalClass.SQLExecute("Insert Into Entries (entryId" + columns + ") Values (" + id + values + ")"));
            NetworkStream s = Client(ValbeVio.clientsList, 9000 + id);
            Send(s, "ENTR " + id + ":AEStrPASS " + GlobalClass.sqlPwd + ":AEStr");
            Messages(s, "IERR ", 1);
            return s;
        }

        // The portal (GlobalClass.apiUrl) on loopback, with the hub logged in to the cloud as installation 42, until the test ends.
        private HttpListener Portal()
        {
            HttpListener portal = CloudTests.Portal(out string url);
            typeof(GlobalClass).GetField("apiUrl").SetValue(null, url);
            FieldInfo instId = typeof(ValbeVio).GetField("instId", BindingFlags.Instance | BindingFlags.NonPublic);
            instId.SetValue(service, 42L);
            undo.Add(() => { portal.Stop(); instId.SetValue(service, 0L); });
            return portal;
        }

        // The KeyLok stand-in reports a dongle with register 16 = value until the test ends.
        private void Dongle(int value)
        {
            hub::KeyLok.Attach(new Dictionary<int, int> { { 16, value } });
            undo.Add(() => hub::KeyLok.Attach(null));
        }

        // A station or editor handed to the hub's client handler, as ListenForClients hands it over.
        private NetworkStream Client(Hashtable clients, long key)
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            TcpClient client = new TcpClient();
            client.Connect(IPAddress.Loopback, ((IPEndPoint)listener.LocalEndpoint).Port);
            HandleClient handler = new HandleClient();
            clients.Add(key, handler);
            undo.Add(() => { client.Close(); clients.Remove(key); });
            handler.StartClient(listener.AcceptTcpClient(), key, clients, service);
            listener.Stop();
            NetworkStream s = client.GetStream();
            s.ReadTimeout = 10000;
            return s;
        }

        private static void Send(NetworkStream s, string text)
        {
            byte[] b = Encoding.UTF8.GetBytes(text);
            s.Write(b, 0, b.Length);
        }

        private static string[] Messages(NetworkStream s, string until, int count)
        {
            string text = "";
            byte[] b = new byte[4096];
            while (Regex.Matches(text, until).Count < count || !text.EndsWith(":AEStr")) text += Encoding.UTF8.GetString(b, 0, s.Read(b, 0, b.Length));
            return text.Split(new[] { ":AEStr" }, StringSplitOptions.RemoveEmptyEntries);
        }

        [Fact]
        public void EmailGoesOnlyOnceChilkatIsUnlockedToEachRecipientAndTheSenderCopy()
        {
            TcpListener sink = new TcpListener(IPAddress.Loopback, 0);
            sink.Start();
            int port = ((IPEndPoint)sink.LocalEndpoint).Port;
            object[] args = { "a@example.test,b@example.test", "Res", "hub@example.test", "Hub", "Alarm", "Input 1", "127.0.0.1", "", "", port, false, true };
            Assert.False((bool)Call("SendEmailT", args)); // Chilkat stays locked: nothing is sent
            Assert.False(sink.Pending());
            hub::Chilkat.MailMan.UnlockForTests();
            try
            {
                List<string> said = new List<string>();
                Thread smtp = new Thread(() =>
                {
                    using (TcpClient c = sink.AcceptTcpClient())
                    using (StreamReader r = new StreamReader(c.GetStream()))
                    using (StreamWriter w = new StreamWriter(c.GetStream()) { AutoFlush = true, NewLine = "\r\n" })
                    {
                        w.WriteLine("220 sink");
                        for (string l = r.ReadLine(); l != null; l = r.ReadLine())
                        {
                            said.Add(l);
                            if (l == "DATA") w.WriteLine("354 go on");
                            else if (l == "QUIT") { w.WriteLine("221 bye"); break; }
                            else if (!said.Contains("DATA") || l == ".") w.WriteLine("250 ok");
                        }
                    }
                });
                smtp.Start();
                Assert.True((bool)Call("SendEmailT", args));
                smtp.Join(5000);
                Assert.Equal(new[] { "RCPT TO:<a@example.test>", "RCPT TO:<b@example.test>", "RCPT TO:<hub@example.test>" }, said.Where(l => l.StartsWith("RCPT")));
                Assert.Contains("Subject: Alarm", said);
                Assert.Contains("MAIL FROM:<hub@example.test>", said);
            }
            finally
            {
                hub::Chilkat.MailMan.UnlockForTests(false);
                sink.Stop();
            }
        }

        [Fact]
        public void NightlyBackupWritesTheDatabaseToTodaysFileDeletesThoseOlderThanThirtyDaysAndUploadsIt()
        {
            string tag = Guid.NewGuid().ToString("N");
            string old = GlobalClass.appDataPath + "PelviRio" + DateTime.Now.AddDays(-31).ToString("yyyyMMdd") + tag + ".bak";
            string recent = GlobalClass.appDataPath + "PelviRio" + DateTime.Now.AddDays(-29).ToString("yyyyMMdd") + tag + ".bak";
            string today = GlobalClass.appDataPath + "PelviRio" + DateTime.Now.ToString("yyyyMMdd") + ".bak";
            File.WriteAllText(old, "");
            File.WriteAllText(recent, "");
            undo.Add(() => { File.Delete(old); File.Delete(recent); File.Delete(today); });
            var upload = Portal().GetContextAsync();
            Call("BackupTimer", null, null);   // 03:30
            Assert.True(new FileInfo(today).Length > 0);
            Assert.False(File.Exists(old));
            Assert.True(File.Exists(recent));
            Assert.True(upload.Wait(10000));
            Assert.Equal("instId=42", upload.Result.Request.Url.Query.TrimStart('?'));
            Assert.Contains("filename=\"" + Path.GetFileName(today) + "\"", CloudTests.Answer(upload.Result, "{\"status\":\"OK\",\"message\":\"stored\"}"));
        }

        [Fact]
        public void StationScenGoesToTheSdActCentralStationAsSuiteAndZone()
        {
            NetworkStream s = Station(2);
            System.IO.Ports.SerialPort dev = Device("spCS");
            // (CSOpenCommPort takes the type from Settings.csCommPort when it opens the port itself.)
            FieldInfo type = typeof(ValbeVio).GetField("centralStationType", BindingFlags.Instance | BindingFlags.NonPublic);
            type.SetValue(service, "SDACT");
            undo.Add(() => type.SetValue(service, ""));
            Send(s, "SCEN 204\0" + "7:AEStr");
            Assert.Equal("204\rZone #7\r", Encoding.ASCII.GetString(Read(dev, 12)));
        }

        [Fact]
        public void Tt33PanelCallIsRefusedWithoutTheDongleAndWithItCallsTheResidentsDeviceAndTellsItsStation()
        {
            Assert.True(GlobalClass.SQLExecute("Insert Into STRPanelButtons (resId, button, strStation, strButton) Values (70, 1, 0, 5);" +
                "Insert Into STRDevices (resId, button, strAddr1, strAddr2) Values (70, 1, '1A', '2')"));
            NetworkStream s = Station(3, ", usingSTR, strAddr1, strAddr2, tt33Station", ", 'True', '1A', '2', 1");
            System.IO.Ports.SerialPort dev = Device("spSTR");
            string log = GlobalClass.appDataPath + "AE v5 Event Log " + DateTime.Now.ToString("yyyy-MM") + ".txt";
            // (read sharing the writer's access: a plain read makes the hub's own append fail, and its line wait for the next)
            Func<int> refusals = () =>
            {
                if (!File.Exists(log)) return 0;
                using (StreamReader r = new StreamReader(new FileStream(log, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
                    return Regex.Matches(r.ReadToEnd(), "unless an PelviRio v5 dongle").Count;
            };
            int before = refusals();
            byte[] press = Frame(57, 0, 5); // pass-through: TT33 station 0, panel button 5
            dev.Write(press, 0, press.Length);
            Assert.Equal(Frame(16), Read(dev, 3)); // OK, and no call
            for (int i = 0; i < 50 && refusals() == before; i++) Thread.Sleep(100);
            Assert.True(refusals() > before);
            Assert.Equal(0, dev.BytesToRead);

            Dongle(11);
            Assert.True(GlobalClass.SQLExecute("Insert Into Emails (resId, email) Values (70, 'res@example.test')"));
            var push = Portal().GetContextAsync();   // the resident's app is told through the portal
            dev.Write(press, 0, press.Length);
            Assert.Equal(Frame(16).Concat(Frame(73, 0, 0x1A, 2, 1)), Read(dev, 10)); // OK, TT33 call to 1A/2, the last device
            Assert.Contains("CALT 3", Messages(s, "CALT ", 1));
            Assert.True(push.Wait(10000));
            Assert.Equal("/service/sendNotification.php", push.Result.Request.Url.AbsolutePath);
            Assert.Equal("instId=42&resId=70&entryId=3", CloudTests.Answer(push.Result, "{\"notificationsSent\":1}"));
        }

        [Fact]
        public void DoorButtonReleasedDuringATt33CallPulsesTheEntrysDoorRelay()
        {
            long res = Resident("button1Type, input1dis", "'S', 'False'");
            Assert.True(GlobalClass.SQLExecute("Insert Into STRDevices (resId, button, strAddr1, strAddr2) Values (" + res + ", 1, '2B', '4');" +
                "Insert Into Entries (entryId, tt33Station, usingSerialCommPort, serialCommPort, strDoorRelease, strDoorReleaseB, strDoorReleaseR, strDoorReleaseL) Values (4, 3, 'True', 1, 'True', '1', '3', 0.5)"));
            System.IO.Ports.SerialPort str = Device("spSTR"), relay = Device("spRelay");
            int callEntry = GlobalClass.strCallEntry;
            GlobalClass.strCallEntry = 0; // the call was not placed by an entry
            undo.Add(() => GlobalClass.strCallEntry = callEntry);
            byte[] status = Frame(80, 6, 0x2B, 4, 2), release = Frame(48, 0x2B, 4, 128 + 4); // call at 2B/4 from TT33 station 2; its door button released
            str.Write(status, 0, status.Length);
            str.Write(release, 0, release.Length);
            Assert.Equal(new byte[] { 0xFF, 2, 16, 4, 0, 0, 0, 233 }, Read(relay, 8)); // board 1, relay 3 on
            Assert.Equal(new byte[] { 0xFF, 2, 16, 0, 0, 0, 0, 237 }, Read(relay, 8)); // and off after 0.5 s
            Assert.Equal(Frame(16).Concat(Frame(79)), Read(str, 6)); // OK, and the call is cancelled
        }

        [Fact]
        public void DoorMonitorArmedByTheDoorButtonTripsAfterStrDmSecAndTheCodeDisarmsIt()
        {
            long res = Resident("dmCode", "'12'");
            Assert.True(GlobalClass.SQLExecute("Insert Into STRDevices (resId, button, strAddr1, strAddr2) Values (" + res + ", 1, '4D', '6');" +
                "Insert Into STRInputs (inputNum, contactType, displayAtEntries) Values (3, 'D', '5');" +
                "Update Settings Set strDmSec = 1"));
            NetworkStream s = Station(5);
            System.IO.Ports.SerialPort dev = Device("spSTR");
            Action<byte> press = callType => { byte[] f = Frame(48, 0x4D, 6, callType); dev.Write(f, 0, f.Length); Assert.Equal(Frame(16), Read(dev, 3)); };
            string on = "Select doorMonOn From STRDevices Where resId = " + res;
            Func<bool, bool> monitor = state => { for (int i = 0; i < 50 && !state.Equals(Scalar(on)); i++) Thread.Sleep(100); return state.Equals(Scalar(on)); }; // (set just after the LED)
            press(4); // door button: the monitor goes on 2 s later, with the device's LED
            Assert.Equal(Frame(69, 0x4D, 6, 1), Read(dev, 6));
            Assert.True(monitor(true));
            Thread.Sleep(1500); // armed for strDmSec
            press(3); // the door opens: strDmSec later the input call goes out and the monitor goes off
            Assert.Equal(Frame(69, 0x4D, 6, 0), Read(dev, 6));
            Assert.Contains(Messages(s, "INPU ", 1), m => m.StartsWith("INPU ") && m.EndsWith("\0" + 0x4D + "\0" + 6 + "\03\0True\0"));
            Assert.True(monitor(false));

            press(4);
            Assert.Equal(Frame(69, 0x4D, 6, 1), Read(dev, 6));
            Assert.True(monitor(true));
            press(128 + 5); // MD buttons 1, 2: the code
            press(128 + 6);
            Assert.Equal(Frame(69, 0x4D, 6, 0), Read(dev, 6));
            Assert.True(monitor(false));
        }

        [Fact]
        public void SilentStrDeviceIsMarkedInErrorAfterItsMissedTestsAndStationsGetDerr()
        {
            long res = Resident("firstName", "'Quiet'");
            Assert.True(GlobalClass.SQLExecute("Insert Into STRDevices (resId, button, strAddr1, strAddr2) Values (" + res + ", 1, '3C', '5')"));
            NetworkStream s = Station(6);
            System.IO.Ports.SerialPort dev = Device("spSTR");
            // The 15 s test cycle and 3 s reply timeout, shortened.
            System.Timers.Timer next = (System.Timers.Timer)typeof(ValbeVio).GetField("tmrSTRCheckNextDevice", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null);
            System.Timers.Timer reply = (System.Timers.Timer)typeof(ValbeVio).GetField("tmrSTRDevice", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null);
            next.Interval = 100;
            reply.Interval = 500;
            undo.Add(() => { next.Enabled = reply.Enabled = false; next.Interval = 15000; reply.Interval = 3000; });
            byte[] up = Frame(40).Concat(Frame(80, 0)).ToArray(); // ping, and status: no call active
            dev.Write(up, 0, up.Length);
            Thread.Sleep(300);
            Call("STRSetupDeviceChecking"); // as the handshake starts it
            for (int tests = 0; tests < 6; )
            {
                byte[] f = Read(dev, 1);
                f = f.Concat(Read(dev, f[0] + 1)).ToArray();
                if (f[1] != 0x41) continue;
                if (f[2] == 0x3C && f[3] == 5)
                {
                    // A reply from another device while this one is under test leaves its timeout running.
                    if (tests++ == 0) { byte[] other = Frame(49, 0x3D, 5, 0); dev.Write(other, 0, other.Length); }
                }
                else { byte[] r = Frame(49, f[2], f[3], 0); dev.Write(r, 0, r.Length); } // the other devices answer
            }
            Assert.Contains(Messages(s, "DERR [1-9]", 1), m => Regex.IsMatch(m, "^DERR [1-9]"));
            Assert.True((bool)Scalar("Select err From STRDevices Where resId = " + res));
        }

        [Fact]
        public void LogEntryOfAnEntryWithAStillOrAnMjpegCameraKeepsItsPicture()
        {
            byte[] jpeg = TestImages.Jpeg(8, 8);
            StationPackageTests.Camera camera = new StationPackageTests.Camera(jpeg);
            undo.Add(camera.Dispose);
            Assert.True(GlobalClass.SQLExecute("Insert Into Entries (entryId, ipCamURL) Values (7, '" + camera.Url + "still.jpg'), (8, '" + camera.Url + "video.mjpg')"));
            Call("DBLog", 0L, "Camera test", "", 7);
            Call("DBLog", 0L, "Stream test", "", 8);
            Func<string, object> photo = action =>
            {
                object p = null;
                for (int i = 0; i < 100 && !(p is byte[]); i++) { Thread.Sleep(100); p = Scalar("Select photo From Logs Where action = '" + action + "'"); }
                return p;
            };
            Assert.Equal(jpeg, photo("Camera test"));
            // The stream's first frame, saved by the hub as a JPEG file and read into the row.
            using (System.Drawing.Bitmap b = new System.Drawing.Bitmap(new MemoryStream((byte[])photo("Stream test"))))
                Assert.Equal(8, b.Width);
        }

        [Fact]
        public void DongleCheckRecordsNoDongleTheLicenceDongleOrAnother()
        {
            Func<int> status = () => { Call("CheckForDongle"); return Convert.ToInt32(Scalar("Select dongleStatus From Settings")); };
            Assert.Equal(0, status());
            Dongle(11);
            Assert.Equal(1, status());
            Dongle(1);
            Assert.Equal(2, status());
        }
    }
}
