/*
 * Drives the station against a relay and a portal played on loopback. Cloud points GlobalClass's
 * relay host and port and apiUrl at a TcpListener and an HttpListener, and resets them in Dispose.
 * Each test builds a Door through Station, whose SQL sets the installation and a resident's email,
 * then wraps that door's form in a Cloud. It starts the station, logs in where the relay matters,
 * and acts on the screen. Relay messages end in GlobalClass.termAM, and portal requests get canned
 * JSON through Answer.
 */
extern alias station;
using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Forms;
using Xunit;
using GlobalClass = station::QwikAccessEditor.GlobalClass;
using station::AxVAXSIPUSERAGENTOCXLib;

namespace PelviRio.Tests
{
    /// <summary>
    /// The station's jobs over the cloud: the "AM" relay (GlobalClass.aeAMServer/aeAMServerPort) and the portal
    /// (GlobalClass.apiUrl) played here on loopback, the station (Door: StationForm with its serial devices)
    /// started by its own constructor and used through its own click handlers.
    /// </summary>
    public class StationCloudTests
    {
        /// <summary>
        /// Binding port 0 and stopping again yields a free port number for an HTTP prefix.
        /// </summary>
        static string Loopback()
        {
            TcpListener l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return "http://127.0.0.1:" + port;
        }

        sealed class Cloud : IDisposable
        {
            /// <summary>
            /// apiUrl is reached through reflection. Its value is saved by the next field's
            /// initializer before the constructor replaces it, and it is written back in Dispose.
            /// </summary>
            static readonly FieldInfo ApiUrl = typeof(GlobalClass).GetField("apiUrl");
            readonly object apiUrl = ApiUrl.GetValue(null);
            readonly TcpListener relay = new TcpListener(IPAddress.Loopback, 0);
            readonly HttpListener portal = new HttpListener();
            readonly StationForm st;
            Socket s;

            public Cloud(StationForm st)
            {
                this.st = st;
                relay.Start();
                GlobalClass.aeAMServer = "127.0.0.1";
                GlobalClass.aeAMServerPort = ((IPEndPoint)relay.LocalEndpoint).Port;
                ApiUrl.SetValue(null, Loopback() + "/service/");
                // HttpListener prefixes must end in '/', which '/service/' does.
                portal.Prefixes.Add((string)ApiUrl.GetValue(null));
                portal.Start();
            }

            /// <summary>The station logs in as entry 1 of installation "LOBBY" and is given instId.</summary>
            public void Login(long instId)
            {
                st.Pump(() => relay.Pending());
                s = relay.AcceptSocket();
                // The relay greets the station with +OK CONN, then expects its login before
                // sending the installation id.
                Send("+OK CONN");
                st.Pump(() => s.Available > 0);
                byte[] b = new byte[100];
                // \01 in a C# literal is a NUL character followed by '1', so the login is E5ID,
                // the installation, NUL, entry number 1 and termAM.
                Assert.Equal("E5ID LOBBY\01" + GlobalClass.termAM, Encoding.UTF8.GetString(b, 0, s.Receive(b)));
                Send("+OK INID " + instId);
                // Login returns only once the station's instId field holds the id sent.
                st.Pump(() => st.Get<long>("instId") == instId);
            }

            /// <summary>
            /// Every relay message ends in termAM, both here and in the station's login.
            /// </summary>
            public void Send(string m) => s.Send(Encoding.UTF8.GetBytes(m + GlobalClass.termAM));

            /// <summary>The next request to the portal (path?form), answered with json.</summary>
            public string Portal(string json) => Answer(st, portal, json, true);

            public void Dispose()
            {
                s?.Close();
                relay.Stop();
                portal.Close();
                ApiUrl.SetValue(null, apiUrl);
                // The relay host and port are set to fixed values, not to the ones found at
                // construction.
                GlobalClass.aeAMServer = "s1.pelvirio.example";
                GlobalClass.aeAMServerPort = 80;
            }
        }

        static string Answer(StationForm st, HttpListener web, string json, bool form)
        {
            Task<HttpListenerContext> t = web.GetContextAsync();
            st.Pump(() => t.IsCompleted);
            // With form, the request body is appended after '?'. A POST to
            // /service/sendNotification.php with body instId=42&resId=1&entryId=1 gives the string
            // the first test expects; without form, only the path and query are returned.
            string got = t.Result.Request.Url.PathAndQuery + (form ? "?" + new StreamReader(t.Result.Request.InputStream).ReadToEnd() : "");
            byte[] b = Encoding.UTF8.GetBytes(json);
            t.Result.Response.OutputStream.Write(b, 0, b.Length);
            // Closing the response completes the JSON reply to the station.
            t.Result.Response.Close();
            return got;
        }

        /// <summary>Door's entry 1 and residents, in installation "LOBBY", Ann (resident 1) with the app.</summary>
        static Door Station(string sql = "")
        {
            Door d = new Door();
            // The extra SQL runs in the same batch after these statements, so it can change what
            // they set.
            d.St.Exec("Update Settings Set installationID = 'LOBBY'; Update Entries Set qwikID = 0; Insert Into Emails (resId, email) Values (1, 'ann@example.com');" + sql);
            return d;
        }

        /// <summary>The station started and logged in to the relay as installation 42; Baker, Ann called on one of her buttons.</summary>
        static void CallAnn(Door d, Cloud cloud, string button)
        {
            // Login comes after Start and before the call, so the call is made as installation 42.
            d.St.Start();
            cloud.Login(42);
            d.Type("\r");
            d.Tap(0);
            d.Click(button);
        }

        [Fact]
        public void AppCallNotifiesTheResidentsAppAndDialsWhenNoAppGotIt()
        {
            using (Door d = Station())
            using (Cloud cloud = new Cloud(d.St))
            {
                CallAnn(d, cloud, "cmdCall2");   // her telephone button
                Assert.Equal("/service/sendNotification.php?instId=42&resId=1&entryId=1", cloud.Portal("{\"notificationsSent\":0}"));
                // With no app notified, the station dials the resident's telephone; ATDT is the
                // modem tone-dial command.
                d.Saw(7, "ATDT5551234");
            }
        }

        [Fact]
        public void CallAnsweredOnTheAppIsClosedAndSaidSo()
        {
            using (Door d = Station("Update Entries Set talkListen = 2"))
            using (Cloud cloud = new Cloud(d.St))
            {
                CallAnn(d, cloud, "cmdCall2");
                cloud.Portal("{\"notificationsSent\":1}");   // the phone is dialled in 5 s unless the app answers
                // The relay reports that resident 1's app answered. The answered panel then
                // replaces the status panel, and the dial timer stops.
                cloud.Send("+OK MOBI 1");
                d.St.Pump(() => d.Get<Control>("pnlAnsweredByApp").Visible);
                Assert.False(d.Get<Control>("pnlStatus").Visible);
                Assert.False(d.Get<System.Timers.Timer>("tmrDialPhone").Enabled);
            }
        }

        [Fact]
        public void DoorReleasedOnTheAppForTheCalledResidentOpensTheTenantAccessRelay()
        {
            using (Door d = Station())
            using (Cloud cloud = new Cloud(d.St))
            {
                CallAnn(d, cloud, "cmdCall1");   // her relay call: relay 3
                d.Saw(5, "relays on: 3");
                cloud.Send("+OK DOOR 2");     // not the resident being called
                cloud.Send("+OK DOOR 1");
                d.Saw(5, "relays on: 2");     // tenant access: board 1, relay 2
                d.St.Pump(() => Convert.ToInt32(d.Scalar("Select Count(*) From Logs Where action = 'Remote Door Release' And residentId = 1")) == 1);
                // A total of one shows that the DOOR 2 message logged no release.
                Assert.Equal(1, d.Scalar("Select Count(*) From Logs Where action = 'Remote Door Release'"));
            }
        }

        [Fact]
        public void RemoteVideoPunchesAHoleToTheAppAndKeepsItOpen()
        {
            using (Door d = Station())
            using (Cloud cloud = new Cloud(d.St))
            using (UdpClient app = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
            {
                d.St.Start();
                cloud.Login(42);
                // CLNK carries the app's UDP endpoint, which the station sends its datagrams to.
                cloud.Send("+OK CLNK 127.0.0.1:" + ((IPEndPoint)app.Client.LocalEndPoint).Port);
                IPEndPoint from = null;
                for (int i = 0; i < 2; i++)  // the punch, then the keep-alive of the second (no camera picture here)
                {
                    d.St.Pump(() => app.Available > 0, 5000);
                    app.Receive(ref from);
                }
                // One video feed is listed for the single link.
                Assert.Single(d.Get<IList>("videoFeeds"));
            }
        }

        [Fact]
        public void GolmarCallRingsTheResidentStationThroughTheE100AndIsCancelled()
        {
            // The listener is started before the station, so the station's first connection finds
            // the port open.
            TcpListener e100 = new TcpListener(IPAddress.Loopback, 59703);   // the port the station uses
            e100.Start();
            using (Door d = Station("Update Entries Set usingGolmar = 1, golmarE100IP = '127.0.0.1'; Update Names Set button1Type = 'G', phone1 = '10.0.0.21' Where id = 1"))
            using (new Cloud(d.St))          // the cloud kept on loopback, unanswered
            {
                d.St.Start();
                d.Type("\r");
                d.Tap(0);
                d.Click("cmdCall1");
                d.St.Pump(() => e100.Pending());
                using (Socket s = e100.AcceptSocket())
                {
                    byte[] b = new byte[6];
                    d.St.Pump(() => s.Available >= 6);
                    s.Receive(b);
                    // The last four bytes are the octets of the resident's phone1 address
                    // 10.0.0.21.
                    Assert.Equal(new byte[] { (byte)'P', 1, 10, 0, 0, 21 }, b);
                    // After the 'p' reply, cancelling must make the station send the single byte
                    // 'Q'.
                    s.Send(new[] { (byte)'p' });
                    d.Click("cmdStatusCancel");
                    d.St.Pump(() => s.Available > 0);
                    Assert.Equal(1, s.Receive(b));
                    Assert.Equal((byte)'Q', b[0]);
                }
                d.St.Pump(() => Convert.ToInt32(d.Scalar("Select Count(*) From Logs Where action = 'Golmar Call' And residentId = 1")) == 1);
            }
            e100.Stop();
        }

        [Fact]
        public void VoIPCallsAndZonePagesFailAsTheSipPhoneRefusesItsLicence()
        {
            using (Door d = Station("Update Entries Set usingVoIP = 1, sipUser = 'lobby', sipPwd = 'pw', authUser = 'lobby', voipEchoCancel = 0, voipAGC = 0, voipMicBoost = 0, voipVolumeIn = 3, voipVolumeOut = 3;" +
                "Update Names Set button1Type = 'V', phone1 = '201' Where id = 2; Insert Into VoIPZones (zone) Values ('Floor 1'); Insert Into VoIPInZone (zoneId, resId) Values (1, 2)"))
            using (new Cloud(d.St))
            {
                d.St.Start();
                object phone = d.Get<object>("vaxVoip");
                Func<int> error = () => (int)phone.GetType().GetMethod("GetVaxObjectError").Invoke(phone, null);
                d.St.Pump(() => error() == 12);   // "License Key is not valid": not online
                d.Type("\r");
                d.Tap(1);                    // Dunn, Carl
                d.Click("cmdCall1");
                Label status = d.Get<Label>("lblStatus");
                Assert.Equal("Calling Error!", status.Text);
                Assert.Equal(10, error());          // "not Online"
                d.St.Pump(() => Convert.ToInt32(d.Scalar("Select Count(*) From Logs Where action = 'VoIP Call' And residentId = 2")) == 1);
                d.Click("cmdStatusCancel");

                // The zone buttons list each zone and then the all-devices entry; paging ends in
                // the same calling error.
                Assert.Equal(new[] { "Call Floor 1", "Call ALL Devices" }, PageZone(d));
                Assert.Equal("Calling Error!", status.Text);
            }
        }

        /// <summary>Opens the zones from the header's VoIP icon (left of the switches) and pages the first; gives the zone buttons' texts.</summary>
        static string[] PageZone(Door d)
        {
            Control h = d.Get<Control>("picDirHeader"), zones = d.Get<Control>("pnlVoIPZones");
            d.Touch(h, "MouseUp", h.Width - 70, 45);
            Assert.True(zones.Visible);
            // The texts are read before the click, which pages the first zone.
            string[] texts = zones.Controls.Cast<Control>().Select(c => c.Text).ToArray();
            d.Click(zones.Controls[0]);
            return texts;
        }

        [Fact]
        public void BehindTheLicenceAVoIPCallRingsConnectsAndHangsUpAZonePageDialsEachPhoneAndAnIncomingCallIsTaken()
        {
            // Turned on before the door is built and off again in finally, so other tests keep the
            // refused licence.
            AxVaxSIPUserAgentOCX.AcceptLicenceForTests();
            try
            {
                using (Door d = Station("Update Entries Set usingVoIP = 1, sipUser = 'lobby', sipPwd = 'pw', authUser = 'lobby', voipEchoCancel = 0, voipAGC = 0, voipMicBoost = 0, voipVolumeIn = 3, voipVolumeOut = 3;" +
                    "Update Names Set button1Type = 'V', phone1 = '201' Where id = 2; Update Names Set button1Type = 'V', phone1 = '202' Where id = 1;" +
                    "Insert Into VoIPZones (zone) Values ('Floor 1'); Insert Into VoIPInZone (zoneId, resId) Values (1, 2); Insert Into VoIPInZone (zoneId, resId) Values (1, 1)"))
                {
                    d.St.Start();
                    AxVaxSIPUserAgentOCX phone = d.Get<AxVaxSIPUserAgentOCX>("vaxVoip");
                    // lines is the control's private array of calls; empty slots are null and are
                    // left out.
                    Func<string[]> lines = () => ((string[])typeof(AxVaxSIPUserAgentOCX).GetField("lines", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(phone)).Where(l => l != null).ToArray();
                    // far invokes the delegate held in a private event field with the control as
                    // sender, acting as the far end of a call.
                    Action<string, object> far = (ev, e) => ((Delegate)typeof(AxVaxSIPUserAgentOCX).GetField(ev, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(phone)).DynamicInvoke(phone, e);
                    Label status = d.Get<Label>("lblStatus");
                    d.Type("\r");
                    d.Tap(1);                    // Dunn, Carl
                    d.Click("cmdCall1");
                    Assert.Equal("Calling suite...", status.Text);
                    Assert.Equal(new[] { "201" }, lines());
                    // Status 180 is SIP's Ringing response; on it the cancel button becomes End
                    // Call.
                    far("OnProvisionalResponse", new _DVaxSIPUserAgentOCXEvents_OnProvisionalResponseEvent { statusCode = 180 });
                    Assert.Equal("End Call", d.Get<Button>("cmdStatusCancel").Text);
                    far("OnSuccessToConnect", new _DVaxSIPUserAgentOCXEvents_OnSuccessToConnectEvent());
                    Assert.Equal("Call Active", status.Text);
                    d.Click("cmdStatusCancel");
                    Assert.Empty(lines());

                    PageZone(d);
                    // The page dials each member of zone 1, and the numbers are sorted before
                    // comparing.
                    Assert.Equal(new[] { "201", "202" }, lines().OrderBy(l => l));
                    d.Click("cmdStatusCancel");
                    Assert.Empty(lines());

                    // An incoming call from 201 is matched to the resident with that phone number.
                    far("OnIncomingCall", new _DVaxSIPUserAgentOCXEvents_OnIncomingCallEvent { callId = "c1", userName = "201" });
                    d.St.Pump(() => d.Get<Control>("pnlCallerID").Visible);
                    Assert.Equal("Receiving a Call from Dunn, Carl", d.Get<Label>("lblReceive").Text);
                    d.Touch("picCallerID", "MouseDown", 20, 20);     // the row's call-back icon takes the call
                    d.Touch("picCallerID", "MouseUp", 20, 20);
                    // Taking the call adds it to lines under its call id.
                    Assert.Equal(new[] { "c1" }, lines());
                    Assert.Equal("V", d.Scalar("Select voipCallId From QwikID Where callNumber = '201'"));
                }
            }
            finally
            {
                AxVaxSIPUserAgentOCX.AcceptLicenceForTests(false);
            }
        }

        class ToLoopback : IWebRequestCreate
        {
            /// <summary>
            /// The base URL for every redirected request, set by the weather test before it
            /// registers the prefixes.
            /// </summary>
            public static string To;
            public WebRequest Create(Uri uri) => WebRequest.CreateHttp(To + uri.PathAndQuery);
        }

        [Fact]
        public void WeatherIsLookedUpByZipAndTheForecastFetchedForItsPlace()
        {
            using (Door d = Station("Update Settings Set zip = '10001'"))
            using (new Cloud(d.St))
            using (HttpListener web = new HttpListener())
            {
                web.Prefixes.Add((ToLoopback.To = Loopback()) + "/");
                web.Start();
                // The station names the two HTTPS hosts in its code; .NET's request registry sends them here.
                WebRequest.RegisterPrefix("https://maps.googleapis.com/", new ToLoopback());
                WebRequest.RegisterPrefix("https://api.forecast.io/", new ToLoopback());
                d.St.Start();
                // The geocode answer supplies the city and the coordinates that the forecast
                // request then uses.
                Assert.StartsWith("/maps/api/geocode/json?address=10001&", Answer(d.St, web, "{'results':[{'address_components':[{'short_name':'New York','types':['locality']}]," +
                    "'geometry':{'location':{'lat':40.75,'lng':-73.99}}}]}", false));
                Assert.EndsWith("/40.75,-73.99", Answer(d.St, web, "{'currently':{'temperature':46.6,'icon':'rain'}}", false));
                // The 46.6 degree temperature appears as "47".
                d.St.Pump(() => d.Get<string>("weatherTmp") == "47" && !string.IsNullOrEmpty(d.Get<string>("weatherIcon")));
                Assert.Equal("New York", d.Get<string>("currentCity"));
                Assert.EndsWith(Path.Combine("weather", "12.png"), d.Get<string>("weatherIcon"));   // rain
            }
        }
    }
}
