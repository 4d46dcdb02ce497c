extern alias editor;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Xunit;
using frmMain = editor::QwikAccessEditor.frmMain;
using EditorGlobal = editor::QwikAccessEditor.GlobalClass;
using EditorRegistry = editor::QwikAccessEditor.WinRegistry;

namespace PelviRio.Tests
{
    public class EditorTests
    {
        [Fact]
        public void HubAnswersAreReadAndTagNumbersMatchTheHubs()
        {
            Assert.Equal(new long[] { 0, 18, 52 }, frmMain.ParseCard("0,18,52"));
            Assert.Null(frmMain.ParseCard("0,x"));
            // Stored addresses are unpadded uppercase hex; the tag number reverses each nibble's bits.
            Assert.Equal("0000000008", frmMain.TagNumber("0", "0", "0", "1"));
            Assert.Equal(new[] { "A", "1F", "0", "FF" }, frmMain.TagHex("0093257983"));
            Assert.Null(frmMain.TagHex("4294967296"));
        }

        [Fact]
        public void SetupSavesTheCommPortAndTellsTheHub()
        {
            Run((f, s) =>
            {
                f.numCommPort.Value = 3;
                f.SaveSetup();
                Assert.Equal("UPDH:AEStr", Read(s, "UPDH"));
                Assert.Equal((byte)3, frmMain.Query("Select strCommPort From Settings")[0][0]);
            });
        }

        [Fact]
        public void ProgrammedTagIsStoredForThePersonAndFoundBySearch()
        {
            Run((f, s) =>
            {
                f.txtLast.Text = "Lee";
                f.AddPerson();
                Read(s, "UPDA");
                Assert.True(f.StartProg("tag", 84));
                Read(s, "PCRD");
                Send(s, "PCRD:AEStr" + "CARD 1,18,52,171,120:AEStr");
                Pump(() => f.lvTags.Items.Count == 1);
                object[] tag = frmMain.Query("Select resId, addr1, addr2, addr3, addr4, addr5, disabled From STRCardAccessTags")[0];
                Assert.Equal(new object[] { 1L, "1", "12", "34", "AB", "78", false }, tag);

                f.ShowSearch();
                Read(s, "SERC");
                Send(s, "SERC 0,18,52,171,120:AEStr");
                Pump(() => f.lblSearchPerson.Text == "Lee");
                Assert.Equal(frmMain.TagNumber("12", "34", "AB", "78"), f.txtSearch.Text);
            });
        }

        /// <summary>
        /// The editor pointed at a SQL Server stand-in of its own and logged in to a hub played here.
        /// </summary>
        static void Run(Action<frmMain, Socket> job)
        {
            string root = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(root, "PelviRio.sln"))) root = Path.GetDirectoryName(root.TrimEnd('/', '\\'));
            string dll = Directory.GetFiles(Path.Combine(root, "stubs", "SqlServer", "bin"), "SqlServer.dll", SearchOption.AllDirectories).OrderByDescending(File.GetLastWriteTimeUtc).First();
            string data = Path.Combine(Path.GetTempPath(), "editor-sql-" + Guid.NewGuid().ToString("N"));
            TcpListener sql = new TcpListener(IPAddress.Loopback, 0), hub = new TcpListener(IPAddress.Loopback, 0);
            sql.Start();
            int port = ((IPEndPoint)sql.LocalEndpoint).Port;
            sql.Stop();
            using (Process load = Start(dll, "--data \"" + data + "\" --database PelviRio --script \"" + Path.Combine(root, "001_ValbeVio", "PelviRio.sql") + "\""))
                Assert.True(load.WaitForExit(60000));
            Process server = Start(dll, "--port " + port + " --password Ed1tor --data \"" + data + "\"");
            string[] keys = { "sqlServer", "sqlPort", "sqlUID", "sqlPWDq" };
            object[] saved = keys.Select(k => EditorRegistry.GetRegistryKey(k, null, null)).ToArray();
            try
            {
                EditorGlobal.sqlServer = "127.0.0.1";
                EditorGlobal.sqlPort = port.ToString();
                EditorGlobal.sqlUid = "sa";
                EditorGlobal.sqlPwd = "Ed1tor";
                for (int i = 0; frmMain.Exec("Alter Table Settings Add strCommPort tinyint NULL") == null; i++)
                {
                    Assert.True(i < 150, "no SQL stand-in");
                    Thread.Sleep(100);
                }
                frmMain.Exec("Create Table STRCardAccessTags (id bigint IDENTITY(1,1) NOT NULL, resId bigint NOT NULL, addr1 nvarchar(2) NOT NULL, addr2 nvarchar(2) NOT NULL, " +
                    "addr3 nvarchar(2) NOT NULL, addr4 nvarchar(2) NOT NULL, addr5 nvarchar(2) NOT NULL, descr nvarchar(50) NULL, disabled bit NULL)");
                hub.Start();
                EditorGlobal.hubPort = ((IPEndPoint)hub.LocalEndpoint).Port;
                using (frmMain f = new frmMain())
                {
                    IntPtr h = f.Handle;
                    f.HubConnect();
                    using (Socket s = hub.AcceptSocket())
                    {
                        s.ReceiveTimeout = 20000;
                        Assert.EndsWith("PASS Ed1tor:AEStr", Read(s, "PASS"));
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
                System.Data.SqlClient.SqlConnection.ClearAllPools();
                server.Kill();
                server.WaitForExit(10000);
                try { Directory.Delete(data, true); } catch (IOException) { }
            }
        }

        static Process Start(string dll, string args) =>
            Process.Start(new ProcessStartInfo("dotnet", "\"" + dll + "\" " + args) { UseShellExecute = false });

        static string Read(Socket s, string until)
        {
            StringBuilder sb = new StringBuilder();
            byte[] b = new byte[1024];
            while (!sb.ToString().Contains(until) || !sb.ToString().EndsWith(":AEStr"))
                sb.Append(Encoding.UTF8.GetString(b, 0, s.Receive(b)));
            return sb.ToString();
        }

        static void Send(Socket s, string msg)
        {
            s.Send(Encoding.UTF8.GetBytes(msg));
        }

        static void Pump(Func<bool> done)
        {
            Stopwatch sw = Stopwatch.StartNew();
            while (!done() && sw.ElapsedMilliseconds < 20000)
            {
                Application.DoEvents();
                Thread.Sleep(10);
            }
            Assert.True(done());
        }
    }
}
