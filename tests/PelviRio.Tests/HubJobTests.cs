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
        public HubJobTests(Hub hub) { service = hub.Service; }
        public void Dispose() { undo.ForEach(a => a()); }

        private object Call(string method, params object[] args)
        {
            return typeof(ValbeVio).GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(service, args);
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
        }

        [Fact]
        public void InovonicsInput2AndTamperQueueWithTheirOwnStateAndReplayWhenTheStationLogsIn()
        {
            DBUpgrade.CheckForLanguagesTable();
            DBUpgrade.CheckForV250FieldAdditions();
            DBUpgrade.CheckForV300FieldAdditions();
            DBUpgrade.CheckForV400FieldAdditions();
            DBUpgrade.CheckForV500FieldAdditions();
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
            Assert.Equal(0, Pending());
        }

        private static int Pending()
        {
            SQLSelect q = new SQLSelect("Select Count(*) From InovonicsPendingCalls");
            int n = q.rdr.Read() ? q.rdr.GetInt32(0) : -1;
            q.Close();
            return n;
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
        public void NightlyPurgeDeletesBackupsOlderThanThirtyDaysOnly()
        {
            string tag = Guid.NewGuid().ToString("N");
            string old = GlobalClass.appDataPath + "PelviRio" + DateTime.Now.AddDays(-31).ToString("yyyyMMdd") + tag + ".bak";
            string recent = GlobalClass.appDataPath + "PelviRio" + DateTime.Now.AddDays(-29).ToString("yyyyMMdd") + tag + ".bak";
            File.WriteAllText(old, "");
            File.WriteAllText(recent, "");
            try
            {
                Call("PurgeOldBackups");
                Assert.False(File.Exists(old));
                Assert.True(File.Exists(recent));
            }
            finally
            {
                File.Delete(old);
                File.Delete(recent);
            }
        }
    }
}
