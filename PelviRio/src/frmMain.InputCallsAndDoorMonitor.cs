/*
 * Shows and handles incoming input calls from two sources, STR stations and Inovonics devices, and
 * manages per-resident door monitoring. When a call is shown, InputCallResidentInfo fills the call
 * panel from the Names table, and the acknowledge, call and close handlers later copy those panel
 * labels into the calling screen. The form fields cInputCallID and cInputCallInovonics pick which
 * call the buttons act on. Each acknowledge or close is written to the database and sent with
 * SendStream as ACKC, ACKI or CLOS. Door monitoring keeps its on state and shunt end time in
 * STRDevices, compared against the database server clock.
 */
using System;
using System.Data.SqlClient;
using System.Drawing;
using System.Globalization;
using System.Threading;
using System.Windows.Forms;

namespace PelviRio
{
    public partial class frmMain : Form
    {
        #region STR and Inovonics Input Call Management Functions

        /// <summary>
        /// Fills the call panel for one resident, choosing the notes column by displayNotesType: 0
        /// reads notes2 and shows it as emergency notes, 1 reads notes1 as resident notes, and any
        /// other value selects no notes column and leaves the notes box hidden. The photo is loaded
        /// separately on a worker thread.
        /// </summary>
        private void InputCallResidentInfo(long resId, int displayNotesType)
        {
            // Clear Contents
            picSTRPhoto.Visible = false;
            lblSTRInputName.Text = "";
            txtSTRInputNotes.Visible = false;
            lblSTRInputSuite.Text = "";
            // 624 is only the starting position. When a row is found, the right-alignment step
            // below moves these labels again.
            lblSTRInputSuite.Left = 624;
            lblSTRInputSuiteL.Visible = false;
            lblSTRInputBld.Text = "";
            lblSTRInputBld.Left = 624;
            lblSTRInputBldL.Visible = false;

            // The notes column is added to the query only for types 0 and 1. The notes2 and notes1
            // reads further down are guarded by the same values, so they never ask for a column
            // that was not selected.
            String sql = "Select firstName, lastName, company, suite, building, floor";
            if (displayNotesType == 0)
            {
                sql += ", notes2";
            }
            if (displayNotesType == 1)
            {
                sql += ", notes1";
            }
            sql += " From Names Where id = " + resId;
            SqlConnection cn = new DatabaseConnection().cn;
            try
            {
                SqlCommand myCommand = new SqlCommand(sql, cn);
                SqlDataReader myReader;
                myReader = myCommand.ExecuteReader();
                // With no row for resId, every label stays empty and the photo stays hidden,
                // because the clearing above has already run.
                if (myReader.Read())
                {
                    String firstName = "", lastName = "", company = "", suite = "", floor = "";
                    int building = 0;
                    if (myReader["firstName"] != System.DBNull.Value) { firstName = Convert.ToString(myReader["firstName"]); }
                    if (myReader["lastName"] != System.DBNull.Value) { lastName = Convert.ToString(myReader["lastName"]); }
                    if (myReader["company"] != System.DBNull.Value) { company = Convert.ToString(myReader["company"]); }
                    if (myReader["suite"] != System.DBNull.Value) { suite = Convert.ToString(myReader["suite"]); }
                    // A null building is left at 0, and 0 means no building lookup is made below.
                    if (myReader["building"] != System.DBNull.Value) { building = Convert.ToInt16(myReader["building"]); }
                    if (myReader["floor"] != System.DBNull.Value) { floor = Convert.ToString(myReader["floor"]); }

                    // Name precedence: company, then "Last, First", then whichever single name
                    // exists. For example, company "" with lastName "Smith" and firstName "Ann"
                    // gives "Smith, Ann".
                    if (company != "")
                    {
                        lblSTRInputName.Text = company;
                    }
                    else if (lastName != "" && firstName != "")
                    {
                        lblSTRInputName.Text = lastName + ", " + firstName;
                    }
                    else if (lastName != "")
                    {
                        lblSTRInputName.Text = lastName;
                    }
                    else if (firstName != "")
                    {
                        lblSTRInputName.Text = firstName;
                    }

                    if (building > 0)
                    {
                        // The building caption is shown only when GetEntryName returns text.
                        // GetEntryName returns "" when no Entries row matches or the lookup fails.
                        lblSTRInputBld.Text = GetEntryName(building);
                        if (lblSTRInputBld.Text != "") { lblSTRInputBldL.Visible = true; }
                    }

                    // Example: suite "402" and floor "4" give "402 " + floorLabel + "4", with no
                    // space before the floor. A floor alone gets a space after floorLabel.
                    if (suite != "" && floor != "")
                    {
                        lblSTRInputSuite.Text = suite + " " + floorLabel + floor;
                    }
                    else if (suite != "")
                    {
                        lblSTRInputSuite.Text = suite;
                    }
                    else if (floor != "")
                    {
                        lblSTRInputSuite.Text = floorLabel + " " + floor;
                    }
                    if (lblSTRInputSuite.Text != "") { lblSTRInputSuiteL.Visible = true; }

                    // Check position of building and suite, and use the wider one for right align.
                    if (lblSTRInputBld.Width > lblSTRInputSuite.Width)
                    {
                        // The wider of the two labels sets a shared Left so both end 14 pixels
                        // from the panel's right edge. Example: panel width 700, building width
                        // 200 and suite width 150 give both labels Left = 700 - 200 - 14 = 486.
                        lblSTRInputBld.Left = pnlSTRInput.Width - lblSTRInputBld.Width - 14;
                        lblSTRInputSuite.Left = lblSTRInputBld.Left;
                    }
                    else
                    {
                        lblSTRInputSuite.Left = pnlSTRInput.Width - lblSTRInputSuite.Width - 14;
                        lblSTRInputBld.Left = lblSTRInputSuite.Left;
                    }
                    // Each caption label is placed to end exactly where its value label starts.
                    lblSTRInputSuiteL.Left = lblSTRInputSuite.Left - lblSTRInputSuiteL.Width;
                    lblSTRInputBldL.Left = lblSTRInputBld.Left - lblSTRInputBldL.Width;

                    if (displayNotesType == 0)
                    {
                        // Convert.ToString turns a DBNull notes value into "", so a missing note
                        // also gets the placeholder text.
                        txtSTRInputNotes.Text = Convert.ToString(myReader["notes2"]);
                        if (txtSTRInputNotes.Text == "") { txtSTRInputNotes.Text = "(no emergency notes)"; }
                        txtSTRInputNotes.Visible = true;
                    }
                    else if (displayNotesType == 1)
                    {
                        txtSTRInputNotes.Text = Convert.ToString(myReader["notes1"]);
                        if (txtSTRInputNotes.Text == "") { txtSTRInputNotes.Text = "(no resident notes)"; }
                        txtSTRInputNotes.Visible = true;
                    }

                    // The photo is fetched off the UI thread so the panel appears without waiting
                    // for it. The resId parameter is captured by the delegate.
                    ThreadPool.QueueUserWorkItem(delegate (object o) { DisplayPhotoT(resId, "Names", false, false, true); });
                }
                myReader.Close();
                myReader.Dispose();
                myCommand.Dispose();
            }
            catch (Exception ex) { GlobalClass.Log("InputCallResidentInfo Error - " + ex.Message); }
            finally { cn.Dispose(); }
        }

        /// <summary>
        /// Returns the entryName for entryId, or "" when no row matches or any error occurs. Errors
        /// are logged, and the connection is disposed in finally either way.
        /// </summary>
        private String GetEntryName(int entryId)
        {
            String result = "";
            SqlConnection cn = new DatabaseConnection().cn;
            try
            {
                SqlCommand myCommand = new SqlCommand("Select entryName From Entries Where entryId = " + entryId, cn);
                SqlDataReader myReader;
                myReader = myCommand.ExecuteReader();
                if (myReader.Read())
                {
                    result = myReader.GetString(0);
                }
                myReader.Close();
                myReader.Dispose();
                myCommand.Dispose();
            }
            catch (Exception ex) { GlobalClass.Log("GetEntryName Error - " + ex.Message); }
            finally { cn.Dispose(); }
            return result;
        }

        /// <summary>
        /// Draws tInputCallPhoto centered in the picture box on each axis where the image is
        /// smaller. Example: box 200 wide and image 150 wide give picLeft = (200 - 150) / 2 = 25. A
        /// larger image is drawn from 0 and the box clips it. Any drawing error is logged instead
        /// of thrown.
        /// </summary>
        private void picSTRPhoto_Paint(object sender, PaintEventArgs pe)
        {
            try
            {
                int picLeft = 0, picTop = 0;
                if (tInputCallPhoto.Width < picSTRPhoto.Width)
                {
                    picLeft = (picSTRPhoto.Width - tInputCallPhoto.Width) / 2;
                }
                if (tInputCallPhoto.Height < picSTRPhoto.Height)
                {
                    picTop = (picSTRPhoto.Height - tInputCallPhoto.Height) / 2;
                }

                pe.Graphics.DrawImage(tInputCallPhoto, picLeft, picTop);
            }
            catch (Exception ex) { GlobalClass.Log("picSTRPhoto_Paint Error - " + ex.Message); }
        }

        /// <summary>
        /// Sets the panel frame image, the text color of the four labels and the photo background
        /// for a call color code.
        /// </summary>
        private void STRInputCallDisplayColor(String displayColor)
        {
            try
            {
                Color fontColor, picBackColor;

                if (displayColor == "B") //Blue
                {
                    pnlSTRInput.BackgroundImage = PelviRio.Properties.Resources.callFrameBlue_713x401;
                    fontColor = Color.White;
                    picBackColor = Color.FromArgb(69, 69, 246);
                }
                else if (displayColor == "G") //Green
                {
                    pnlSTRInput.BackgroundImage = PelviRio.Properties.Resources.callFrameGreen_713x401;
                    fontColor = Color.FromArgb(0, 0, 192);
                    picBackColor = Color.FromArgb(69, 218, 69);
                }
                else //Red
                {
                    // Any code other than "B" or "G", including null or empty, falls through to
                    // red.
                    pnlSTRInput.BackgroundImage = PelviRio.Properties.Resources.callFrameRed_713x401;
                    fontColor = Color.FromArgb(0, 0, 192);
                    picBackColor = Color.FromArgb(237, 86, 85);
                }
                lblSTRInputName.ForeColor = fontColor;
                lblSTRInputDateTime.ForeColor = fontColor;
                lblSTRInputSuite.ForeColor = fontColor;
                lblSTRInputBld.ForeColor = fontColor;
                picSTRPhoto.BackColor = picBackColor;
            }
            catch (Exception ex) { GlobalClass.Log("STRInputCallDisplayColor Error - " + ex.Message); }
        }

        /// <summary>
        /// Elapsed handler for the repeat timer: replays the sound named by tmrWaveRepeatTag and
        /// keeps the call panel on top each time. STRAckInputCall disables this timer to stop the
        /// repeat.
        /// </summary>
        private void TimerWaveRepeat(Object source, System.Timers.ElapsedEventArgs e)
        {
            PlaySound(tmrWaveRepeatTag, false);
            pnlSTRInput.BringToFront();
        }

        /// <summary>
        /// Acknowledges the call currently shown. The predicates test the form-wide
        /// cInputCallInovonics flag, so at most one of the two regions finds a call. For the found
        /// call, this handler marks it acknowledged in memory and in the database, stops its
        /// alerts, opens the calling screen when turnOnAudio is set, broadcasts the
        /// acknowledgement, and then acknowledges its duplicates.
        /// </summary>
        private void cmdSTRAckCall_Click(object sender, EventArgs e)
        {
            try
            {
                #region str input calls

                // Matches on id only when the displayed call is not an Inovonics call. Ids from
                // the two lists can therefore overlap without picking the wrong call.
                STRInputCall inputCall = strInputCalls.Find(delegate (STRInputCall ic) { return ic.id == cInputCallID && !cInputCallInovonics; });
                if (inputCall != null)
                {
                    inputCall.acknowledged = true;
                    // The workstation's entryId is stored with the acknowledgement. The same
                    // update is repeated for each duplicate below.
                    GlobalClass.SQLExecute("Update STRInputCalls Set acknowledged = 'True', entryid = " + GlobalClass.entryId + " Where id = " + inputCall.id);
                    STRAckInputCall(inputCall, true);

                    //If Call Type is Button Press, Turn On Audio
                    if (inputCall.turnOnAudio)
                    {
                        // The calling-screen labels are copied from the call panel, so they depend
                        // on InputCallResidentInfo having filled that panel for this call. The
                        // settings flags only hide or blank each value.
                        if (settings.dName)
                        {
                            lblCallName.Text = lblSTRInputName.Text;
                            lblName3.Visible = true;
                        }
                        else
                        {
                            lblCallName.Text = "";
                            lblName3.Visible = false;
                        }

                        if (settings.dSuite)
                        {
                            lblCallSuite.Text = lblSTRInputSuite.Text;
                            lblSuite.Visible = true;
                        }
                        else
                        {
                            lblCallSuite.Text = "";
                            lblSuite.Visible = false;
                        }

                        if (settings.dBuilding)
                        {
                            lblCallBuilding.Text = lblSTRInputBld.Text;
                        }
                        else
                        {
                            lblCallBuilding.Text = "";
                        }

                        // Here the third argument is false and the fourth is true.
                        // cmdSTRCallRes_Click passes true and the call's own turnOnAudio instead.
                        ContactSelected(inputCall.resId, "R", false, true);

                        // Check calling buttons for a match
                        for (int i = 1; i <= 3; i++)
                        {
                            // Only call buttons 1 to 3 from cmdCallHash are checked. The first one
                            // whose tag matches gets clicked, and the loop stops there.
                            Button btnCall = (Button)cmdCallHash[i];
                            String callBtnTag = "";
                            if (btnCall.Tag != null) { callBtnTag = btnCall.Tag.ToString(); }
                            if (callBtnTag != "")
                            {
                                // Station check
                                if (callBtnTag.Substring(0, 1) == "S")
                                {
                                    // An STR station tag has the form "S<addr1>,<addr2>". For
                                    // example "S1A,2B" matches a call whose strCallAddr1 is "1A"
                                    // and strCallAddr2 is "2B", compared as strings.
                                    String[] commaFields = callBtnTag.Substring(1).Split(',');
                                    String btnCallAddr1 = commaFields[0];
                                    String btnCallAddr2 = commaFields[1];
                                    if (inputCall.strCallAddr1 == btnCallAddr1 && inputCall.strCallAddr2 == btnCallAddr2)
                                    {
                                        CallButtonClick(i);
                                        break;
                                    }
                                }
                            }
                        }
                    }

                    // The primary call is broadcast first. Each duplicate gets its own ACKC with
                    // its own id.
                    SendStream("ACKC " + inputCall.id);
                    //Acknowledge duplicate calls
                    for (int i = 0; i < strInputCalls.Count; i++)
                    {
                        // A duplicate is any other unacknowledged call from the same station
                        // address pair with the same callType. Calls of a different type from the
                        // same station stay open.
                        if (inputCall.id != strInputCalls[i].id && !strInputCalls[i].acknowledged
                            && strInputCalls[i].strCallAddr1 == inputCall.strCallAddr1 && strInputCalls[i].strCallAddr2 == inputCall.strCallAddr2
                            && strInputCalls[i].callType == inputCall.callType)
                        {
                            strInputCalls[i].acknowledged = true;
                            GlobalClass.SQLExecute("Update STRInputCalls Set acknowledged = 'True', entryid = " + GlobalClass.entryId + " Where id = " + strInputCalls[i].id);
                            SendStream("ACKC " + strInputCalls[i].id);
                        }
                    }
                }

                #endregion

                #region inovonics input calls

                // Same flow as the STR region, but calls are matched by deviceId and broadcast as
                // ACKI.
                InovonicsInputCall iInputCall = inovonicsInputCalls.Find(delegate (InovonicsInputCall ic) { return ic.id == cInputCallID && cInputCallInovonics; });
                if (iInputCall != null)
                {
                    iInputCall.acknowledged = true;
                    GlobalClass.SQLExecute("Update InovonicsInputCalls Set acknowledged = 'True', entryid = " + GlobalClass.entryId + " Where id = " + iInputCall.id);
                    InovonicsAckInputCall(iInputCall, true);

                    //If Call Type is Button Press, Turn On Audio
                    if (iInputCall.turnOnAudio)
                    {
                        if (settings.dName)
                        {
                            lblCallName.Text = lblSTRInputName.Text;
                            lblName3.Visible = true;
                        }
                        else
                        {
                            lblCallName.Text = "";
                            lblName3.Visible = false;
                        }

                        if (settings.dSuite)
                        {
                            lblCallSuite.Text = lblSTRInputSuite.Text;
                            lblSuite.Visible = true;
                        }
                        else
                        {
                            lblCallSuite.Text = "";
                            lblSuite.Visible = false;
                        }

                        if (settings.dBuilding)
                        {
                            lblCallBuilding.Text = lblSTRInputBld.Text;
                        }
                        else
                        {
                            lblCallBuilding.Text = "";
                        }

                        ContactSelected(iInputCall.resId, "R", false, true);

                        // Check calling buttons for a match
                        for (int i = 1; i <= 3; i++)
                        {
                            Button btnCall = (Button)cmdCallHash[i];
                            String callBtnTag = "";
                            if (btnCall.Tag != null) { callBtnTag = btnCall.Tag.ToString(); }
                            if (callBtnTag != "")
                            {
                                // Station check
                                if (callBtnTag.Substring(0, 1) == "S")
                                {
                                    // For Inovonics calls only the first comma field of the tag
                                    // matters. It is parsed as a decimal number and compared with
                                    // deviceId.
                                    Int64 btnCallAddr = Convert.ToInt64(callBtnTag.Substring(1).Split(',')[0]);
                                    if (iInputCall.deviceId == btnCallAddr)
                                    {
                                        CallButtonClick(i);
                                        break;
                                    }
                                }
                            }
                        }
                    }

                    // Duplicates here are unacknowledged calls with the same deviceId and
                    // callType.
                    SendStream("ACKI " + iInputCall.id);
                    //Acknowledge duplicate calls
                    for (int i = 0; i < inovonicsInputCalls.Count; i++)
                    {
                        if (iInputCall.id != inovonicsInputCalls[i].id && !inovonicsInputCalls[i].acknowledged
                            && inovonicsInputCalls[i].deviceId == iInputCall.deviceId && inovonicsInputCalls[i].callType == iInputCall.callType)
                        {
                            inovonicsInputCalls[i].acknowledged = true;
                            GlobalClass.SQLExecute("Update InovonicsInputCalls Set acknowledged = 'True', entryid = " + GlobalClass.entryId + " Where id = " + inovonicsInputCalls[i].id);
                            SendStream("ACKI " + inovonicsInputCalls[i].id);
                        }
                    }
                }

                #endregion
            }
            catch (Exception ex) { GlobalClass.Log("cmdInovonicsAckCall_Click Error - " + ex.Message); }
        }

        /// <summary>
        /// Stops everything a pending STR call keeps running: it redisplays the call as
        /// acknowledged, stops the repeat timer and sound, releases both active relays, and
        /// disables and removes every relay timer tied to this call id. log is false when the
        /// acknowledgement came from another workstation, so only the originating station writes
        /// the DB log.
        /// </summary>
        private void STRAckInputCall(STRInputCall inputCall, Boolean log)
        {
            try
            {
                DisplaySTRInputCall(inputCall, false, true);
                tmrWaveRepeat.Enabled = false;
                sPlayer.Stop();

                // A relay string counts only at exactly 7 characters. Characters 0-1 are the board
                // and 2-3 the relay, so a string starting "0312" releases board 3, relay 12. A
                // zero in either part skips the release.
                if (strActiveRelay.Length == 7)
                {
                    int relayBoard = Convert.ToInt32(strActiveRelay.Substring(0, 2));
                    int relay = Convert.ToInt32(strActiveRelay.Substring(2, 2));
                    if (relayBoard > 0 && relay > 0)
                    {
                        DeActivateRelay(relayBoard, relay, false, 1);
                    }
                }
                if (strActiveRelay2.Length == 7)
                {
                    int relayBoard = Convert.ToInt32(strActiveRelay2.Substring(0, 2));
                    int relay = Convert.ToInt32(strActiveRelay2.Substring(2, 2));
                    if (relayBoard > 0 && relay > 0)
                    {
                        DeActivateRelay(relayBoard, relay, false, 1);
                    }
                }

                // The log is written only when log is true and the call's logEvent is "Y".
                if (log && inputCall.logEvent == "Y") //Make Log Entry
                {
                    DBLog(inputCall.resId, "STR Input Acknowledged", inputCall.callType.ToString(), true);
                }

                // The loop runs backward so that RemoveAt does not shift entries that are still to
                // be checked.
                for (int i = activateRelaysTimers.Count - 1; i >= 0; i--)
                {
                    if (activateRelaysTimers[i].id == inputCall.id)
                    {
                        int relayBoard = activateRelaysTimers[i].relayBoard;
                        int relay = activateRelaysTimers[i].relay;
                        activateRelaysTimers[i].Enabled = false;
                        if (relayBoard > 0 && relay > 0)
                        {
                            DeActivateRelay(relayBoard, relay, false, 1);
                        }
                        activateRelaysTimers.RemoveAt(i);
                    }
                }
            }
            catch (Exception ex) { GlobalClass.Log("STRAckInputCall Error - " + ex.Message); }
        }

        /// <summary>
        /// Opens the calling screen for the displayed call's resident without acknowledging it. The
        /// calling-screen labels are filled from the call panel the same way as on acknowledgement.
        /// Only one branch can match, because both predicates test cInputCallInovonics.
        /// </summary>
        private void cmdSTRCallRes_Click(object sender, EventArgs e)
        {
            //Make Call
            try
            {
                //Inovonics
                InovonicsInputCall inoInputCall = inovonicsInputCalls.Find(delegate (InovonicsInputCall ic) { return ic.id == cInputCallID && cInputCallInovonics; });
                if (inoInputCall != null)
                {
                    if (settings.dName)
                    {
                        lblCallName.Text = lblSTRInputName.Text;
                        lblName3.Visible = true;
                    }
                    else
                    {
                        lblCallName.Text = "";
                        lblName3.Visible = false;
                    }
                    if (settings.dSuite)
                    {
                        lblCallSuite.Text = lblSTRInputSuite.Text;
                        lblSuite.Visible = true;
                    }
                    else
                    {
                        lblCallSuite.Text = "";
                        lblSuite.Visible = false;
                    }

                    if (settings.dBuilding)
                    {
                        lblCallBuilding.Text = lblSTRInputBld.Text;
                    }
                    else
                    {
                        lblCallBuilding.Text = "";
                    }

                    // Passes true as the third argument and the call's own turnOnAudio, unlike the
                    // acknowledge path.
                    ContactSelected(inoInputCall.resId, "R", true, inoInputCall.turnOnAudio);
                }

                //STR
                STRInputCall strInputCall = strInputCalls.Find(delegate (STRInputCall ic) { return ic.id == cInputCallID && !cInputCallInovonics; });
                if (strInputCall != null)
                {
                    if (settings.dName)
                    {
                        lblCallName.Text = lblSTRInputName.Text;
                        lblName3.Visible = true;
                    }
                    else
                    {
                        lblCallName.Text = "";
                        lblName3.Visible = false;
                    }
                    if (settings.dSuite)
                    {
                        lblCallSuite.Text = lblSTRInputSuite.Text;
                        lblSuite.Visible = true;
                    }
                    else
                    {
                        lblCallSuite.Text = "";
                        lblSuite.Visible = false;
                    }

                    if (settings.dBuilding)
                    {
                        lblCallBuilding.Text = lblSTRInputBld.Text;
                    }
                    else
                    {
                        lblCallBuilding.Text = "";
                    }

                    ContactSelected(strInputCall.resId, "R", true, strInputCall.turnOnAudio);
                }

            }
            catch (Exception ex) { GlobalClass.Log("cmdSTRCallRes_Click Error - " + ex.Message); }
        }

        /// <summary>
        /// Closes the displayed call. While the reset warning label is visible, this handler shows
        /// a warning and returns early, so the call stays open and focus does not change.
        /// </summary>
        private void cmdSTRClose_Click(object sender, EventArgs e)
        {
            // Alert if Reset Message is Visible
            if (lblSTRCallResetMsg.Visible)
            {
                MessageBox.Show(this, "This device does not show as being reset!\n\nPlease make sure the device is reset " +
                    "before closing the call, or a future call may not register properly.", "PelviRio", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            try
            {
                InovonicsInputCall iEmergCall = inovonicsInputCalls.Find(delegate (InovonicsInputCall ic) { return ic.id == cInputCallID && cInputCallInovonics; });
                STRInputCall sEmergCall = strInputCalls.Find(delegate (STRInputCall ic) { return ic.id == cInputCallID && !cInputCallInovonics; }); // found first: closing the Inovonics call shows the next call
                // Only one of the two lookups can match, because both predicates test
                // cInputCallInovonics.
                if (iEmergCall != null)
                {
                    if (iEmergCall.logEvent == "Y") //Make Log Entry
                    {
                        DBLog(iEmergCall.resId, "Inovonics Input Call Closed", iEmergCall.callType + " " + iEmergCall.deviceId, true);
                    }
                    // The hub takes no close for Inovonics calls (CLOS ids are STR calls); the
                    // acknowledgement (ACKI) already took the call off the other workstations.
                    InovonicsInputCallClosed(iEmergCall);
                }
                if (sEmergCall != null)
                {
                    if (sEmergCall.logEvent == "Y") //Make Log Entry
                    {
                        // STR close logs record only the call type, while Inovonics close logs add
                        // the device id.
                        DBLog(sEmergCall.resId, "STR Input Call Closed", sEmergCall.callType.ToString(), true);
                    }
                    STRInputCallClosed(sEmergCall);
                    // CLOS is sent after the local close, which has already reset cInputCallID and
                    // reloaded the list.
                    SendStream("CLOS " + sEmergCall.id);
                }
            }
            catch (Exception ex) { GlobalClass.Log("cmdSTRClose_Click Error - " + ex.Message); }
            // Runs after a close or a logged error, but not after the early return for the reset
            // warning.
            this.Focus();
        }

        /// <summary>
        /// Marks closed in the database every acknowledged STR call from the same station address
        /// pair with the same callType, the given call included. Unacknowledged duplicates stay
        /// open. Afterward no call is current and the list is reloaded.
        /// </summary>
        private void STRInputCallClosed(STRInputCall inputCall)
        {
            try
            {
                for (int i = 0; i < strInputCalls.Count; i++)
                {
                    if (strInputCalls[i].strCallAddr1 == inputCall.strCallAddr1 && strInputCalls[i].strCallAddr2 == inputCall.strCallAddr2
                        && strInputCalls[i].callType == inputCall.callType && strInputCalls[i].acknowledged)
                    {
                        // If Station is not active. Or active and allow closing before key release, Close
                        if (!strInputCalls[i].active || (strInputCalls[i].contactType == "L" && strAllowCloseBeforeReset))
                        {
                            GlobalClass.SQLExecute("Update STRInputCalls Set closed = 'True' Where id = " + strInputCalls[i].id);
                        }
                    }
                }
                // Resetting the current id before LoadSTRInputCalls means no call is treated as
                // displayed during the reload.
                cInputCallID = 0;
                LoadSTRInputCalls();
            }
            catch (Exception ex) { GlobalClass.Log("STRInputCallClosed Error - " + ex.Message); }
        }

        /// <summary>
        /// Handles an acknowledgement received from another workstation. Calls not in the local
        /// list are ignored.
        /// </summary>
        private void STRInputCallAcknowledged(Int64 id) // Acknowledged by another workstation.
        {
            try
            {
                STRInputCall inputCall = strInputCalls.Find(delegate (STRInputCall ic) { return ic.id == id; });
                if (inputCall != null)
                {
                    // Passing false for log means no second DB log entry is written for the same
                    // acknowledgement.
                    STRAckInputCall(inputCall, false);
                    if (cInputCallID == id)
                    {
                        cInputCallID = 0;
                    }
                    LoadSTRInputCalls();
                }
            }
            catch (Exception ex) { GlobalClass.Log("STRInputCallAcknowledged Error - " + ex.Message); }
        }

        /// <summary>
        /// Handles a close received from another workstation. No database update is made here. The
        /// call is only dropped from the current selection, and the list is reloaded.
        /// </summary>
        private void STRInputCallClosed(Int64 id) // Closed by another workstation.
        {
            try
            {
                STRInputCall inputCall = strInputCalls.Find(delegate (STRInputCall ic) { return ic.id == id; });
                if (inputCall != null)
                {
                    if (cInputCallID == id)
                    {
                        cInputCallID = 0;
                    }
                    LoadSTRInputCalls();
                }
            }
            catch (Exception ex) { GlobalClass.Log("STRInputCallClosed Error - " + ex.Message); }
        }

        /// <summary>
        /// Adds one row to the STR call list and resizes the panel.
        /// </summary>
        private void AddSTRInputCallToList(STRInputCall inputCall)
        {
            try
            {
                String resName = "";
                String location = "";

                resName = GetResidentInfo(inputCall.resId, out location);
                String[] items = new String[4];
                items[0] = resName;
                // Format: abbreviated month, day without a leading zero, then 12-hour time with
                // AM/PM.
                items[1] = inputCall.callTime.ToString("MMM d h:mm tt");
                items[2] = location;
                items[3] = inputCall.id.ToString();

                // Column 3 holds the call id as text. lstSTRInputCalls_MouseUp and
                // STRInputCallsMakeSelection parse it back to find the call.
                lstSTRInputCalls.Items.Add(new ListViewItem(items, -1));

                // The list area is shown only when more than one call is pending. With a single
                // call the panel is cut off at the list's top.
                if (strInputCalls.Count > 1)
                {
                    pnlSTRInput.Height = lstSTRInputCalls.Top + lstSTRInputCalls.Height;
                }
                else
                {
                    pnlSTRInput.Height = lstSTRInputCalls.Top;
                }

            }
            catch (Exception ex) { GlobalClass.Log("AddSTRInputCallToList Error - " + ex.Message); }
        }

        private void lstSTRInputCalls_SelectedIndexChanged(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Displays the clicked call when exactly one row is selected. A row whose id is no longer
        /// in strInputCalls is ignored.
        /// </summary>
        private void lstSTRInputCalls_MouseUp(object sender, MouseEventArgs e)
        {
            try
            {
                if (lstSTRInputCalls.SelectedItems.Count == 1)
                {
                    Int64 inputCallId = Convert.ToInt64(lstSTRInputCalls.SelectedItems[0].SubItems[3].Text);
                    STRInputCall inputCall = strInputCalls.Find(delegate (STRInputCall ic) { return ic.id == inputCallId; });
                    if (inputCall != null)
                    {
                        DisplaySTRInputCall(inputCall, false, false);
                    }
                }
            }
            catch (Exception ex) { GlobalClass.Log("lstSTRInputCalls_MouseUp Error - " + ex.Message); }
        }

        /// <summary>
        /// Convenience overload for callers that only need the display name. The location result is
        /// discarded.
        /// </summary>
        public String GetResidentInfo(long resId)
        {
            String dummy;
            return GetResidentInfo(resId, out dummy);
        }

        /// <summary>
        /// Returns the display name using the same precedence as InputCallResidentInfo, and outputs
        /// location as the suite/floor text followed by the building's entry name. Both results are
        /// "" when no row exists or the query fails.
        /// </summary>
        public String GetResidentInfo(long resId, out String location)
        {
            String resName = "";
            location = "";
            String sql = "Select firstName, lastName, company, suite, building, floor From Names Where id = " + resId;
            SqlConnection cn = new DatabaseConnection().cn;
            try
            {
                SqlCommand myCommand = new SqlCommand(sql, cn);
                SqlDataReader myReader;
                myReader = myCommand.ExecuteReader();
                if (myReader.Read())
                {
                    String firstName = "", lastName = "", company = "", suite = "", floor = "";
                    int building = 0;
                    if (myReader["firstName"] != System.DBNull.Value) { firstName = Convert.ToString(myReader["firstName"]); }
                    if (myReader["lastName"] != System.DBNull.Value) { lastName = Convert.ToString(myReader["lastName"]); }
                    if (myReader["company"] != System.DBNull.Value) { company = Convert.ToString(myReader["company"]); }
                    if (myReader["suite"] != System.DBNull.Value) { suite = Convert.ToString(myReader["suite"]); }
                    if (myReader["building"] != System.DBNull.Value) { building = Convert.ToInt16(myReader["building"]); }
                    if (myReader["floor"] != System.DBNull.Value) { floor = Convert.ToString(myReader["floor"]); }

                    if (company != "")
                    {
                        resName = company;
                    }
                    else if (lastName != "" && firstName != "")
                    {
                        resName = lastName + ", " + firstName;
                    }
                    else if (lastName != "")
                    {
                        resName = lastName;
                    }
                    else if (firstName != "")
                    {
                        resName = firstName;
                    }

                    // Same suite/floor rule as InputCallResidentInfo: suite "402" and floor "4"
                    // give "402 " + floorLabel + "4".
                    if (suite != "" && floor != "")
                    {
                        location = suite + " " + floorLabel + floor;
                    }
                    else if (suite != "")
                    {
                        location = suite;
                    }
                    else if (floor != "")
                    {
                        location = floorLabel + " " + floor;
                    }

                    // The space separates the suite/floor text from the entry name. Trim below
                    // removes it when either part is missing: suite "402" with no building gives
                    // "402", and a building alone gives just its entry name.
                    location += " ";

                    if (building > 0)
                    {
                        location += GetEntryName(building);
                    }

                    location = location.Trim();
                }
                myReader.Close();
                myReader.Dispose();
                myCommand.Dispose();
            }
            catch (Exception ex) { GlobalClass.Log("GetResidentInfo Error - " + ex.Message); }
            finally { cn.Dispose(); }
            return resName;
        }

        /// <summary>
        /// Selects the first list row whose id column equals cInputCallID. Other rows are not
        /// deselected, and nothing is selected when no row matches, such as when the id is 0.
        /// </summary>
        private void STRInputCallsMakeSelection()
        {
            for (int i = 0; i < lstSTRInputCalls.Items.Count; i++)
            {
                if (Convert.ToInt64(lstSTRInputCalls.Items[i].SubItems[3].Text) == cInputCallID)
                {
                    lstSTRInputCalls.Items[i].Selected = true;
                    break;
                }
            }
        }

        #endregion

        /// <summary>
        /// Packs the email request into a single SEML stream message, with the eight values joined
        /// by GlobalClass.sepChar in fixed order: address, name, subject, body, entry id, resident
        /// name, package type, tracking code.
        /// </summary>
        private void SendEmail(String toEmail, String toName, String subject, String msg, Int32 entryId, string residentName, string packagesType, string trackingCode)
        {
            String emailMsg = "SEML " + toEmail + GlobalClass.sepChar + toName + GlobalClass.sepChar + subject + GlobalClass.sepChar + 
                msg + GlobalClass.sepChar + entryId + GlobalClass.sepChar + residentName + GlobalClass.sepChar + packagesType + GlobalClass.sepChar + trackingCode;
            SendStream(emailMsg);
        }

        /// <summary>
        /// Sends a page as an SPAG stream message made of the capcode and the message, separated by
        /// GlobalClass.sepChar.
        /// </summary>
        private void SendPage(String capcode, String msg)
        {
            SendStream("SPAG " + capcode + GlobalClass.sepChar + msg);
        }

        #region Door Monitoring

        /// <summary>
        /// Reads door monitoring for the device whose addresses, converted to uppercase hex
        /// strings, match STRDevices. For example, 26 and 43 look up "1A" and "2B". The result is
        /// false when no row matches, when doorMonOn is null, or on any error.
        /// </summary>
        private bool IsDoorMonitorOn(long addr1, long addr2, int secondPassed, out bool shunted)
        {
            bool result = false;
            shunted = false;
            String strAddr1 = addr1.ToString("X");
            String strAddr2 = addr2.ToString("X");
            SqlConnection cn = new DatabaseConnection().cn;
            try
            {
                SqlCommand myCommand = new SqlCommand("Select doorMonOn, dmDateTime, GetDate(), dmShuntEnd From STRDevices " + 
                    "Where strAddr1 = '" + strAddr1 + "' And strAddr2 = '" + strAddr2 + "'", cn);
                SqlDataReader myReader = myCommand.ExecuteReader();
                // The database's GetDate() is read in the same row, so every time comparison below
                // uses the server clock.
                if (myReader.Read() && myReader["doorMonOn"] != System.DBNull.Value)
                {
                    result = Convert.ToBoolean(myReader["doorMonOn"]);
                    DateTime sDT = myReader.GetDateTime(2); //GetDate()
                    // secondPassed is a grace period after monitoring was turned on. With
                    // monitoring on at T and secondPassed 60, a server time of T+45s gives T+45s
                    // <= T+60s, so the result is false. At T+61s it is true. A value of 0 or less
                    // skips the check.
                    if (result && secondPassed > 0)
                    {
                        DateTime mDT = Convert.ToDateTime(myReader["dmDateTime"]); //DateTime monitor turned on
                        DateTime checkDT = mDT.Add(new TimeSpan(0, 0, 0, secondPassed));
                        if (sDT <= checkDT) { result = false; }
                    }

                    // Check Shunt End. Save as out parameter
                    if (result && myReader["dmShuntEnd"] != System.DBNull.Value && Convert.ToDateTime(myReader["dmShuntEnd"]) > sDT)
                    {
                        // Shunted is checked only while monitoring counts as on, and the result
                        // stays true. The caller has to use shunted to suppress the alert.
                        shunted = true;
                    }
                }
                myReader.Close();
                myReader.Dispose();
                myCommand.Dispose();
            }
            catch (Exception ex) { GlobalClass.Log("IsDoorMonitorOn Error - " + ex.Message); }
            finally { cn.Dispose(); }
            return result;
        }

        /// <summary>
        /// Asks before turning door monitoring on, with No as the default. The call-box and welcome
        /// timers are paused while the modal dialog is open, so the screen cannot switch away
        /// underneath it.
        /// </summary>
        private void picDoorMonitorOff_Click(object sender, EventArgs e)
        {
            tmrCallBox.Enabled = false;
            tmrShowWelcome.Enabled = false; //stop timer and don't return to call box
            DialogResult result = MessageBox.Show(this, "Are you sure you want to turn ON Door Monitoring for this resident?", "PelviRio", MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2);
            tmrCallBox.Enabled = true;
            ResetWelcomeTimer();
            if (result == System.Windows.Forms.DialogResult.Yes)
            {
                // When security code 5 is in use, the code panel opens with mode "4a" and the
                // turn-on runs after that. Otherwise it runs immediately with staff id 0.
                secCodeStaffId = 0; //The System
                if (UsingSecurityCodes(5)) { ShowSecCodePanel("4a"); }
                else { DoorMonitor_TurnOn(); }
            }
        }

        /// <summary>
        /// Enables monitoring for the address pair held in picDoorMonitorOff.Tag as "hex1,hex2",
        /// swaps the icons and logs the staff member's name. A tag with no comma, or a comma at
        /// position 0, does nothing.
        /// </summary>
        private void DoorMonitor_TurnOn()
        {
            try
            {
                String addrs = picDoorMonitorOff.Tag.ToString(); //hex already from DB
                int ind = addrs.IndexOf(',');
                if (ind > 0)
                {
                    // Each half is parsed as base 16, so "1A,2B" gives 26 and 43. ShuntDoorMonitor
                    // and IsDoorMonitorOn turn these back into the same "1A" and "2B".
                    Int64 addr1 = Convert.ToInt32(addrs.Substring(0, ind), 16);
                    Int64 addr2 = Convert.ToInt32(addrs.Substring(ind + 1), 16);
                    STRManualEnabledDoorMonitor(addr1, addr2);

                    // Update Icons
                    picDoorMonitorOff.Visible = false;
                    picDoorMonitorOn.Visible = true;

                    //Log DB Event
                    String empName = GetResidentInfo(secCodeStaffId);
                    // secCodeStaffId is looked up through Names to produce the name recorded in
                    // the log.
                    DBLog(residentId, "Concierge Enabled Door Monitor", empName, true);
                }
            }
            catch (Exception ex) { GlobalClass.Log("DoorMonitor_TurnOn Error - " + ex.Message); }
        }

        /// <summary>
        /// Same confirm-and-security-code flow as turning monitoring on, but with panel mode "4c"
        /// and a re-enable that ends the shunt.
        /// </summary>
        private void picDoorMonitorShunt_Click(object sender, EventArgs e)
        {
            tmrCallBox.Enabled = false;
            tmrShowWelcome.Enabled = false; //stop timer and don't return to call box
            DialogResult result = MessageBox.Show(this, "Do you want to Re-Enable Door Monitoring for this resident?", "PelviRio", MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2);
            tmrCallBox.Enabled = true;
            ResetWelcomeTimer();
            if (result == System.Windows.Forms.DialogResult.Yes)
            {
                secCodeStaffId = 0; //The System
                if (UsingSecurityCodes(5)) { ShowSecCodePanel("4c"); }
                else { DoorMonitor_ReEnable(); }
            }
        }

        /// <summary>
        /// Ends a shunt early by clearing dmShuntEnd, then shows the On icon in place of the Shunt
        /// icon.
        /// </summary>
        private void DoorMonitor_ReEnable()
        {
            try
            {
                // The address pair is read from picDoorMonitorOff.Tag, in the same format as
                // DoorMonitor_TurnOn.
                String addrs = picDoorMonitorOff.Tag.ToString(); //hex already from DB
                int ind = addrs.IndexOf(',');
                if (ind > 0)
                {
                    Int64 addr1 = Convert.ToInt32(addrs.Substring(0, ind), 16);
                    Int64 addr2 = Convert.ToInt32(addrs.Substring(ind + 1), 16);
                    // shunt false means length is ignored and dmShuntEnd is set to Null.
                    ShuntDoorMonitor(false, addr1, addr2, 0);

                    // Update Icons
                    picDoorMonitorShunt.Visible = false;
                    picDoorMonitorOn.Visible = true;

                    //Log DB Event
                    String empName = GetResidentInfo(secCodeStaffId);
                    DBLog(residentId, "Concierge Re-Enabled Door Monitor", empName, true);
                }
            }
            catch (Exception ex) { GlobalClass.Log("DoorMonitor_ReEnable Error - " + ex.Message); }
        }

        /// <summary>
        /// Writes or clears the shunt end for one device, matched by the same uppercase hex address
        /// strings that IsDoorMonitorOn uses.
        /// </summary>
        private void ShuntDoorMonitor(bool shunt, long addr1, long addr2, int length)
        {
            // Update STRDevices In DB.
            String sql = "Update STRDevices Set ";
            String strAddr1 = addr1.ToString("X");
            String strAddr2 = addr2.ToString("X");
            if (shunt)
            {
                // The database clock is used so that the shunt end can be compared with GetDate()
                // in IsDoorMonitorOn. The value is written in an unambiguous ISO 8601 format.
                DateTime now = GetDateTime();
                // length is in seconds. A server time of 14:00:00 with length 1800 stores a shunt
                // end of 14:30:00.
                now = now.Add(new TimeSpan(0, 0, 0, length));
                sql += "dmShuntEnd = '" + now.ToString("yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture) + "' ";
            }
            else
            {
                // A null shunt end makes IsDoorMonitorOn report the device as not shunted.
                sql += "dmShuntEnd = Null ";
            }
            sql += "Where strAddr1 = '" + strAddr1 + "' And strAddr2 = '" + strAddr2 + "'";
            GlobalClass.SQLExecute(sql);
        }

        /// <summary>
        /// Returns the database server's current time. If the query fails or returns no row, it
        /// falls back to the local clock.
        /// </summary>
        private DateTime GetDateTime()
        {
            DateTime now = DateTime.Now;
            SqlConnection cn = new DatabaseConnection().cn;
            try
            {
                SqlCommand myCommand = new SqlCommand("Select GetDate()", cn);
                SqlDataReader myReader;
                myReader = myCommand.ExecuteReader();
                if (myReader.Read())
                {
                    now = myReader.GetDateTime(0);
                }
                myReader.Close();
                myReader.Dispose();
                myCommand.Dispose();
            }
            catch (Exception ex) { GlobalClass.Log("GetDateTime Error - " + ex.Message); }
            finally { cn.Dispose(); }
            return now;
        }

        /// <summary>
        /// Each shunt button passes a fixed value to ShuntDoor, and the values double from button
        /// to button: 1800, 3600, 7200, 14400, 28800.
        /// </summary>
        private void cmdShunt0_Click(object sender, EventArgs e)
        {
            ShuntDoor(1800);
        }

        private void cmdShunt1_Click(object sender, EventArgs e)
        {
            ShuntDoor(3600);
        }

        private void cmdShunt2_Click(object sender, EventArgs e)
        {
            ShuntDoor(7200);
        }

        private void cmdShunt3_Click(object sender, EventArgs e)
        {
            ShuntDoor(14400);
        }

        private void cmdShunt4_Click(object sender, EventArgs e)
        {
            ShuntDoor(28800);
        }

        #endregion
    }
}
