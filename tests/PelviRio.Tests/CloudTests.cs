extern alias hub;
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xunit;
using GlobalClass = hub::ValbeVio.GlobalClass;
using Hub = hub::ValbeVio.ValbeVio;

namespace PelviRio.Tests
{
    // The hub's side of the cloud services: the "AM" relay link (the mobile push and the backup upload are in HubJobTests: TT33 panel call, nightly backup),
    // each against a server the test runs on loopback.
    [Collection("hub")]
    public class CloudTests
    {
        const BindingFlags Any = BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance | BindingFlags.Static;

        static Hub NewHub()
        {
            Hub h = new Hub();
            // No database in these tests: the start-up database attempt is not wanted.
            ((System.Timers.Timer)typeof(Hub).GetField("tmrDatabase", Any).GetValue(null)).Enabled = false;
            return h;
        }

        static object Call(object o, string name, params object[] args) => o.GetType().GetMethod(name, Any).Invoke(o, args);

        static string ReadMessage(NetworkStream s)
        {
            StringBuilder sb = new StringBuilder();
            for (int b; !sb.ToString().EndsWith(GlobalClass.termAM); sb.Append((char)b)) Assert.NotEqual(-1, b = s.ReadByte());
            return sb.ToString(0, sb.Length - GlobalClass.termAM.Length);
        }

        static async Task<T> Within<T>(Task<T> t) { Assert.Same(t, await Task.WhenAny(t, Task.Delay(10000))); return await t; }

        static void Until(Func<bool> ok) { for (int i = 0; i < 100 && !ok(); i++) Thread.Sleep(50); Assert.True(ok()); }

        [Fact]
        public async Task AmLinkLogsInKeepsAliveAndCancelsTheCallAnsweredOnTheApp()
        {
            TcpListener relay = new TcpListener(IPAddress.Loopback, 0);
            relay.Start();
            GlobalClass.aeAMServer = "127.0.0.1";
            GlobalClass.aeAMServerPort = ((IPEndPoint)relay.LocalEndpoint).Port;
            Hub h = NewHub();
            // Off the test thread: the hub's workers then report on the thread pool, as in the service.
            await Task.Run(() => Call(h, "ConnectToAM"));
            using (TcpClient c = await Within(relay.AcceptTcpClientAsync()))
            {
                c.ReceiveTimeout = 30000; // with no database the hub takes SqlClient's 15 s to compose H5ID
                NetworkStream s = c.GetStream();
                void Send(string m) { byte[] b = Encoding.UTF8.GetBytes(m + GlobalClass.termAM); s.Write(b, 0, b.Length); }
                Send("+OK CONN");
                Assert.StartsWith("H5ID ", ReadMessage(s));
                typeof(Hub).GetField("lastResId", Any).SetValue(h, 7L);
                GlobalClass.strActiveCallAddr1 = 5;
                Send("+OK MOBI 8" + GlobalClass.termAM + "+OK INID 42");
                Until(() => (long)typeof(Hub).GetField("instId", Any).GetValue(h) == 42);
                Assert.Equal(5, GlobalClass.strActiveCallAddr1); // another resident's answer: the call stays
                Send("+OK MOBI 7");
                Until(() => GlobalClass.strActiveCallAddr1 == -1);
                Call(h, "TimerAMTest", null, null);
                Assert.Equal("AETE", ReadMessage(s));
            }
            relay.Stop();
        }

        internal static HttpListener Portal(out string url)
        {
            TcpListener free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            url = "http://127.0.0.1:" + ((IPEndPoint)free.LocalEndpoint).Port + "/service/";
            free.Stop();
            HttpListener l = new HttpListener();
            l.Prefixes.Add(url);
            l.Start();
            return l;
        }

        internal static string Answer(HttpListenerContext ctx, string json)
        {
            string body = new StreamReader(ctx.Request.InputStream, Encoding.UTF8).ReadToEnd();
            byte[] b = Encoding.UTF8.GetBytes(json);
            ctx.Response.ContentLength64 = b.Length;
            ctx.Response.OutputStream.Write(b, 0, b.Length);
            ctx.Response.Close();
            return body;
        }
    }
}
