/*
 * Drives a real station form through packages, resident messages, photos and cameras, with the
 * user's clicks replayed as the form's own buttons and handlers. Each test builds the station with
 * Station, which upgrades the schema and seeds one entry and two residents. A HubEnd made before
 * Start moves GlobalClass.hubPort to its own loopback port, so the station's hub link lands there
 * and its messages can be read back. A Camera serves a JPEG or an MJPEG stream on loopback for the
 * photo and scanner tests. Results are checked on the form's controls and through direct queries
 * (Scalar, Column), most of them inside Pump because the station writes logs and sends messages
 * from background work.
 */
extern alias station;
using System;
using System.Collections;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Xunit;
using GlobalClass = station::QwikAccessEditor.GlobalClass;

namespace PelviRio.Tests
{
    /// <summary>
    /// The station's packages, messages, photos and cameras: the station started by its own constructor
    /// (StationForm), the user's clicks as its own buttons and handlers, the hub's end of the link and an
    /// MJPEG camera played here on loopback.
    /// </summary>
    public class StationPackageTests
    {
        /// <summary>An IP camera: /still.jpg gives one JPEG, any other path an MJPEG stream of it.</summary>
        internal sealed class Camera : IDisposable
        {
            /// <summary>
            /// Port 0 lets the system pick a free port; Url reads the chosen one back once the
            /// listener has started.
            /// </summary>
            readonly TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            public readonly string Url;

            /// <summary>
            /// With no image given, a 64x48 test JPEG is served.
            /// </summary>
            public Camera(byte[] jpeg = null)
            {
                jpeg = jpeg ?? TestImages.Jpeg(64, 48);
                listener.Start();
                Url = "http://127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port + "/";
                // The accept loop runs until Dispose stops the listener, which makes
                // AcceptTcpClient throw SocketException and ends the thread; being a background
                // thread, it never holds the process open.
                new Thread(() =>
                {
                    try
                    {
                        while (true)
                        {
                            TcpClient c = listener.AcceptTcpClient();
                            // Each client gets its own thread, so a stream still playing to one
                            // client does not block a still download by another.
                            new Thread(() => Serve(c, jpeg)) { IsBackground = true }.Start();
                        }
                    }
                    catch (SocketException) { }
                }) { IsBackground = true }.Start();
            }

            static void Serve(TcpClient c, byte[] jpeg)
            {
                using (c)
                using (NetworkStream s = c.GetStream())
                {
                    StreamReader r = new StreamReader(s);
                    // Only the request line matters; the header lines are read up to the blank
                    // line and dropped.
                    string get = r.ReadLine() ?? "";
                    while (!string.IsNullOrEmpty(r.ReadLine())) { }
                    // "GET /still.jpg HTTP/1.1" contains ".jpg" and gets one image, while "GET
                    // /video.mjpg" does not (the dot is followed by 'm'), so it gets the stream.
                    bool still = get.Contains(".jpg");
                    Action<string> write = t => { byte[] b = Encoding.ASCII.GetBytes(t); s.Write(b, 0, b.Length); };
                    // A client that hangs up mid-stream surfaces as an IOException, which ends
                    // this connection quietly.
                    try
                    {
                        write("HTTP/1.0 200 OK\r\nContent-Type: " + (still ? "image/jpeg\r\nContent-Length: " + jpeg.Length : "multipart/x-mixed-replace; boundary=frame") + "\r\n\r\n");
                        // One pass for a still; for a stream, 600 frames 100 ms apart, about a
                        // minute of video.
                        for (int i = 0; i < (still ? 1 : 600); i++)
                        {
                            if (!still) write("--frame\r\nContent-Type: image/jpeg\r\nContent-Length: " + jpeg.Length + "\r\n\r\n");
                            s.Write(jpeg, 0, jpeg.Length);
                            if (!still) { write("\r\n"); Thread.Sleep(100); }
                        }
                    }
                    catch (IOException) { }
                }
            }

            /// <summary>
            /// Only stops new connections; streams already being served run on until their client
            /// leaves or the frames run out.
            /// </summary>
            public void Dispose() { listener.Stop(); }
        }

        /// <summary>The hub's end of the station's link (GlobalClass.hubPort): collects what the station sends.</summary>
        sealed class HubEnd : IDisposable
        {
            readonly TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            readonly StationForm st;
            /// <summary>
            /// The single connection from the station, accepted lazily inside Pump the first time
            /// one is pending.
            /// </summary>
            Socket s;
            /// <summary>
            /// Everything received so far, kept across calls, so each Expect also counts messages
            /// an earlier Expect already returned.
            /// </summary>
            string text = "";

            public HubEnd(StationForm st)
            {
                this.st = st;
                listener.Start();
                // The station connects to GlobalClass.hubPort, so this must run before
                // StationForm.Start for the link to come here.
                GlobalClass.hubPort = ((IPEndPoint)listener.LocalEndpoint).Port;
            }

            /// <summary>The messages (terminator taken off) that start with prefix, once there are count of them.</summary>
            public string[] Expect(string prefix, int count)
            {
                string[] found = null;
                // Each pass of the form's message loop accepts a pending connection, drains the
                // bytes waiting and re-splits the whole text on the ":AEStr" terminator, for
                // example "SPAG 1234\0x:AEStrSEML a:AEStr" gives "SPAG 1234\0x", "SEML a" and an
                // empty tail. The wait lasts 20 seconds, after which Pump fails the test.
                st.Pump(() =>
                {
                    if (s == null && listener.Pending()) s = listener.AcceptSocket();
                    byte[] b = new byte[4096];
                    while (s != null && s.Available > 0) text += Encoding.UTF8.GetString(b, 0, s.Receive(b));
                    found = text.Split(new[] { ":AEStr" }, StringSplitOptions.None).Where(m => m.StartsWith(prefix)).ToArray();
                    return found.Length >= count;
                }, 20000);
                return found;
            }

            public void Send(string m)
            {
                // Waits for the station's connection, accepting it if it is pending, before
                // writing the message with its terminator.
                st.Pump(() => s != null || listener.Pending() && (s = listener.AcceptSocket()) != null);
                s.Send(Encoding.UTF8.GetBytes(m + ":AEStr"));
            }

            public void Dispose()
            {
                s?.Close();
                listener.Stop();
                // Later stations built in this process then use 9286 rather than this closed port.
                GlobalClass.hubPort = 9286;
            }
        }

        /// <summary>
        /// Entry 1 ("Lobby") with the mail room, messaging and photos on, and two residents with pager capcodes
        /// and e-mail notification addresses; the schema upgraded as the station's start does, then sql.
        /// </summary>
        static StationForm Station(string cameraUrl, string sql = "")
        {
            // StationForm's constructor points GlobalClass at the test database and clears the
            // upgrade flags; Seed then upgrades the schema before running this SQL.
            StationForm st = new StationForm();
            // A null cameraUrl gives camera 0 with an empty ipCamURL, any other gives camera 1
            // with that URL. The residents are in zone ",1,", Ann with capcode 1234 and Bob with
            // 5678, which the pager checks expect. The caller's sql runs last, so it can refer to
            // these rows.
            st.Seed("Insert Into Entries (entryId, entryName, welcomeTime, usingModem, displayStaff, usingSerialCommPort, camera, ipCamURL, minimize, voice, dName, dSuite, dFloor, dBuilding, " +
                "dButton1, dButton2, dButton3, slideShow, slideChange, hideSlideText, holidayThemed, hideHolidayText, callBoxTime, usingSTR, strQwikID, " +
                "canTurnOnDoorMon, hideKeyboard, sortBySuite, displayNotes, displayPhoto, takePhotos, firstNameSearch, canEditMailRoom, displayPackageIcon, requireSignature, scanPackages, messaging, displayQwikCAM) Values " +
                "(1, 'Lobby', 30, 0, 0, 0, " + (cameraUrl == null ? "0, ''" : "1, '" + cameraUrl + "'") + ", 0, 0, 1, 1, 0, 0, 1, 0, 0, 0, 5, 0, 0, 0, 30, 0, 0, 0, 0, 0, 0, 1, 1, 0, 1, 1, 1, 1, 1, 1);" +
                "Update Settings Set emailAddress = 'lobby@example.test', emailServer = '127.0.0.1', pagerCommPort = 4;" +
                "Insert Into Names (firstName, lastName, company, suite, resType, priority, hide, sortField, inZone, capcode, hideBut1, hideBut2, hideBut3) Values " +
                "('Ann', 'Baker', '', '101', 'R', 0, 0, 'Baker', ',1,', '1234', 0, 0, 0), ('Bob', 'Cole', '', '102', 'R', 0, 0, 'Cole', ',1,', '5678', 0, 0, 0);" +
                "Insert Into Notification (resId, email) Values (1, 'ann@example.test'), (2, 'bob@example.test');" + sql);
            return st;
        }

        /// <summary>
        /// ExecuteScalar gives the first column of the first row, DBNull.Value for an SQL NULL and
        /// null when there is no row; the checks below rely on "as DateTime?" and "is byte[]" both
        /// failing for DBNull.
        /// </summary>
        static object Scalar(string sql)
        {
            using (SqlConnection cn = new station::PelviRio.DatabaseConnection().cn)
            using (SqlCommand cmd = new SqlCommand(sql, cn))
                return cmd.ExecuteScalar();
        }

        static string[] Column(string sql)
        {
            using (SqlConnection cn = new station::PelviRio.DatabaseConnection().cn)
            using (SqlDataReader r = new SqlCommand(sql, cn).ExecuteReader())
                return Enumerable.Range(0, int.MaxValue).TakeWhile(i => r.Read()).Select(i => Convert.ToString(r[0])).ToArray();
        }

        static void Click(StationForm st, string button) => st.Get<Button>(button).PerformClick();

        /// <summary>A touch on an icon: shown and inside its panel, where a user can reach it; then its click handler.</summary>
        static void Handler(StationForm st, string method)
        {
            // The field name is the handler's name up to its first '_', so "picPackageDis_Click"
            // finds picPackageDis; a name with no '_' makes Substring throw.
            Control c = st.Get<Control>(method.Substring(0, method.IndexOf('_')));
            // A control that is hidden or lies outside its parent's client area could not be
            // touched, so the test fails before the handler runs.
            Assert.True(c.Visible && c.Parent.ClientRectangle.Contains(c.Bounds), c.Name + " " + c.Bounds + " in " + c.Parent.ClientSize);
            st.Call(method, c, EventArgs.Empty);
        }

        /// <summary>The resident signs on the pad (the pen drawn across it) and presses OK.</summary>
        static bool Sign(Form f)
        {
            // The pad is the single SigPlusNET among the dialog's direct controls; OnMouseDown and
            // OnMouseMove are protected, hence the reflection.
            Control pad = f.Controls.OfType<station::SigPlusNET.SigPlusNET>().Single();
            MethodInfo down = typeof(Control).GetMethod("OnMouseDown", BindingFlags.NonPublic | BindingFlags.Instance);
            MethodInfo move = typeof(Control).GetMethod("OnMouseMove", BindingFlags.NonPublic | BindingFlags.Instance);
            down.Invoke(pad, new object[] { new MouseEventArgs(MouseButtons.Left, 1, 20, 20, 0) });
            // Seventeen moves from x 30 to 190, y rising with x / 4 (integer division): (30, 27)
            // through (190, 67).
            for (int x = 30; x < 200; x += 10) move.Invoke(pad, new object[] { new MouseEventArgs(MouseButtons.Left, 0, x, 20 + x / 4, 0) });
            f.Controls.OfType<Button>().Single(b => b.Text == "OK").PerformClick();
            // True tells the StationForm dialog timer that this form is handled, so it is neither
            // closed nor recorded in Messages.
            return true;
        }

        [Fact]
        public void PackagesAddedArePickedUpWithTheSignatureAndDeleted()
        {
            using (StationForm st = Station(null))
            {
                st.Start();
                // Call finds the method by the argument types, so the id must stay a long (1L) to
                // match ContactSelected(long, string, bool, bool).
                st.Call("ContactSelected", 1L, "R", false, false);
                Handler(st, "picPackageDis_Click");
                Assert.True(st.Get<Control>("pnlPackages").Visible);
                ComboBox types = st.Get<ComboBox>("cboPackageTypes");
                foreach (string type in new[] { "Federal Express", "DHL", "US Postal Service" })
                {
                    types.SelectedItem = type;
                    Click(st, "cmdAddPackage");
                }
                ListView list = st.Get<ListView>("lstPackages");
                Assert.Equal(3, list.Items.Count);
                Assert.Equal(3, Convert.ToInt32(Scalar("Select Count(*) From Packages Where nameId = 1 And pickUpDate Is Null")));
                // The delivery log rows are written after the add returns, so the count is waited
                // for rather than asserted at once.
                st.Pump(() => Convert.ToInt32(Scalar("Select Count(*) From Logs Where action = 'Package Delivery' And residentId = 1")) == 3);

                // one picked up with the resident's signature: with no camera it is the log row's photo
                st.Dialog = Sign;
                // Sub-item 3 holds the package's id, which is both Packages.id and the data of its
                // pickup log row.
                string dhl = list.Items.Cast<ListViewItem>().Single(i => i.Text == "DHL").SubItems[3].Text;
                list.Items.Cast<ListViewItem>().Single(i => i.Text == "DHL").Selected = true;
                Click(st, "cmdSelPickUp");
                Assert.NotNull(Scalar("Select pickUpDate From Packages Where id = " + dhl) as DateTime?);
                st.Pump(() => Scalar("Select photo From Logs Where action = 'Package Pickup' And data = '" + dhl + "'") is byte[]);
                Assert.Equal(2, list.Items.Count);

                // one deleted
                st.Dialog = f => { f.Controls.OfType<Button>().First(b => b.DialogResult == DialogResult.Yes || b.Text.Replace("&", "") == "Yes").PerformClick(); return true; };
                list.Items[0].Selected = true;
                string deleted = list.Items[0].SubItems[3].Text;
                Click(st, "cmdDeletePackage");
                Assert.Equal(0, Convert.ToInt32(Scalar("Select Count(*) From Packages Where id = " + deleted)));
                // Three added, DHL picked up, one deleted: one row left.
                Assert.Single(list.Items);

                // the rest picked up at once: signed again
                st.Dialog = Sign;
                Click(st, "cmdAllPickedUp");
                Assert.Equal(0, Convert.ToInt32(Scalar("Select Count(*) From Packages Where pickUpDate Is Null")));
                // Two pickups carry a photo: DHL's and the last package's.
                st.Pump(() => Convert.ToInt32(Scalar("Select Count(*) From Logs Where action = 'Package Pickup' And photo Is Not Null")) == 2);
                // The single-character '_' in Like keeps only table names one letter past
                // "Packages": three adds (A), the DHL pickup (U), the delete (R) and the last
                // pickup (U), in that order.
                Assert.Equal(new[] { "PackagesA", "PackagesA", "PackagesA", "PackagesU", "PackagesR", "PackagesU" }, Column("Select tableName From UpdateQueue Where tableName Like 'Packages_' Order By id"));
            }
        }

        [Fact]
        public void ClosingThePackagesMailsTheResidentTheNewOnesThroughTheHubAndTellsTheApp()
        {
            // the resident has the app (Emails): its text is Settings.emailMsg filled in, posted to the portal (apiUrl)
            FieldInfo api = typeof(GlobalClass).GetField("apiUrl");
            // Kept to be put back in finally, since GlobalClass is static and shared by every test
            // in the process.
            object apiUrl = api.GetValue(null);
            // Binding to port 0 and stopping again gives a free port for the portal's address.
            TcpListener free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            api.SetValue(null, "http://127.0.0.1:" + ((IPEndPoint)free.LocalEndpoint).Port + "/service/");
            free.Stop();
            // HttpListener needs a prefix ending in '/', which the apiUrl above has.
            HttpListener portal = new HttpListener();
            portal.Prefixes.Add((string)api.GetValue(null));
            portal.Start();
            try
            {
                // The message template uses the #name#, #type#, #tracking# and #location#
                // placeholders; the Emails row marks Ann as an app user.
                using (StationForm st = Station(null, "Update Settings Set emailMsg = '#name#: #type# (#tracking#) at #location#';" +
                    "Insert Into Emails (resId, email) Values (1, 'ann@example.test');"))
                using (HubEnd hub = new HubEnd(st))
                {
                    st.Start();
                    // Without an instId the posted form would not carry instId=7.
                    typeof(station::PelviRio.frmMain).GetField("instId", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(st.Form, 7L);   // as the app relay's INID gives it
                    st.Call("ContactSelected", 1L, "R", false, false);
                    Handler(st, "picPackageDis_Click");
                    foreach (string type in new[] { "DHL", "Federal Express" })
                    {
                        st.Get<ComboBox>("cboPackageTypes").SelectedItem = type;
                        Click(st, "cmdAddPackage");
                    }
                    st.Exec("Update Packages Set trackingCode = '1Z99' Where packageType = 3");   // as a scan gives it
                    // The wait for the station's request starts before the close that makes it and
                    // is finished through Pump below.
                    System.Threading.Tasks.Task<HttpListenerContext> app = portal.GetContextAsync();
                    // The same icon toggles the panel; closing it sends the notices for the
                    // packages added while it was open.
                    Handler(st, "picPackageDis_Click");   // closes the panel
                    Assert.False(st.Get<Control>("pnlPackages").Visible);
                    // to the resident's Notification address: name, entry, the types added and their tracking codes
                    Assert.Equal(new[] { "SEML ann@example.test\0Baker, Ann\0\0\01\0Baker, Ann\0Federal Express And DHL\01Z99" }, hub.Expect("SEML ", 1));
                    st.Pump(() => app.IsCompleted);
                    // The posted body is URL-encoded form data, decoded here to compare as plain
                    // text.
                    string form = WebUtility.UrlDecode(new StreamReader(app.Result.Request.InputStream).ReadToEnd());
                    // Closing the response answers the station's request.
                    app.Result.Response.Close();
                    Assert.Equal("/service/sendTextNotification.php", app.Result.Request.Url.AbsolutePath);
                    // StartsWith, because more fields follow the message after the '&'.
                    Assert.StartsWith("instId=7&resId=1&entryId=1&msg=Baker, Ann: Federal Express And DHL (1Z99) at PelviRio - Lobby&", form);
                }
            }
            finally
            {
                portal.Close();
                api.SetValue(null, apiUrl);
            }
        }

        [Fact]
        public void MessagesGoToTheResidentsPagerAndMailAndToEveryoneThroughTheHub()
        {
            // A Notification row with resId 0 is not tied to a resident; it shows up as the third
            // address of the group mail.
            using (StationForm st = Station(null, "Insert Into Notification (resId, email) Values (0, 'desk@example.test');"))
            using (HubEnd hub = new HubEnd(st))
            {
                st.Start();
                st.Call("ContactSelected", 1L, "R", false, false);
                Handler(st, "picMessage_Click");
                st.Get<CheckBox>("chkPager").Checked = true;
                st.Get<CheckBox>("chkEmail").Checked = true;
                st.Get<TextBox>("txtMessage").Text = "Parcel at the desk";
                Click(st, "cmdSendMessage");
                // The pager text ends with the sending entry's name and more after it, hence
                // StartsWith.
                Assert.StartsWith("SPAG 1234\0Parcel at the desk - From: Lobby - ", hub.Expect("SPAG ", 1)[0]);
                Assert.Equal("SEML ann@example.test\0\0PelviRio message from Lobby\0Parcel at the desk\00\0\0\0", hub.Expect("SEML ", 1)[0]);

                // to everyone: the header's group message icon, the third from the right (packages, scanner, messages)
                Control header = st.Get<Control>("picDirHeader");
                // The header icons sit 42 pixels apart counted from 20 pixels in from the right
                // edge; for a header 800 wide, 800 - 20 - 84 gives x = 696, the third icon.
                st.Call("picDirHeader_MouseUp", header, new MouseEventArgs(MouseButtons.Left, 1, header.Width - 20 - 2 * 42, 70, 0));
                Assert.True(st.Get<Control>("pnlMessage_Group").Visible);
                st.Get<CheckBox>("chkPager_Group").Checked = true;
                st.Get<CheckBox>("chkEmail_Group").Checked = true;
                st.Get<TextBox>("txtMessage_Group").Text = "Water off at noon";
                st.Dialog = f => { f.Controls.OfType<Button>().First(b => b.DialogResult == DialogResult.Yes || b.Text.Replace("&", "") == "Yes").PerformClick(); return true; };
                Click(st, "cmdSendMessage_Group");
                // The text still holds the first pager message, so three are waited for and the
                // first skipped; Substring(0, 9) keeps "SPAG " plus the four-digit capcode.
                Assert.Equal(new[] { "SPAG 1234", "SPAG 5678" }, hub.Expect("SPAG ", 3).Skip(1).Select(m => m.Substring(0, 9)));
                // Again the earlier mail is skipped; the address lies between "SEML " (5
                // characters) and the first '\0'.
                Assert.Equal(new[] { "ann@example.test", "bob@example.test", "desk@example.test" },
                    hub.Expect("SEML ", 4).Skip(1).Select(m => m.Substring(5, m.IndexOf('\0') - 5)));
            }
        }

        /// <summary>The take-photo panel as the user goes through it: the frame shown is taken, kept, labelled and saved.</summary>
        static void TakePhoto(StationForm st, string label)
        {
            Assert.True(st.Get<Control>("pnlTakePhotos").Visible);
            // The photo can only be taken once a camera frame is showing.
            st.Pump(() => st.Get<PictureBox>("picQwikCam").Image != null);
            Click(st, "cmdTakePhoto");
            Assert.True(st.Get<Control>("pnlPhotoVerify").Visible);
            Click(st, "cmdPhotoVerifyYes");
            st.Get<TextBox>("txtPhotoDescr").Text = label;
            Click(st, "cmdSavePhoto");
            // Saving closes the take-photo panel.
            Assert.False(st.Get<Control>("pnlTakePhotos").Visible);
        }

        [Fact]
        public void AResidentsPhotosAreTakenFromTheCameraLabelledSavedAndShown()
        {
            // The station is given video.mjpg, so it reads the camera as an MJPEG stream.
            using (Camera cam = new Camera())
            using (StationForm st = Station(cam.Url + "video.mjpg"))
            {
                st.Start();
                st.Call("ContactSelected", 1L, "R", false, false);
                Handler(st, "picPhotoId_Click");   // no photo yet: the camera
                TakePhoto(st, "Ann");
                Assert.Equal("Ann", Scalar("Select photoDescr From Names Where id = 1"));
                // More than 100 bytes shows real image data was stored, not an empty value.
                Assert.True(((byte[])Scalar("Select photo From Names Where id = 1")).Length > 100);

                // Selecting the resident again reloads the photos, now including the one just
                // saved.
                st.Call("ContactSelected", 1L, "R", false, false);
                Handler(st, "picPhotoId_Click");   // the photo table, with its add button
                Assert.Single(st.Get<IList>("resPhotos"));
                Handler(st, "picTakeAddPhoto_Click");
                TakePhoto(st, "Ann and Rex");
                Assert.Equal("Ann and Rex", Scalar("Select label From AdditionalPhotos Where resId = 1"));

                st.Call("ContactSelected", 1L, "R", false, false);
                // Backslashes become '/' so the path also resolves where '/' is the separator; the
                // saved photo file must exist before the table is opened.
                st.Pump(() => File.Exists(GlobalClass.appDataPath.Replace('\\', '/') + "photos/res1_1.jpg"));
                Handler(st, "picPhotoId_Click");
                // Both photos show: the main one and the labelled addition.
                Assert.Equal(2, st.Get<IList>("resPhotos").Count);
                Assert.True(st.Get<Control>("pnlContactPhotoTbl").Visible);
            }
        }

        [Fact]
        public void CamerasShowInTheQwikCamViewAndGiveEachLogRowItsPhoto()
        {
            // A solid red frame makes the check of the screen colour below unambiguous.
            System.Drawing.Bitmap red = new System.Drawing.Bitmap(320, 240);   // picQwikCam's own size
            using (System.Drawing.Graphics g = System.Drawing.Graphics.FromImage(red)) g.Clear(System.Drawing.Color.Red);
            using (Camera cam = new Camera(TestImages.Jpeg(red)))
            using (StationForm st = Station(cam.Url + "video.mjpg", "Insert Into RemoteCameras (entryId, cameraLoc, cameraName, cameraFormat, secondCamera) Values (1, 'Garage', 'USB Camera', '640x480', 0);"))
            using (HubEnd hub = new HubEnd(st))
            {
                st.Start();
                // the remote camera is loaded; it is a VideoCap device, and none is attached
                Assert.Equal("Garage", st.Get<Hashtable>("vidRemoteCamHash").Values.Cast<station::PelviRio.RemoteCam>().Single().cameraLoc);
                // FindDevice returns -1: no device of that name is attached.
                Assert.Equal(-1, ((station::VIDEOCAPLib.IDevices)st.Get<station::AxVIDEOCAPLib.AxVideoCap>("vidEntry").Devices).FindDevice("USB Camera"));

                // QwikCAM: the header's camera icon, the third from the right (packages, scanner, QwikCAM), shows the MJPEG stream
                Control header = st.Get<Control>("picDirHeader");
                st.Call("picDirHeader_MouseUp", header, new MouseEventArgs(MouseButtons.Left, 1, header.Width - 20 - 2 * 42, 70, 0));
                int frameThread = 0;
                // frameThread stays 0 until the decoder raises FrameReady; the Pump below waits
                // for that.
                st.Get<station::PelviRio.MjpegDecoder>("m_mjpeg_qc").FrameReady += (o, e) => frameThread = Thread.CurrentThread.ManagedThreadId;
                Assert.True(st.Get<Control>("pnlQwikCams").Visible);
                // the frames come on the form's thread (here the test's), and the live picture shows on the screen
                st.Pump(() => frameThread != 0);
                Assert.Equal(Thread.CurrentThread.ManagedThreadId, frameThread);
                PictureBox pic = st.Get<PictureBox>("picQwikCam");
                st.Pump(() =>
                {
                    // the colour on the screen at the middle of the picture
                    System.Drawing.Color c = System.Drawing.Color.FromArgb(TestImages.OnScreen(new System.Drawing.Rectangle(pic.PointToScreen(new System.Drawing.Point(pic.Width / 2, pic.Height / 2)), new System.Drawing.Size(1, 1)))[0]);
                    // Loose bounds, because JPEG encoding shifts pure red slightly.
                    return c.R > 200 && c.G < 80 && c.B < 80;
                });

                // the start is logged with the MJPEG camera's next frame (one frame at a time: the rows wait their turn)
                st.Pump(() => Scalar("Select photo From Logs Where action = 'Entry Started'") is byte[]);
                // and so is a package
                st.Call("ContactSelected", 1L, "R", false, false);
                // Reopens the packages panel for Ann; the adds below go to her.
                Handler(st, "picPackageDis_Click");
                Click(st, "cmdAddPackage");
                st.Pump(() => Scalar("Select photo From Logs Where action = 'Package Delivery'") is byte[]);

                // the camera changed to a still one (the hub says reload): the next row's photo is downloaded
                st.Exec("Update Entries Set ipCamURL = '" + cam.Url + "still.jpg'");
                // UPDE over the hub makes the station reload its settings from the database.
                hub.Send("UPDE");
                // the whole reload: it ends by clearing the photos folder, where the row's download goes
                st.Pump(() => !st.Get<station::PelviRio.Settings>("settings").ipCamURL_Mjpeg && !st.Get<System.ComponentModel.BackgroundWorker>("bgwLoadSettings").IsBusy);
                // The package panel is still open from before, so a second add needs no new touch.
                Click(st, "cmdAddPackage");
                st.Pump(() => Convert.ToInt32(Scalar("Select Count(*) From Logs Where action = 'Package Delivery' And photo Is Not Null")) == 2);
            }
        }

        [Theory, InlineData("still.jpg"), InlineData("video.mjpg")]
        public void TheScannerWindowOpensThePackagesOfTheResidentWhoseLabelTheCameraReads(string camera)
        {
            // The label is a QR code of the tracking code, served as the camera's image, whether
            // as a still or as a stream.
            byte[] label = TestImages.Jpeg(new ZXing.BarcodeWriter { Format = ZXing.BarcodeFormat.QR_CODE, Options = new ZXing.Common.EncodingOptions { Width = 240, Height = 240 } }.Write("1Z999AA10123456784"));
            using (Camera cam = new Camera(label))
            using (StationForm st = Station(cam.Url + camera, "Insert Into Packages (nameId, packageType, packageDate, trackingCode) Values (2, 1, GetDate(), '1Z999AA10123456784');"))
            {
                st.Start();
                // the header's scanner icon, the second from the right (packages, scanner)
                Control header = st.Get<Control>("picDirHeader");
                // Second icon from the right: one 42-pixel step in from the first.
                st.Call("picDirHeader_MouseUp", header, new MouseEventArgs(MouseButtons.Left, 1, header.Width - 20 - 42, 70, 0));
                // Single requires exactly one open form titled "Scan Package".
                Form scanner = Application.OpenForms.Cast<Form>().Single(f => f.Text == "Scan Package");
                // The station reads the label from the entry's camera and opens the matching
                // resident's packages without any further click.
                st.Pump(() => st.Get<Control>("pnlPackages").Visible);   // the label held up to the entry's IP camera
                Assert.False(scanner.Visible);
                Assert.Equal("Cole, Bob", st.Get<Label>("lblCallName").Text);
                // Package type 1 is listed by its name, and Bob has only the one package seeded
                // above.
                Assert.Equal("United Parcel Service", st.Get<ListView>("lstPackages").Items.Cast<ListViewItem>().Single().Text);
            }
        }
    }
}
