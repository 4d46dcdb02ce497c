/*
 * Extends the main form with Inovonics wireless input calls, a Viking box relay pulse, the
 * screen-clean timer, and package scanning and signing. Inovonics calls share lstSTRInputCalls,
 * pnlSTRInput and the call counter with the STR input calls. They come from the database in
 * LoadInovonicsInputCalls or live from the hub in InovonicsInputCallData.
 * DisplayInovonicsInputCall shows them, and for a new call it sounds the wave file and switches
 * relays. InovonicsAckInputCall then releases those relays, and InovonicsInputCallClosed closes
 * the call. cInputCallID names the call on screen, and inovonicsActiveRelay and
 * inovonicsActiveRelay2 carry the relay codes from display to acknowledgement. Package codes come
 * from a camera frame decoded by qrReader on tmrQRCode, or are typed by a hand scanner, and lead
 * to the resident's packages.
 */
using System;
using System.Data.SqlClient;
using System.Drawing;
using System.Drawing.Imaging;
using System.Timers;
using System.Windows.Forms;
using ZXing;

namespace PelviRio
{
    public partial class frmMain : Form
    {
        /// <summary>
        /// Standard Win32 window-message and system-command codes for maximize and restore.
        /// </summary>
        private const int WM_SYSCOMMAND = 0x0112;
        private const int SC_MAXIMIZE = 0xF030;
        private const int SC_RESTORE = 0xF120;

        #region Weather helpers

        /// <summary>
        /// Wind bearing in degrees as one of the 16 compass points; 0 and 360 are "N", 22.5 is "NNE".
        /// </summary>
        internal static string DegreesToCompass(float degrees)
        {
            string[] points = { "N", "NNE", "NE", "ENE", "E", "ESE", "SE", "SSE", "S", "SSW", "SW", "WSW", "W", "WNW", "NW", "NNW" };
            // Normalises first so negative bearings work. For example, -10 gives ((-10 % 360) +
            // 360) % 360 = 350, and 350 / 22.5 = 15.56, which rounds to 16; the final % 16 turns
            // that into 0, "N". That last step is what maps bearings just under 360 back to "N".
            int index = (int)Math.Round(((degrees % 360) + 360) % 360 / 22.5) % 16;
            return points[index];
        }

        /// <summary>
        /// Seconds since 1970-01-01 UTC, as the forecast reply gives them, in local time.
        /// </summary>
        internal static DateTime UnixTimeStampToDateTime(double unixTimeStamp)
        {
            // The epoch is built as UTC so ToLocalTime shifts it by this machine's time zone. A
            // timestamp of 0 returns the epoch in local time, and 3600 returns one hour later.
            return new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddSeconds(unixTimeStamp).ToLocalTime();
        }

        #endregion

        #region Inovonics Input Calls

        /// <summary>
        /// Inovonics is in use when Settings names a receiver port (the hub opens it).
        /// </summary>
        private bool UsingInovonics()
        {
            bool found = false;
            SqlConnection cn = new DatabaseConnection().cn;
            try
            {
                SqlCommand cmd = new SqlCommand("Select inovonicsPort From Settings", cn);
                SqlDataReader rdr = cmd.ExecuteReader();
                if (rdr.Read() && !rdr.IsDBNull(0))
                {
                    // Only a positive port counts. A null column, an empty Settings table or a
                    // read error all leave found false.
                    found = Convert.ToInt32(rdr[0]) > 0;
                }
                rdr.Close();
                cmd.Dispose();
            }
            catch (Exception ex)
            {
                GlobalClass.Log("UsingInovonics Error - " + ex.Message);
            }
            finally
            {
                cn.Dispose();
            }
            return found;
        }

        /// <summary>
        /// Loads the open calls of device types shown at this entry, after the STR calls (they share
        /// the list). A call stays active while its device still reports that input, tamper or low
        /// battery.
        /// </summary>
        private void LoadInovonicsInputCalls()
        {
            // Only the Inovonics half is cleared. AddInovonicsInputCallToList appends rows after
            // those LoadSTRInputCalls put in lstSTRInputCalls, which is why the callers below run
            // LoadSTRInputCalls first.
            inovonicsInputCalls.Clear();
            SqlConnection cn = new DatabaseConnection().cn;
            try
            {
                // displayAtEntries is a comma-separated list of entry ids, and wrapping it in
                // commas before matching ",id," avoids partial matches. For entry 3, "1,3,12"
                // becomes ",1,3,12," and matches "%,3,%", while "13" does not. Calls with no
                // entry, or with this entry, are kept, so a call that carries another entry drops
                // out.
                SqlCommand cmd = new SqlCommand("Select c.id, c.callTime, c.deviceId, c.callType, c.acknowledged, d.input1, d.input2, d.tamper, d.lowBattery " +
                    "From InovonicsInputCalls c Inner Join InovonicsDevices d On d.id = c.deviceId Inner Join InovonicsDeviceTypes t On t.id = d.deviceTypeID " +
                    "Where ',' + t.displayAtEntries + ',' Like @entries And (c.closed Is Null Or c.closed = 'False') And (c.entryId Is Null Or c.entryId = @entryId) Order By c.id", cn);
                cmd.Parameters.AddWithValue("@entries", "%," + GlobalClass.entryId.ToString() + ",%");
                cmd.Parameters.AddWithValue("@entryId", GlobalClass.entryId);
                SqlDataReader rdr = cmd.ExecuteReader();
                while (rdr.Read())
                {
                    InovonicsInputCall ic = new InovonicsInputCall();
                    ic.id = Convert.ToInt64(rdr["id"]);
                    ic.callTime = Convert.ToDateTime(rdr["callTime"]);
                    ic.deviceId = Convert.ToInt64(rdr["deviceId"]);
                    ic.callType = Convert.ToString(rdr["callType"]);
                    ic.acknowledged = rdr["acknowledged"] != DBNull.Value && Convert.ToBoolean(rdr["acknowledged"]);
                    // Picks the device column that tells whether the condition behind the call
                    // persists: "1" uses input1, "2" uses input2, "T" uses tamper, and any other
                    // type, such as "B", uses lowBattery.
                    string state = ic.callType == "1" ? "input1" : ic.callType == "2" ? "input2" : ic.callType == "T" ? "tamper" : "lowBattery";
                    ic.active = rdr[state] != DBNull.Value && Convert.ToBoolean(rdr[state]);
                    // Each row opens a second connection for the resident while the reader is
                    // still open on the first. The result is 0 when the device has no resident.
                    ic.resId = InovonicsGetResidentID(ic.deviceId);
                    inovonicsInputCalls.Add(ic);
                    AddInovonicsInputCallToList(ic);
                }
                rdr.Close();
                cmd.Dispose();
            }
            catch (Exception ex)
            {
                GlobalClass.Log("LoadInovonicsInputCalls Error - " + ex.Message);
            }
            finally
            {
                cn.Dispose();
            }

            if (inovonicsInputCalls.Count > 0)
            {
                // Keeps the call that was on screen if it is still open, and otherwise shows the
                // first. Passing newCall false means a reload plays no sound, switches no relays
                // and writes no log.
                InovonicsInputCall ic = inovonicsInputCalls.Find(i => i.id == cInputCallID);
                DisplayInovonicsInputCall(ic ?? inovonicsInputCalls[0], false, false);
            }
            else if (strInputCalls.Count == 0)
            {
                // Hidden only when neither kind of call is left; with STR calls remaining, the
                // panel stays as LoadSTRInputCalls left it.
                pnlSTRInput.Visible = false;
            }
        }

        /// <summary>
        /// Hub IN2U (live) and IN2P (queued, with its call time): call id, device id, call type,
        /// active and call time, separated by sepChar. An inactive event carries call id -1 and
        /// clears the device's active calls of that type.
        /// </summary>
        private void InovonicsInputCallData(string data, bool pending)
        {
            try
            {
                string[] splitData = data.Split(GlobalClass.sepChar);
                // Fields come in order: call id, device id, call type, active, and an optional
                // call time. A missing or malformed field throws, and the event is only logged.
                long id = Convert.ToInt64(splitData[0]);
                long deviceId = Convert.ToInt64(splitData[1]);
                string callType = splitData[2];
                bool isActive = Convert.ToBoolean(splitData[3]);
                string callTime = splitData.Length > 4 ? splitData[4] : "";

                if (isActive)
                {
                    InovonicsInputCall ic = new InovonicsInputCall();
                    ic.id = id;
                    ic.deviceId = deviceId;
                    ic.callType = callType;
                    ic.resId = InovonicsGetResidentID(deviceId);
                    // A live IN2U event has no fifth field, so the call is timed on arrival; a
                    // queued IN2P event keeps its own time.
                    ic.callTime = callTime != "" ? Convert.ToDateTime(callTime) : DateTime.Now;
                    ic.active = true;
                    inovonicsInputCalls.Add(ic);
                    AddInovonicsInputCallToList(ic);
                    // newCall true plays the sound, switches the relays and writes the log for
                    // this arrival.
                    DisplayInovonicsInputCall(ic, true, false);
                }
                else
                {
                    // The id of an inactive event is not used: every active call of that device
                    // and type goes inactive. Only the call on screen is redrawn, with update
                    // true, so just its buttons and reset message change.
                    foreach (InovonicsInputCall ic in inovonicsInputCalls.FindAll(i => i.deviceId == deviceId && i.callType == callType && i.active))
                    {
                        ic.active = false;
                        if (ic.id == cInputCallID)
                        {
                            DisplayInovonicsInputCall(ic, false, true);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                GlobalClass.Log("InovonicsInputCallData Error - " + ex.Message);
            }
        }

        /// <summary>
        /// Returns 0 when the device is linked to no resident or the query fails.
        /// </summary>
        private long InovonicsGetResidentID(long deviceId)
        {
            long resId = 0;
            SqlConnection cn = new DatabaseConnection().cn;
            try
            {
                SqlCommand cmd = new SqlCommand("Select resId From InovonicsResDevices Where deviceId = @deviceId", cn);
                cmd.Parameters.AddWithValue("@deviceId", deviceId);
                object o = cmd.ExecuteScalar();
                if (o != null && o != DBNull.Value)
                {
                    resId = Convert.ToInt64(o);
                }
                cmd.Dispose();
            }
            catch (Exception ex)
            {
                GlobalClass.Log("InovonicsGetResidentID Error - " + ex.Message);
            }
            finally
            {
                cn.Dispose();
            }
            return resId;
        }

        private void AddInovonicsInputCallToList(InovonicsInputCall inputCall)
        {
            try
            {
                string location;
                string resName = GetResidentInfo(inputCall.resId, out location);
                // Columns are resident name, call time, location and call id; image index -1 draws
                // no icon.
                lstSTRInputCalls.Items.Add(new ListViewItem(new string[] { resName, inputCall.callTime.ToString("MMM d h:mm tt"), location, inputCall.id.ToString() }, -1));
                // The call is already in inovonicsInputCalls, so the count includes it. With one
                // call in total, the panel is cut at the list's top and only the call itself
                // shows. From the second call on, the list below is shown too.
                pnlSTRInput.Height = lstSTRInputCalls.Top + (strInputCalls.Count + inovonicsInputCalls.Count > 1 ? lstSTRInputCalls.Height : 0);
            }
            catch (Exception ex) { GlobalClass.Log("AddInovonicsInputCallToList Error - " + ex.Message); }
        }

        /// <summary>
        /// Shows the call on the input-call panel with its device type's description, colour, notes,
        /// sound and relays (InovonicsDeviceTypes). update only refreshes the buttons.
        /// </summary>
        private void DisplayInovonicsInputCall(InovonicsInputCall inputCall, bool newCall, bool update)
        {
            try
            {
                if (!update)
                {
                    // These are the fallbacks when the device is not found or a column is null: no
                    // description, colour "R", no notes type (-1), no sound and no relays.
                    string descr = "", displayColor = "R", wavefile = "", activateRelays = "", activateRelays2 = "";
                    int displayNotesType = -1, waveRepeat = 0;
                    SqlConnection cn = new DatabaseConnection().cn;
                    try
                    {
                        SqlCommand cmd = new SqlCommand("Select t.descr, t.displayNotesType, t.displayColor, t.logEvent, t.waveFile, t.waveRepeat, t.turnOnAudio, t.contactType, t.activateRelays, t.activateRelays2 " +
                            "From InovonicsDevices d Inner Join InovonicsDeviceTypes t On t.id = d.deviceTypeID Where d.id = @deviceId", cn);
                        cmd.Parameters.AddWithValue("@deviceId", inputCall.deviceId);
                        SqlDataReader rdr = cmd.ExecuteReader();
                        if (rdr.Read())
                        {
                            descr = Convert.ToString(rdr["descr"]);
                            if (rdr["displayNotesType"] != DBNull.Value) displayNotesType = Convert.ToInt32(rdr["displayNotesType"]);
                            if (rdr["displayColor"] != DBNull.Value) displayColor = Convert.ToString(rdr["displayColor"]);
                            inputCall.logEvent = Convert.ToString(rdr["logEvent"]);
                            wavefile = Convert.ToString(rdr["waveFile"]);
                            if (rdr["waveRepeat"] != DBNull.Value) waveRepeat = Convert.ToInt32(rdr["waveRepeat"]);
                            inputCall.turnOnAudio = rdr["turnOnAudio"] != DBNull.Value && Convert.ToBoolean(rdr["turnOnAudio"]);
                            inputCall.contactType = Convert.ToString(rdr["contactType"]);
                            activateRelays = Convert.ToString(rdr["activateRelays"]);
                            activateRelays2 = Convert.ToString(rdr["activateRelays2"]);
                        }
                        rdr.Close();
                        cmd.Dispose();
                    }
                    finally
                    {
                        cn.Dispose();
                    }

                    // Only latched ("L") contacts stay active, as for STR inputs.
                    if (inputCall.contactType != "L")
                    {
                        // This is also what lets InovonicsInputCallClosed close such a call right
                        // after acknowledgement, since that method requires the call to be
                        // inactive unless close before reset applies.
                        inputCall.active = false;
                    }
                    // "T" and "B" add a tamper or low-battery suffix; inputs 1 and 2 show the
                    // description alone.
                    lblSTRInputDescr.Text = descr + (inputCall.callType == "T" ? " - Tamper" : inputCall.callType == "B" ? " - Low Battery" : "");
                    STRInputCallDisplayColor(displayColor);
                    // Today's calls show only the time; older ones also show the month and day.
                    lblSTRInputDateTime.Text = inputCall.callTime.ToString(inputCall.callTime.Date == DateTime.Today ? "h:mm tt" : "MMM d h:mm tt");
                    InputCallResidentInfo(inputCall.resId, displayNotesType);

                    if (newCall)
                    {
                        // Stops the previous call's repeat before deciding whether this call
                        // repeats.
                        tmrWaveRepeat.Enabled = false;
                        if (wavefile != "")
                        {
                            PlaySound(wavefile, false);
                            if (waveRepeat > 0)
                            {
                                tmrWaveRepeatTag = wavefile;
                                // waveRepeat is in seconds, so 30 gives an interval of 30000 ms.
                                // tmrWaveRepeatTag keeps the file name for the timer.
                                tmrWaveRepeat.Interval = waveRepeat * 1000;
                                tmrWaveRepeat.Enabled = true;
                            }
                        }
                        // Same 7-digit board/relay/length codes as the STR inputs.
                        inovonicsActiveRelay = InovonicsRelayOn(activateRelays);
                        // Both returned codes are kept for InovonicsAckInputCall, which releases
                        // those relays; "" means nothing was switched.
                        inovonicsActiveRelay2 = InovonicsRelayOn(activateRelays2);
                        if (inputCall.logEvent == "Y")
                        {
                            DBLog(inputCall.resId, "Inovonics Input Displayed", inputCall.callType + " " + inputCall.deviceId, true);
                        }
                    }
                    int calls = strInputCalls.Count + inovonicsInputCalls.Count;
                    // The counter shows only from two calls on, e.g. "2 Calls"; a single call
                    // leaves it empty.
                    lblSTRNumCalls.Text = calls > 1 ? calls.ToString() + " Calls" : "";
                }

                // An unacknowledged call offers only Acknowledge; once it is acknowledged, Call
                // Resident and Close replace that button.
                cmdSTRAckCall.Visible = !inputCall.acknowledged;
                cmdSTRCallRes.Visible = inputCall.acknowledged;
                cmdSTRClose.Visible = inputCall.acknowledged;
                // Shown for an acknowledged latched contact that still reports its state, which
                // InovonicsInputCallClosed will not close unless close before reset is allowed.
                lblSTRCallResetMsg.Visible = inputCall.acknowledged && inputCall.active && inputCall.contactType == "L" && !inovonicsAllowCloseBeforeReset;

                cInputCallID = inputCall.id;
                // cInputCallID alone does not say which list the call is in, so this flag records
                // that it is an Inovonics call.
                cInputCallInovonics = true;
                pnlSTRInput.Visible = true;
                pnlSTRInput.BringToFront();
                CheckWindowSize();
                STRInputCallsMakeSelection();
            }
            catch (Exception ex)
            {
                GlobalClass.Log("DisplayInovonicsInputCall Error - " + ex.Message);
            }
        }

        /// <summary>
        /// Closes the relay a "BBRRLLL" code names (board, relay, length in seconds); returns the code
        /// when a relay was switched, "" otherwise.
        /// </summary>
        private string InovonicsRelayOn(string relayCode)
        {
            if (relayCode.Length != 7)
                return "";
            // "0103010" gives board 1, relay 3 and 10 seconds. A non-digit throws to the caller's
            // catch.
            int relayBoard = Convert.ToInt32(relayCode.Substring(0, 2));
            int relay = Convert.ToInt32(relayCode.Substring(2, 2));
            int relayLength = Convert.ToInt32(relayCode.Substring(4, 3));
            // A board or relay of 0 switches nothing and returns "", so nothing is released on
            // acknowledgement either.
            if (relayBoard < 1 || relay < 1)
                return "";
            // A length of 0 is passed on as -1.
            ActivateRelay(relayBoard, relay, relayLength < 1 ? -1 : relayLength, false, false, 1);
            return relayCode;
        }

        /// <summary>
        /// Redisplays the call as acknowledged, stops the repeating sound and releases the call's
        /// relays. log is false when another workstation acknowledged it.
        /// </summary>
        private void InovonicsAckInputCall(InovonicsInputCall inputCall, bool log)
        {
            try
            {
                // update true redraws only the buttons and reset message, which follow
                // inputCall.acknowledged.
                DisplayInovonicsInputCall(inputCall, false, true);
                tmrWaveRepeat.Enabled = false;
                sPlayer.Stop();
                // Only the codes that InovonicsRelayOn returned are 7 characters long, so empty
                // codes skip the release.
                foreach (string relayCode in new string[] { inovonicsActiveRelay, inovonicsActiveRelay2 })
                {
                    if (relayCode.Length == 7)
                    {
                        DeActivateRelay(Convert.ToInt32(relayCode.Substring(0, 2)), Convert.ToInt32(relayCode.Substring(2, 2)), false, 1);
                    }
                }
                // Cleared so that a later acknowledgement does not release the same relays again.
                inovonicsActiveRelay = "";
                inovonicsActiveRelay2 = "";
                if (log && inputCall.logEvent == "Y")
                {
                    DBLog(inputCall.resId, "Inovonics Input Acknowledged", inputCall.callType + " " + inputCall.deviceId, true);
                }
            }
            catch (Exception ex) { GlobalClass.Log("InovonicsAckInputCall Error - " + ex.Message); }
        }

        /// <summary>
        /// Hub ACKI: another workstation acknowledged the call (its row now carries that entry), so
        /// its sound and relays stop here and both lists are reloaded without it.
        /// </summary>
        private void InovonicsInputCallAcknowledged(long id)
        {
            InovonicsInputCall inputCall = inovonicsInputCalls.Find(ic => ic.id == id);
            if (inputCall != null)
            {
                // log false keeps the acknowledgement from being logged a second time here.
                InovonicsAckInputCall(inputCall, false);
                // Cleared so the reload does not reselect this call and falls back to the first
                // open call.
                cInputCallID = 0;
                LoadSTRInputCalls();
                LoadInovonicsInputCalls();
            }
        }

        /// <summary>
        /// Closes every acknowledged call of the same device and call type that is no longer active
        /// (or latched, when closing before reset is allowed), then reloads both call lists.
        /// </summary>
        private void InovonicsInputCallClosed(InovonicsInputCall inputCall)
        {
            try
            {
                foreach (InovonicsInputCall ic in inovonicsInputCalls)
                {
                    // Closes every matching row, not only the one passed in. A latched contact
                    // that still reports its state is closed only when close before reset is
                    // allowed, and unacknowledged calls are never closed here.
                    if (ic.deviceId == inputCall.deviceId && ic.callType == inputCall.callType && ic.acknowledged
                        && (!ic.active || (ic.contactType == "L" && inovonicsAllowCloseBeforeReset)))
                    {
                        // Each row is updated on its own connection.
                        SqlConnection cn = new DatabaseConnection().cn;
                        try
                        {
                            SqlCommand cmd = new SqlCommand("Update InovonicsInputCalls Set closed = 'True' Where id = @id", cn);
                            cmd.Parameters.AddWithValue("@id", ic.id);
                            cmd.ExecuteNonQuery();
                            cmd.Dispose();
                        }
                        finally
                        {
                            cn.Dispose();
                        }
                    }
                }
                // With the current call cleared, the reload shows the first call still open.
                cInputCallID = 0;
                LoadSTRInputCalls();
                LoadInovonicsInputCalls();
            }
            catch (Exception ex) { GlobalClass.Log("InovonicsInputCallClosed Error - " + ex.Message); }
        }

        #endregion

        #region Viking Box

        // In talk/listen mode 4 a Viking box takes the line instead of the talk/listen relays. It
        // is switched by a half-second closure: relay 1 of board 1 turns it on, relay 2 turns it
        // off. vikingBox holds the relay being pulsed; tmrVikingBox ends the pulse.
        private void TurnOnVikingBox()
        {
            PulseVikingBox(1);
        }

        private void TurnOffVikingBox()
        {
            PulseVikingBox(2);
        }

        private void PulseVikingBox(int relay)
        {
            vikingBox = relay.ToString();
            // A length of 0 is passed; tmrVikingBox ends the closure after 500 ms instead.
            ActivateRelay(1, relay, 0, false, false, 1);
            tmrVikingBox.Interval = 500;
            tmrVikingBox.Enabled = true;
        }

        private void TimerVikingBox(object sender, ElapsedEventArgs e)
        {
            // One-shot: the timer disables itself, so each pulse ends exactly once.
            tmrVikingBox.Enabled = false;
            // vikingBox holds the relay number as text, or "" when no pulse is running.
            if (vikingBox != "")
            {
                DeActivateRelay(1, Convert.ToInt32(vikingBox), false);
                vikingBox = "";
            }
        }

        #endregion

        #region Screen cleaning

        private void TimerCleanScreen(object sender, ElapsedEventArgs e)
        {
            // Runs on a timer thread, so the timer stops itself first, and the field changes and
            // repaint go through Invoke onto the UI thread.
            tmrClean.Enabled = false;
            this.Invoke(new EventHandler(delegate
            {
                clean = false;
                bgOverlayOn = false;
                picWelcome.Invalidate();
            }));
        }

        #endregion

        #region Packages: scanner and signature

        /// <summary>
        /// Holds the open scanner window, or null; TimerQRCode rescans only while it is set.
        /// </summary>
        private Form scannerWindow;
        /// <summary>
        /// The camera for the current scan; 0 means the entry camera.
        /// </summary>
        private long scannerCamId;

        /// <summary>
        /// Scans a package label: the camera (remoteCamId 0: the entry camera) is read every half
        /// second by tmrQRCode, and a hand scanner typing into the box works too. A code that is the
        /// tracking code of a waiting package opens that resident's packages.
        /// </summary>
        private void OpenScannerWindow(int remoteCamId)
        {
            scannerCamId = remoteCamId;
            scannerWindow = new Form { Text = "Scan Package", ClientSize = new Size(420, 80), StartPosition = FormStartPosition.CenterScreen, FormBorderStyle = FormBorderStyle.FixedDialog, TopMost = true };
            TextBox txtCode = new TextBox { Location = new Point(10, 40), Width = 400 };
            // A hand scanner types the code and ends with Enter; an empty box is ignored.
            txtCode.KeyDown += (s, e) => { if (e.KeyCode == Keys.Enter && txtCode.Text.Trim() != "") ScannedCode(txtCode.Text.Trim()); };
            scannerWindow.Controls.Add(new Label { Text = "Hold the label up to the camera, or scan it.", Location = new Point(10, 12), AutoSize = true });
            scannerWindow.Controls.Add(txtCode);
            // Closing the window by any path stops the camera polling and clears scannerWindow,
            // which keeps the next tick from re-arming the timer.
            scannerWindow.FormClosed += delegate { tmrQRCode.Enabled = false; scannerWindow = null; };
            // Shown modeless, so the main form keeps running while scanning.
            scannerWindow.Show(this);
            tmrQRCode.Enabled = true;
        }

        private void TimerQRCode(object sender, ElapsedEventArgs e)
        {
            // Stopped while the capture and decode run so that slow ticks do not overlap; it is
            // re-armed at the end only if nothing was found.
            tmrQRCode.Enabled = false;
            string code = "";
            try
            {
                string file = "";
                Bitmap image = null;
                // A remote camera, or no IP camera URL, uses TakePhoto. An IP camera serving
                // stills is downloaded, and an MJPEG stream yields one frame.
                if (scannerCamId > 0 || settings.ipCamURL == "")
                    file = TakePhoto(90, scannerCamId);
                else if (!settings.ipCamURL_Mjpeg)
                    file = DownloadIPCamStillImage(settings.entryName);
                else
                {
                    // One frame of the entry camera's stream (this timer thread has no context: it comes on the reader's).
                    MjpegDecoder mjpeg = new MjpegDecoder();
                    System.Threading.ManualResetEvent got = new System.Threading.ManualResetEvent(false);
                    // Keeps only the first frame; any later frames that arrive before StopStream
                    // are ignored.
                    mjpeg.FrameReady += (s, f) => { image = image ?? f.Bitmap; got.Set(); };
                    mjpeg.ParseStream(new Uri(settings.ipCamURL));
                    // Waits at most 5 seconds. With no frame, the image stays null and this tick
                    // decodes nothing.
                    got.WaitOne(5000);
                    mjpeg.StopStream();
                }
                if (file != "")
                {
                    // Reading the bytes into memory first means the bitmap holds no lock on the
                    // file, so the file can be deleted at once.
                    image = new Bitmap(new System.IO.MemoryStream(System.IO.File.ReadAllBytes(file)));
                    GlobalClass.KillFile(file);
                }
                if (image != null)
                {
                    // Disposes the frame or photo after decoding, whichever source it came from.
                    using (image)
                    {
                        Result result = qrReader.Decode(image);
                        if (result != null)
                            code = result.Text;
                    }
                }
            }
            catch (Exception ex)
            {
                GlobalClass.Log("TimerQRCode Error - " + ex.Message);
            }
            // Invoke is needed because this runs on the timer thread, while the window and the
            // rest of the form belong to the UI thread. A failure above leaves code empty, so
            // scanning just continues.
            this.Invoke(new EventHandler(delegate
            {
                if (code != "")
                    ScannedCode(code);
                else if (scannerWindow != null)
                    tmrQRCode.Enabled = true;
            }));
        }

        private void ScannedCode(string code)
        {
            // Closing first also stops tmrQRCode through the FormClosed handler, so a hand-scanned
            // code ends the camera polling too.
            if (scannerWindow != null)
                scannerWindow.Close();
            long resId = 0;
            SqlConnection cn = new DatabaseConnection().cn;
            try
            {
                // Only packages not yet picked up count; when there are several, the first row
                // returned wins.
                SqlCommand cmd = new SqlCommand("Select Top 1 nameId From Packages Where trackingCode = @code And pickUpDate Is Null", cn);
                cmd.Parameters.AddWithValue("@code", code);
                object o = cmd.ExecuteScalar();
                if (o != null && o != DBNull.Value)
                    resId = Convert.ToInt64(o);
                cmd.Dispose();
            }
            catch (Exception ex)
            {
                GlobalClass.Log("ScannedCode Error - " + ex.Message);
            }
            finally
            {
                cn.Dispose();
            }
            if (resId > 0)
            {
                // The call box names the resident, as a directory touch does.
                lblCallName.Text = settings.dName ? GetResidentInfo(resId) : "";
                // Selects the resident as if chosen in the directory, then opens the package view
                // for them.
                ContactSelected(resId, "R", false, false);
                PackagesButtonClicked();
            }
            else
            {
                // Unknown codes, codes of packages already picked up, and lookup errors all end
                // here.
                PlaySound("invalid.wav", false);
            }
        }

        /// <summary>
        /// The resident signs on the signature pad. The signature is saved as a picture in the photos
        /// folder and goes with the pickup into the log (photo2, or photo with no camera): the
        /// selected package, or all waiting ones. Cancel, or OK with nothing signed, picks nothing up.
        /// </summary>
        private void PackageSignature(long packageId, bool selected)
        {
            using (Form f = new Form { Text = "Please sign", ClientSize = new Size(580, 265), StartPosition = FormStartPosition.CenterScreen, FormBorderStyle = FormBorderStyle.FixedDialog, TopMost = true })
            {
                // The signature pad (SigPlusNET) takes the pen while its tablet state is 1.
                global::SigPlusNET.SigPlusNET pad = new global::SigPlusNET.SigPlusNET { Location = new Point(10, 10), Size = new Size(560, 200) };
                // State 1 lets the pad take pen input; it is set back to 0 after the dialog,
                // however the dialog ends.
                pad.SetTabletState(1);
                Button cmdClear = new Button { Text = "Clear", Location = new Point(250, 220), Size = new Size(100, 35) };
                cmdClear.Click += delegate { pad.ClearTablet(); };
                Button cmdOK = new Button { Text = "OK", Location = new Point(360, 220), Size = new Size(100, 35), DialogResult = DialogResult.OK };
                Button cmdCancel = new Button { Text = "Cancel", Location = new Point(470, 220), Size = new Size(100, 35), DialogResult = DialogResult.Cancel };
                f.Controls.AddRange(new Control[] { pad, cmdClear, cmdOK, cmdCancel });
                f.CancelButton = cmdCancel;

                // OK with no pen points counts as unsigned, as does Cancel or closing the window.
                bool signed = f.ShowDialog(this) == DialogResult.OK && pad.NumberOfTabletPoints() > 0;
                pad.SetTabletState(0);
                if (!signed)
                    return;

                // Including milliseconds in the time keeps two signatures made in the same second
                // from sharing a file name.
                string file = GlobalClass.appDataPath + "photos\\signature_" + DateTime.Now.ToString("MMddyy_HHmmssfff") + ".jpg";
                using (Image signature = pad.GetSigImage())
                using (System.IO.FileStream fs = System.IO.File.Create(file))
                    signature.Save(fs, ImageFormat.Jpeg);
                // With selected, only packageId is picked up; otherwise every waiting package is
                // picked up with the same signature file.
                if (selected)
                    SelPickUp(packageId, file, true);
                else
                    AllPickedUp(file);
            }
        }

        #endregion
    }
}
