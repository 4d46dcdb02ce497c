/*
 * Drives serial relay boards on two ports (spRelay and spRelay2), a switch console of on-screen
 * buttons that toggle relays, and door release by DTMF tones during a call. The relayState,
 * relayStateEnd and relayType arrays are the shared model: they are indexed by board index (0 to
 * 15), relay number (1 to 32) and port (1 or 2), and every packet, LED and timer is derived from
 * them. ActivateRelay and DeActivateRelay change that model and then send the whole board's state
 * with SetRelayStates. One tmrRelay timer always points at the earliest pending relay end time,
 * and SetRelayTimer and SetNextRelayTimer keep it there. Replies from the board are buffered, cut
 * into 8-byte packets and decoded back into relayState. Board types are detected once per run by
 * probing each board address in turn.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.IO.Ports;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using System.Timers;
using AxVAXSIPUSERAGENTOCXLib;
using VIDEOCAPLib;


namespace PelviRio
{
    public partial class frmMain : Form
    {
        /// <summary>
        /// Closes spRelay2 for port 2 and spRelay for any other value; failures are only logged, so
        /// callers can use it as best-effort cleanup after an error.
        /// </summary>
        private void CloseSerialCommPort(int port)
        {
            try
            {
                if (port == 2)
                {
                    if (spRelay2.IsOpen)
                    {
                        spRelay2.Close();
                    }
                }
                else
                {
                    if (spRelay.IsOpen)
                    {
                        spRelay.Close();
                    }
                }

            }
            catch (Exception ex)
            {
                GlobalClass.Log("CloseSerialCommPort (port=" + port.ToString() + ") Error - " + ex.Message);
            }
        }

        /// <summary>
        /// Turns one relay on. relayBoard is 1-based and is converted to an index; relay is 1 to
        /// 32; a relayLength above 0 makes the relay time out, and 0 leaves it on until
        /// deactivated. With doNotSend the state is only recorded and no packet goes out, so
        /// several changes on one board can share a single SetRelayStates call.
        /// </summary>
        private void ActivateRelay(int relayBoard, int relay, float relayLength, bool onScreen, bool doNotSend, int port)
        {
            try
            {
                // onScreen is for calls made from the status panel: the user sees a status message
                // and, if voice prompts are on, hears a prompt.
                if (onScreen)
                {
                    lblStatus.Text = language.GetText(27);
                    if (settings.voicePrompts)
                    {
                        PlaySound("20.wav", true);
                    }
                }

                OpenSerialCommPort(port);

                // Detection repeats on each activation until a reply has been parsed for this
                // port, because ProcessRelayData is what sets relayBoardsChecked /
                // relay2BoardsChecked.
                if (((port != 2) && (spRelay.IsOpen) && (!relayBoardsChecked)) ||
                  ((port == 2) && (spRelay2.IsOpen) && (!relay2BoardsChecked)))
                {
                    // only get relay board type if it hasn't already been done each time program is run
                    GetRelayBoardType(port);
                }

                // only activate relay if specified relay board has been found - max of 8 on 8 relay board and max of 32 on 32 relay board
                if ((((port != 2) && (spRelay.IsOpen)) || ((port == 2) && (spRelay2.IsOpen))) &&
                    ((relayType[relayBoard-1,port] == "8a" && relay <= 8) || (relayType[relayBoard-1,port] == "32" && relay <= 32)))
                {
                    // The state is recorded before sending because SetRelayStates builds the
                    // packet from the whole relayState row for this board.
                    relayState[relayBoard-1, relay, port] = true;
                    if (!doNotSend)
                    {
                        SetRelayStates(relayBoard-1, port);
                    }                        

                    // Only timed relays get an end time; a 0 length (a toggle switch) stays on
                    // until something deactivates it.
                    if (relayLength > 0)
                    {
                        SetRelayTimer(relayBoard, relay, relayLength,port);
                    }
                }                
                else
                {
                    // This branch covers a closed port, a board whose type is "" because detection
                    // got no reply, and a relay number above the board's capacity.
                    if (onScreen)
                    {
                        lblStatus.Text = language.GetText(28);
                        lblStatus.ForeColor = Color.Red;
                        PlaySound("invalid.wav", false);
                    }
                    if (port == 2)
                    {
                        GlobalClass.Log("ActivateRelay spRelay2.IsOpen - " + spRelay2.IsOpen.ToString() + ", RelayType = " + relayType[relayBoard-1,port] + ", Relay = " + relay.ToString() + ", port = " + port.ToString());
                    }
                    else
                    {
                        GlobalClass.Log("ActivateRelay spRelay.IsOpen - " + spRelay.IsOpen.ToString() + ", RelayType = " + relayType[relayBoard-1,port] + ", Relay = " + relay.ToString() + ", port = " + port.ToString());
                    }
                }
            }
            catch (Exception ex)
            {
                // Closing the port after any exception means the next call's OpenSerialCommPort
                // starts from a fresh open.
                GlobalClass.Log("ActivateRelay Error - " + ex.Message);
                CloseSerialCommPort(port);
            }
        }

        /// <summary>
        /// Turns one relay off and removes any pending end time. The defaults (doNotSend true, port
        /// 1) record the change without sending, so a caller turning off several relays on one
        /// board passes false only on the last call and one packet carries them all, as
        /// EndPhoneCall does with relays 1 and 2.
        /// </summary>
        private void DeActivateRelay(int relayBoard, int relay, bool doNotSend = true, int port = 1)
        {
            try
            {
                // Clearing the end time first keeps SetNextRelayTimer from picking this relay
                // again when it is rescheduled just below.
                relayStateEnd[relayBoard - 1, relay, port] = null;
                if ((tmrRelay.Enabled) && (cRelayEndB == relayBoard) && (cRelayEndR == relay) && (cRelayEndP == port))
                {
                    // For cleanup just as there's a possibilty you may get here
                    // if you manualy deactivate a relay. If there are still
                    // other relay to deactivate it will set the next relay timer
                    // as well.
                    tmrRelay.Enabled = false;
                    // Callers such as TimerRelay disable tmrRelay before SetNextRelayTimer, so
                    // when SetNextRelayTimer calls back into DeActivateRelay for expired relays
                    // this block is skipped and does not recurse.
                    SetNextRelayTimer();
                }

                OpenSerialCommPort(port);

                // Unlike ActivateRelay there is no board type or relay count check here; the state
                // is cleared whenever the port is open.
                if (((port != 2) && (spRelay.IsOpen)) || ((port == 2) && (spRelay2.IsOpen)))
                {
                    relayState[relayBoard - 1, relay, port] = false;
                    if (!doNotSend)
                    {
                        SetRelayStates(relayBoard - 1, port);
                    }
                }
                else
                {
                    if (port == 2)
                    {
                        GlobalClass.Log("DeActivateRelay - spRelay2.Open Error");
                    }
                    else
                    {
                        GlobalClass.Log("DeActivateRelay - spRelay.Open Error");
                    }
                }

                // Runs on the UI thread because this method is also reached from the System.Timers
                // relay timer. If the status panel is showing a relay call ("R") for exactly this
                // board, relay and port, the panel closes when that relay goes off.
                this.Invoke(new EventHandler(delegate
                {
                    if ((cCall == "R") && (pnlStatus.Visible))
                    {
                        if ((cRelayBoard == relayBoard) && (cRelay == relay) && (cReplayPort == port))
                        {
                            CloseStatusBox();
                        }
                    }
                }));
            }
            catch (Exception ex)
            {
                GlobalClass.Log("DeActivateRelay Error - " + ex.Message);
                CloseSerialCommPort(port);
            }
        }

        /// <summary>
        /// Builds and sends an 8-byte "set board status" packet for a board index (0-based): FF
        /// marker, command 2, board address, four bytes of relay bits, checksum. The LEDs are
        /// refreshed afterwards so the console matches what was just sent.
        /// </summary>
        private void SetRelayStates(int boardID, int port)
        {
            int decDigit = 0;
            int powOf2 = 0;
            int n = 0;

            byte[] rStates = new byte[8];

            rStates[0] = Convert.ToByte("FF", 16); //wrap
            rStates[1] = 2; // send board status

            // The address depends on the detected type: 32-relay boards use the index itself,
            // 8-relay ("8a") boards use index + 16, so board index 1 is address 1 or 17.
            if (relayType[boardID, port] == "32")
            {
                rStates[2] = Convert.ToByte(boardID);
            }
            else
            {
                rStates[2] = Convert.ToByte(boardID+16);
            }

            // Bytes 3 to 6 each carry eight relays: byte 3 holds relays 1 to 8, byte 4 holds 9 to
            // 16, and so on, with relay n at bit (n-1) mod 8. For example, relays 1 and 3 on and
            // the rest off give byte 3 = 1 + 4 = 5.
            for (int i = 3; i <= 6; i++)
            {
                decDigit = 0;
                powOf2 = 1;

                for (int b = 1; b <= 8; b++)
                {
                    n = ((i - 3) * 8) + b;

                    if (relayState[boardID, n, port])
                    {
                        decDigit = decDigit + powOf2;
                    }

                    powOf2 = powOf2 * 2;
                }

                rStates[i] = Convert.ToByte(decDigit);
            }

            // Byte 7 is still 0 here; SendRelayPacket fills in the checksum just before writing.
            SendRelayPacket(rStates, port);

            UpdateLedStates(port);
        }

        /// <summary>
        /// Writes a prepared 8-byte packet to the port's serial line after putting the checksum in
        /// bt[7], which changes the caller's array. If the port is closed, nothing is written and
        /// only debug data is recorded.
        /// </summary>
        private void SendRelayPacket(byte[] bt, int port)
        {
            try
            {
                if (port == 2)
                {
                    if (spRelay2.IsOpen)
                    { 
                        bt[7] = Convert.ToByte(RelayCheckSum(bt));
                        spRelay2.Write(bt, 0, bt.Length);
                    }
                    else
                    {
                        GlobalClass.DebugData("SendRelayPacket() - spRelay2.IsOpen = false");
                    }
                }
                else
                {
                    if (spRelay.IsOpen)
                    {
                        bt[7] = Convert.ToByte(RelayCheckSum(bt));
                        spRelay.Write(bt, 0, bt.Length);
                    }
                    else
                    {
                        GlobalClass.DebugData("SendRelayPacket() - spRelay.IsOpen = false");
                    }
                }
            }
            catch (Exception ex)
            {
                GlobalClass.Log("SendRelayPacket Error - " + ex.Message);
            }
        }

        /// <summary>
        /// Checksum over bytes 1 to 6 (the FF marker is left out): 255 minus the sum mod 256. For
        /// example, command 2, address 16 and a first data byte of 5 sum to 23, so the checksum is
        /// 255 - 23 = 232. The result is 0 to 255, so the Convert.ToByte calls on it always fit.
        /// </summary>
        private long RelayCheckSum(byte[] bt)
        {
            long rcs = 0;

            rcs = bt[1] + bt[2] + bt[3] + bt[4] + bt[5] + bt[6];
            rcs = rcs % 256;
            rcs = 255 - rcs;

            return rcs;
        }

        /// <summary>
        /// Runs on the serial port's event thread for port 1 and drains every available byte into
        /// relayBuffer.
        /// </summary>
        private void spRelay_DataReceived(object sender, SerialDataReceivedEventArgs e)
        {
            // This flag is what the wait loops in GetRelayBoardType poll to learn that a board
            // answered its request. It is set even before any bytes are read.
            relayDataReceived = true;

            try
            {
                while (spRelay.BytesToRead > 0)
                {
                    relayBuffer.Add((byte)spRelay.ReadByte());
                }

                // Only one 8-byte packet is handled per event; any extra bytes stay buffered until
                // the next DataReceived.
                ProcessRelayInput(1);
            }
            catch (Exception ex)
            {
                // Dropping the buffer after a read error resynchronises on packet boundaries
                // instead of misreading shifted bytes later.
                relayBuffer.Clear();

                GlobalClass.Log("spRelay_DataReceived Error - " + ex.Message);
            }
        }

        /// <summary>
        /// Takes the first 8 buffered bytes of the given port as one packet, removes them from the
        /// buffer and passes them on; with fewer than 8 bytes it does nothing and waits for more
        /// data.
        /// </summary>
        private void ProcessRelayInput(int port)
        {
            try
            {
                if (port == 2)
                {
                    // parse a full packet, leaving any remaining bytes for the next iteration
                    if (relay2Buffer.Count >= 8)
                    {
                        byte[] bytes = new byte[8];

                        for (int i = 0; i < 8; i++)
                        {
                            bytes[i] = relay2Buffer[i];
                        }

                        relay2Buffer.RemoveRange(0, 8);

                        ProcessRelayData(bytes, port);
                    }
                }
                else
                {
                    if (relayBuffer.Count >= 8)
                    {
                        byte[] bytes = new byte[8];

                        for (int i = 0; i < 8; i++)
                        {
                            bytes[i] = relayBuffer[i];
                        }

                        relayBuffer.RemoveRange(0, 8);

                        ProcessRelayData(bytes, port);
                    }
                }
            }
            catch (Exception ex)
            {
                // On an error the whole buffer for that port is discarded, so a corrupt or partial
                // packet cannot shift every later one.
                if (port == 2)
                {
                    relay2Buffer.Clear();
                }
                else
                {
                    relayBuffer.Clear();
                }
                GlobalClass.Log("ProcessRelayInput Error (port=" + port.ToString() + ") - " + ex.Message);
            }           
        }

        /// <summary>
        /// Decodes a board status reply into relayState and marks the port as checked. After the
        /// first decoded packet on a port, later packets on that port return at once, so this
        /// decoding only seeds the state at start-up.
        /// </summary>
        private void ProcessRelayData(byte[] br, int port)
        {
            if ((port != 2) && (relayBoardsChecked))
            {
                return;
            }
            if ((port == 2) && (relay2BoardsChecked))
            {
                return;
            }
            try
            {
                byte bitToCheck = 2;

                int board;
                int n;
                int powOf2;
                int decDigit;

                board = br[2];

                // Addresses above 15 belong to 8-relay boards (index + 16, as in SetRelayStates),
                // so subtracting 16 gives the same index for both board types.
                if (board > 15)
                {
                    board = board - 16;
                }

                for (int i = 3; i <= 6; i++)
                {
                    decDigit = br[i];

                    // Bits are tested from high to low by subtracting powers of two, which
                    // reverses the packing in SetRelayStates. For example, a byte of 5: 128 down
                    // to 8 are all larger, so relays 8 to 4 are off; 4 fits, so relay 3 is on and
                    // 1 remains; 2 does not fit, so relay 2 is off; 1 fits, so relay 1 is on.
                    for (int b = 8; b >= 1; b--)
                    {
                        powOf2 = 1;

                        n = b - 1;
                        int rel = ((i - 3) * 8) + b;

                        if (b > 1)
                        {
                            // For b = 1 powOf2 stays 1; otherwise it is 2^(b-1), from 2 up to 128.
                            powOf2 = Convert.ToInt32(Math.Pow(Convert.ToDouble(bitToCheck), Convert.ToDouble(n)));
                        }

                        if (decDigit >= powOf2)
                        {
                            relayState[board, rel, port] = true;
                            decDigit = decDigit - powOf2;
                        }
                        else
                        {
                            relayState[board, rel, port] = false;
                        }
                    }
                }

                if (port != 2)
                {
                    relayBoardsChecked = true;
                }
                
                if (port == 2) {
                relay2BoardsChecked = true;
                }

                // The LEDs are refreshed from the decoded state so the console shows what the
                // hardware reports.
                UpdateLedStates(port);

                // The first decoded reply on port 1 also triggers one pass of DeActivateAllRelays;
                // it sets checkToDeactivateRelays itself, so this happens only once.
                if (!checkToDeactivateRelays)
                {
                    if(port!=2)
                    DeActivateAllRelays(true); 
                }
            }
            catch (Exception ex)
            {
                if (port == 2)
                {
                    relay2Buffer.Clear();
                }
                else
                {
                    relayBuffer.Clear();
                }
                GlobalClass.Log("ProcessRelayData Error - " + ex.Message);
            }
        }

        /// <summary>
        /// Switches off every relay marked on, across all 16 boards, relays 1 to 32 and both ports,
        /// except those IsToggleSwitch keeps. With onlyCheckToggles true, a relay held by a latched
        /// console switch (length 0) stays on. Each relay goes through DeActivateRelay with
        /// doNotSend false, so a packet is sent per relay.
        /// </summary>
        private void DeActivateAllRelays(bool onlyCheckToggles)
        {
            // The flag is set before the loop so the check in ProcessRelayData cannot start a
            // second pass.
            checkToDeactivateRelays = true;

            for (int rb = 1; rb <= 16; rb++)
            {
                for (int rel = 1; rel <= 32; rel++)
                {
                    for (int p = 1; p <= 2; p++)
                    {
                        if (relayState[rb - 1, rel, p])
                        {
                            if ((!IsToggleSwitch(rb, rel, onlyCheckToggles)))
                            {
                                DeActivateRelay(rb, rel, false, p);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Decides whether a relay counts as a toggle (latched) console switch by scanning the
        /// switch buttons' "board,relay,length" tags. Port is not compared, so any button with that
        /// board and relay number matches. With no switch console it is always false.
        /// </summary>
        private bool IsToggleSwitch(int vRelayBoard, int vRelay, bool onlyCheckToggles)
        {
            if (!settings.switchConsole)
            {
                return false;
            }

            bool isToggleSwitch = false;
            bool foundToggle = false;
            bool foundNonToggle = false;

            try
            {
                for (int i = 0; i < cmdSwitchHash.Count; i++)
                {
                    Button cs = (Button)cmdSwitchHash[i];
                    string[] p = cs.Tag.ToString().Split(',');
                    int rb = Convert.ToInt32(p[0]);
                    int rel = Convert.ToInt32(p[1]);
                    float rlength = Convert.ToSingle(p[2]);

                    if ((vRelayBoard == rb) && (vRelay == rel))
                    {
                        // In onlyCheckToggles mode one button with length 0 is enough and the scan
                        // stops. Otherwise every matching button is looked at, and a single timed
                        // button (length > 0) makes the relay a non-toggle.
                        if (onlyCheckToggles)
                        {
                            if (rlength == 0)
                            {
                                foundToggle = true;
                                break; // no reason to keep going on this one 
                            }
                        }
                        else
                        {
                            if (rlength > 0)
                            {
                                foundNonToggle = true; // set a timer for these
                            }
                            else
                            {
                                foundToggle = true;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                GlobalClass.Log("IsToggleSwitch Error - " + ex.Message);
            }

            // If tag parsing throws, the flags found so far still decide the result, and no match
            // at all means false.
            if ((foundToggle) && (!foundNonToggle))
            {
                isToggleSwitch = true;
            }

            return isToggleSwitch;
        }

        /// <summary>
        /// Sets settings.switchConsole by checking whether any Switches rows exist for the current
        /// entryId. The flag is reset to false first, so a database error leaves the console off.
        /// </summary>
        private void CheckForSwitches()
        {
            settings.switchConsole = false;

            SqlConnection cn = new DatabaseConnection().cn;

            try
            {
                SqlCommand cm = new SqlCommand("Select Count(id) From Switches Where entryId = " + GlobalClass.entryId.ToString(), cn);
                SqlDataReader dr = cm.ExecuteReader();
                if (dr.Read())
                {
                    if (dr.GetInt32(0) > 0)
                    {
                        settings.switchConsole = true;
                    }
                }
                dr.Close();
                dr.Dispose();
                cm.Dispose();
            }
            catch (Exception ex)
            {
                GlobalClass.Log("CheckForSwitches Error - " + ex.Message);
            }
            finally
            {
                cn.Dispose();
            }
        }

        /// <summary>
        /// Probes each board address that the database says is in use and records in relayType
        /// whether it answers as an 8-relay board ("8a"), a 32-relay board ("32") or not at all
        /// (""). Application.DoEvents keeps the UI responsive while waiting, so other UI events can
        /// run during detection.
        /// </summary>
        private void GetRelayBoardType(int port)
        {
            try
            {
                DateTime exitTime;

                // io is a 0-based board index, so the loop below probes boards 1 to io + 1.
                int io = HighestBoardNumberUsed(port);

                if (io > 15)
                {
                    // in case program is run for the first time after relay boards are no longer addressed 16 - 31
                    io = 15;
                }

                // For each board the "8a" address (index + 16) is tried first, then the "32"
                // address (index); RequestRelayStates picks the address from relayType, so the
                // type must be set before each request.
                for (int l = 0; l <= io; l++)
                {
                    relayDataReceived = false;

                    relayType[l, port] = "8a";
                    RequestRelayStates(l + 1, port);

                    // Each attempt waits up to 100 ms for relayDataReceived, which
                    // spRelay_DataReceived sets when any reply bytes arrive.
                    exitTime = DateTime.Now.Add(new TimeSpan(0, 0, 0, 0, 100));
                    while ((!relayDataReceived) && DateTime.Now < exitTime)
                    {
                        Application.DoEvents();
                    }
                    if (!relayDataReceived)
                    {
                        relayType[l, port] = "32";
                        RequestRelayStates(l + 1, port);

                        exitTime = DateTime.Now.Add(new TimeSpan(0, 0, 0, 0, 100));
                        while ((!relayDataReceived) && DateTime.Now < exitTime)
                        {
                            Application.DoEvents();
                        }
                        if (!relayDataReceived)
                        {
                            // An empty type makes ActivateRelay refuse every relay on this board
                            // for the rest of the run.
                            relayType[l, port] = "";
                            GlobalClass.Log("GetRelayBoardType - relay board number " + (l + 1).ToString() + " not found - port = " + port.ToString());
                        }
                    }
                    // No pause after the last board, only between consecutive requests.
                    if (l < io)
                    {
                        Pause(100); // you need to pause between requests otherwise the adapter gets confused as to which board data has or has not come in on
                    }
                }
            }
            catch (Exception ex)
            {
                GlobalClass.Log("GetRelayBoardType Error - " + ex.Message);
            }
        }

        /// <summary>
        /// Returns the highest relay board index (0-based) used by resident buttons in this entry's
        /// zone on the given port. Up to three button slots per Names row are checked (relay1Board
        /// to relay3Board), and only buttons whose type is 'R' count.
        /// </summary>
        private int HighestBoardNumberUsed(int port)
        {
            int io = 0;

            for (int i = 1; i <= 3; i++)
            {
                // inZone is matched as a comma-delimited list, so the entry id only matches when
                // it appears between commas.
                string sqlTxt = "Select Max(Cast(relay" + i.ToString() + "Board As int)) From Names Where inZone Like '%," + GlobalClass.entryId.ToString() + ",%' And (resType = 'R' Or resType = 'S') And button" + i.ToString() + "Type = 'R'";

                // Port 2 covers buttons whose common wire is '2'; port 1 covers every other value,
                // including NULL.
                if (port == 2)
                {
                    sqlTxt += " And common" + i.ToString() + "Wire = '2'";
                }
                else
                {
                    sqlTxt += " And (common" + i.ToString() + "Wire <> '2' Or common" + i.ToString() + "Wire Is Null)";
                }
                SqlConnection cn = new DatabaseConnection().cn;
                try
                {
                    SqlCommand cm = new SqlCommand(sqlTxt, cn);
                    SqlDataReader dr = cm.ExecuteReader();
                    if (dr.Read())
                    {
                        int j = 0;
                        // MAX over no rows gives NULL, which counts as 0 here.
                        if (!dr.IsDBNull(0))
                        {
                            j = dr.GetInt32(0);
                        }
                        if (j > io)
                        {
                            io = j;
                        }
                    }
                    dr.Close();
                    dr.Dispose();
                    cm.Dispose();
                }
                catch (Exception ex)
                {
                    GlobalClass.Log("HighestBoardNumberUsed Error - " + ex.Message);
                }
                finally
                {
                    cn.Dispose();
                }
            }
            // With no boards found the result is 0, so GetRelayBoardType still probes board 1. For
            // example, a highest board number of 3 returns index 2.
            if (io > 0)
            {
                io--; // board numbers in the database start at 1, board indexes start at 0
            }
            return io;
        }

        /// <summary>
        /// Sends a "request board status" packet (command 3) with empty relay bytes for a 1-based
        /// board number on the given port. The address follows the relayType value currently set,
        /// which is how GetRelayBoardType chooses which board type to probe.
        /// </summary>
        private void RequestRelayStates(int relayBoard, int port)
        {
            relayBoard = relayBoard - 1;

            byte[] rStates = new byte[8];

            rStates[0] = Convert.ToByte("FF", 16); //wrap
            rStates[1] = 3; // request board status

            if (relayType[relayBoard, port] == "32")
            {
                rStates[2] = Convert.ToByte(relayBoard);
            }
            else
            {
                rStates[2] = Convert.ToByte(relayBoard + 16);
            }

            rStates[3] = 0;
            rStates[4] = 0;
            rStates[5] = 0;
            rStates[6] = 0;

            SendRelayPacket(rStates, port);
        }

        /// <summary>
        /// Rebuilds the switch console: it removes and disposes the old buttons, then creates one
        /// button per Switches row for this entry in id order, in columns of seven 148x69 buttons
        /// with 7-pixel gaps, and sizes pnlSwitches to fit.
        /// </summary>
        private void LoadSwitches()
        {
            int i = 0;

            int x = 0;

            int xStart = 7;
            int yStart = 7;
            int blkSpace = 7;

            int maxHeight = 0;

            try
            {
                // cmdSwitchHash is keyed by the consecutive integers 0..Count-1 that are added
                // below, which the index-based loops here and in IsToggleSwitch and
                // UpdateLedStates depend on.
                for (int j = 0; j < cmdSwitchHash.Count; j++)
                {
                    Button bs = (Button)cmdSwitchHash[j];
                    pnlSwitches.Controls.Remove(bs);
                    bs.Dispose();
                }
                cmdSwitchHash.Clear();

            }
            catch
            {
                // no funny business, for some reason it seems to go a bit iffy the first time you do it
            }

            SqlConnection cn = new DatabaseConnection().cn;
            try
            {
                SqlCommand cm = new SqlCommand("Select * From Switches Where entryId = " + GlobalClass.entryId.ToString()
                    + " Order By id", cn);
                SqlDataReader dr = cm.ExecuteReader();
                while (dr.Read())
                {
                    string rel = dr["relay"].ToString();
                    string rb = dr["relayBoard"].ToString();
                    string rLength = dr["relayLength"].ToString();
                    string lbl = dr["descr"].ToString();

                    Button cmdSw = new Button();

                    // After every seventh button a new column starts 155 pixels to the right. For
                    // example, the eighth button (i = 7) goes at x = 7 + 155 = 162, y = 7, and the
                    // ninth at y = 7 + 76 = 83.
                    if ((i > 0) && (i % 7 == 0))
                    {
                        x = 0;
                        xStart += 148 + blkSpace;
                    }

                    int lx = xStart;
                    int ly = (x * (69 + blkSpace)) + yStart;

                    cmdSw.AutoEllipsis = true;
                    cmdSw.BackgroundImage = PelviRio.Properties.Resources.button_bg_dial_147x68;
                    cmdSw.BackgroundImageLayout = ImageLayout.None;
                    cmdSw.FlatStyle = FlatStyle.Popup;
                    cmdSw.Font = new Font("Tahoma", 12, FontStyle.Bold, GraphicsUnit.Point, 0);
                    cmdSw.ForeColor = Color.White;
                    cmdSw.ImageAlign = ContentAlignment.MiddleRight;
                    cmdSw.Location = new Point(lx, ly);
                    cmdSw.Size = new Size(148, 69);
                    cmdSw.TabStop = false;
                    // The tag "board,relay,length" is the only link from a button to its relay;
                    // cmdSwitch_Click, IsToggleSwitch and UpdateLedStates all parse it back with
                    // Split(',').
                    cmdSw.Tag = rb + "," + rel + "," + rLength;
                    cmdSw.Text = lbl;
                    cmdSw.TextImageRelation = TextImageRelation.TextBeforeImage;
                    cmdSw.UseMnemonic = false;
                    cmdSw.UseVisualStyleBackColor = true;
                    cmdSw.Click += new System.EventHandler(this.cmdSwitch_Click);
                    // The initial LED always reflects port 1, which matches cmdSwitch_Click always
                    // driving port 1.
                    if (relayState[Convert.ToInt32(rb) - 1, Convert.ToInt32(rel), 1])
                    {
                        cmdSw.Image = PelviRio.Properties.Resources.switchConsoleLedOn_14x43;
                    }
                    else
                    {
                        cmdSw.Image = PelviRio.Properties.Resources.switchConsoleLedOff_14x43;
                    }
                    pnlSwitches.Controls.Add(cmdSw);

                    cmdSwitchHash.Add(i, cmdSw);
                    i++;
                    x++;

                    if (ly > maxHeight)
                    {
                        maxHeight = ly;
                    }
                }
                dr.Close();
                dr.Dispose();
                cm.Dispose();
            }
            catch (Exception ex)
            {
                GlobalClass.Log("LoadSwitches Error - " + ex.Message);
            }
            finally
            {
                cn.Dispose();
            }
            // The width uses the last column's xStart, so it covers all columns; the height uses
            // the lowest button's top plus one button and a gap.
            pnlSwitches.Width = xStart + 148 + blkSpace;
            pnlSwitches.Height = maxHeight + 69 + blkSpace;
        }

        /// <summary>
        /// Toggles the relay behind a console button on port 1: if it is on, it is switched off; if
        /// it is off, it is switched on, timed when the tag length is above 0 and latched when it
        /// is 0.
        /// </summary>
        private void cmdSwitch_Click(object sender, EventArgs e)
        {
            // Focus goes back to the form so the clicked button does not keep keyboard focus.
            this.Focus();
            try
            {
                Button cs = (Button)sender;

                string[] p = cs.Tag.ToString().Split(',');
                int rb = Convert.ToInt32(p[0]);
                int rel = Convert.ToInt32(p[1]);
                float rlength = Convert.ToSingle(p[2]);

                PlaySound("tone.wav", false);

                if (relayState[rb - 1, rel, 1])
                {
                    DeActivateRelay(rb, rel, false,1);
                }
                else
                {
                    if (rlength > 0)
                    {
                        ActivateRelay(rb, rel, rlength, false, false,1);
                    }
                    else
                    {
                        ActivateRelay(rb, rel, 0, false, false,1);
                    }
                }
            }
            catch (Exception ex)
            {
                GlobalClass.Log("cmdSwitch_Click Error - " + ex.Message);
            }
        }

        /// <summary>
        /// Sets every console button's LED image from relayState on the given port and records in
        /// switchConsoleLedOn whether at least one LED is lit. picDirHeader is invalidated so it
        /// repaints with that flag.
        /// </summary>
        private void UpdateLedStates(int port)
        {
            if (!settings.switchConsole)
            {
                // Without a switch console the buttons and switchConsoleLedOn are left as they
                // are.
                return; // no need to bother
            }

            bool firstLedOn = false;

            try
            {
                for (int i = 0; i < cmdSwitchHash.Count; i++)
                {
                    Button cs = (Button)cmdSwitchHash[i];

                    string[] p = cs.Tag.ToString().Split(',');
                    int rb = Convert.ToInt32(p[0]);
                    int rel = Convert.ToInt32(p[1]);

                    if (relayState[rb - 1, rel, port])
                    {
                        firstLedOn = true;
                        cs.Image = PelviRio.Properties.Resources.switchConsoleLedOn_14x43;
                    }
                    else
                    {
                        cs.Image = PelviRio.Properties.Resources.switchConsoleLedOff_14x43;
                    }
                }
            }
            catch (Exception ex)
            {
                GlobalClass.Log("UpdateLedStates Error - " + ex.Message);
            }

            switchConsoleLedOn = firstLedOn;
            picDirHeader.Invalidate();
        }

        /// <summary>
        /// Finds the earliest pending relay end time and points tmrRelay at it, switching off on
        /// the way any relay whose end time has already passed. If nothing is pending, the timer is
        /// left as the caller set it, and every caller here has disabled it first.
        /// </summary>
        private void SetNextRelayTimer()
        {
            try
            {
                DateTime endTm;

                int tmpCRelayEndB = 0;
                int tmpCRelayEndR = 0;
                int tmpCRelayEndP = 0;
                endTm = DateTime.Now;

                for (int b = 1; b <= 16; b++) // If you've got 2 or more relay boards
                {
                    for (int i = 1; i <= 32; i++)
                    {
                        for (int p = 1; p <= 2; p++)
                        {
                            // End times are kept as strings from DateTime.ToString and parsed back
                            // here.
                            if (relayStateEnd[b - 1, i, p] != null)
                            {
                                DateTime dTime = Convert.ToDateTime(relayStateEnd[b - 1, i, p]);
                                if (dTime <= DateTime.Now)
                                {
                                    DeActivateRelay(b, i, false, p);
                                }
                                else
                                {
                                    // tmpCRelayEndR == 0 means no candidate yet, since relay
                                    // numbers start at 1.
                                    if ((tmpCRelayEndR == 0) || (dTime < endTm))
                                    {
                                        tmpCRelayEndB = b;
                                        tmpCRelayEndR = i;
                                        tmpCRelayEndP = p;
                                        endTm = dTime;
                                    }
                                }
                            }
                        }
                    }
                }

                if (tmpCRelayEndR > 0)
                {
                    cRelayEndB = tmpCRelayEndB;
                    cRelayEndR = tmpCRelayEndR;
                    cRelayEndP = tmpCRelayEndP;
                    cRelayEnd = endTm;

                    // Only hours, minutes, seconds and milliseconds are used, so days in the delta
                    // are dropped. For example, 1 minute 2.5 seconds ahead gives 62 * 1000 + 500 =
                    // 62500 ms.
                    TimeSpan tsDelta = endTm - DateTime.Now;
                    int seconds = 0;
                    seconds += tsDelta.Hours * 60 * 60;
                    seconds += tsDelta.Minutes * 60;
                    seconds += tsDelta.Seconds;
                    tmrRelay.Interval = seconds * 1000 + tsDelta.Milliseconds;
                    tmrRelay.Enabled = true;
                }
            }
            catch (Exception ex)
            {
                GlobalClass.Log("SetNextRelayTimer Error - " + ex.Message);
            }
        }

        /// <summary>
        /// Records when a timed relay should switch off and keeps tmrRelay aimed at the earliest
        /// end. relayLength is in seconds, so 2.5 becomes 2500 ms.
        /// </summary>
        private void SetRelayTimer(int relayBoard, int relay, float relayLength, int port)
        {
            try
            {
                DateTime endTm = DateTime.Now;

                endTm = endTm.Add(new TimeSpan(0, 0, 0, 0, (int)(relayLength * 1000)));

                relayStateEnd[relayBoard - 1, relay, port] = endTm.ToString();

                // If this relay was already the one the timer was waiting for, its end has moved,
                // so the timer is recomputed over all pending relays instead of assuming this one
                // is still the earliest.
                if ((tmrRelay.Enabled) && (cRelayEndB == relayBoard) && (cRelayEndR == relay) && (cRelayEndP == port)) 
                {
                    tmrRelay.Enabled = false;
                    SetNextRelayTimer();
                }
                else if ((!tmrRelay.Enabled) || (endTm < cRelayEnd))
                {
                    tmrRelay.Enabled = false;
                    cRelayEndR = relay;
                    cRelayEndB = relayBoard;
                    cRelayEndP = port;
                    cRelayEnd = endTm;
                    tmrRelay.Interval = (int)(relayLength * 1000);
                    tmrRelay.Enabled = true;
                }
            }
            catch (Exception ex)
            {
                GlobalClass.Log("SetRelayTimer Error - " + ex.Message);
            }
        }

        /// <summary>
        /// tmrRelay elapsed handler on a thread-pool thread. The timer is disabled first so
        /// DeActivateRelay does not reschedule it, then the due relay is switched off and the next
        /// end time is scheduled.
        /// </summary>
        private void TimerRelay(Object source, System.Timers.ElapsedEventArgs e)
        {
            tmrRelay.Enabled = false;

            DeActivateRelay(cRelayEndB, cRelayEndR, false, cRelayEndP);
            SetNextRelayTimer();
        }

        /// <summary>
        /// Maps the letters "A" to "H" to 1 to 8; any other string, including null, gives 0.
        /// </summary>
        private int CovertCommonToNum(string commonLetter)
        {
            int out1 = 0;

            switch (commonLetter)
            {
                case "A":
                    out1 = 1;
                    break;
                case "B":
                    out1 = 2;
                    break;
                case "C":
                    out1 = 3;
                    break;
                case "D":
                    out1 = 4;
                    break;
                case "E":
                    out1 = 5;
                    break;
                case "F":
                    out1 = 6;
                    break;
                case "G":
                    out1 = 7;
                    break;
                case "H":
                    out1 = 8;
                    break;
            }

            return out1;
        }

        /// <summary>
        /// Handles tones from the DTMF serial device. Whatever text is buffered is taken as the
        /// code; if the resident of the current call (drResCall) may release the door and the code
        /// matches a DTMF row, the relays are fired in CheckDTMFCodes, the DTMF port is closed so
        /// no more tones are read, the call is ended and the event is logged.
        /// </summary>
        private void spDTMF_DataReceived(object sender, SerialDataReceivedEventArgs e)
        {
            try
            {
                string dtmfCode = spDTMF.ReadExisting();
                float dtmfLength;

                if (!DoorReleaseNotAllowed(drResCall))
                {
                    if (CheckDTMFCodes(dtmfCode, out dtmfLength))
                    {
                        CloseDTMFCommPort();
                        EndPhoneCall(dtmfLength);
                        DBLog(residentId, "DTMF Relay Call", "Tone " + dtmfCode, true);
                    }
                }
            }
            catch (Exception ex)
            {
                GlobalClass.Log("spDTMF_DataReceived Error - " + ex.Message);
            }
        }

        /// <summary>
        /// Ends a phone call after a valid DTMF code. It updates the status panel on the UI thread,
        /// plays feedback, starts tmrCall with tag 1 for 5 seconds and switches off the call's
        /// relays depending on the call kind in cCall.
        /// </summary>
        private void EndPhoneCall(float dtmfLength)
        {
            try
            {
                // A length of 0 (latched relays only) is treated as 5 seconds, so it gets the
                // longer message and prompt below.
                if (dtmfLength == 0)
                {
                    dtmfLength = 5;
                }
                this.Invoke(new EventHandler(delegate
                {
                    tmrMaxCallLen.Enabled = false;
                    pBar.Visible = false;
                    lblCallLen.Visible = false;
                    lblStatus.Text = language.GetText(20);
                    if (dtmfLength >= 5)
                    {
                        lblStatus.Text += "\n\n" + language.GetText(21) + " - " + language.GetText(22);
                    }
                    else
                    {
                        lblStatus.Text += "\n\n" + language.GetText(22);
                    }
                    cmdStatusCancel.Text = language.GetText(4);
                }));

                if (settings.voicePrompts)
                {
                    if (dtmfLength >= 5)
                    {
                        PlaySound("22.wav", true);
                    }
                    else
                    {
                        PlaySound("09.wav", true);
                    }
                }
                else
                {
                    PlaySound("valid.wav", false);
                }

                tmrCallTag = 1;
                tmrCall.Interval = 5000;
                tmrCall.Enabled = true;

                // For "P" calls, relays 1 and 2 on board 1 go off in one packet (the first call
                // only records, the second sends), or the Viking box is turned off when talkListen
                // is 4. Relays 3 and 4 are released as well when two lines are in use and the
                // number is shorter than 7 characters.
                if (cCall == "P")
                {
                    if (settings.talkListen == 4)
                    {
                        TurnOffVikingBox();
                    }
                    else
                    {
                        DeActivateRelay(1, 1, true,1);
                        DeActivateRelay(1, 2, false,1);
                    }

                    RemoveCallFromQueue();

                    if (cNumber.Length < 7 && settings.twoLines)
                    {
                        DeActivateRelay(1, 3, true,1);
                        DeActivateRelay(1, 4, false,1);
                    }
                }
                else if (cCall == "N")
                {
                    if (settings.talkListen == 4) {
                        TurnOffVikingBox();
                    }
                    else
                    {
                        DeActivateRelay(1, 1, true,1);
                        DeActivateRelay(1, 2, true,1);
                    }

                    DeActivateRelay(1, 3, true,1);
                    DeActivateRelay(1, 4, false,1);

                    DeActivateRelay(cRelayBoard, cRelay, false,cReplayPort);
                }
            }
            catch (Exception ex)
            {
                GlobalClass.Log("EndPhoneCall Error - " + ex.Message);
            }
        }

        /// <summary>
        /// Reads input1dis for a Names row. A missing row, a NULL value or a database error all
        /// give false, which allows door release.
        /// </summary>
        private bool DoorReleaseNotAllowed(long resId)
        {
            bool doorReleaseNotAllowed = false;

            SqlConnection cn = new DatabaseConnection().cn;

            try
            {
                SqlCommand cm = new SqlCommand("Select input1dis From Names Where id = " + resId.ToString(), cn);
                SqlDataReader dr = cm.ExecuteReader();
                if (dr.Read())
                {
                    if (!dr.IsDBNull(0))
                    {
                        doorReleaseNotAllowed = dr.GetBoolean(0);
                    }
                }
                dr.Close();
                dr.Dispose();
                cm.Dispose();
            }
            catch (Exception ex)
            {
                GlobalClass.Log("DoorReleaseNotAllowed Error - " + ex.Message);
            }
            finally
            {
                cn.Dispose();
            }

            return doorReleaseNotAllowed;
        }

        /// <summary>
        /// Opens spDTMF on "COM" plus the configured port number if it is not open yet; on failure
        /// it logs and closes, leaving the port closed.
        /// </summary>
        private void OpenDTMFCommPort()
        {
            try
            {
                if (!spDTMF.IsOpen)
                {
                    spDTMF.PortName = "COM" + settings.dtmfCommPort.ToString();
                    spDTMF.Open();
                }
            }
            catch (Exception ex)
            {
                GlobalClass.Log("OpenDTMFCommPort Error - " + ex.Message);
                CloseDTMFCommPort();
            }
        }

        private void CloseDTMFCommPort()
        {
            try
            {
                if (spDTMF.IsOpen)
                {
                    spDTMF.Close();
                }
            }
            catch (Exception ex)
            {
                GlobalClass.Log("CloseDTMFCommPort Error - " + ex.Message);
            }
        }

        /// <summary>
        /// Looks up a DTMF code for the current entry and switches on, on port 1, every relay
        /// linked to it, each with its own length. An empty code returns false without querying.
        /// length returns the longest relay length among the matches, 0 if none.
        /// </summary>
        private bool CheckDTMFCodes(string code, out float length)
        {
            bool codeFoundInDB = false;
            length = 0;

            if (code != "")
            {
                SqlConnection cn = new DatabaseConnection().cn;

                try
                {
                    // Rows come back ordered by relayLength, so activations go from the shortest
                    // to the longest length.
                    SqlCommand cm = new SqlCommand("Select relayBoard, relay, relayLength From DTMF Where entryId = " + GlobalClass.entryId.ToString() + " And code = @code Order By relayLength", cn);
                    cm.Parameters.AddWithValue("@code", code);
                    SqlDataReader dr = cm.ExecuteReader();
                    while (dr.Read())
                    {
                        codeFoundInDB = true;

                        // relayBoard and relay are read as strings and converted, and relayLength
                        // as a single-precision float, so those column types must match or the
                        // read throws and the rest is skipped.
                        int rb = Convert.ToInt32(dr.GetString(0));
                        int rel = Convert.ToInt32(dr.GetString(1));
                        float rLength = dr.GetFloat(2);

                        GlobalClass.DebugData("CheckDTMFCodes - code = " + code);

                        ActivateRelay(rb, rel, rLength, false, false,1);

                        if (rLength > length)
                        {
                            length = rLength;
                        }
                    }
                    dr.Close();
                    dr.Dispose();
                    cm.Dispose();
                }
                catch (Exception ex)
                {
                    GlobalClass.Log("DoorReleaseNotAllowed Error - " + ex.Message);
                }
                finally
                {
                    cn.Dispose();
                }
            }
            return codeFoundInDB;
        }

        /// <summary>
        /// Brings the visible panels to the front in a fixed order, so when several are shown
        /// pnlSTRInput ends up on top, then pnlPhoto, then pnlCallerID. The caller ID panel is also
        /// made visible whenever callers is not empty.
        /// </summary>
        private void CheckForOpenPanels()
        {
            if (callers.Count > 0)
            {
                pnlCallerID.Visible = true;
                pnlCallerID.BringToFront();
            }
            if (pnlPhoto.Visible)
            {
                pnlPhoto.BringToFront();
            }
            if (pnlSTRInput.Visible)
            {
                pnlSTRInput.BringToFront();
            }
        }

        private void cmdHideCallerID_Click(object sender, EventArgs e)
        {
            pnlCallerID.Visible = false;
            ClosePhoto();
            this.Focus();
        }

        /// <summary>
        /// Ring timer handler. It clears the ring tag and, on the UI thread, resets the receive
        /// label and its ring count in lblReceive.Tag, so the next PhoneRing starts counting from 1
        /// again.
        /// </summary>
        private void TimerPhoneRing(Object source, System.Timers.ElapsedEventArgs e)
        {
            try
            {
                tmrPhoneRing.Enabled = false;
                tmrPhoneRingTag = "";
                picCallerID.Invalidate();

                lblReceive.Invoke(new EventHandler(delegate
                {
                    lblReceive.Text = "QwikID - Recent calls received";
                    lblReceive.ForeColor = Color.Black;
                    lblReceive.Tag = "";
                }));
            }
            catch (Exception ex)
            {
                GlobalClass.Log("TimerPhoneRing Error - " + ex.Message);
            }
        }

        /// <summary>
        /// Returns the receive label to its idle text and clears its ring count when the STR
        /// call-down timer elapses.
        /// </summary>
        private void TimerSTRCallDown(Object source, System.Timers.ElapsedEventArgs e)
        {
            try
            {
                tmrSTRCallDown.Enabled = false;
                picCallerID.Invalidate();

                lblReceive.Invoke(new EventHandler(delegate
                {
                    lblReceive.Text = "QwikID - Recent calls received";
                    lblReceive.ForeColor = Color.Black;
                    lblReceive.Tag = "";
                }));
            }
            catch (Exception ex)
            {
                GlobalClass.Log("TimerSTRCallDown Error - " + ex.Message);
            }
        }

        /// <summary>
        /// Same reset as TimerSTRCallDown, triggered by the VoIP call-down timer.
        /// </summary>
        private void TimerVoIPCallDown(Object source, System.Timers.ElapsedEventArgs e)
        {
            try
            {
                tmrVoIPCallDown.Enabled = false;
                picCallerID.Invalidate();

                lblReceive.Invoke(new EventHandler(delegate
                {
                    lblReceive.Text = "QwikID - Recent calls received";
                    lblReceive.ForeColor = Color.Black;
                    lblReceive.Tag = "";
                }));
            }
            catch (Exception ex)
            {
                GlobalClass.Log("TimerVoIPCallDown Error - " + ex.Message);
            }
        }

        /// <summary>
        /// Counts an incoming ring and shows it in the receive label. The count is kept as text in
        /// lblReceive.Tag and goes up by one on each ring until the ring timer elapses and resets
        /// it.
        /// </summary>
        private void PhoneRing()
        {
            try
            {
                // Stopping all three timers before restarting tmrPhoneRing means a reset from an
                // earlier timer cannot clear the label while rings are still coming in.
                tmrPhoneRing.Enabled = false;
                tmrSTRCallDown.Enabled = false;
                tmrVoIPCallDown.Enabled = false;

                int i = 0;

                string n = (string)lblReceive.Tag;
                if (n != "" && n != null)
                {
                    i = Convert.ToInt32(n);
                }

                i++;
                lblReceive.Tag = i.ToString();
                lblReceive.Text = language.GetText(38) + " (" + language.GetText(39) + " " + i.ToString() + ")";
                lblReceive.ForeColor = Color.Red;
                // Only the first ring of a series opens the caller ID box and sets the ring tag to
                // "W"; later rings just update the count.
                if (i == 1)
                {
                    tmrPhoneRingTag = "W";
                    ShowCallerIDBox();
                }
                picCallerID.Invalidate();

                tmrPhoneRing.Enabled = true;

                PlaySound("call.wav", false);
            }
            catch (Exception ex)
            {
                GlobalClass.Log("PhoneRing Error - " + ex.Message);
            }
        }
    }
}
