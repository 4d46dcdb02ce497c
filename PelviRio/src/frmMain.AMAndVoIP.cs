/*
 * Runs the intercom's link to the AM server, its hole-punch video feeds and its SIP calling
 * through the VaxVoIP control. Text arriving from the server collects in amBuffer, ParseAMData
 * cuts it into frames on GlobalClass.termAM, and HandleAMData acts on each "+OK" command: it
 * answers the handshake, stores instId and sends the remote camera list, opens video feeds,
 * releases the door or notes that a mobile app took the call. CheckForCommToAMT asks the web API
 * to push a notification and only dials the resident's phone when none went out. SetVaxVoIP must
 * run before any call; zone buttons built by LoadVoIPZones fan one press out to many VoIP lines.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Timers;
using System.Windows.Forms;
using PelviRio.JSON;
using AxVAXSIPUSERAGENTOCXLib;
using AxVIDEOCAPLib;
using Newtonsoft.Json;


namespace PelviRio
{
    public partial class frmMain : Form

    {
        /// <summary>
        /// Takes every complete frame off the front of amBuffer and hands it to HandleAMData. A
        /// trailing partial frame stays in the buffer for the next call. For example, a buffer of
        /// "+OK CONN" + term + "+OK IN" dispatches "+OK CONN" and keeps "+OK IN".
        /// </summary>
        private void ParseAMData()
        {
            try
            {
                int iPos = 0;
                string strNextData = "";

                iPos = amBuffer.ToString().IndexOf(GlobalClass.termAM);
                while (iPos > -1)
                {
                    // A terminator at position 0 gives an empty frame, which is dropped below
                    // rather than dispatched.
                    strNextData = (iPos == 0) ? "" : amBuffer.ToString().Substring(0, iPos);
                    // Remove the data
                    if (amBuffer.Length == iPos + GlobalClass.termAM.Length)
                    {
                        // The frame plus its terminator fill the whole buffer, so everything is
                        // cleared. The else branch cuts off only that prefix.
                        amBuffer.Remove(0, amBuffer.Length);
                    }
                    else
                    {
                        amBuffer.Remove(0, iPos + GlobalClass.termAM.Length);
                    }

                    // The frame is already out of the buffer at this point, so each frame is
                    // dispatched once even if handling it fails.
                    if (strNextData != "") HandleAMData(strNextData);
                    // If there is more data, process it
                    if (amBuffer.Length > 0)
                    {
                        // The handled prefix is gone, so the search starts again from index 0 of
                        // what is left.
                        iPos = amBuffer.ToString().IndexOf(GlobalClass.termAM);
                    }
                    else
                    {
                        iPos = -1;
                    }
                }

            }
            catch (Exception ex)
            {
                // An exception ends the loop, and any unparsed data stays in amBuffer.
                GlobalClass.Log("ParseAMData Error - " + ex.Message);
            }
        }

        /// <summary>
        /// Expects frames shaped "+OK " + four-letter command + one separator + data. For example,
        /// "+OK INID 42" becomes command "INID" and data "42". Frames that do not start with "+OK"
        /// are ignored. A frame shorter than the fixed offsets throws, and the exception is only
        /// logged.
        /// </summary>
        private void HandleAMData(string strData)
        {
            try
            {
                if (strData.Substring(0, 3) == "+OK")
                {
                    string strCommand = "";
                    string strCommanddata = "";

                    // Remove +OK
                    strData = strData.Substring(4);

                    // Get Command
                    if (strData.Length >= 4)
                    {
                        // The command is upper-cased, so the server may send it in any case. With
                        // fewer than four characters left, strCommand stays "" and falls to
                        // default.
                        strCommand = strData.Substring(0, 4);
                        strCommand = strCommand.ToUpper();
                    }

                    // Strip command and seperator from data
                    if (strData.Length > 5)
                    {
                        // Index 5 skips the four command letters and the single separator
                        // character.
                        strCommanddata = strData.Substring(5);
                    }

                    GlobalClass.Log("HandleAMData command = " + strCommand + ", data = " + strCommanddata);
                    switch (strCommand)
                    {
                        // List of Commands
                        case ("AETE"):
                            // AETE is the keep-alive word that TimerAMTest sends, so the reply
                            // needs no action.
                            break;
                        case ("CONN"):
                            // Answers the server's connect notice by identifying this unit:
                            // installation id and entryId joined by GlobalClass.sepChar.
                            SendStreamAM("E5ID " + GetInstallationId() + GlobalClass.sepChar + GlobalClass.entryId);
                            break;
                        case ("INID"):
                            // instId must be set before SendRemoteCams, which does nothing while
                            // instId is 0. Non-numeric data throws here, and the exception is
                            // logged with instId unchanged.
                            instId = Convert.ToInt64(strCommanddata);
                            SendRemoteCams();
                            break;
                        // CLNK and CLN2 take the same path: the data is "link" or
                        // "link<sep>cameraId".
                        case ("CLNK"):
                            // Setup HolePunch
                            SetupHolePunch(strCommanddata);
                            break;
                        case ("CLN2"):
                            // Setup HolePunch
                            SetupHolePunch(strCommanddata);
                            break;
                        case ("DOOR"):
                            // The data is the resident id whose door is to be released;
                            // ReleaseDoor ignores it unless it matches the call in progress.
                            ReleaseDoor(Convert.ToInt64(strCommanddata));
                            break;
                        case ("MOBI"):
                            // If this is true then another mobile app has answered the call.
                            if (residentId == Convert.ToInt64(strCommanddata))
                            {
                                // Close the Status Screen
                                StatusCancel();
                                // Fires only when the id matches the resident of the current call,
                                // so notices about other residents are ignored.
                                DisplayAnsweredByApp();
                            }
                            break;
                        default:
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                GlobalClass.Log("HandleAMData Error - " + ex.Message);
            }
        }

        private void CloseStreamAM()
        {
            try
            {
                // Failures are only logged, so callers may close a stream that is already closed.
                amStream.Close();
            }
            catch (Exception ex)
            {
                GlobalClass.Log("CloseStreamAM Error - " + ex.Message);
            }
        }

        /// <summary>
        /// Returns false after logging and closing the stream when the write fails. No caller in
        /// this file checks the result.
        /// </summary>
        public bool SendStreamAM(string sendData)
        {
            GlobalClass.Log("SendStreamAM - sendData = " + sendData);

            try
            {
                // Every outgoing message is closed with the same termAM that ParseAMData splits
                // incoming data on.
                sendData += GlobalClass.termAM;

                UTF8Encoding encoding = new System.Text.UTF8Encoding();
                Byte[] encodedData = encoding.GetBytes(sendData);

                // Send stream
                amStream.Write(encodedData, 0, encodedData.Length);
                amStream.Flush();

                // Successfully sent.
                return true;
            }
            catch (Exception ex)
            {
                GlobalClass.Log("SendStreamAM Error - " + ex.Message);
                CloseStreamAM();
                return false;
            }
        }

        private string GetInstallationId()
        {
            return GlobalClass.ReadSettingS("installationID");
        }

        /// <summary>
        /// Timer handler that sends the AETE keep-alive only while tcpAM reports a connection. It
        /// then starts the idle video-feed sweep on the thread pool so the timer thread does not
        /// wait on socket closes.
        /// </summary>
        private void TimerAMTest(object source, ElapsedEventArgs e)
        {
            if (tcpAM.Connected)
            {
                SendStreamAM("AETE");
            }

            //  Perform Clean Up

            // Then perform it and don't wait
            try
            {
                // The empty catch below means a failure to queue the sweep just skips it until the
                // next tick.
                System.Threading.ThreadPool.QueueUserWorkItem(delegate
                {
                    // Perform whatever needs to be done on a background thread.
                    CleanUpVideoFeeds();
                });
            }
            catch { }

        }

        /// <summary>
        /// Sends one RCAM message per row of RemoteCameras for this entry. The format is "RCAM " +
        /// instId + sep + entryId + sep + camera id + sep + location; instId 42, entryId 3 and
        /// camera 7 "Lobby" give "RCAM 42&lt;sep&gt;3&lt;sep&gt;7&lt;sep&gt;Lobby".
        /// </summary>
        private void SendRemoteCams()
        {
            // Don't send if not connected to the server
            if (instId == 0)
            {
                return;
            }

            DatabaseConnection dbConn = new DatabaseConnection();
            SqlConnection conn = dbConn.cn;

            try
            {
                // Column 0 is read with GetInt64, so id must be a bigint column. A NULL cameraLoc
                // makes GetString throw, which stops the loop, so later rows are not sent.
                string strSql = "Select id, cameraLoc From RemoteCameras Where entryId = " + GlobalClass.entryId.ToString();
                SqlCommand comm = new SqlCommand(strSql, conn);
                SqlDataReader rs = comm.ExecuteReader();

                while (rs.Read())
                {
                    long lId = rs.GetInt64(0);
                    string cameraLoc = rs.GetString(1);

                    SendStreamAM("RCAM " + instId + GlobalClass.sepChar + GlobalClass.entryId + GlobalClass.sepChar + lId + GlobalClass.sepChar + cameraLoc);

                }
                rs.Close(); rs.Dispose();
                comm.Dispose();

            }
            catch (Exception ex)
            {
                GlobalClass.Log("SendRemoteCams Error - " + ex.Message);
            }
            finally
            {
                // The connection is disposed on every path. The reader and command are disposed
                // only when the loop finishes.
                conn.Dispose();
            }


        }
        /// <summary>
        /// Acts only when tenant access is on and resId is the resident currently being called
        /// (drResCall). It pulses the tenant-access relay, ends the call in the way its type needs
        /// and writes a log row. Unmatched ids do nothing.
        /// </summary>
        private void ReleaseDoor(long resId)
        {
            try
            {
                if (settings.tenantAccess && drResCall == resId)
                {
                    ActivateRelay(settings.taRelayBoard, settings.taRelay, settings.taRelayLength, false, false, 1);

                    // Phone calls (P or N) are hung up only for talkListen modes 0, 3 and 4. In
                    // other modes the line stays up after the door opens.
                    if (cCall == "P" || cCall == "N")
                    {
                        if (settings.talkListen == 0 || settings.talkListen == 3 || settings.talkListen == 4)
                        {
                            EndPhoneCall(0);
                        }
                    }
                    else
                    {
                        if (cCall == "R")
                        {
                            // Lift relay
                            DeActivateRelay(cRelayBoard, cRelay, false, cReplayPort);
                        }
                        else if (cCall == "S")
                        {
                            // S, V and G calls share the same order: close the status box, cancel
                            // on that system, then drop the call from the queue.
                            CloseStatusBox();
                            STRCancelCall(true);
                            RemoveCallFromQueue();
                        }
                        else if (cCall == "V")
                        {
                            CloseStatusBox();
                            VoIPCancelCall(cVoIPLineNo);
                            RemoveCallFromQueue();
                        }
                        else if (cCall == "G")
                        {
                            CloseStatusBox();
                            GolmarCancelCall(true);
                            RemoveCallFromQueue();
                        }
                        // The voice prompt plays only in this non-phone branch. A relay length of
                        // 5 or more picks 22.wav; a shorter one, such as 3, picks 09.wav.
                        if (settings.voicePrompts)
                        {
                            if (settings.taRelayLength >= 5)
                            {
                                PlaySound("22.wav", true);
                            }
                            else
                            {
                                PlaySound("09.wav", true);
                            }
                        }
                    }
                    // Logged for every matched release, whatever the call type.
                    DBLog(resId, "Remote Door Release", "", true);
                }
            }
            catch (Exception ex)
            {
                GlobalClass.Log("ReleaseDoor Error - " + ex.Message);
            }
        }

        private void CheckForCommToAM(long resId, string type)
        {
            // Passing no number means there is nothing to dial if no notification is sent.
            CheckForCommToAM(resId, type, null, false, null);
        }

        /// <summary>
        /// Queued to the thread pool because the notification is an HTTP post that would otherwise
        /// block the caller.
        /// </summary>
        private void CheckForCommToAM(long resId, string type, string number, bool forwardedCall, string callForwardingName)
        {

            // Perform whatever needs to be done on a background thread.
            System.Threading.ThreadPool.QueueUserWorkItem(delegate
            {
                // Perform whatever needs to be done on a background thread.
                CheckForCommToAMT(resId, type, number, forwardedCall, callForwardingName);
            });
        }
        /// <summary>
        /// Tries a push notification before falling back to dialing. This happens only when instId
        /// is set, the resident has an email (HasEmail) and the type is "V". When a number is
        /// given, tmrDialPhone is armed for 5000 ms as the fallback dial. In every other case, or
        /// when an exception comes before the post is set up, the number is dialed at once at the
        /// end.
        /// </summary>
        private void CheckForCommToAMT(long resId, string type, string number, bool forwardedCall, string callForwardingName)
        {
            bool bCheckingForComm = false;

            GlobalClass.Log("CheckForCommToAMT - instId = " + instId);

            if (instId > 0)
            {
                try
                {
                    GlobalClass.Log("CheckForCommToAMT - resId = " + resId);
                    if (HasEmail(resId))
                    {
                        if (type == "V")
                        {
                            string url = GlobalClass.apiUrl + "sendNotification.php";

                            List<string> keyList = new List<string>();
                            List<string> valueList = new List<string>();

                            keyList.Add("instId");
                            valueList.Add(instId.ToString());

                            keyList.Add("resId");
                            valueList.Add(resId.ToString());

                            keyList.Add("entryId");
                            valueList.Add(GlobalClass.entryId.ToString());

                            // InDesignMode adds isDevelopment=true so the server can tell
                            // development runs apart.
                            if (InDesignMode())
                            {

                                // Set up the development flag

                                keyList.Add("isDevelopment");
                                valueList.Add("true");
                            }

                            // From here on the immediate dial at the end is skipped. Dialing is
                            // left to tmrDialPhone or to the zero-notification check below.
                            bCheckingForComm = true;

                            // Disabling first restarts the countdown and keeps the timer from
                            // firing while its number and flags are being replaced.
                            tmrDialPhone.Enabled = false;

                            if (number != null)
                            {
                                tmrDialPhone.number = number;
                                tmrDialPhone.forwardedCall = forwardedCall;
                                tmrDialPhone.callForwardingName = callForwardingName;
                                tmrDialPhone.Interval = 5000;
                                tmrDialPhone.Enabled = true;
                            }

                            string post = GlobalClass.PostPageRequest(url, keyList, valueList);

                            // A reply that does not parse throws, and the exception is logged. The
                            // timer stays armed in that case.
                            SendNotification oMessage = JsonConvert.DeserializeObject<SendNotification>(post);

                            // Zero notifications means no app can answer, so the pending timer is
                            // cancelled and the phone is dialed now instead of 5 s later. The
                            // Enabled check avoids dialing twice if the timer has already fired.
                            if (oMessage.notificationsSent == 0 && tmrDialPhone.Enabled)
                            {
                                tmrDialPhone.Enabled = false;
                                // This runs on a pool thread, so Invoke moves DialPhone onto the
                                // form's UI thread.
                                this.Invoke(new EventHandler(delegate(object send, EventArgs eargs)
                                {
                                    DialPhone(number, forwardedCall, callForwardingName);
                                }));
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    GlobalClass.Log("CheckForCommToAM Error - " + ex.Message);
                }
            }

            //If the resident doesn't have the app or it didn't send properly then dial the phone

            if (number != null && (!bCheckingForComm))
            {
                // Same UI-thread marshalling as above, used for the path where no notification was
                // attempted.
                this.Invoke(new EventHandler(delegate(object send, EventArgs eargs)
                {
                    DialPhone(number, forwardedCall, callForwardingName);
                }));
            }
        }

        /// <summary>
        /// Moves the feed setup onto the thread pool so the AM parsing path is not held up.
        /// </summary>
        private void SetupHolePunch(string data)
        {
            try
            {
                // Perform whatever needs to be done on a background thread.
                System.Threading.ThreadPool.QueueUserWorkItem(delegate
                {
                    // Perform whatever needs to be done on a background thread.
                    SetupHolePunchT(data);
                });
            }
            catch (Exception ex)
            {
                GlobalClass.Log("SetupHolePunch Error - " + ex.Message);
            }
        }


        /// <summary>
        /// Splits "link&lt;sep&gt;cameraId". Exactly two parts set cameraID, so "abc&lt;sep&gt;7"
        /// gives link "abc" and camera 7. One part, or more than two, leaves cameraID at 0.
        /// </summary>
        private void SetupHolePunchT(string data)
        {
            try
            {

                long cameraID = 0;

                string[] parms = data.Split(GlobalClass.sepChar);

                string link = parms[0];

                if (parms.Length == 2)
                {
                    cameraID = Convert.ToInt64(parms[1]);
                }

                //Initiate Hole Punch
                HolePunchC nextVideoStream = new HolePunchC(link, cameraID, this);

                // videoFeeds is also changed by CleanUpVideoFeeds on another pool thread and by
                // CloseAllVideoFeeds.
                videoFeeds.Add(nextVideoStream);

            }
            catch (Exception ex)
            {
                GlobalClass.Log("SetupHolePunchT Error - " + ex.Message);
            }



        }

        /// <summary>
        /// A remoteCamId above 0 selects the matching entry in vidRemoteCamHash and labels the
        /// photo with its cameraLoc. A value of 0 or less uses the local entry camera with the
        /// entry name. The result is "" when no camera matches or any exception is thrown.
        /// </summary>
        public string TakePhoto(short quality, long remoteCamId)
        {
            string tempFile = "";

            try
            {
                if (remoteCamId > 0)
                {
                    foreach (DictionaryEntry de in vidRemoteCamHash)
                    {
                        RemoteCam cam = (RemoteCam)de.Value;
                        if (cam.id == remoteCamId)
                        {
                            tempFile = TakePhoto(cam, cam.cameraLoc, quality);
                            // Stops at the first camera whose id matches.
                            break;
                        }
                    }
                }
                else
                {
                    tempFile = TakePhoto(vidEntry, settings.entryName, quality);
                }
            }
            catch
            {
            }

            return tempFile;
        }

        /////****  New media Server and Hole Punch Stuff 

        private void CloseAllVideoFeeds()
        {
            // Closes both sockets of every feed, then empties the list. If a Close throws, the
            // loop stops and the list is not cleared.
            try
            {
                for (int i = 0; i < videoFeeds.Count; i++)
                {
                    videoFeeds[i].client.Close();
                    videoFeeds[i].hole.Close();
                }
                videoFeeds.Clear();
            }
            catch (Exception ex)
            {
                GlobalClass.Log("CloseAllVideoFeeds Error - " + ex.Message);
            }
        }

        /// <summary>
        /// Drops feeds whose activity time is more than one minute old. For example, activity at
        /// 10:00:00 checked at 10:01:05 is closed and removed. The loop runs from the end so
        /// removing an item does not skip the one after it.
        /// </summary>
        private void CleanUpVideoFeeds()
        {
            try
            {
                for (int i = videoFeeds.Count - 1; i >= 0; i--)
                {
                    DateTime lastActivity = videoFeeds[i].activity;
                    lastActivity = lastActivity.Add(new TimeSpan(0, 1, 0));

                    if (DateTime.Now > lastActivity)
                    {
                        videoFeeds[i].client.Close();
                        videoFeeds[i].hole.Close();
                        // Remove takes out the first equal element, which is this feed when each
                        // feed appears in the list once.
                        videoFeeds.Remove(videoFeeds[i]);
                    }
                }
            }
            catch (Exception ex)
            {
                GlobalClass.Log("CleanUpVideoFeeds Error - " + ex.Message);
            }
        }


        /// <summary>
        /// Reads the strForwardCall column for the given button of the current resident; button 2
        /// reads strForwardCall2. The result is false when the welcome button is not in use, no row
        /// is found, the value is NULL or the query fails.
        /// </summary>
        private bool STRForwardCall(int button)
        {

            bool bForward = false;

            if (settings.usingWelcomeButton)
            {
                //connect to database and load up settings
                DatabaseConnection dbConn = new DatabaseConnection();
                SqlConnection conn = dbConn.cn;
                try
                {
                    string strSql = "Select strForwardCall" + button + " From Names Where id = " + residentId;
                    SqlCommand comm = new SqlCommand(strSql, conn);
                    SqlDataReader rs = comm.ExecuteReader();

                    if (rs.Read() && !rs.IsDBNull(0))
                    {
                        bForward = rs.GetBoolean(0);
                    }

                    rs.Close();
                    rs.Dispose();
                    comm.Dispose();

                }
                catch (Exception ex)
                {
                    GlobalClass.Log("STRForwardCall Error - " + ex.Message);
                }
                finally
                {
                    conn.Dispose();
                }
            }
            return bForward;
        }

        /// <summary>
        /// Runs when a call goes unanswered: it announces forwarding, arms tmrCall with tag 1 for 5
        /// s, cancels the call and removes it from the queue. It then toggles the delivery button
        /// relay. Tag 1 with 5000 ms is the same follow-up that vaxVoip_OnDisconnectCall sets.
        /// </summary>
        private void STRCallTimer(object source, ElapsedEventArgs e)
        {
            PlaySound("notify.wav", false);
            lblStatus.Text = "No Answer\nYour call is being forwarded to a Call Center";
            tmrCallTag = 1;
            tmrCall.Interval = 5000;
            tmrCall.Enabled = true;
            STRCancelCall(false);
            RemoveCallFromQueue();
            ActivateDeliveryButton();
        }

        /// <summary>
        /// Toggles this entry's WelcomeButton relay. If the relay is on it is switched off;
        /// otherwise it is switched on for relayLength, and a length of 0 or less is passed as 0.
        /// </summary>
        private void ActivateDeliveryButton()
        {
            // Check to see if there is a button to activate
            DatabaseConnection dbConn = new DatabaseConnection();
            SqlConnection conn = dbConn.cn;
            try
            {
                string strSql = "Select relayBoard, relay, relayLength From WelcomeButton Where entryId = " + GlobalClass.entryId;
                SqlCommand comm = new SqlCommand(strSql, conn);
                SqlDataReader rs = comm.ExecuteReader();

                if (rs.Read())
                {
                    int relay = Convert.ToInt32(rs["relay"]);
                    int relayBoard = Convert.ToInt32(rs["relayBoard"]);
                    float relayLength = Convert.ToSingle(rs["relayLength"]);

                    // Invert control of button if needed
                    if (relayState[relayBoard - 1, relay, 1])
                    {
                        DeActivateRelay(relayBoard, relay, false, 1);
                    }
                    else if (relayLength > 0)
                    {
                        ActivateRelay(relayBoard, relay, relayLength, false, false, 1);
                    }
                    else
                    {
                        ActivateRelay(relayBoard, relay, 0, false, false, 1);
                    }
                }

                rs.Close();
                rs.Dispose();
                comm.Dispose();

            }
            catch (Exception ex)
            {
                GlobalClass.Log("ActivateWelcomeButton Error - " + ex.Message);
            }
            finally
            {
                conn.Dispose();
            }
        }

        private void DeliveryButtonTimer(object source, ElapsedEventArgs e)
        {
            // The handler turns its own timer off, so it acts once per start.
            tmrDeliveryButton.Enabled = false;
        }


        private void UpdateSettings()
        {
            try
            {
                // A request made while the worker is busy is dropped, not queued.
                if (!bgwLoadSettings.IsBusy) bgwLoadSettings.RunWorkerAsync();
            }
            catch (Exception ex)
            {
                GlobalClass.Log("UpdateSettings Error - " + ex.Message);
            }
        }

        private void LoadInstallerLogo()
        {
            try
            {
                // An empty logoFilename clears installerLogo instead of loading.
                if (settings.logoFilename != "")
                {
                    int MAX_HEIGHT = 50;
                    FileStream fs = File.OpenRead(AppLocation() + settings.logoFilename);
                    // The decoded image is copied into a new Bitmap, so the file stream can be
                    // closed afterwards.
                    using (Image streamImage = Image.FromStream(fs)) installerLogo = new Bitmap(streamImage);
                    fs.Close(); fs.Dispose();

                    // Logos taller than 50 px are scaled to 50 px high with the width kept in
                    // proportion. For example, 200×100 gives 50 * 200 / 100 = 100, so 100×50.
                    // Integer division truncates the width.
                    if (installerLogo.Height > MAX_HEIGHT)
                    {
                        int height = MAX_HEIGHT;
                        int width = height * installerLogo.Width / installerLogo.Height;
                        installerLogo = new Bitmap(installerLogo, new Size(width, height));
                    }
                }
                else
                {
                    installerLogo = null;
                }
            }
            catch (Exception ex)
            {
                GlobalClass.Log("LoadInstallerLogo Error - " + ex.Message);
                // Any load failure leaves no logo rather than a partial one.
                installerLogo = null;
            }
        }


        /// <summary>
        /// Sets up SIP in a fixed order: licence, initialise, open lines, register (passing 1800),
        /// then audio processing, codecs, keep-alive and unmute. Initialisation has to come before
        /// the line and register calls, and each early return leaves every later step undone.
        /// </summary>
        private void SetVaxVoIP()
        {
            try
            {
                vaxVoip.SetLicenceKey("VAXVOIP-LICENCE-KEY-PLACEHOLDER");

                // Initialize the VOIP
                if (!InitVaxVoIPObject()) return;

                // Open the lines
                if (!OpenLines()) return;

                // Register
                if (!vaxVoip.RegisterToProxy(1800))
                {
                    // A failed registration reports through VoIPError and skips all audio and
                    // codec setup.
                    VoIPError();
                    return;
                }

                // Load other settings
                LoadEchoNoiseCancellation();
                LoadAutoGainControl();
                LoadMicBoost();

                // All codecs are cleared first, so only the five codec numbers selected below stay
                // enabled.
                vaxVoip.DeselectAllVoiceCodec();
                vaxVoip.SelectVoiceCodec(3);
                vaxVoip.SelectVoiceCodec(4);
                vaxVoip.SelectVoiceCodec(2);
                vaxVoip.SelectVoiceCodec(0);
                vaxVoip.SelectVoiceCodec(1);

                // Enable a "keep alive" signal to send to the server every 10 seconds
                vaxVoip.EnableKeepAlive(10);

                vaxVoip.MuteSpk(false);
                vaxVoip.MuteMic(false);
            }
            catch (Exception ex)
            {
                GlobalClass.Log("SetVaxVoIP Error - " + ex.Message);
            }
        }


        /// <summary>
        /// Tries SIP ports 5060 to 6999 until InitializeEx succeeds. A failure whose error code
        /// equals dongleValue moves on to the next port; any other code stops the loop through
        /// VoIPError. An exception is only logged, and success stays true.
        /// </summary>
        private bool InitVaxVoIPObject()
        {
            bool success = true;
            try
            {
                // Get My IP
                string MyIP = vaxVoip.GetMyIP();

                int port = 5060;
                //for sip communication port (we set port number as one = 5060) 
                for (port = 5060; port < 7000; port++)
                {
                    // Init VOIP Object
                    if (vaxVoip.InitializeEx(false, MyIP, port, settings.voipSipUser, settings.voipAuthUser, settings.voipSipPwd, "", sipDomain, sipDomain, sipOutboundProxy, true, voipLines)) break;

                    // Only the dongleValue error is treated as worth retrying on another port.
                    if (vaxVoip.GetVaxObjectError() != dongleValue)
                    {
                        success = false;
                        VoIPError();
                        break;
                    }
                }
                // port reaches 7000 only when the loop ran out without a break, so that case has
                // its own log line apart from VoIPError.
                if (port >= 7000)
                {
                    GlobalClass.Log("InitVaxVoIPObject - Can't open SIP communication port");
                    success = false;
                }
            }
            catch (Exception ex)
            {
                GlobalClass.Log("InitVaxVoIPObject Error - " + ex.Message);
            }
            return success;

        }

        private bool OpenLines()
        {
            bool success = true;
            try
            {
                // Start trying to connect at port number 7000
                int voipLinePort = 7000;
                int failedTries = 0;

                string MyIp = vaxVoip.GetMyIP();

                for (int i = 0; i < voipLines; i++)
                {
                    if (!vaxVoip.OpenLine(i, false, MyIp, voipLinePort))
                    {
                        if (vaxVoip.GetVaxObjectError() != dongleValue)
                        {
                            success = false;
                            VoIPError();
                            break;
                        }
                        failedTries++;
                        // Undoing the loop increment makes the same line index come round again.
                        i--;
                    }
                    voipLinePort += 2;
                    // Limits retries to voipLines + 1000 failed attempts before giving up.
                    if (failedTries >= voipLines + 1000)
                    {
                        GlobalClass.Log("OpenLines - Unable to open RTP communication port");
                        success = false;
                        break;
                    }
                }

            }
            catch (Exception ex)
            {
                GlobalClass.Log("OpenLines Error - " + ex.Message);
            }
            return success;
        }

        private void LoadEchoNoiseCancellation()
        {
            try
            {
                if (settings.voipEchoCancel)
                {
                    vaxVoip.EnableEchoNoiseCancellation();
                }
                else
                {
                    vaxVoip.DisableEchoNoiseCancellation();
                }
            }
            catch (Exception ex)
            {
                GlobalClass.Log("LoadEchoNoiseCancellation Error - " + ex.Message);
            }
        }

        private void LoadAutoGainControl()
        {
            try
            {
                // 0 means AGC off. The value is 8000 only when settings.voipAGC is set.
                int Max_Attenuation_dB = 0;

                if (settings.voipAGC)
                {
                    Max_Attenuation_dB = 8000;
                }

                // Load the settings
                if (Max_Attenuation_dB > 0)
                {
                    //Increase level of audio input to the lower level at 8 dB
                    if (!vaxVoip.EnableAGC(Max_Attenuation_dB))
                    {
                        // A refused EnableAGC is reported but does not stop the rest of
                        // SetVaxVoIP.
                        VoIPError();
                    }
                }
                else
                {
                    vaxVoip.DisableAGC();
                }
            }
            catch (Exception ex)
            {
                GlobalClass.Log("LoadAutoGainControl Error - " + ex.Message);
            }
        }

        private void LoadMicBoost()
        {
            try
            {
                // Check if the setting is different to current VoIp settings
                bool bSettingEnable = vaxVoip.IsMicBoostEnable();

                if (settings.voipMicBoost)
                {
                    if (!bSettingEnable)
                    {
                        //To enhance the Microphone sensitiveness and to boost the small value of input audio signals by 6dB
                        vaxVoip.EnableMicBoost();
                    }
                }
                else
                {
                    if (bSettingEnable)
                    {
                        //To disable the Microphone boost
                        vaxVoip.DisableMicBoost();
                    }
                }

            }
            catch (Exception ex)
            {
                GlobalClass.Log("LoadMicBoost Error - " + ex.Message);
            }
        }

        private void VoIPDisable()
        {
            try
            {
                // Failures are only logged.
                vaxVoip.UnInitialize();
            }
            catch (Exception ex)
            {
                GlobalClass.Log("VoIPDisable Error - " + ex.Message);
            }
        }

        /// <summary>
        /// Dials on the lowest free line. When every line is busy nothing happens and no message is
        /// shown. Zone calls pass zoneCall true, which leaves cVoIPLineNo at -1. That keeps the
        /// status-screen event handlers from reacting to each of the many lines.
        /// </summary>
        private void VoIPMakeCall(string number, bool zoneCall)
        {
            try
            {
                // Get AudioInputDeviceId 
                int AudioInputDeviceId = GetAudioInputDeviceId();
                int AudioOutputDeviceId = GetAudioOutputDeviceId();
                // Get free line
                int lineNo = VoIPGetFreeLine();
                if (lineNo > -1)
                {

                    if (!vaxVoip.DialCall(lineNo, number, AudioInputDeviceId, AudioOutputDeviceId))
                    {
                        // Text 28 in red plus invalid.wav is the same failure display that
                        // VoIPCallingError uses.
                        lblStatus.Text = language.GetText(28);
                        lblStatus.ForeColor = Color.Red;
                        PlaySound("invalid.wav", false);
                        VoIPError();
                    }
                    else
                    {
                        if (!zoneCall) // Only used for calling one phone number
                        {
                            // Recording the line lets the event handlers, VoIPCancelCall and
                            // ReleaseDoor find this call.
                            cVoIPLineNo = lineNo;
                            lblStatus.Text = language.GetText(27);
                            if (settings.voicePrompts)
                            {
                                PlaySound("20.wav", true);
                            }
                        }

                    }
                }

            }
            catch (Exception ex)
            {
                GlobalClass.Log("VoIPMakeCall Error - " + ex.Message);
            }
        }

        private int VoIPGetFreeLine()
        {
            try
            {
                // Returns the first line index that is not busy, or -1 when all are busy or the
                // check throws.
                for (int i = 0; i < voipLines; i++)
                {
                    if (!vaxVoip.IsLineBusy(i))
                    {
                        return i;
                    }
                }
            }
            catch (Exception ex)
            {
                GlobalClass.Log("VoIPGetFreeLine Error - " + ex.Message);
            }
            return -1;
        }

        private void VoIPCancelCall(int lineNo)
        {
            try
            {
                // The tracked call is cleared only when it is this line, so cancelling a zone line
                // leaves a single call's tracking alone.
                if (cVoIPLineNo == lineNo)
                {
                    cVoIPLineNo = -1;
                }
                if (!vaxVoip.Disconnect(lineNo)) VoIPError();
            }
            catch (Exception ex)
            {
                GlobalClass.Log("VoIPCancelCall Error - " + ex.Message);
            }
        }

        /// <summary>
        /// The failure is shown on screen only while a single tracked call exists. The line is
        /// always disconnected and the reason logged.
        /// </summary>
        private void VoIPCallingError(int lineNo, string reasonPhrase)
        {

            if (cVoIPLineNo > -1)
            {
                lblStatus.Text = language.GetText(28) + "\n\n" + reasonPhrase;
                lblStatus.ForeColor = Color.Red;
                PlaySound("invalid.wav", false);
            }
            VoIPCancelCall(lineNo);
            GlobalClass.Log("VoIPCallingError - " + reasonPhrase);
        }

        private void vaxVoip_OnSuccessToConnect(object sender, _DVaxSIPUserAgentOCXEvents_OnSuccessToConnectEvent e)
        {
            try
            {
                // Settings are multiplied by 25 before going to the control; a setting of 4
                // becomes 100.
                vaxVoip.SetSpkVolume(settings.voipVolumeOut * 25);
                vaxVoip.SetMicVolume(settings.voipVolumeIn * 25);
                lblStatus.Text = "Call Active";
                picHandset.Visible = false;
            }
            catch (Exception ex)
            {
                GlobalClass.Log("vaxVoip_OnSuccessToConnect Error - " + ex.Message);
            }
        }

        private void vaxVoip_OnDisconnectCall(object sender, _DVaxSIPUserAgentOCXEvents_OnDisconnectCallEvent e)
        {
            // Only a tracked single call updates the status screen. Tag 1 with 5000 ms arms the
            // same follow-up as STRCallTimer.
            if (cVoIPLineNo > -1)
            {
                lblStatus.Text = language.GetText(20);
                cmdStatusCancel.Text = language.GetText(4);
                tmrCallTag = 1;
                tmrCall.Interval = 5000;
                tmrCall.Enabled = true;
            }
        }

        private void vaxVoip_OnProvisionalResponse(object sender, _DVaxSIPUserAgentOCXEvents_OnProvisionalResponseEvent e)
        {
            switch (e.statusCode)
            {
                // 180 is the SIP Ringing response. The handset picture and prompt appear only when
                // settings.voipHandset is set, and the cancel button text changes either way.
                case (180):
                    {
                        if (cVoIPLineNo > -1)
                        {
                            if (settings.voipHandset)
                            {
                                lblStatus.Text = language.GetText(35);
                                picHandset.Visible = true;
                                if (settings.voicePrompts)
                                {
                                    PlaySound("16.wav", true);
                                }
                            }
                            cmdStatusCancel.Text = language.GetText(16);
                        }
                        break;
                    }
            }
        }

        private void vaxVoip_OnServerFailureResponse(object sender, _DVaxSIPUserAgentOCXEvents_OnServerFailureResponseEvent e)
        {
            VoIPCallingError(e.lineNo, e.reasonPhrase);
        }

        private void vaxVoip_OnGeneralFailureResponse(object sender, _DVaxSIPUserAgentOCXEvents_OnGeneralFailureResponseEvent e)
        {
            VoIPCallingError(e.lineNo, e.reasonPhrase);
        }

        private void vaxVoip_OnRedirectionResponse(object sender, _DVaxSIPUserAgentOCXEvents_OnRedirectionResponseEvent e)
        {
            VoIPCallingError(e.lineNo, e.reasonPhrase);
        }

        private void vaxVoip_OnRequestFailureResponse(object sender, _DVaxSIPUserAgentOCXEvents_OnRequestFailureResponseEvent e)
        {
            // 487 (Request Terminated) follows a call this unit cancelled itself, so it is not
            // shown as an error.
            if (e.statusCode != 487) VoIPCallingError(e.lineNo, e.reasonPhrase);
        }

        private void vaxVoip_OnFailToConnect(object sender, _DVaxSIPUserAgentOCXEvents_OnFailToConnectEvent e)
        {
            VoIPCallingError(e.lineNo, "Fail to connect");
        }

        /// <summary>
        /// DTMF digits are received but not acted on.
        /// </summary>
        private void vaxVoip_OnDTMFDigit(object sender, _DVaxSIPUserAgentOCXEvents_OnDTMFDigitEvent e)
        {
        }

        /// <summary>
        /// Strips a known prefix from the caller's user name before looking up caller ID. Either
        /// prefix is matched ignoring case, and the first three characters are removed. A name
        /// shorter than the prefix throws inside the try, and the name is passed on as received.
        /// </summary>
        private void vaxVoip_OnIncomingCall(object sender, _DVaxSIPUserAgentOCXEvents_OnIncomingCallEvent e)
        {
            string voipCallee = e.userName;

            try
            {
                if (voipCallee.Substring(0, GlobalClass.voipUserPrefix1.Length).ToLower() == GlobalClass.voipUserPrefix1.ToLower())
                {
                    voipCallee = voipCallee.Substring(3);
                }
                else if (voipCallee.Substring(0, GlobalClass.voipUserPrefix2.Length).ToLower() == GlobalClass.voipUserPrefix2.ToLower())
                {
                    voipCallee = voipCallee.Substring(3);
                }
            }
            catch { }

            VoIPCallerIDInfo(voipCallee, e.callId);
        }

        private void vaxVoip_OnSessionLostEvent(object sender, _DVaxSIPUserAgentOCXEvents_OnSessionLostEventEvent e)
        {

        }

        /// <summary>
        /// Rebuilds the zone button panel. Old buttons are removed and disposed, then one button
        /// per VoIPZones row is created in columns of seven, each 148×69 with 7 px gaps. "ALL
        /// Zones" (id -1) and "ALL Devices" (id -2) go in an extra column, and the panel is sized
        /// to fit.
        /// </summary>
        private void LoadVoIPZones()
        {
            // These describe the location of the buttons
            int i = 0, j = 0;
            int x = 7, y = 7;
            int spaceX = 7, spaceY = 7;
            int maxY = 0;
            try
            {
                foreach (DictionaryEntry de in cmdVoIPZoneHash)
                {
                    Button cmdVoIPZone = (Button)de.Value;
                    pnlVoIPZones.Controls.Remove(cmdVoIPZone);
                    cmdVoIPZone.Dispose();
                }
                // Keys in cmdVoIPZoneHash are creation indexes, so the hash is cleared before
                // numbering starts again at 0.
                cmdVoIPZoneHash.Clear();
            }
            catch
            {

            }

            DatabaseConnection dbConn = new DatabaseConnection();
            SqlConnection conn = dbConn.cn;
            try
            {
                string strSql = "Select id, zone From VoIPZones Order By zone";

                SqlCommand comm = new SqlCommand(strSql, conn);
                SqlDataReader rs = comm.ExecuteReader();

                while (rs.Read())
                {
                    long lId = Convert.ToInt64(rs["id"]);
                    string cZone = rs["zone"].ToString();

                    // Every seventh zone starts a new column 155 px to the right. With nine zones,
                    // zones 0 to 6 sit at x 7 and zones 7 and 8 at x 162.
                    if (i > 0 && i % 7 == 0)
                    {
                        j = 0;
                        x += 148 + spaceX;
                    }

                    int itemX = x;
                    // Each row is 69 + 7 = 76 px apart, so j = 0 gives y 7 and j = 6 gives y 463.
                    int itemY = (j * (69 + spaceY)) + y;
                    CreateVoIPZoneButton(lId, cZone, i, itemX, itemY, 148, 69);
                    i++;
                    j++;
                    if (itemY > maxY)
                    {
                        maxY = itemY;
                    }
                }
                rs.Close();
                rs.Dispose();
                comm.Dispose();

            }
            catch (Exception ex)
            {
                GlobalClass.Log("LoadVoIPZones Error - " + ex.Message);
            }
            finally
            {
                conn.Dispose();
            }
            // add all buttons
            j = 0;
            // The ALL column always goes one column past the last zone column. With no zones it
            // sits at x 162 beside an empty first column.
            x += 148 + spaceX;
            int itemX2 = x;
            // ALL Zones is added only when more than one zone button was created. ALL Devices is
            // added always and moves up to y 7 when ALL Zones is absent.
            if (cmdVoIPZoneHash.Count > 1)
            {
                long lId = -1;
                string cZone = "ALL Zones";
                int itemY = (j * (69 + spaceY)) + y;
                CreateVoIPZoneButton(lId, cZone, i, itemX2, itemY, 148, 69);
                i++;
                j++;
            }

            // add all devices    
            {
                long lId = -2;
                string cZone = "ALL Devices";
                int itemY = (j * (69 + spaceY)) + y;
                CreateVoIPZoneButton(lId, cZone, i, itemX2, itemY, 148, 69);
                i++;
                j++;
            }
            // Width covers the ALL column. Height uses the lowest zone button, so the panel is at
            // least one button plus a gap tall.
            pnlVoIPZones.Width = x + 148 + spaceX;
            pnlVoIPZones.Height = maxY + 69 + spaceY;
        }

        private void CreateVoIPZoneButton(long id, string zone, int i, int x, int y, int bWidth, int bHeight)
        {
            try
            {
                Button cmdVoIPZone = new Button();
                cmdVoIPZone.AutoEllipsis = true;
                cmdVoIPZone.BackgroundImage = Properties.Resources.button_bg_dial_147x68;
                cmdVoIPZone.BackgroundImageLayout = ImageLayout.None;
                cmdVoIPZone.FlatStyle = FlatStyle.Popup;
                cmdVoIPZone.Font = new Font("Tahoma", 12F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)));
                cmdVoIPZone.ForeColor = Color.White;
                cmdVoIPZone.Location = new Point(x, y);
                cmdVoIPZone.Size = new Size(bWidth, bHeight);
                cmdVoIPZone.TabStop = false;
                // The click handler parses the id back from this string, which includes the -1 and
                // -2 entries.
                cmdVoIPZone.Tag = id.ToString();
                cmdVoIPZone.Text = "Call " + zone;
                cmdVoIPZone.UseMnemonic = false;
                cmdVoIPZone.UseVisualStyleBackColor = true;
                cmdVoIPZone.Click += new EventHandler(cmdVoIPZone_Click);
                pnlVoIPZones.Controls.Add(cmdVoIPZone);
                // A duplicate index would throw and be logged, leaving that button on the panel
                // but not in the hash.
                cmdVoIPZoneHash.Add(i, cmdVoIPZone);
            }
            catch (Exception ex)
            {
                GlobalClass.Log("CreateVoIPZoneButton Error - " + ex.Message);
            }

        }

        private void cmdVoIPZone_Click(object sender, EventArgs e)
        {
            this.Focus();
            try
            {
                // The Tag id goes to VoIPMakeZoneCall, where -1 and -2 pick the special queries.
                long zoneId = Convert.ToInt64(((Button)sender).Tag.ToString());
                PlaySound("tone.wav", false);
                // The zone panel is hidden before dialing so the call status screen shows instead.
                pnlVoIPZones.Visible = false;
                VoIPMakeZoneCall(zoneId);
                ResetWelcomeTimer();
            }
            catch (Exception ex)
            {
                GlobalClass.Log("cmdVoIPZone_Click Error - " + ex.Message);
            }
        }

        /// <summary>
        /// Calls every distinct VoIP number in the chosen zone at once. -1 takes residents in any
        /// zone with id above 0, -2 drops the zone filter, and any other id matches that zone. The
        /// inner join means only residents with a VoIPInZone row are included.
        /// </summary>
        private void VoIPMakeZoneCall(long zoneId)
        {

            string strSql = "Select Names.phone1, Names.phone2, Names.phone3, Names.button1Type, Names.button2Type, Names.button3Type";
            strSql += " From Names Inner Join VoIPInZone On Names.id = VoIPInZone.resId ";
            if (zoneId == -1)
            {
                strSql += "Where VoIPInZone.zoneId > 0 And (Names.button1Type = 'V' Or Names.button2Type = 'V' Or Names.button3Type = 'V')";
            }
            else if (zoneId == -2)
            {
                strSql += "Where Names.button1Type = 'V' Or Names.button2Type = 'V' Or Names.button3Type = 'V'";
            }
            else
            {
                strSql += "Where VoIPInZone.zoneId = " + zoneId + " And (Names.button1Type = 'V' Or Names.button2Type = 'V' Or Names.button3Type = 'V')";
            }
            // The status screen is set up before the query, so it shows "Calling Zone" even if no
            // number is found.
            SetupCall();
            lblStatus.Text = "Calling Zone";
            cmdStatusCancel.Text = language.GetText(16);

            // -1 marks that no single line is tracked, so per-line events leave the status screen
            // alone during a zone call.
            cVoIPLineNo = -1;
            cCall = "V";

            // Perform multiple calling.
            List<string> callList = new List<string>();

            DatabaseConnection dbConn = new DatabaseConnection();
            SqlConnection conn = dbConn.cn;
            try
            {
                SqlCommand comm = new SqlCommand(strSql, conn);
                SqlDataReader rs = comm.ExecuteReader();

                while (rs.Read())
                {
                    //Check to see if the phones are used as VoIP
                    for (int i = 1; i <= 3; i++)
                    {
                        // phone1 to phone3 pair with button1Type to button3Type. A phone is dialed
                        // only when its own button is "V", it is not empty and it is not already
                        // listed.
                        string buttonType = rs["button" + i + "Type"].ToString();
                        string phone = rs["phone" + i].ToString();
                        if (buttonType == "V" && phone != "" && (!callList.Contains(phone)))
                        {
                            callList.Add(phone);
                        }
                    }
                }
                rs.Close();
                rs.Dispose();
                comm.Dispose();

            }
            catch (Exception ex)
            {
                GlobalClass.Log("VoIPMakeZoneCall Error - " + ex.Message);
            }
            finally
            {
                conn.Dispose();
            }

            // Make the phone calls
            try
            {
                if (callList.Count > 0)
                {
                    for (int i = 0; i < callList.Count; i++)
                    {
                        // Each number takes the next free line, so numbers beyond voipLines find
                        // no line and are skipped.
                        VoIPMakeCall(callList[i], true);
                    }
                }
            }
            catch (Exception ex)
            {
                GlobalClass.Log("VoIPMakeZoneCall Error - " + ex.Message);
            }
        }

        private void VoIPCancelAllCalls()
        {
            // Cancel all lines
            try
            {
                // Only busy lines are cancelled, each through VoIPCancelCall, so cVoIPLineNo is
                // cleared when its line is reached.
                for (int i = 0; i < voipLines; i++)
                {
                    if (vaxVoip.IsLineBusy(i))
                    {
                        VoIPCancelCall(i);
                    }
                }
            }
            catch (Exception ex)
            {
                GlobalClass.Log("VoIPCancelAllCalls Error - " + ex.Message);
            }
        }
    }
}
