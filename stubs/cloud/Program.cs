// Stands in for the outside servers the PelviRio programs name by host, all on 127.0.0.1:
//  - the "AM" cloud relay (GlobalClass.aeAMServer: relay.example:8080 for the hub, s1.pelvirio.example:80 for the
//    station): "+OK CONN" on connect, H5ID/E5ID logins answered with "+OK INID n" (numbers kept in the state folder),
//    "+OK AETE" to keep-alives, RCAM recorded, and DOOR/MOBI from a "mobile app" relayed to that installation;
//  - the portal API (GlobalClass.apiUrl, https://portal.example/service/): sendNotification.php and
//    sendTextNotification.php push to the mobile apps signed in for that resident and answer {"notificationsSent":n};
//    backupUpload.php stores the uploaded file and answers {"status","message"};
//  - the geocoding API (maps.googleapis.com/maps/api/geocode/json) and the forecast API (api.forecast.io/forecast/..),
//    answered from the places and days in weather.json;
//  - a Golmar E100 intercom on port 59703 (Entries.golmarE100IP): 'P',1,ip1..ip4 rings a resident station, 'Q'
//    cancels; each is answered with the status byte 'p'.
// The mobile app is driven by lines on stdin or on the control port 127.0.0.1:8099:
//   app <instId> <resId>    sign this console/connection in as that resident's app (it then gets the pushes)
//   door <instId> <resId>   release the door for that resident's call      mobi <instId> <resId>  answered by the app
//   list                    logged-in installations and apps
//   video <instId> [camId]  ask that installation's stations for video (CLNK to a UDP end point of the "app" here,
//                           which answers each datagram for a minute and prints the hole punch and the frames)
// Run: dotnet Cloud.dll [--state /tmp/pelvirio-cloud] [--https-port 443] [--http-port 0]  (setup.sh makes the certificate)
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace CloudStandIn
{
    class Link { public NetworkStream S; public long InstId; public string Who = "?"; public DateTime Seen = DateTime.Now; }

    static class Program
    {
        const string Term = ":tAEStr";
        static readonly object Gate = new object();
        static readonly List<Link> Links = new List<Link>();
        static readonly List<(long inst, long res, TextWriter w)> Apps = new List<(long, long, TextWriter)>();
        static readonly Dictionary<string, long> Installs = new Dictionary<string, long>();
        static string State = "/tmp/pelvirio-cloud";

        static async Task Main(string[] args)
        {
            string Arg(string n, string d) { int i = Array.IndexOf(args, n); return i >= 0 && i + 1 < args.Length ? args[i + 1] : d; }
            State = Arg("--state", State);
            Directory.CreateDirectory(State);
            string instFile = Path.Combine(State, "installations.txt");
            if (File.Exists(instFile))
                foreach (var l in File.ReadAllLines(instFile)) { var p = l.Split('\t'); Installs[p[0]] = long.Parse(p[1]); }

            foreach (int port in new[] { 8080, 80 }) Listen(port, RelayClient);
            Listen(59703, Golmar);
            Listen(8099, async c => { using var s = c.GetStream(); var w = new StreamWriter(s) { AutoFlush = true }; await Control(new StreamReader(s), w); });
            _ = Task.Run(() => Control(Console.In, Console.Out));

            var b = WebApplication.CreateBuilder();
            b.Logging.ClearProviders();
            int https = int.Parse(Arg("--https-port", "443")), http = int.Parse(Arg("--http-port", "0"));
            string crt = Path.Combine(State, "portal.crt");
            b.WebHost.ConfigureKestrel(o =>
            {
                if (https > 0) o.Listen(IPAddress.Loopback, https, l => l.UseHttps(X509Certificate2.CreateFromPemFile(crt, Path.ChangeExtension(crt, ".key"))));
                if (http > 0) o.Listen(IPAddress.Loopback, http);
            });
            var app = b.Build();
            app.MapPost("/service/sendNotification.php", async (HttpRequest r) => Push(await r.ReadFormAsync(), "call"));
            app.MapPost("/service/sendTextNotification.php", async (HttpRequest r) => Push(await r.ReadFormAsync(), "text"));
            app.MapPost("/service/backupUpload.php", async (HttpRequest r) => await Backup(r));
            app.MapGet("/maps/api/geocode/json", (string address) => Weather.Geocode(address));
            // The key segment of the path is neither bound nor checked, so any key is accepted,
            // unlike the real forecast API, which refuses an unknown key.
            app.MapGet("/forecast/{key}/{where}", (string where) => Weather.Forecast(where));
            Console.WriteLine("cloud stand-in: relay 8080/80, E100 59703, control 8099, https " + https + (http > 0 ? ", http " + http : "") + ", state " + State);
            await app.RunAsync();
        }

        static void Listen(int port, Func<TcpClient, Task> serve)
        {
            var l = new TcpListener(IPAddress.Loopback, port);
            l.Start();
            _ = Task.Run(async () => { while (true) { var c = await l.AcceptTcpClientAsync(); _ = Task.Run(async () => { try { await serve(c); } catch (Exception e) { Console.WriteLine(port + ": " + e.Message); } finally { c.Dispose(); } }); } });
        }

        static void Send(Link k, string msg)
        {
            byte[] b = Encoding.UTF8.GetBytes(msg + Term);
            try { lock (k) k.S.Write(b, 0, b.Length); } catch (Exception e) { Console.WriteLine("relay: send to " + k.Who + " failed - " + e.Message); }
        }

        static async Task RelayClient(TcpClient c)
        {
            var k = new Link { S = c.GetStream(), Who = c.Client.RemoteEndPoint.ToString() };
            lock (Gate) Links.Add(k);
            try
            {
                Send(k, "+OK CONN");
                var buf = new StringBuilder(); var b = new byte[4096]; int n;
                while ((n = await k.S.ReadAsync(b)) > 0)
                {
                    buf.Append(Encoding.UTF8.GetString(b, 0, n));
                    for (int i; (i = buf.ToString().IndexOf(Term)) >= 0; buf.Remove(0, i + Term.Length))
                        if (i > 0) RelayMessage(k, buf.ToString(0, i));
                }
            }
            catch (Exception e) when (e is IOException || e is ObjectDisposedException) { }
            finally { lock (Gate) Links.Remove(k); Console.WriteLine("relay: " + k.Who + " left"); }
        }

        static void RelayMessage(Link k, string m)
        {
            string cmd = m.Length >= 4 ? m.Substring(0, 4).ToUpper() : m, data = m.Length > 5 ? m.Substring(5) : "";
            string[] f = data.Split('\0');
            k.Seen = DateTime.Now;
            switch (cmd)
            {
                case "H5ID":
                case "E5ID":
                    if (f[0] == "") { Console.WriteLine("relay: " + cmd + " without an installation id from " + k.Who + ", link dropped"); k.S.Close(); return; }
                    k.InstId = InstallationNumber(f[0]);
                    k.Who = (cmd == "H5ID" ? "hub" : "station entry " + (f.Length > 1 ? f[1] : "?")) + " of " + f[0] + " (instId " + k.InstId + ")";
                    Console.WriteLine("relay: " + k.Who + " logged in");
                    Send(k, "+OK INID " + k.InstId);
                    break;
                case "AETE": Send(k, "+OK AETE"); break;
                case "RCAM": Console.WriteLine("relay: " + k.Who + " has remote camera " + string.Join(" ", f.Skip(2))); break;
                default: Console.WriteLine("relay: " + k.Who + " sent " + m.Replace('\0', '|')); break;
            }
        }

        static long InstallationNumber(string id)
        {
            lock (Gate)
            {
                if (!Installs.TryGetValue(id, out long n))
                {
                    Installs[id] = n = Installs.Count == 0 ? 1 : Installs.Values.Max() + 1;
                    File.AppendAllText(Path.Combine(State, "installations.txt"), id + "\t" + n + "\n");
                }
                return n;
            }
        }

        static async Task Control(TextReader r, TextWriter w)
        {
            for (string line; (line = await r.ReadLineAsync()) != null;)
            {
                string[] a = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
                if (a.Length == 0) continue;
                long inst = 0, res = 0;
                bool ids = a.Length == 3 && long.TryParse(a[1], out inst) && long.TryParse(a[2], out res);
                switch (a[0].ToLower())
                {
                    case "app" when ids:
                        lock (Gate) Apps.Add((inst, res, w));
                        w.WriteLine("app signed in for resident " + res + " of instId " + inst);
                        break;
                    case "door" when ids:
                    case "mobi" when ids:
                        List<Link> to;
                        lock (Gate) to = Links.Where(k => k.InstId == inst).ToList();
                        foreach (var k in to) Send(k, "+OK " + a[0].ToUpper() + " " + res);
                        w.WriteLine(a[0].ToUpper() + " " + res + " sent to " + to.Count + " connection(s) of instId " + inst);
                        break;
                    case "video" when a.Length >= 2 && long.TryParse(a[1], out inst):
                        var u = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));
                        string link = u.Client.LocalEndPoint + (a.Length > 2 ? "\0" + a[2] : "");
                        lock (Gate) to = Links.Where(k => k.InstId == inst).ToList();
                        foreach (var k in to) Send(k, "+OK CLNK " + link);
                        w.WriteLine("CLNK " + link.Replace('\0', '|') + " sent to " + to.Count + " connection(s) of instId " + inst);
                        _ = Task.Run(async () =>
                        {
                            var end = DateTime.Now.AddMinutes(1);
                            try
                            {
                                for (int n = 0; DateTime.Now < end;)
                                {
                                    var r = u.ReceiveAsync();
                                    if (await Task.WhenAny(r, Task.Delay(end - DateTime.Now)) != r) break;
                                    if (n++ == 0 || r.Result.Buffer.Length > 1) w.WriteLine("video from " + r.Result.RemoteEndPoint + ": " + (r.Result.Buffer.Length > 1 ? "frame of " + r.Result.Buffer.Length + " bytes" : "hole punched"));
                                    await u.SendAsync(new byte[1], 1, r.Result.RemoteEndPoint);
                                }
                                w.WriteLine("video " + link.Replace('\0', '|') + " closed");
                            }
                            catch (Exception e) { Console.WriteLine("video: " + e.Message); }
                            finally { u.Dispose(); }
                        });
                        break;
                    case "list":
                        lock (Gate)
                        {
                            foreach (var k in Links) w.WriteLine("link: " + k.Who + ", last message " + k.Seen.ToString("T"));
                            foreach (var p in Apps) w.WriteLine("app: resident " + p.res + " of instId " + p.inst);
                        }
                        break;
                    default: w.WriteLine("commands: app|door|mobi <instId> <resId>, video <instId> [camId], list"); break;
                }
            }
            lock (Gate) Apps.RemoveAll(p => p.w == w);
        }

        static IResult Push(IFormCollection f, string kind)
        {
            long.TryParse(f["instId"], out long inst); long.TryParse(f["resId"], out long res);
            string text = kind == "call" ? "visitor calling at entry " + f["entryId"] : f["msg"] + " (" + f["dateTime"] + ", entry " + f["entryId"] + ")";
            List<TextWriter> to;
            // resId 0 is the station's group message: every app of the installation.
            lock (Gate) to = Apps.Where(p => p.inst == inst && (p.res == res || (kind == "text" && res == 0))).Select(p => p.w).ToList();
            string line = DateTime.Now.ToString("s") + " push " + kind + " instId " + inst + " resId " + res + ": " + text + (f["isDevelopment"] == "true" ? " [development]" : "") + " -> " + to.Count + " app(s)";
            Console.WriteLine("portal: " + line);
            File.AppendAllText(Path.Combine(State, "notifications.log"), line + "\n");
            foreach (var w in to) try { w.WriteLine("PUSH " + kind + " resident " + res + ": " + text); } catch { }
            return Results.Json(new { notificationsSent = to.Count });
        }

        static async Task<IResult> Backup(HttpRequest r)
        {
            long.TryParse(r.Query["instId"], out long inst);
            bool known; lock (Gate) known = Installs.ContainsValue(inst);
            if (!known) return Results.Json(new { status = "ERROR", message = "Unknown installation " + inst });
            var form = await r.ReadFormAsync();
            if (form.Files.Count == 0) return Results.Json(new { status = "ERROR", message = "No file" });
            var file = form.Files[0];
            string dir = Path.Combine(State, "backups", inst.ToString());
            Directory.CreateDirectory(dir);
            string path = Path.Combine(dir, Path.GetFileName(file.FileName.Replace('\\', '/')));
            using (var o = File.Create(path)) await file.CopyToAsync(o);
            Console.WriteLine("portal: backup of instId " + inst + " stored in " + path + " (" + file.Length + " bytes)");
            return Results.Json(new { status = "OK", message = "Stored " + Path.GetFileName(path) + " (" + file.Length + " bytes)" });
        }

        static async Task Golmar(TcpClient c)
        {
            var s = c.GetStream(); var b = new byte[1]; var ip = new byte[5];
            Console.WriteLine("E100: station connected from " + c.Client.RemoteEndPoint);
            while (await s.ReadAsync(b) > 0)
            {
                if (b[0] == 'P') { await s.ReadExactlyAsync(ip); Console.WriteLine("E100: " + (ip[0] == 1 ? "ringing resident station " + string.Join(".", ip.Skip(1)) : "unknown P function " + ip[0])); }
                else if (b[0] == 'Q') Console.WriteLine("E100: call cancelled");
                else { Console.WriteLine("E100: unknown byte " + b[0]); continue; }
                await s.WriteAsync(new[] { (byte)'p' });
            }
            Console.WriteLine("E100: station left");
        }
    }

    static class Weather
    {
        static JsonArray Places => JsonNode.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "weather.json")))["places"].AsArray();
        static long Unix(DateTime t) => new DateTimeOffset(t).ToUnixTimeSeconds();

        public static IResult Geocode(string address)
        {
            // Only a zip code listed in weather.json, matched exactly after trimming, is found
            // here; a street address or city name gives ZERO_RESULTS, whereas the Google service
            // geocodes free-form addresses.
            var p = Places.FirstOrDefault(x => (string)x["zip"] == address?.Trim());
            if (p == null) return Results.Json(new { results = new object[0], status = "ZERO_RESULTS" });
            string zip = (string)p["zip"], city = (string)p["city"], state = (string)p["state"];
            return Results.Json(new
            {
                results = new[] { new {
                    address_components = new[] {
                        new { long_name = zip, short_name = zip, types = new[] { "postal_code" } },
                        new { long_name = city, short_name = city, types = new[] { "locality", "political" } },
                        new { long_name = (string)p["stateName"], short_name = state, types = new[] { "administrative_area_level_1", "political" } } },
                    formatted_address = city + ", " + state + " " + zip,
                    geometry = new { location = new { lat = (double)p["lat"], lng = (double)p["lng"] } } } },
                status = "OK"
            });
        }

        // The nearest place in weather.json; its list of days is laid over the coming week from today's day of the year.
        public static IResult Forecast(string where)
        {
            // Only the first two comma-separated numbers are used; a third value, which the real
            // API reads as the time of a past or future forecast, is parsed and then ignored here.
            var ll = where.Split(',').Select(double.Parse).ToArray();
            // Picks the place with the smallest squared difference in degrees, however far away it
            // is, so any point gets some listed place's weather; the real service forecasts for
            // the point itself.
            var p = Places.OrderBy(x => Math.Pow((double)x["lat"] - ll[0], 2) + Math.Pow((double)x["lng"] - ll[1], 2)).First();
            var days = p["days"].AsArray();
            DateTime now = DateTime.Now, today = DateTime.Today;
            // Example: with 10 days listed and today the 45th day of the year, today uses index 5
            // and the eighth daily entry uses index 2 (52 % 10), so the week repeats the list
            // instead of following real weather.
            JsonNode Day(int i) => days[(today.DayOfYear + i) % days.Count];
            DateTime At(int i, string hm) => today.AddDays(i) + TimeSpan.Parse(hm);
            var daily = Enumerable.Range(0, 8).Select(i => new
            {
                time = Unix(today.AddDays(i)), summary = (string)Day(i)["summary"], icon = (string)Day(i)["icon"],
                sunriseTime = Unix(At(i, (string)Day(i)["sunrise"])), sunsetTime = Unix(At(i, (string)Day(i)["sunset"])),
                temperatureMin = (double)Day(i)["min"], temperatureMax = (double)Day(i)["max"],
                precipProbability = (double)Day(i)["precip"], precipType = (string)Day(i)["precipType"]
            }).ToList();
            var d = Day(0);
            // Coldest at 03:00, warmest at 15:00; apparent temperature by the NWS wind-chill formula.
            double t = (double)d["min"] + ((double)d["max"] - (double)d["min"]) * (1 - Math.Cos(2 * Math.PI * (now.TimeOfDay.TotalHours - 3) / 24)) / 2;
            double v = (double)d["wind"], vp = Math.Pow(v, 0.16);
            // Only the wind-chill case changes the apparent temperature; above 50° or at 3 mph or
            // less it equals the air temperature, with none of the heat-index adjustment the real
            // service makes for hot, humid air.
            double feel = t <= 50 && v > 3 ? 35.74 + 0.6215 * t - 35.75 * vp + 0.4275 * t * vp : t;
            bool night = now < At(0, (string)d["sunrise"]) || now > At(0, (string)d["sunset"]);
            string icon = (string)d["icon"];
            if (night) icon = icon.Replace("-day", "-night");
            return Results.Json(new
            {
                latitude = ll[0], longitude = ll[1],
                currently = new { time = Unix(now), summary = (string)d["now"], icon, temperature = Math.Round(t, 2), apparentTemperature = Math.Round(feel, 2), humidity = (double)d["humidity"], windSpeed = v, windBearing = (double)d["bearing"] },
                daily = new { summary = "Highs from " + daily.Skip(1).Min(x => x.temperatureMax) + "° to " + daily.Skip(1).Max(x => x.temperatureMax) + "° this week.", icon = daily[1].icon, data = daily }
            });
        }
    }
}
