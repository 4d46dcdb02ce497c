/*
 * Places a visitor's call to a resident and tears it down again. CallButton dispatches on a
 * one-letter call type to modem, relay, NPS, STR hub, VoIP, Golmar or app handling, and records
 * the type in cCall and the resident in drResCall. StatusCancel and MaxCallLen read cCall to
 * release the same hardware later. Modem and STR calls can wait in a SQL CallQueue table shared
 * between entries: AddCallToQueue inserts a row, WaitInQueue polls CheckCallQueue, and
 * RemoveCallFromQueue deletes the row. Modem replies collect in mStrBuffer, are debounced by
 * tmrModemData and are parsed by ProcessModemData according to spModemTag, "ID" for caller ID or
 * "DT" while dialing; DialComplete then connects the talk path chosen by settings.talkListen. The
 * visibility of pnlStatus is the shared sign that the visitor is still waiting, and hiding it
 * through CloseStatusBox makes waiting and dialing steps give up.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using System.IO.Ports;
using System.Management;
using System.Data.SqlClient;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Drawing;
using System.Drawing.Text;
using System.Threading;
using System.Timers;
using AxVAXSIPUSERAGENTOCXLib;

namespace PelviRio
{
    public partial class frmMain : Form
    {

        #region Buttons

        /// <summary>
        /// Starts a call of type cType using the comma-separated cData for that type. button
        /// appears only in log text; panelCall picks the log label and, for STR, skips the
        /// queue-abandon check and allows the TT33 route. Each branch sets cCall and drResCall
        /// before acting, which StatusCancel and MaxCallLen rely on to undo the right hardware.
        /// </summary>
        private void CallButton(string cType, string cData, int button, bool panelCall)
        {
            // Any exception, including malformed cData that breaks Split indexing or Convert, is
            // logged here; steps already done, such as prompts played or relays switched, are not
            // undone.
            try
            {
                // CHECK FOR FORWARDED CALLS

                string name = "", number = "";
                // A forwarded resident overrides the button's own type: the forwarding number goes
                // to CheckForCommToAM as a phone call with the forward flag and the forwarding
                // name.
                if (CallForwardingOn(out name, out number))
                {
                    if (settings.usingModem)
                    {
                        cCall = "P";
                        drResCall = residentId;
                        CheckForCommToAM(residentId, "V", number, true, name);
                        DBLog(residentId, "Forwarded Call", "Button " + button.ToString(), true);
                    }
                    // Every forwarded call ends the method here, so without a modem the forward is
                    // neither placed nor logged.
                    return;
                }

                // DIAL TELEPHONE NUMBER

                if (cType == "P")
                {
                    if (settings.usingModem)
                    {
                        cCall = cType;
                        drResCall = residentId;
                        // cData carries the telephone number, passed with the not-forwarded flag
                        // and no name.
                        CheckForCommToAM(residentId, "V", cData, false, null);
                        if (panelCall)
                        {
                            DBLog(residentId, "Phone Panel Call", "Button " + button.ToString(), true);
                        }
                        else
                        {
                            DBLog(residentId, "Phone Call", "Button " + button.ToString(), true);
                        }
                    }
                }

                // RELAY

                if (cType == "R")
                {
                    if (settings.usingSerialCommPort)
                    {
                        cCall = cType;
                        drResCall = residentId;

                        CheckForCommToAM(residentId, "V");
                        if (settings.voicePrompts)
                        {
                            PlaySound("20.wav", true);
                        }

                        // Defaults to relay port 1 with no common wire; the fourth field of cData
                        // can change either one.
                        cReplayPort = 1;
                        cCommonLine = "";
                        // cData is "board,relay,delay,field4"; fewer than four fields throws into
                        // the catch after the voice prompt has already played.
                        string[] parts = cData.Split(',');
                        cRelayBoard = Convert.ToInt32(parts[0]);
                        cRelay = Convert.ToInt32(parts[1]);
                        float cDelay = Convert.ToSingle(parts[2]);
                        // A fourth field of "2" selects the second relay port only when one is
                        // configured; otherwise the same text becomes the common-line name.
                        // Example: "1,7,2.5,2" with serialCommPort2 = 0 gives board 1, relay 7,
                        // delay 2.5 and common line "2" on port 1.
                        if (settings.serialCommPort2 > 0 && parts[3] == "2")
                        {
                            cReplayPort = 2;
                        }
                        else
                        {
                            cCommonLine = parts[3];
                        }

                        // With common wiring, the common line's relay on board 1, port 1 is
                        // switched first with the same delay, then the resident's relay on its own
                        // board and port.
                        if (settings.usingCommonWires && cCommonLine != "")
                        {
                            int cCommonNum = CovertCommonToNum(cCommonLine);
                            ActivateRelay(1, cCommonNum, cDelay, false, false, 1);
                        }
                        // cRelayBoard, cRelay and cReplayPort stay set so StatusCancel releases
                        // this same relay.
                        ActivateRelay(cRelayBoard, cRelay, cDelay, true, false, cReplayPort);

                        if (panelCall)
                        {
                            DBLog(residentId, "Relay Panel Call", "Button " + button.ToString(), true);
                        }
                        else
                        {
                            DBLog(residentId, "Relay Call", "Button " + button.ToString(), true);
                        }
                    }
                }

                // NPS

                if (cType == "N")
                {
                    if (settings.usingSerialCommPort)
                    {
                        cCall = cType;
                        drResCall = residentId;

                        CheckForCommToAM(residentId, "V");

                        // Status shows text 27 while the NPS hardware is switched.
                        lblStatus.Text = language.GetText(27);
                        if (settings.voicePrompts)
                        {
                            PlaySound("20.wav", true);
                        }

                        string[] parts = cData.Split(',');
                        cRelayBoard = Convert.ToInt32(parts[0]);
                        cRelay = Convert.ToInt32(parts[1]);
                        // Only board and relay are read from cData here, and the resident's relay
                        // is always on port 1.
                        ActivateRelay(cRelayBoard, cRelay, 0, false, true, 1);

                        // Talk mode 4 uses the Viking box for the talk path and other modes switch
                        // relays 1 and 2 on board 1; relays 3 and 4 follow in every mode.
                        // StatusCancel and MaxCallLen release this same set in the same way.
                        if (settings.talkListen == 4)
                        {
                            TurnOnVikingBox();
                        }
                        else
                        {
                            ActivateRelay(1, 1, 0, false, true, 1);
                            ActivateRelay(1, 2, 0, false, true, 1);
                        }
                        ActivateRelay(1, 3, 0, false, true, 1);
                        ActivateRelay(1, 4, 0, false, false, 1);

                        cmdStatusCancel.Text = language.GetText(16);
                        // The countdown starts full at maxCallLen; MaxCallLen lowers pBar by one
                        // per tick and ends the call at 0.
                        pBar.Maximum = settings.maxCallLen;
                        pBar.Value = pBar.Maximum;
                        lblCallLen.Text = settings.maxCallLen.ToString() + " " + language.GetText(13);
                        pBar.Visible = true;
                        lblCallLen.Visible = true;
                        tmrMaxCallLen.Enabled = true;

                        // DTMF listening opens for talk modes 0, 3 and 4, the same modes whose
                        // teardown closes that port.
                        if (settings.talkListen == 0 || settings.talkListen == 3 || settings.talkListen == 4)
                        {
                            OpenDTMFCommPort();
                        }

                        if (panelCall)
                        {
                            DBLog(residentId, "NPS Panel Call", "Button " + button.ToString(), true);
                        }
                        else
                        {
                            DBLog(residentId, "NPS Call", "Button " + button.ToString(), true);
                        }

                        // Text 27 stays up for one second before the in-call text 18 replaces it.
                        Pause(1000);
                        lblStatus.Text = language.GetText(18);
                    }
                }

                // STR

                if (cType == "S")
                {
                    // STR calls need the hub connection; without it only an error is shown, and
                    // cCall keeps its previous value.
                    if (!tcpHub.Connected)
                    {
                        lblStatus.Text = "Not connected to PelviRio Hub!";
                        lblStatus.ForeColor = Color.Red;
                        PlaySound("invalid.wav", false);
                    }
                    else
                    {
                        // cData is "address,extension,buttonType", with address and extension in
                        // hexadecimal text.
                        string[] vars = cData.Split(',');
                        string sAddress = vars[0];
                        string sExtension = vars[1];
                        int buttonType = Convert.ToInt32(vars[2]);

                        if (buttonType == 1)
                        {
                            AddCallToQueue(3);
                            WaitInQueue(3);
                            // WaitInQueue returns early when the visitor closes the status panel.
                            // In that case the call is dropped and its queue row removed, except
                            // for panel calls, which carry on.
                            if (!pnlStatus.Visible && !panelCall)
                            {
                                RemoveCallFromQueue();
                                return;
                            }

                            lblStatus.Text = language.GetText(27);
                            if (settings.voicePrompts)
                            {
                                PlaySound("20.wav", true);
                            }
                        }

                        cCall = cType;
                        drResCall = residentId;

                        // The TT33 route is taken when a TT33 station is set and this is either a
                        // panel call or no STR address pair is configured.
                        if (settings.tt33Station > 0 && (panelCall || (settings.strAddr1 == "" && settings.strAddr2 == "")))
                        {
                            CheckForCommToAM(residentId, "V");
                            STRTT33Call(residentId, button);

                            DBLog(residentId, "STR TT33 Call", "Button " + button.ToString(), true);
                        }
                        else
                        {
                            string cAddr1 = "", cAddr2 = "";
                            // A pending transfer pair overrides the configured pair for one call
                            // only: both fields are cleared once read, and a pair with either half
                            // empty is ignored.
                            if (transferAddr1 != "" && transferAddr2 != "")
                            {
                                cAddr1 = transferAddr1;
                                cAddr2 = transferAddr2;
                                transferAddr1 = "";
                                transferAddr2 = "";
                            }
                            else
                            {
                                cAddr1 = settings.strAddr1;
                                cAddr2 = settings.strAddr2;
                            }

                            // The check uses the configured pair rather than cAddr1/cAddr2, so a
                            // transfer pair alone does not enable the call; if any of the four
                            // values is empty, nothing is dialed or logged.
                            if (settings.strAddr1 != "" && settings.strAddr2 != "" && sAddress != "" && sExtension != "")
                            {
                                // The resident and button of this call are stored in the
                                // strCallMulti fields, with the number field starting at -1.
                                strCallMultiNum = -1;
                                strCallMultiButton = button;
                                strCallMultiResId = residentId;
                                int cType2 = buttonType;
                                if (buttonType == 1)
                                {
                                    // For a normal call, a true result from STROpenVoiceOnCall
                                    // makes the call go out as type 2 instead of 1.
                                    if (STROpenVoiceOnCall(residentId, button, 0, 0)) { cType2 = 2; }
                                }
                                // All four address parts are parsed as base 16, so "1A" becomes
                                // 26; text that is not hexadecimal throws into the catch.
                                STRMakeCall(Convert.ToInt32(cAddr1, 16), Convert.ToInt32(cAddr2, 16), Convert.ToInt32(sAddress, 16), Convert.ToInt32(sExtension, 16), cType2, settings.usingSTRCallForward, button);

                                // This branches on the original buttonType, so a call upgraded to
                                // type 2 is still reported to CheckForCommToAM and logged as "STR
                                // Call"; other types are only logged, as "STR Emergency Call".
                                if (buttonType == 1)
                                {
                                    CheckForCommToAM(residentId, "V");
                                    DBLog(residentId, "STR Call", "Button " + button.ToString(), true);
                                }
                                else
                                {
                                    DBLog(residentId, "STR Emergency Call", "Button " + button.ToString(), true);
                                }
                            }
                        }
                    }
                }

                // VOIP

                if (cType == "V")
                {
                    if (settings.usingVoIP)
                    {
                        cCall = cType;
                        drResCall = residentId;

                        CheckForCommToAM(residentId, "V");
                        DBLog(residentId, "VoIP Call", "Button " + button.ToString(), true);

                        // cData is passed to VoIPMakeCall unchanged.
                        VoIPMakeCall(cData, false);
                    }
                }

                // GOLMAR

                if (cType == "G")
                {
                    if (settings.usingGolmar)
                    {
                        cCall = cType;
                        drResCall = residentId;

                        CheckForCommToAM(residentId, "V");
                        DBLog(residentId, "Golmar Call", "Button " + button.ToString(), true);

                        GolmarMakeCall(cData);
                    }
                }

                // APP CALL

                if (cType == "A")
                {
                    // App calls only record state, report and log when instId is set; nothing is
                    // dialed here.
                    if (instId > 0)
                    {
                        cCall = cType;
                        drResCall = residentId;

                        CheckForCommToAM(residentId, "V");
                        DBLog(residentId, "App Call", "Button " + button.ToString(), true);
                    }
                }
            }
            catch (Exception ex)
            {
                GlobalClass.Log("CallButton Error - " + ex.Message);
            }
        }

        /// <summary>
        /// Puts the screen into the calling state: the call box closes, the status panel resets to
        /// text 19 with no handset, countdown or error colour, and the status panel is shown on
        /// top. Showing pnlStatus comes last because WaitInQueue, DialModemCommPort and
        /// DialComplete treat a hidden panel as a cancelled call.
        /// </summary>
        private void SetupCall()
        {
            ResetWelcomeTimer();

            tmrCallBox.Enabled = false;
            // The call box timer is stopped before the box closes, so it cannot tick against a
            // closed box.
            CloseCallBox();

            lblStatus.Text = language.GetText(19);
            // Black overrides any red error colour left by an earlier call.
            lblStatus.ForeColor = Color.Black;
            picHandset.Visible = false;
            cmdStatusCancel.Text = language.GetText(14);

            tmrShowWelcome.Enabled = false;

            pBar.Visible = false;
            lblCallLen.Visible = false;

            // bgOverlayOn is set before DisplayWelcomeScreen redraws; CloseStatusBox clears it
            // again.
            bgOverlayOn = true;
            DisplayWelcomeScreen();

            CheckForOpenPanels();

            pnlStatus.Visible = true;
            pnlStatus.BringToFront();

        }

        /// <summary>
        /// Elapsed handler of tmrCall, whose callback runs off the UI thread, so every control
        /// access goes through Invoke. It disables the timer first, so each arming fires once, and
        /// tmrCallTag chooses the action.
        /// </summary>
        private void TimerCall(object source, ElapsedEventArgs e)
        {
            try
            {
                tmrCall.Enabled = false;

                // Tag 0 is armed by DialComplete in talk mode 3, 5000 ms after the dial, to
                // replace the pick-up text and handset with the in-call text.
                if (tmrCallTag == 0)
                {
                    this.Invoke(new EventHandler(delegate
                    {
                        lblStatus.Text = language.GetText(18);
                        picHandset.Visible = false;
                    }));
                }
                else if (tmrCallTag == 1)
                {
                    // Tag 1 is armed by MaxCallLen 750 ms after the time limit, to close the
                    // status panel.
                    this.Invoke(new EventHandler(delegate { CloseStatusBox(); }));
                }
            }
            catch (Exception ex)
            {
                GlobalClass.Log("TimerCall Error - " + ex.Message);
            }
        }

        /// <summary>
        /// Prompt 07.wav is skipped in talk mode 2 and when a tag-1 close is already pending,
        /// because MaxCallLen has already played it in that case. The teardown runs in every case.
        /// </summary>
        private void cmdStatusCancel_Click(object sender, EventArgs e)
        {
            if (settings.talkListen != 2)
            {
                if (tmrCallTag != 1 || !tmrCall.Enabled)
                {
                    if (settings.voicePrompts)
                    {
                        PlaySound("07.wav", true);
                    }
                }
            }

            StatusCancel();
        }

        /// <summary>
        /// Closes the status panel first, so loops and dial steps that check its visibility stop at
        /// their next check, then releases whatever the current cCall set up. Each branch mirrors
        /// the setup done in CallButton, DialPhone or DialComplete; type "A" and an unset cCall
        /// only close the panel.
        /// </summary>
        private void StatusCancel()
        {
            CloseStatusBox();

            if (cCall == "P")
            {
                // telephone call

                tmrDialPhone.Enabled = false;
                // Talk mode 2 has no countdown, no talk relays and no queue row (DialPhone queues
                // only outside mode 2), so this block is skipped.
                if (settings.talkListen != 2)
                {
                    tmrMaxCallLen.Enabled = false;
                    tmrCall.Enabled = false;
                    if (settings.talkListen == 4)
                    {
                        // The Viking box is switched off only when the modem has finished dialing;
                        // while it is still dialing, DialComplete has not switched the box on,
                        // since it does so only for a visible panel.
                        if (!modemDialing)
                        {
                            Pause(500);
                            TurnOffVikingBox();
                        }
                    }
                    else
                    {
                        DeActivateRelay(1, 1);
                        DeActivateRelay(1, 2, false);
                    }
                    RemoveCallFromQueue();
                }
                // Numbers shorter than seven digits used second-line relays 3 and 4 when twoLines
                // is on, so those are released here.
                if (cNumber.Length < 7)
                {
                    if (settings.twoLines)
                    {
                        DeActivateRelay(1, 3);
                        DeActivateRelay(1, 4, false);
                    }
                }

                // ATH0 is sent only if a dial is in progress (tag "DT"), followed by a one-second
                // wait.
                ResetModem(true);

                // In mode 2 with caller ID enabled, the modem port returns to caller-ID listening
                // after the hang-up.
                if (settings.talkListen == 2 && settings.telQwikID)
                {
                    OpenModemCommPort(false);
                }

                if (settings.talkListen == 0 || settings.talkListen == 3 || settings.talkListen == 4)
                {
                    CloseDTMFCommPort();
                }
            }
            else if (cCall == "R")
            {
                // relay call

                DeActivateRelay(cRelayBoard, cRelay, false, cReplayPort);
            }
            else if (cCall == "N")
            {
                // NPS call

                if (settings.talkListen != 2)
                {
                    tmrMaxCallLen.Enabled = false;
                }
                tmrCall.Enabled = false;
                if (settings.talkListen == 4)
                {
                    TurnOffVikingBox();
                }
                else
                {
                    DeActivateRelay(1, 1);
                    DeActivateRelay(1, 2);
                }
                DeActivateRelay(1, 3);
                DeActivateRelay(1, 4);
                DeActivateRelay(cRelayBoard, cRelay, false, cReplayPort);

                if (settings.talkListen == 0 || settings.talkListen == 3 || settings.talkListen == 4)
                {
                    CloseDTMFCommPort();
                }
            }
            else if (cCall == "S")
            {
                // STR call

                STRCancelCall(false);

                RemoveCallFromQueue();
            }
            else if (cCall == "V")
            {
                // VoIP call

                if (cVoIPLineNo > -1)
                {
                    // A cVoIPLineNo above -1 names one active line to cancel, together with its
                    // queue row; otherwise every VoIP call is cancelled and no row is removed.
                    VoIPCancelCall(cVoIPLineNo);

                    RemoveCallFromQueue();
                }
                else
                {
                    VoIPCancelAllCalls();
                }
            }
            else if (cCall == "G")
            {
                // golmar call

                GolmarCancelCall(false);

                RemoveCallFromQueue();
            }
        }

        #endregion

        #region Common Telephone

        /// <summary>
        /// Normalizes the number, waits for a shared phone line if needed, then resets the modem
        /// and dials. Success is reported later through ProcessModemData and DialComplete. The
        /// status panel must already be visible, since the queue wait and DialModemCommPort give up
        /// once it is hidden.
        /// </summary>
        private void DialPhone(string number, bool forwardedCall, string callForwardingName)
        {
            // Only dashes, spaces and parentheses are removed: "(555) 123-4567" becomes
            // "5551234567", while dots or letters remain.
            cNumber = number.Replace("-", "");
            cNumber = cNumber.Replace(" ", "");
            cNumber = cNumber.Replace("(", "");
            cNumber = cNumber.Replace(")", "");

            if (cNumber != "")
            {
                // A 7-digit number gets the configured area code in front, and the result can then
                // also meet the 10-digit rule below.
                if (cNumber.Length == 7 && settings.dialAreaCode)
                {
                    cNumber = settings.localAreaCode + cNumber;
                }

                // With dial1 on, 10-digit numbers get a leading "1" unless they are in the local
                // area code and noDial1Local is set. With local code "555" and noDial1Local true,
                // "5551234567" stays as it is, while "6661234567" becomes "16661234567".
                if (cNumber.Length == 10 && settings.dial1)
                {
                    if (cNumber.Substring(0, 3) != settings.localAreaCode || !settings.noDial1Local)
                    {
                        cNumber = "1" + cNumber;
                    }
                }

                if (sharePhone && settings.talkListen != 2)
                {
                    AddCallToQueue(0);

                    WaitInQueue(0);
                    // A visitor who closed the status panel while waiting leaves here without any
                    // dialing.
                    if (!pnlStatus.Visible)
                    {
                        return;
                    }
                }

                if (forwardedCall)
                {
                    PlaySound("notify.wav", false);
                    lblStatus.Text = "Your call is being forwarded to '" + callForwardingName + "'";
                }
                else
                {
                    if (settings.voicePrompts)
                    {
                        PlaySound("19.wav", true);
                    }
                    lblStatus.Text = language.GetText(24);
                }

                // Hangs up any earlier dial still marked in progress and empties the receive
                // buffer before this dial.
                ResetModem(false);

                // Numbers shorter than seven digits switch relays 3 and 4 on board 1 when two
                // lines are configured, matching their line-2 queue slot.
                if (cNumber.Length < 7)
                {
                    if (settings.twoLines)
                    {
                        ActivateRelay(1, 3, 0, false, true, 1);
                        ActivateRelay(1, 4, 0, false, false, 1);
                    }
                }

                // A false result means the port could not be opened, the panel was closed during
                // the modem reset, or an exception occurred; the queue row is then dropped and
                // text 25 is shown in red.
                if (!DialModemCommPort(settings.dialPrefix + cNumber))
                {
                    RemoveCallFromQueue();
                    lblStatus.Text = language.GetText(25);
                    lblStatus.ForeColor = Color.Red;
                    PlaySound("invalid.wav", false);
                }
            }
            else
            {
                // A number that is empty after stripping shows text 26 in red and dials nothing.
                lblStatus.Text = language.GetText(26);
                lblStatus.ForeColor = Color.Red;
                PlaySound("invalid.wav", false);
            }
        }

        private void AddCallToQueue(int lineType)
        {
            int iLine = 0;
            if (lineType > 0)
            {
                iLine = lineType;
            }
            else
            {
                if (cNumber.Length < 7 && settings.twoLines)
                {
                    iLine = 2;
                }
                else
                {
                    iLine = 1;
                }
            }

            GlobalClass.SQLExecute("Insert Into CallQueue (entryId, line) Values (" + GlobalClass.entryId.ToString() + ", " + iLine.ToString() + ")");
        }

        /// <summary>
        /// Loops in one-second Pause steps while CheckCallQueue reports entries ahead, updating
        /// text and prompts as it goes. It returns early when pnlStatus is hidden, leaving callers
        /// to test visibility. The queue is re-read only on every third pass, so a change in
        /// position shows within about three seconds.
        /// </summary>
        private void WaitInQueue(int lineType)
        {
            int p = 0;
            int pp = 0;
            int secsLeft = 0;

            int queue = CheckCallQueue(lineType);
            while (queue > 0)
            {
                if (!pnlStatus.Visible)
                {
                    return;
                }

                p++;
                if (p % 3 == 0)
                {
                    queue = CheckCallQueue(lineType);
                    if (queue == 0)
                    {
                        break;
                    }
                }

                if (p == 1)
                {
                    if (lineType == 3)
                    {
                        lblStatus.Text = language.GetText(23);
                        if (settings.voicePrompts)
                        {
                            PlaySound("10.wav", true);
                        }
                    }
                    else
                    {
                        lblStatus.Text = language.GetText(29);
                        if (settings.voicePrompts)
                        {
                            PlaySound("24.wav", true);
                        }
                    }
                    lblStatus.Text += "\n" + language.GetText(30);
                    lblStatus.Tag = "1";
                }
                else if (p > 10)
                {
                    if (lineType != 3)
                    {
                        if (queue != pp)
                        {
                            secsLeft = (queue * settings.maxCallLen) - 10;
                            pp = queue;
                        }
                        else
                        {
                            secsLeft--;
                        }
                    }

                    // Above one second the countdown is shown; 15.wav plays once, when Tag changes
                    // to "2".
                    if (secsLeft > 1)
                    {
                        if (lineType == 3)
                        {
                            lblStatus.Text = language.GetText(23);
                        }
                        else
                        {
                            lblStatus.Text = language.GetText(31);
                            string st = (string)lblStatus.Tag;
                            if (st != "2" && st != null)
                            {
                                if (settings.voicePrompts)
                                {
                                    PlaySound("15.wav", true);
                                }
                                lblStatus.Tag = "2";
                            }
                        }
                        lblStatus.Text += "\n" + language.GetText(32) + " " + secsLeft.ToString() + " " + language.GetText(33) + ".";
                    }
                    else
                    {
                        if (lineType == 3)
                        {
                            lblStatus.Text = language.GetText(23);
                        }
                        else
                        {
                            lblStatus.Text = language.GetText(31);
                        }
                        lblStatus.Text += "\n" + language.GetText(30);
                        if (settings.voicePrompts)
                        {
                            PlaySound("13.wav", true);
                        }
                        lblStatus.Tag = "3";
                    }
                }

                Pause(1000);
            }
        }

        /// <summary>
        /// Returns how many CallQueue rows on this entry's line come before its own row, in id
        /// order; 0 means this entry is at the front. If the entry has no row, the count of all
        /// rows on the line is returned. A failed query returns whatever was counted before the
        /// failure, and WaitInQueue treats 0 as a free line.
        /// </summary>
        private int CheckCallQueue(int lineType)
        {
            int pos = 0;

            int iLine = 0;
            if (lineType > 0)
            {
                iLine = lineType;
            }
            else
            {
                if (cNumber.Length < 7 && settings.twoLines)
                {
                    iLine = 2;
                }
                else
                {
                    iLine = 1;
                }
            }

            SqlConnection cn = new DatabaseConnection().cn;
            try
            {
                SqlCommand cm = new SqlCommand("Select entryId From CallQueue Where line = " + iLine.ToString() + " Order By id", cn);
                SqlDataReader dr = cm.ExecuteReader();
                while (dr.Read())
                {
                    // entryId is read with GetInt16, so the column must hold a 16-bit integer for
                    // the read to succeed.
                    if (dr.GetInt16(0) == GlobalClass.entryId)
                    {
                        break;
                    }
                    else
                    {
                        pos++;
                    }
                }
                dr.Close();
                dr.Dispose();
                cm.Dispose();
            }
            catch (Exception ex)
            {
                GlobalClass.Log("CheckCallQueue Error - " + ex.Message);
            }
            finally
            {
                cn.Dispose();
            }

            return pos;
        }

        /// <summary>
        /// Deletes every row of this entry on every line. It does nothing when there is no row,
        /// which is why teardown paths call it without checking.
        /// </summary>
        private void RemoveCallFromQueue()
        {
            GlobalClass.SQLExecute("Delete From CallQueue Where entryId = " + GlobalClass.entryId.ToString());
        }

        /// <summary>
        /// Always empties the buffer and clears modemDialing, but sends ATH0 only when the port is
        /// open and a dial is in progress. The tag is cleared first, so ProcessModemData discards
        /// later replies instead of reading them as dial results. pause adds a one-second wait
        /// after the hang-up.
        /// </summary>
        private void ResetModem(bool pause)
        {
            mStrBuffer = "";

            if (spModem.IsOpen && spModemTag == "DT")
            {
                spModemTag = "";
                ModemWrite("ATH0");
                if (pause)
                {
                    Pause(1000);
                }
            }

            modemDialing = false;
        }

        /// <summary>
        /// Opens the port if needed, resets the modem with ATZ, waits two seconds, then sends ATDT
        /// only if the visitor is still on the status panel. A true result means only that the dial
        /// command was sent; the outcome arrives later in ProcessModemData.
        /// </summary>
        private bool DialModemCommPort(string number)
        {
            bool ok = false;

            modemDialing = true;

            CheckModemCommPort(false);

            try
            {
                if (spModem.IsOpen)
                {
                    mStrBuffer = "";

                    ModemWrite("ATZ");
                    Pause(2000);

                    if (pnlStatus.Visible)
                    {
                        // The "DT" tag is set before writing, so the echoed command and the result
                        // codes are parsed as a dial.
                        spModemTag = "DT";
                        ModemWrite("ATDT" + number);
                        ok = true;
                    }
                }
            }
            catch (Exception ex)
            {
                modemDialing = false;
                GlobalClass.Log("DialModemCommPort Error - " + ex.Message);
                CloseModemCommPort(false);
            }

            return ok;
        }

        /// <summary>
        /// Elapsed handler of tmrMaxCallLen, which runs off the UI thread; each tick is marshalled
        /// to the UI thread because MaxCallLen changes controls.
        /// </summary>
        private void TimerMaxCallLen(object source, ElapsedEventArgs e)
        {
            this.Invoke(new EventHandler(delegate { MaxCallLen(); }));
        }
        /// <summary>
        /// One countdown tick: lowers pBar by one and shows the time left. At 0 it ends a phone or
        /// NPS call the same way StatusCancel does and arms tmrCall with tag 1 to close the panel
        /// after 750 ms. Other call types get the message and the close but no hardware teardown
        /// here.
        /// </summary>
        private void MaxCallLen()
        {
            try
            {
                // DialComplete makes the first tick wait 3000 ms, and from then on ticks come
                // every second; with maxCallLen 60, the call ends about 62 s after DialComplete.
                tmrMaxCallLen.Interval = 1000;

                pBar.Value--;
                // Text 36 is used when exactly one remains and text 13 otherwise, as in "1 " +
                // text 36 against "45 " + text 13.
                if (pBar.Value == 1)
                {
                    lblCallLen.Text = (pBar.Value).ToString() + " " + language.GetText(36);
                }
                else
                {
                    lblCallLen.Text = (pBar.Value).ToString() + " " + language.GetText(13);
                }
                if (pBar.Value == 0)
                {
                    tmrMaxCallLen.Enabled = false;
                    lblStatus.Text = language.GetText(20);
                    // The cancel button now shows text 4; with tag 1 pending,
                    // cmdStatusCancel_Click does not play 07.wav again.
                    cmdStatusCancel.Text = language.GetText(4);
                    if (cCall == "P")
                    {
                        if (settings.talkListen == 4)
                        {
                            TurnOffVikingBox();
                        }
                        else
                        {
                            DeActivateRelay(1, 1);
                            DeActivateRelay(1, 2, false);
                        }
                        if (cNumber.Length < 7)
                        {
                            if (settings.twoLines)
                            {
                                DeActivateRelay(1, 3);
                                DeActivateRelay(1, 4, false);
                            }
                        }
                        RemoveCallFromQueue();
                        if (settings.talkListen == 0 || settings.talkListen == 3 || settings.talkListen == 4)
                        {
                            CloseDTMFCommPort();
                        }
                    }
                    else if (cCall == "N")
                    {
                        if (settings.talkListen == 4)
                        {
                            TurnOffVikingBox();
                        }
                        else
                        {
                            DeActivateRelay(1, 1);
                            DeActivateRelay(1, 2);
                        }
                        DeActivateRelay(1, 3);
                        DeActivateRelay(1, 4);
                        DeActivateRelay(cRelayBoard, cRelay, false, cReplayPort);
                        if (settings.talkListen == 0 || settings.talkListen == 3 || settings.talkListen == 4)
                        {
                            CloseDTMFCommPort();
                        }
                    }
                    if (settings.voicePrompts)
                    {
                        PlaySound("07.wav", true);
                    }
                    tmrCallTag = 1;
                    tmrCall.Interval = 750;
                    tmrCall.Enabled = true;
                }
            }
            catch (Exception ex)
            {
                GlobalClass.Log("MaxCallLen Error - " + ex.Message);
            }
        }

        /// <summary>
        /// Runs on the serial port's event thread. Appends the new text to mStrBuffer in upper case
        /// and rewrites every line ending, including the ";\r" that ModemWrite sends, to "|", and "
        /// = " to "=". For example, "NMBR = 5551234\r\n" becomes "NMBR=5551234|".
        /// </summary>
        private void spModem_DataReceived(object sender, SerialDataReceivedEventArgs e)
        {
            try
            {
                string buf = spModem.ReadExisting();

                buf = buf.ToUpper();
                mStrBuffer = mStrBuffer + buf;

                mStrBuffer = mStrBuffer.Replace("\r\n", "|");
                mStrBuffer = mStrBuffer.Replace(";\r", "|");
                mStrBuffer = mStrBuffer.Replace("\r", "|");
                mStrBuffer = mStrBuffer.Replace("\n", "|");
                mStrBuffer = mStrBuffer.Replace(" = ", "=");
            }
            catch (Exception ex)
            {
                GlobalClass.Log("spModem_DataReceived Error - " + ex.Message);
            }

            // Restarting tmrModemData on each chunk delays ProcessModemData until the modem has
            // been quiet for one timer interval, so a reply split over several reads is parsed
            // whole.
            tmrModemData.Enabled = false;
            tmrModemData.Enabled = true;
        }

        /// <summary>
        /// The timer stops itself, so each quiet gap triggers one parse, on the timer's thread.
        /// </summary>
        private void TimerModemData(object source, ElapsedEventArgs e)
        {
            tmrModemData.Enabled = false;
            ProcessModemData();
        }

        /// <summary>
        /// Parses mStrBuffer according to spModemTag: "ID" extracts ring and caller-ID fields, "DT"
        /// looks for a dial result after the echoed command, and any other tag empties the buffer.
        /// PhoneRing and DialComplete are marshalled with Invoke, while CallerIDInfo, NoDialTone
        /// and NoCarrier are called on this thread.
        /// </summary>
        private void ProcessModemData()
        {
            string name = "", number = "";

            try
            {
                int start = 0, end = 0;

                if (spModemTag == "ID")
                {
                    //Caller ID

                    start = mStrBuffer.IndexOf("RING");
                    // Everything up to and including the first "RING" is consumed, so each ring is
                    // reported once even when the buffer is parsed again.
                    if (start >= 0)
                    {
                        mStrBuffer = mStrBuffer.Substring(start + 4);
                        this.Invoke(new EventHandler(delegate { PhoneRing(); }));
                    }

                    start = mStrBuffer.IndexOf("NMBR=");
                    // Only the first NMBR= is read, and only after its closing "|" has arrived;
                    // the buffer is then cut just past that "|". For "NMBR=5551234|NAME=ABC|" this
                    // gives number "5551234" and leaves "NAME=ABC|" for the name step.
                    if (start >= 0)
                    {
                        start = start + 5;
                        end = mStrBuffer.IndexOf("|", start);
                        if (end >= 0)
                        {
                            number = mStrBuffer.Substring(start, end - start);
                            mStrBuffer = mStrBuffer.Substring(start + number.Length + 1);
                        }
                    }

                    start = mStrBuffer.IndexOf("NAME=");
                    if (start >= 0)
                    {
                        start = start + 5;
                        end = mStrBuffer.IndexOf("|", start);
                        if (end >= 0)
                        {
                            name = mStrBuffer.Substring(start, end - start);
                            mStrBuffer = mStrBuffer.Substring(start + name.Length + 1);
                        }
                    }

                    // CallerIDInfo runs only if at least one field was found. Before that, the
                    // one-letter codes in either field become readable text: "NMBR=P|" alone gives
                    // name "Private Call" with no number, and "NMBR=5551234|NAME=O|" keeps the
                    // number and drops the name.
                    if (name != "" || number != "")
                    {
                        // sometimes the NAME field displays a code instead of "Private Call" or "Out of Area"

                        if (number == "O")
                        {
                            name = "Out of Area";
                            number = "";
                        }
                        else if (number == "P")
                        {
                            name = "Private Call";
                            number = "";
                        }
                        else if (name == "O" && number != "")
                        {
                            name = "";
                        }
                        else if (name == "P" && number != "")
                        {
                            name = "";
                        }
                        else if (name == "O" && number == "")
                        {
                            name = "Out of Area";
                            number = "";
                        }
                        else if (name == "P" && number == "")
                        {
                            name = "Private Call";
                            number = "";
                        }

                        CallerIDInfo(name, number);
                    }
                }
                else if (spModemTag == "DT")
                {
                    // The result must follow the echoed "ATDT", or "TDT" when the first character
                    // was lost; the search starts four characters past it. Until a result arrives,
                    // the buffer is kept for the next quiet gap.
                    start = mStrBuffer.IndexOf("ATDT");
                    if (start == -1)
                    {
                        start = mStrBuffer.IndexOf("TDT");
                    }
                    if (start >= 0)
                    {
                        // Each of the three handlers empties mStrBuffer, so a dial result is acted
                        // on only once.
                        if ((mStrBuffer.IndexOf("OK", start + 4)) >= 0)
                        {
                            this.Invoke(new EventHandler(delegate { DialComplete(); }));
                        }
                        else if ((mStrBuffer.IndexOf("NO DIALTONE", start + 4)) >= 0)
                        {
                            NoDialTone();
                        }
                        else if ((mStrBuffer.IndexOf("NO CARRIER", start + 4)) >= 0)
                        {
                            NoCarrier();
                        }
                    }
                }
                else
                {
                    // Under any other tag, including the empty tag set on a hang-up, whatever
                    // arrived is discarded.
                    mStrBuffer = "";
                }
            }
            catch (Exception ex)
            {
                GlobalClass.Log("ProcessModemData Error - " + ex.Message);
            }
        }

        // Common

        private void OpenModemCommPort(bool firstTime)
        {
            // Opens the modem port if needed and switches it to caller-ID listening: tag "ID" is
            // set before AT+VCID=1 is sent, so the ring and caller-ID lines that follow are parsed
            // as such.
            try
            {
                CheckModemCommPort(firstTime);
                if (spModem.IsOpen)
                {
                    mStrBuffer = "";

                    spModemTag = "ID";
                    ModemWrite("AT+VCID=1");
                }
            }
            catch (Exception ex)
            {
                GlobalClass.Log("OpenModemCommPort Error - " + ex.Message);
                CloseModemCommPort(false);
            }
        }

        /// <summary>
        /// Opens COM&lt;modemCommPort&gt; only when the port is closed and GetModemCommPort found a
        /// number above 0. Buffer and tag are cleared, so a fresh port starts with no parsing mode,
        /// and firstTime adds a one-second wait before opening. Failures are logged and the port
        /// closed, so callers must test IsOpen afterwards.
        /// </summary>
        private void CheckModemCommPort(bool firstTime)
        {
            GlobalClass.Log("CheckModemCommPort");
            try
            {
                GlobalClass.Log("spModem.IsOpen = " + spModem.IsOpen.ToString());
                GlobalClass.Log("modemCommPort = " + modemCommPort.ToString());
                if (!spModem.IsOpen && modemCommPort > 0)
                {
                    mStrBuffer = "";
                    spModemTag = "";
                    spModem.PortName = "COM" + modemCommPort.ToString();
                    if (firstTime)
                    {
                        Pause(1000);
                    }
                    spModem.Open();
                }
            }
            catch (Exception ex)
            {
                GlobalClass.Log("CheckModemCommPort Error - " + ex.Message);
                CloseModemCommPort(false);
            }
        }

        /// <summary>
        /// Buffer and tag are cleared even when the port is already closed; pause waits 750 ms only
        /// after an actual close.
        /// </summary>
        private void CloseModemCommPort(bool pause)
        {
            mStrBuffer = "";
            spModemTag = "";

            try
            {
                if (spModem.IsOpen)
                {
                    spModem.Close();
                    if (pause)
                    {
                        Pause(750);
                    }
                }
            }
            catch (Exception ex)
            {
                GlobalClass.Log("CloseModemCommPort Error - " + ex.Message);
            }
        }

        /// <summary>
        /// Sets modemCommPort from settings.phoneDevice, leaving 0 when nothing matches. A value
        /// shorter than three characters is taken as a port number, so "10" gives COM10. Longer
        /// values are matched, ignoring case, against the Caption or Name of a Win32_POTSModem WMI
        /// entry, whose AttachedTo text then gives the port. An empty or non-numeric short value
        /// makes Convert.ToInt32 throw, which is logged and leaves 0.
        /// </summary>
        private void GetModemCommPort()
        {
            try
            {
                modemCommPort = 0;

                if (settings.phoneDevice.Length < 3 && Convert.ToInt32(settings.phoneDevice) > 0)
                {
                    modemCommPort = Convert.ToInt32(settings.phoneDevice);
                }
                else
                {
                    if (settings.phoneDevice.Length > 0)
                    {
                        ManagementObjectSearcher searcher = new ManagementObjectSearcher("SELECT * FROM Win32_POTSModem");
                        foreach (ManagementObject mo in searcher.Get())
                        {
                            if (settings.phoneDevice.ToUpper() == mo["Caption"].ToString().ToUpper() || settings.phoneDevice.ToUpper() == mo["Name"].ToString().ToUpper())
                            {
                                string devPort = mo["AttachedTo"].ToString().ToUpper();
                                // "COM12" gives 12 from the text after index 3; text shorter than
                                // four characters is parsed whole.
                                if (devPort.Length >= 4)
                                {
                                    modemCommPort = Convert.ToInt32(devPort.Substring(3));
                                }
                                else
                                {
                                    modemCommPort = Convert.ToInt32(devPort);
                                }
                                break;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                GlobalClass.Log("GetModemCommPort Error - " + ex.Message);
            }
        }

        #endregion

        #region Items on Micro - Common

        /// <summary>
        /// Releases the hardware links: both relay ports and the relay timer, the DTMF and modem
        /// ports, the stream and, with a camera, the camera streams and video feeds. The
        /// relayBoardsChecked flags are reset together with the relay ports, and the STR
        /// line-active indicator is cleared and the affected pictures repainted.
        /// </summary>
        private void CloseAnyOpenItems()
        {
            if (settings.usingSerialCommPort)
            {
                tmrRelay.Enabled = false;
                CloseSerialCommPort(1);
                if (settings.serialCommPort2 > 0)
                {
                    CloseSerialCommPort(2);
                }
                relayBoardsChecked = false;
                relay2BoardsChecked = false;
            }

            CloseDTMFCommPort();

            if (settings.usingModem)
            {
                CloseModemCommPort(false);
            }

            CloseStream();

            tmrSTRLineActive.Enabled = false;
            picDirHeader.Invalidate();
            picSTRLineActive.Visible = false;

            picCallerID.Invalidate();

            if (settings.camera)
            {
                CloseStreamAM();
                CloseAllVideoFeeds();
            }
        }

        #endregion

        #region Modem and Dialing process

        private void ModemWrite(string text)
        {
            try
            {
                // Every command ends in ";\r" plus the port's WriteLine newline, and the echoed
                // ";\r" is what spModem_DataReceived turns into "|". Write errors are logged and
                // not passed on, so callers do not see a failed write.
                spModem.WriteLine(text + ";\r");
            }
            catch (Exception ex)
            {
                GlobalClass.Log("ModemWrite Error - " + ex.Message);
            }
        }

        /// <summary>
        /// Called from ProcessModemData on the timer thread, hence the Invoke for the label. Ends
        /// the dial state, shows text 34 in red and logs against the current resident; the status
        /// panel stays open for the visitor to close.
        /// </summary>
        private void NoDialTone()
        {
            try
            {
                mStrBuffer = "";

                modemDialing = false;
                
                lblStatus.Invoke(new MethodInvoker(delegate
                {
                    lblStatus.Text = language.GetText(34);
                    lblStatus.ForeColor = Color.Red;
                }));
                PlaySound("invalid.wav", false);
                DBLog(residentId, "No Dialtone", "", true);
            }
            catch (Exception ex)
            {
                GlobalClass.Log("NoDialTone Error - " + ex.Message);
            }
        }

        /// <summary>
        /// Handled the same way as NoDialTone, with a fixed English message and its own log entry.
        /// </summary>
        private void NoCarrier()
        {
            try
            {
                mStrBuffer = "";

                modemDialing = false;
                
                lblStatus.Invoke(new MethodInvoker(delegate
                {
                    lblStatus.Text = "No Carrier Error from Modem!";
                    lblStatus.ForeColor = Color.Red;
                }));
                PlaySound("invalid.wav", false);
                DBLog(residentId, "No Carrier", "", true);
            }
            catch (Exception ex)
            {
                GlobalClass.Log("NoCarrier Error - " + ex.Message);
            }
        }

        #endregion

        #region DialComplete

        /// <summary>
        /// Runs on the UI thread when the modem reports OK after the dial. If the visitor has
        /// already closed the status panel, the talk and second-line relays are released and the
        /// modem hung up. Otherwise settings.talkListen chooses how the call is connected, and
        /// every mode except 2 starts the call-length countdown.
        /// </summary>
        private void DialComplete()
        {
            try
            {
                mStrBuffer = "";

                if (!pnlStatus.Visible)
                {
                    // In mode 4 the Viking box is switched on only further down, for a visible
                    // panel, so there are no talk relays to release.
                    if (settings.talkListen != 4)
                    {
                        DeActivateRelay(1, 1);
                        DeActivateRelay(1, 2, false);
                    }

                    if (cNumber.Length < 7)
                    {
                        if (settings.twoLines)
                        {
                            DeActivateRelay(1, 3);
                            DeActivateRelay(1, 4, false);
                        }
                    }

                    ResetModem(false);
                    return;
                }

                // Modes 0 and 4 show the in-call text and start DTMF listening at once.
                if (settings.talkListen == 0 || settings.talkListen == 4)
                {
                    lblStatus.Text = language.GetText(18);
                    cmdStatusCancel.Text = language.GetText(16);
                    OpenDTMFCommPort();
                }
                else if (settings.talkListen == 2)
                {
                    // Mode 2 shows texts 35 and 46 with the handset image; no timer, relays or
                    // hang-up follow, so the call stays on the modem until StatusCancel.
                    lblStatus.Text = language.GetText(35) + ",\n\n" + language.GetText(46);
                    picHandset.Visible = true;
                    cmdStatusCancel.Text = language.GetText(17);
                    if (settings.voicePrompts)
                    {
                        PlaySound("16.wav", true); 
                    }
                }
                else if (settings.talkListen == 3)
                {
                    // Mode 3 shows text 35 with the handset, arms tmrCall tag 0 to switch to the
                    // in-call text after 5 s, and starts DTMF listening now.
                    lblStatus.Text = language.GetText(35) + ".";
                    picHandset.Visible = true;
                    tmrCall.Enabled = false;
                    tmrCallTag = 0;
                    tmrCall.Interval = 5000;
                    tmrCall.Enabled = true;
                    cmdStatusCancel.Text = language.GetText(16);
                    if (settings.voicePrompts)
                    {
                        PlaySound("16.wav", true);
                    }
                    OpenDTMFCommPort();
                }

                if (settings.talkListen != 2)
                {
                    pBar.Maximum = settings.maxCallLen;
                    pBar.Value = pBar.Maximum;
                    lblCallLen.Text = (settings.maxCallLen).ToString() + " " + language.GetText(13);
                    pBar.Visible = true;
                    lblCallLen.Visible = true;

                    // The first countdown tick comes after 3 s; MaxCallLen then sets the interval
                    // to 1 s.
                    tmrMaxCallLen.Interval = 3000;
                    tmrMaxCallLen.Enabled = true;

                    // Modes 0 and 3 switch talk relays 1 and 2, then hang up the modem. Mode 4
                    // switches on the Viking box only if the panel is still visible and also hangs
                    // up. Any other mode switches relays 1, 2 and 5 and leaves the modem line as
                    // it is.
                    if (settings.talkListen == 0 || settings.talkListen == 3)
                    {
                        ActivateRelay(1, 1, 0, false, true, 1);
                        ActivateRelay(1, 2, 0, false, false, 1);
                        ResetModem(false);
                    }
                    else if (settings.talkListen == 4)
                    {
                        if (pnlStatus.Visible)
                        {
                            TurnOnVikingBox();
                        }
                        ResetModem(false);
                    }
                    else
                    {
                        ActivateRelay(1, 1, 0, false, true, 1);
                        ActivateRelay(1, 2, 0, false, true, 1);
                        ActivateRelay(1, 5, 0, false, false, 1);
                    }
                }
            }
            catch (Exception ex)
            {
                GlobalClass.Log("DialComplete Error - " + ex.Message);
            }
        }

        #endregion

        #region Status

        /// <summary>
        /// Hiding pnlStatus is the shared cancel signal read by CallButton, WaitInQueue, DialPhone,
        /// DialModemCommPort and DialComplete. bgOverlayOn, set by SetupCall, is cleared before
        /// picWelcome is repainted, and focus returns to the form.
        /// </summary>
        private void CloseStatusBox()
        {
            try
            {
                bgOverlayOn = false;
                pnlStatus.Visible = false;
                picWelcome.Invalidate();

                this.Focus();

            }
            catch (Exception ex)
            {
                GlobalClass.Log("CloseStatusBox Error - " + ex.Message);
            }
        }

        /// <summary>
        /// Port 2 opens spRelay2 on serialCommPort2, and any other value opens spRelay on
        /// serialCommPort. A port that is already open, or a setting of 0, is left alone; a failed
        /// open is logged and that port is closed.
        /// </summary>
        private void OpenSerialCommPort(int port)
        {
            try
            {
                if (port == 2)
                {
                    if (!spRelay2.IsOpen && settings.serialCommPort2 > 0)
                    {
                        spRelay2.PortName = "COM" + settings.serialCommPort2.ToString();
                        spRelay2.Open();
                    }
                }
                else if (!spRelay.IsOpen && settings.serialCommPort > 0)
                {
                    spRelay.PortName = "COM" + settings.serialCommPort.ToString();
                    spRelay.Open();
                }
            }
            catch (Exception ex)
            {
                GlobalClass.Log("OpenSerialCommPort (port=" + port.ToString() + ") Error - " + ex.Message);
                CloseSerialCommPort(port);
            }
        }

        #endregion
    }
}
