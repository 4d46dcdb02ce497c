/*
 * Starts the SQL Server program built under stubs/SqlServer as a dotnet process for tests. A first
 * run with --script loads the schema script into database PelviRio in a fresh temporary data
 * folder, and it must exit with 0. A second, long-lived run then serves that folder on a loopback
 * port with the given password. Dispose releases client pools, kills the server and deletes the
 * folder.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Xunit;

namespace PelviRio.Tests
{
    /// <summary>
    /// The SQL Server stand-in (stubs/SqlServer) running on a free loopback port, with the base schema
    /// (ValbeVio/PelviRio.sql) loaded into database PelviRio of a data folder of its own.
    /// </summary>
    public sealed class SqlServerProcess : IDisposable
    {
        public static readonly string Root = FindRoot();
        public readonly int Port;
        public readonly string Password;
        public readonly string Data = Path.Combine(Path.GetTempPath(), "pelvirio-sql-" + Guid.NewGuid().ToString("N"));
        readonly Process server;

        public SqlServerProcess(string password)
        {
            Password = password;
            // When several build outputs exist, the SqlServer.dll with the newest write time is
            // used; First throws if none was built.
            string dll = Directory.GetFiles(Path.Combine(Root, "stubs", "SqlServer", "bin"), "SqlServer.dll", SearchOption.AllDirectories)
                .OrderByDescending(File.GetLastWriteTimeUtc).First();
            // Binding port 0 lets the OS pick a free port, which is read back; the listener is
            // then stopped so the server process can bind that port.
            TcpListener free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            Port = ((IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();

            using (Process load = Start(dll, "--data \"" + Data + "\" --database PelviRio --script \"" + Path.Combine(Root, "ValbeVio", "PelviRio.sql") + "\""))
            {
                Assert.True(load.WaitForExit(60000));
                Assert.Equal(0, load.ExitCode);
            }
            server = Start(dll, "--port " + Port + " --password " + password + " --data \"" + Data + "\"");
            // The constructor blocks until a TCP connect succeeds, trying at most 152 times 100 ms
            // apart (about 15 s); after the last failure the SocketException propagates.
            for (int i = 0; ; i++)
            {
                try { using (new TcpClient("127.0.0.1", Port)) break; }
                catch (SocketException) { if (i > 150) throw; Thread.Sleep(100); }
            }
        }

        static string FindRoot()
        {
            // Walks up one parent at a time from the test binaries until a folder holding
            // PelviRio.sln is found.
            string root = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(root, "PelviRio.sln"))) root = Path.GetDirectoryName(root.TrimEnd('/', '\\'));
            return root;
        }

        static Process Start(string dll, string args) =>
            Process.Start(new ProcessStartInfo("dotnet", "\"" + dll + "\" " + args) { UseShellExecute = false });

        public void Dispose()
        {
            // Pooled client connections to the server are released before it is killed.
            System.Data.SqlClient.SqlConnection.ClearAllPools();
            server.Kill();
            server.WaitForExit(10000);
            server.Dispose();
            try { Directory.Delete(Data, true); } catch (IOException) { }
        }
    }
}
