/*
 * Drives relay boards over a serial port, keeps a TCP link to the AM server, and handles the
 * database lookups, camera images and spInovonics serial input that go with them. Relay on/off
 * state lives in relayState and scheduled off-times in relayStateEnd. ActivateRelay and
 * DeActivateRelay update these and send the whole board's state as an 8-byte packet, while the
 * single timer tmrRelay is kept aimed at the earliest pending off-time by SetRelayTimer and
 * SetNextRelayTimer. Opening the port requests board states, and the first reply after each open
 * is decoded and used to switch off any relay reported on. The AM link runs as a chain:
 * ConnectToAM, then the login worker, then the reader worker feeding amBuffer, then ParseAMData,
 * then HandleAMData; any drop re-enables tmrAMReconnect.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Data;
using System.Data.SqlClient;
using System.Threading;
using System.ComponentModel;
using System.ServiceProcess;
using System.Configuration.Install;
using System.Runtime.InteropServices;
using System.Net;
using System.Net.Mail;
using System.Net.Sockets;
using System.Text;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO.Ports;
using Newtonsoft.Json;
using Chilkat;

namespace ValbeVio {
    public partial class ValbeVio : ServiceBase
    {
        /// <summary>
        /// Looks up a stored STR input call by row id and passes its two address strings, parsed as
        /// integers in base ValbeVio.dongleMemAdd1, together with its inputNum to
        /// STRCheckForCSTimer. A missing row does nothing. A parse or database error is logged and
        /// swallowed, and the connection is disposed in every case.
        /// </summary>
        public void STRCheckForCSTimer_CallId(long id)
        {
            SqlConnection cn = new DatabaseConnection().cn;
            try {
                SqlCommand cmd = new SqlCommand("Select strCallAddr1, strCallAddr2, inputNum From STRInputCalls Where id = " + id, cn);
                SqlDataReader dr = cmd.ExecuteReader();
                if (dr.Read()) {
                    string strCallAddr1 = Convert.ToString(dr["strCallAddr1"]);
                    string strCallAddr2 = Convert.ToString(dr["strCallAddr2"]);
                    long inputNum = Convert.ToInt64(dr["inputNum"]);
                    // Both address columns must hold digits valid in that base; otherwise
                    // Convert.ToInt32 throws and the call is only logged.
                    STRCheckForCSTimer(Convert.ToInt32(strCallAddr1, ValbeVio.dongleMemAdd1), Convert.ToInt32(strCallAddr2, ValbeVio.dongleMemAdd1), inputNum);
                }
                dr.Close();
                dr.Dispose();
                cmd.Dispose();
            }
            catch (Exception e)
            {
                GlobalClass.DebugData("STRCheckForCSTimer_CallId Error - " + e.Message);
            }
            finally
            {
                cn.Dispose();
            }
        }
        /// <summary>
        /// Sends the resident's suite and zone either now or after csWaitSec seconds. With a
        /// positive delay, an STRCSTimer carrying inputNum and resId is kept in strCSTimers and
        /// handled by STRCSTimer_Tick; zero or a negative value sends immediately. Example:
        /// csWaitSec 4 gives an Interval of 4000 ms.
        /// </summary>
        private void STRSendCS(long inputNum, long resId, int csWaitSec)
        {
            if (csWaitSec > 0)
            {
                STRCSTimer tmrCS = new STRCSTimer(inputNum, resId);
                // Adding the timer to strCSTimers before enabling it keeps a reference to it held
                // by the service while it runs.
                strCSTimers.Add(tmrCS);
                tmrCS.Elapsed += new System.Timers.ElapsedEventHandler(STRCSTimer_Tick);
                tmrCS.Interval = csWaitSec * 1000;
                tmrCS.Enabled = true;
            }
            else
            {
                // zone stays empty unless the useCSZone registry setting is on; see
                // GetResidentSuite.
                string zone = "";
                string cs = GetResidentSuite(resId, out zone);
                SendCS(cs, zone);
            }
        }
        
        private void spCS_ErrorReceived(object sender, SerialErrorReceivedEventArgs e)
        {
            GlobalClass.DebugData("spCS_ErrorReceived()");
        }


        /// <summary>
        /// Returns Names.suite for resId, and through zone returns the csZone column only when the
        /// registry value useCSZone reads "true" in any letter case. No row, NULL columns or a
        /// database error all leave empty strings, so callers get "" rather than null.
        /// </summary>
        private string GetResidentSuite(long resId, out string zone)
        {
            string suite = "";
            zone = "";
            bool useCSZone = false;
            try
            {
                string vb6value1 = "";

                // A missing value, a read error or anything other than "true" leaves useCSZone
                // false; the empty catch keeps registry trouble silent.
                object val1 = WinRegistry.GetRegistryKey("useCSZone", null, null);
                if (val1 != null)
                {
                    vb6value1 = val1.ToString().ToLower();
                }

                if (vb6value1 == "true")
                    useCSZone = true;
            }
            catch
            {
                
            }

            string strSQL = "Select suite, csZone From Names Where id = " + resId;
            SqlConnection cn = new DatabaseConnection().cn;
            try {
                SqlCommand cmd = new SqlCommand(strSQL, cn);
                SqlDataReader dr = cmd.ExecuteReader();
                if (dr.Read()) {
                    if (dr["suite"] != DBNull.Value) {
                        suite = Convert.ToString(dr["suite"]);
                    }
                    if (useCSZone) {
                        if (dr["csZone"] != DBNull.Value) {
                            zone = Convert.ToString(dr["csZone"]);
                        }
                    }
                }
                dr.Close();
                dr.Dispose();
                cmd.Dispose();
            }
            catch (Exception e)
            {
                GlobalClass.DebugData("GetResidentSuite Error - " + e.Message);
            }
            finally
            {
                cn.Dispose();
            }
            return suite;
        }

        /// <summary>
        /// Opens the door tied to a zero-based TT33 station for resident resId; the Entries row is
        /// matched on station + 1, so station 0 reads tt33Station 1. The release runs only when all
        /// of these hold: strDoorRelease is set, board, relay and length are all non-zero, the row
        /// uses the serial port, and DoorReleaseNotAllowed returns false. It then pulses the relay,
        /// cancels the TT33 call and logs the event with the entry id.
        /// </summary>
        private void STRTT33DoorRelease(long station, long resId)
        {
            string strSql = "Select usingSerialCommPort, serialCommPort, strDoorRelease, strDoorReleaseB, strDoorReleaseR, strDoorReleaseL From Entries Where tt33Station = " + (station + 1);
            SqlConnection cn = new DatabaseConnection().cn;
            try {
                SqlCommand cmd = new SqlCommand(strSql, cn);
                SqlDataReader dr = cmd.ExecuteReader();
                if (dr.Read()) {
                    bool doorRelease = false;
                    int dRelexBoard = 0;
                    int dRelex = 0;
                    float dRelexL = 0.0F;
                    bool usingSerialCommPort = Convert.ToBoolean(dr["usingSerialCommPort"]);
                    int scp = Convert.ToInt32(dr["serialCommPort"]);
                    // If a different port was open it is closed here, so the next
                    // OpenSerialCommPort, reached through ActivateRelay, opens the new COM number.
                    // serialCommPort is updated even when no release follows.
                    if (this.serialCommPort > 0 && scp != this.serialCommPort)
                    {
                        CloseSerialCommPort();
                    }
                    this.serialCommPort = scp;
                    if (dr["strDoorRelease"] != DBNull.Value)
                    {
                        doorRelease = Convert.ToBoolean(dr["strDoorRelease"]);
                    }
                    if (doorRelease)
                    {
                        if (dr["strDoorReleaseB"] != DBNull.Value)
                        {
                            if (dr["strDoorReleaseB"].ToString() != "")
                            {
                                dRelexBoard = Convert.ToInt32(dr["strDoorReleaseB"]);
                            }
                        }
                        if (dr["strDoorReleaseR"] != DBNull.Value)
                        {
                            if (dr["strDoorReleaseR"].ToString() != "")
                            {
                                dRelex = Convert.ToInt32(dr["strDoorReleaseR"]);
                            }
                        }
                        if (dr["strDoorReleaseL"] != DBNull.Value)
                        {
                            dRelexL = Convert.ToSingle(dr["strDoorReleaseL"]);
                        }
                        // A board, relay or length that is missing, blank or NULL stays at zero
                        // and disables the release.
                        if (dRelexBoard == 0 || dRelex == 0 || dRelexL == 0.0F)
                        {
                            doorRelease = false;
                        }
                    }
                    if (doorRelease && usingSerialCommPort && !DoorReleaseNotAllowed(resId))
                    {
                        // doNotSend false sends the board's new state at once, and the length, in
                        // seconds with fractions allowed, schedules the switch-off; for example
                        // 1.5 turns the relay off after 1500 ms.
                        ActivateRelay(dRelexBoard, dRelex, dRelexL, false);
                        STRCancelTT33Call(station);
                        int entryId = GetEntryID_TT33(station);
                        DBLog(resId, "STR Door Release", "", entryId);
                    }
                }
                dr.Close();
                dr.Dispose();
                cmd.Dispose();
            }
            catch (Exception e)
            {
                GlobalClass.DebugData("STRTT33DoorRelease Error - " + e.Message);
            }
            finally
            {
                cn.Dispose();
            }
        }

        /// <summary>
        /// Overload that first resolves the resident id from the two STR addresses through
        /// STRGetResidentID, then takes the same release path.
        /// </summary>
        private void STRTT33DoorRelease(long station, long addr1, long addr2)
        {
            long resId = STRGetResidentID(addr1, addr2);
            STRTT33DoorRelease(station, resId);
        }

        /// <summary>
        /// Returns Names.input1dis for the resident, where true means the release is blocked. The
        /// result starts at true, so an unknown resident or a database error also blocks the
        /// release rather than allowing it.
        /// </summary>
        private bool DoorReleaseNotAllowed(long resId)
        {
            bool dr = true;
            String strsql = "Select input1dis From Names Where id = " + resId;
            SqlConnection cn = new DatabaseConnection().cn;
            try {
                SqlCommand cmd = new SqlCommand(strsql, cn);
                SqlDataReader dre = cmd.ExecuteReader();
                if (dre.Read()) {
                    // GetBoolean throws on a NULL value; that is logged and the blocking default
                    // stays.
                    dr = dre.GetBoolean(0);
                }
                dre.Close();
                dre.Dispose();
                cmd.Dispose();
            }
            catch (Exception e)
            {
                GlobalClass.DebugData("DoorReleaseNotAllowed Error - " + e.Message);
            }
            finally
            {
                cn.Dispose();
            }

            return dr;
        }

        /// <summary>
        /// Opens spRelay on "COM" + serialCommPort when the port is closed and a number above zero
        /// is set; 0 or less leaves it closed. A successful open clears relayBoardsChecked and asks
        /// the boards for their states, so the first reply after each open is decoded by
        /// ProcessRelayData. Any exception is logged and the port closed, so the next call retries
        /// from scratch.
        /// </summary>
        private void OpenSerialCommPort()
        {
            try
            {
                if (!spRelay.IsOpen && serialCommPort > 0)
                {
                    spRelay.PortName = "COM" + serialCommPort.ToString();
                    spRelay.Open();
                    if (spRelay.IsOpen)
                    {
                        relayBoardsChecked = false;
                        RequestRelayStates();
                    }
                }
            }
            catch (Exception e)
            {
                GlobalClass.DebugData("OpenSerialCommPort Error - " + e.Message);
                CloseSerialCommPort();
            }
        }

        private void CloseSerialCommPort()
        {
            try
            {
                if (spRelay.IsOpen)
                {
                    spRelay.Close();
                }
            }
            catch (Exception e)
            {
                GlobalClass.DebugData("CloseSerialCommPort Error - " + e.Message);
            }
        }


        /// <summary>
        /// Turns on one relay. relayBoard is one-based and stored at relayBoard - 1; relay is used
        /// as given, from 1 to 32 as SetRelayStates packs them. relayState changes only if the port
        /// is open. With doNotSend true only the in-memory state changes, and a later
        /// SetRelayStates sends the board. A positive relayLength schedules the switch-off through
        /// SetRelayTimer.
        /// </summary>
        private void ActivateRelay(int relayBoard, int relay, float relayLength, bool doNotSend)
        {
            try
            {
                OpenSerialCommPort();
                if (spRelay.IsOpen)
                {
                    relayState[relayBoard - 1, relay] = true;
                    if (!doNotSend)
                    {
                        SetRelayStates(relayBoard - 1);
                    }
                    if (relayLength > 0)
                    {
                        SetRelayTimer(relayBoard, relay, relayLength);
                    }
                }
                else
                {
                    GlobalClass.DebugData("ActivateRelay spRelay.IsOpen - " + spRelay.IsOpen.ToString() + ", spRelay.PortName = " + spRelay.PortName + ", Relay = " + relay.ToString());
                }
            }
            catch (Exception e)
            {
                GlobalClass.DebugData("ActivateRelay Error - " + e.Message);
                CloseSerialCommPort();
            }
        }

        /// <summary>
        /// Turns one relay off and forgets its scheduled end. If tmrRelay was waiting on this exact
        /// relay, it is stopped and re-aimed at the next pending end, so it does not fire for a
        /// relay already off. The end time is cleared even when the port cannot be opened, but
        /// relayState then keeps its old value.
        /// </summary>
        private void DeActivateRelay(int relayBoard, int relay, bool doNotSend)
        {
            try
            {
                relayStateEnd[relayBoard - 1, relay] = null;
                if (tmrRelay.Enabled == true && cRelayEndB == relayBoard && cRelayEndR == relay)
                {
                    tmrRelay.Enabled = false;
                    SetNextRelayTimer();
                }
                OpenSerialCommPort();
                if (spRelay.IsOpen)
                {
                    relayState[relayBoard - 1, relay] = false;
                    if (!doNotSend)
                    {
                        SetRelayStates(relayBoard - 1);
                    }
                }
                else
                {
                    GlobalClass.DebugData("DeActivateRelay - spRelay.Open Error");
                }
            }
            catch (Exception e)
            {
                GlobalClass.DebugData("DeActivateRelay Error - " + e.Message);
                CloseSerialCommPort();
            }
        }

        /// <summary>
        /// Builds an 8-byte set command for one zero-based board. Byte 0 is the start value parsed
        /// from "FF", byte 1 is command 2, and byte 2 is the board id offset by
        /// ValbeVio.dongleMemAdd1. Bytes 3 to 6 each pack eight relays, from relay 1 in the lowest
        /// bit of byte 3 up to relay 32 in the top bit of byte 6. Byte 7 is filled in by
        /// SendRelayPacket.
        /// </summary>
        private void SetRelayStates(int boardID)
        {
            int value;
            int currValue;
            int inputNum;
            byte[] bt = new byte[8];
            bt[0] = Convert.ToByte("FF", ValbeVio.dongleMemAdd1);
            bt[1] = 2;
            bt[2] = Convert.ToByte(boardID + ValbeVio.dongleMemAdd1);
            for (int i = 3; i <= 6; i++)
            {
                value = 0;
                currValue = 1;
                for (int field1 = 1; field1 <= 8; field1++)
                {
                   // Example: with relays 1 and 3 on and the rest of 1..8 off, byte 3 gets 1 + 4 =
                   // 5; relay 10 alone sets byte 4 to 2.
                   inputNum = (i - 3) * 8 + field1;
                    if (relayState[boardID, inputNum])
                    {
                        value = value + currValue;
                    }
                    currValue = currValue * 2;
                }
                bt[i] = Convert.ToByte(value);
            }
            SendRelayPacket(bt);
        }

        /// <summary>
        /// Writes a packet only when the port is open, putting the checksum into bt[7] just before
        /// sending, so callers leave that byte unset. Write errors are logged, not rethrown, and
        /// the port is left as it is.
        /// </summary>
        private void SendRelayPacket(byte[] bt)
        {
            try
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
            catch (Exception e)
            {
                GlobalClass.DebugData("SendRelayPacket Error - " + e.Message);
            }
        }

        /// <summary>
        /// Covers bytes 1 to 6 only, leaving out the start byte: their sum is reduced to its low 8
        /// bits and subtracted from 255. Example: bytes summing to 300 give 300 % 256 = 44 and a
        /// checksum of 211.
        /// </summary>
        private long RelayCheckSum(byte[] bt)
        {
            long checkSum = 0;
            checkSum = bt[1] + bt[2] + bt[3] + bt[4] + bt[5] + bt[6];
            checkSum = checkSum % 256;
            checkSum = 255 - checkSum;
            return checkSum;
        }

        /// <summary>
        /// Drains every byte waiting on spRelay into relayBuffer, then lets ProcessRelayInput take
        /// at most one 8-byte packet; any further bytes wait for the next DataReceived event. On an
        /// error the whole buffer is dropped, so a partial packet cannot shift the ones after it.
        /// </summary>
        private void spRelay_DataReceived(object sender, SerialDataReceivedEventArgs e)
        {
            try
            {
                while (spRelay.BytesToRead > 0)
                {
                    relayBuffer.Add((byte)spRelay.ReadByte());
                }
                ProcessRelayInput();
            }
            catch (Exception r)
            {
                relayBuffer.Clear();
                GlobalClass.DebugData("spRelay_DataReceived Error - " + r.Message);
            }
        }

        private void spRelay_ErrorReceived(object sender, SerialErrorReceivedEventArgs e)
        {
            GlobalClass.DebugData("spRelay_ErrorReceived()");
        }

        /// <summary>
        /// Packets are cut purely by count, eight bytes at a time from the front of relayBuffer;
        /// fewer than eight bytes stay buffered for a later call.
        /// </summary>
        private void ProcessRelayInput()
        {
            try
            {
                if (relayBuffer.Count >= 8)
                {
                    byte[] bt = new byte[8];
                    for (int i = 0; i < 8; i++)
                    {
                        bt[i] = relayBuffer[i];
                    }
                    relayBuffer.RemoveRange(0, 8);
                    ProcessRelayData(bt);
                }
            }
            catch (Exception e)
            {
                relayBuffer.Clear();
                GlobalClass.DebugData("ProcessRelayInput Error - " + e.Message);
            }
        }

        /// <summary>
        /// Decodes a state reply into relayState, then switches off every relay the board reported
        /// on. This happens once per port open: relayBoardsChecked is set afterwards, and later
        /// packets return at once.
        /// </summary>
        private void ProcessRelayData(byte[] bt)
        {
            if (relayBoardsChecked)
            {
                return;
            }
            try
            {
                int i;
                int j;
                int k;
                int bitValue;
                int value;
                int negator = ValbeVio.dongleMemAdd1;
                int radix = 2;
                // bt[2] carries the board id. Values above 15 have ValbeVio.dongleMemAdd1
                // subtracted; smaller values are used directly as the zero-based board index.
                i = bt[2];
                if (i > 15)
                {
                    i = i - negator;
                }

                for (j = 3; j <= 6; j++)
                {
                    value = bt[j];
                    // Tests bits from high to low by subtracting powers of two, with k = 8 testing
                    // 128 down to k = 1 testing 1. Example: byte 3 = 5 sets relays 3 and 1 and
                    // clears the rest of 1..8, matching the packing in SetRelayStates.
                    for (k = 8; k >= 1; k += -1)
                    {
                        bitValue = 1;
                        int exp = k - 1;
                        int relay = (j - 3) * 8 + k;
                        if (k > 1)
                        {
                            bitValue = Convert.ToInt32(Math.Pow(radix, exp));
                        }
                        if (value >= bitValue)
                        {
                            relayState[i, relay] = true;
                            value = value - bitValue;
                        }
                        else
                        {
                            relayState[i, relay] = false;
                        }
                    }
                }
                // The flag is set before DeActivateAllRelays, so any packet arriving while the
                // relays are being switched off is ignored rather than decoded again.
                relayBoardsChecked = true;
                DeActivateAllRelays();
            }
            catch (Exception e)
            {
                relayBuffer.Clear();
                GlobalClass.DebugData("ProcessRelayData Error - " + e.Message);
            }
        }

        /// <summary>
        /// Switches off each relay marked on across boards 1..ValbeVio.dongleMemAdd1 and relays
        /// 1..32, sending one packet per relay turned off rather than one per board.
        /// </summary>
        private void DeActivateAllRelays()
        {
            for (int i = 1; i <= ValbeVio.dongleMemAdd1; i++)
            {
                for (int j = 1; j <= 32; j++)
                {
                    if (relayState[i - 1, j])
                    {
                        DeActivateRelay(i, j, false);
                    }
                }
            }
        }

        /// <summary>
        /// Rescans every scheduled end time. Entries already due are switched off now, and the
        /// earliest remaining one becomes the timer target in cRelayEndB, cRelayEndR and cRelayEnd.
        /// When nothing is pending, tmrRelay stays as the caller left it. Every caller here
        /// disables tmrRelay first, so the DeActivateRelay calls made inside do not re-enter this
        /// method.
        /// </summary>
        private void SetNextRelayTimer()
        { 
            try
            {
                DateTime newEnd;
                int currBoardID = 0;
                int currField = 0;
                newEnd = DateTime.Now;
                for (int boardID = 1; boardID <= ValbeVio.dongleMemAdd1; boardID++)
                {
                    for (int field = 1; field <= 32; field++)
                    {
                        if (relayStateEnd[boardID - 1, field] != null)
                        {
                            // relayStateEnd holds text written by SetRelayTimer through
                            // DateTime.ToString and read back with Convert.ToDateTime, so both use
                            // the current culture. The default text form keeps whole seconds, not
                            // milliseconds.
                            DateTime thisEnd = Convert.ToDateTime(relayStateEnd[boardID - 1, field]);
                            if (thisEnd <= DateTime.Now)
                            {
                                DeActivateRelay(boardID, field, false);
                            }
                            else
                            {
                                // currField == 0 makes the first future entry the starting
                                // candidate, since newEnd begins at the current time and no future
                                // end could be below it.
                                if (currField == 0 || thisEnd < newEnd)
                                {
                                    currBoardID = boardID;
                                    currField = field;
                                    newEnd = thisEnd;
                                }
                            }
                        }
                    }
                }
                if (currField > 0)
                {
                    cRelayEndB = currBoardID;
                    cRelayEndR = currField;
                    cRelayEnd = newEnd;
                    // Example: an end 2.5 seconds away gives 2 whole seconds plus 500 ms, an
                    // interval of 2500.
                    TimeSpan ts = newEnd - DateTime.Now;
                    int iResult = 0;
                    iResult +=(ts.Hours * 60 * 60);
                    iResult += (ts.Minutes * 60);
                    iResult += ts.Seconds;
                    tmrRelay.Interval = (iResult * 1000) + ts.Milliseconds;
                    tmrRelay.Enabled = true;
                }
            }
            catch (Exception e)
            {
                GlobalClass.DebugData("SetNextRelayTimer Error - " + e.Message);
            }
        }

        /// <summary>
        /// Records when a relay should switch off, relayLength seconds from now, and keeps tmrRelay
        /// on the earliest pending end. If the timer is already waiting on this same relay, it is
        /// re-aimed by a full rescan. If the timer is idle or this end comes sooner than the
        /// current target, it is pointed straight at this relay. Otherwise the entry waits in
        /// relayStateEnd for a later rescan.
        /// </summary>
        private void SetRelayTimer(int relayBoard, int relay, float relayLength)
        {
            try
            {
                DateTime thisEnd;
                thisEnd = DateTime.Now;
                // Example: relayLength 0.75 adds 750 ms; the int cast drops anything under a
                // millisecond.
                thisEnd = thisEnd.Add(new TimeSpan(0, 0, 0, 0, (int)(relayLength * 1000)));
                relayStateEnd[relayBoard - 1 ,relay] = thisEnd.ToString();
                if (tmrRelay.Enabled == true && cRelayEndB == relayBoard && cRelayEndR == relay) {
                    tmrRelay.Enabled = false;
                    SetNextRelayTimer();
                }
                else if (tmrRelay.Enabled == false || thisEnd < cRelayEnd) {
                    tmrRelay.Enabled = false;
                    cRelayEndR = relay;
                    cRelayEndB = relayBoard;
                    cRelayEnd = thisEnd;
                    // The interval comes from relayLength directly, matching the end time just
                    // stored.
                    tmrRelay.Interval = (int)(relayLength * 1000);
                    tmrRelay.Enabled = true;
                }
            }
            catch (Exception e)
            {
                GlobalClass.DebugData("SetRelayTimer Error - " + e.Message);
            }
        }

        /// <summary>
        /// Fires when the targeted relay is due. Disabling first makes the timer one-shot; then the
        /// relay is switched off and the next earliest end, if any, is armed.
        /// </summary>
        private void TimerRelay(object source, System.Timers.ElapsedEventArgs e)
        {
            tmrRelay.Enabled = false;
            DeActivateRelay(cRelayEndB, cRelayEndR, false);
            SetNextRelayTimer();
        }

        /// <summary>
        /// Asks boards 0 up to HighestBoardNumberUsed for their states, capped at
        /// ValbeVio.dongleMemAdd1 - 1, with a 100 ms pause between requests and none after the
        /// last. HighestBoardNumberUsed returns 0 here, so only board 0 is asked.
        /// </summary>
        private void RequestRelayStates()
        {
            try {
                int highestBoardNumberUsed = HighestBoardNumberUsed();
                if (highestBoardNumberUsed > (ValbeVio.dongleMemAdd1 - 1)) {
                    highestBoardNumberUsed = (ValbeVio.dongleMemAdd1 - 1);
                }
                for (int i = 0; i <= highestBoardNumberUsed; i++) {
                    RequestRelayStates(i);
                    if (i < highestBoardNumberUsed) {
                        System.Threading.Thread.Sleep(100);
                    }
                }
            }
            catch (Exception e)
            {
                GlobalClass.DebugData("RequestRelayStates Error - " + e.Message);
            }
        }

        /// <summary>
        /// Same layout as the set command, but with command 3 and all four relay bytes zero;
        /// SendRelayPacket adds the checksum.
        /// </summary>
        private void RequestRelayStates(int relayBoard)
        {
            byte[] bt = new byte[8];
            bt[0] = Convert.ToByte("FF", ValbeVio.dongleMemAdd1);
            bt[1] = 3;
            bt[2] = Convert.ToByte(relayBoard + ValbeVio.dongleMemAdd1);
            bt[3] = 0;
            bt[4] = 0;
            bt[5] = 0;
            bt[6] = 0;
            SendRelayPacket(bt);
        }

        private int HighestBoardNumberUsed()
        {
            return 0;
        }

        /// <summary>
        /// Runs the notification check on a thread-pool thread, so the database query and HTTP post
        /// do not hold up the caller; failures there are only logged.
        /// </summary>
        private void CheckForCommToAM(long resId, int entryId)
        {
            ThreadPool.QueueUserWorkItem(o => { CheckForCommToAMT(resId, entryId); });
        }

        /// <summary>
        /// Posts instId, resId and entryId to sendNotification.php under GlobalClass.apiUrl. This
        /// happens only when the AM login has set instId and the resident has at least one row in
        /// Emails.
        /// </summary>
        private void CheckForCommToAMT(long resId, int entryId)
        {
            // not logged in to am yet
            if (instId == 0)
            {
                return;
            }
            SqlConnection cn = new DatabaseConnection().cn;
            try {
                SqlCommand cmd = new SqlCommand("Select id From Emails Where resId = " + resId, cn);
                SqlDataReader dr = cmd.ExecuteReader();
                if (dr.Read()) {
                    string url = GlobalClass.apiUrl + "sendNotification.php";
                    List<string> postName = new List<string>();
                    List<string> postValue = new List<string>();
                    postName.Add("instId");
                    postValue.Add(instId.ToString());
                    postName.Add("resId");
                    postValue.Add(resId.ToString());
                    postName.Add("entryId");
                    postValue.Add(entryId.ToString());

                    GlobalClass.PostPageRequest(url, postName, postValue);
                }
                dr.Close();
                dr.Dispose();
                cmd.Dispose();
            }
            catch (Exception e)
            {
                GlobalClass.DebugData("CheckForCommToAM Error - " + e.Message);
            }
            finally
            {
                cn.Dispose();
            }
        }

        /// <summary>
        /// Returns Entries.entryId for a zero-based TT33 station, using the same station + 1 match
        /// as STRTT33DoorRelease. It returns 0 when no row matches or the read fails.
        /// </summary>
        private int GetEntryID_TT33(long tt33Station)
        {
            int entryID = 0;
            string strSql = "Select entryId From Entries Where tt33Station = " + (tt33Station + 1);
            SqlConnection cn = new DatabaseConnection().cn;
            try {
                SqlCommand cmd = new SqlCommand(strSql, cn);
                SqlDataReader dr = cmd.ExecuteReader();
                if (dr.Read()) {
                    entryID = dr.GetInt16(0);
                }
                dr.Close();
                dr.Dispose();
                cmd.Dispose();
            }
            catch (Exception e)
            {
                GlobalClass.DebugData("GetEntryID_TT33 Error - " + e.Message);
            }
            finally
            {
                cn.Dispose();
            }
            return entryID;
        }

        /// <summary>
        /// Starts a login attempt only when tcpAM is not connected. If the previous attempt is
        /// still running, the reconnect timer is enabled to retry later, since RunWorkerAsync
        /// refuses to start a busy worker.
        /// </summary>
        private void ConnectToAM()
        {
            if (!tcpAM.Connected)
            {
                if (bgwLoginAM.IsBusy)
                {
                    tmrAMReconnect.Enabled = true;                    
                    return;
                }
                try
                {
                    bgwLoginAM.RunWorkerAsync();
                }
                catch (Exception e)
                {
                    GlobalClass.DebugData("ConnectToAM Error - " + e.Message);    
                }
            }
        }

        /// <summary>
        /// Connects in the background because the TcpClient constructor blocks until it connects or
        /// fails. A refused connection is expected while the server is down, so only other errors
        /// are logged. If the constructor throws, tcpAM keeps its previous instance.
        /// </summary>
        private void bgwLoginAM_DoWork(object sender, DoWorkEventArgs e)
        {
            try
            {
                tcpAM = new TcpClient(GlobalClass.aeAMServer, GlobalClass.aeAMServerPort);
            }
            catch (Exception r)
            {
                if (!r.Message.StartsWith("No connection could be made because the target machine actively refused it"))
                {
                    GlobalClass.DebugData("bgwLoginAM_DoWork Error - " + r.Message);
                }
            }
        }

        private void bgwLoginAM_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // On a connected client, takes its stream into amStream and starts bgwAM reading from
            // it; otherwise the reconnect timer leads back to ConnectToAM.
            if (tcpAM.Connected)
            {
                try
                {
                    amStream = tcpAM.GetStream();
                    bgwAM.RunWorkerAsync(amStream);
                }
                catch (Exception r)
                {
                    GlobalClass.DebugData("bgwLoginAM_RunWorkerCompleted Error - " + r.Message);
                }
            }
            else
            {
                tmrAMReconnect.Enabled = true;
            }
        }

        /// <summary>
        /// Reads the AM stream until the server closes it (a read of 0 bytes) or a read throws,
        /// passing each chunk of up to 4096 bytes to ProgressChanged as UTF-8 text. Leaving the
        /// loop completes the worker, which closes the connection and schedules a reconnect.
        /// </summary>
        private void bgwAM_DoWork(object sender, DoWorkEventArgs e)
        {
            Byte[] bytes = new Byte[4096];
            Int32 myBytes;
            string strData = "";
            NetworkStream networkStream = e.Argument as NetworkStream;
            while (true)
            {
                myBytes = 0;
                try
                {
                    myBytes = networkStream.Read(bytes, 0, 4096);
                }
                catch
                {
                    break;
                }
                if (myBytes == 0)
                {
                    break;
                }
                // Each chunk is decoded on its own; message boundaries are found later in
                // amBuffer, not here.
                strData = new System.Text.UTF8Encoding().GetString(bytes, 0, myBytes);
                bgwAM.ReportProgress(0, strData);
            }
        }

        private void bgwAM_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            // Text after the last terminator stays in amBuffer until the chunk holding its
            // terminator arrives.
            amBuffer.Append(Convert.ToString(e.UserState));
            ParseAMData();
        }

        /// <summary>
        /// Cleans up after the reader stops and enables the reconnect timer even when closing
        /// throws.
        /// </summary>
        private void bgwAM_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            try
            {
                amStream.Close();
                tcpAM.Close();
            }
            catch (Exception r)
            {
                GlobalClass.DebugData("bgwAM_RunWorkerCompleted Error - " + r.Message);
            }
            tmrAMReconnect.Enabled = true;
        }

        private void TimerAMReconnect(object source, System.Timers.ElapsedEventArgs e)
        {
            // Disables itself first, so it acts once per enable, then retries the connection.
            tmrAMReconnect.Enabled = false;
            ConnectToAM();
        }

        /// <summary>
        /// Splits amBuffer on GlobalClass.termAM and passes each non-empty message to HandleAMData
        /// in order. Example: with the buffer "A" + term + "B" + term + "C", messages "A" and "B"
        /// are handled and "C" stays buffered. Two terminators in a row give an empty message,
        /// which is dropped.
        /// </summary>
        private void ParseAMData()
        {
            try
            {
                int newMsg = 0;
                string newData = "";
                newMsg = amBuffer.ToString().IndexOf(GlobalClass.termAM);
                while (newMsg > -1)
                {
                    if (newMsg == 0)
                    {
                        newData = "";
                    }
                    else
                    {
                        newData = amBuffer.ToString().Substring(0, newMsg);
                    }
                    // When the terminator ends the buffer, everything is cleared; otherwise the
                    // message and its terminator are removed from the front.
                    if (amBuffer.Length == newMsg + GlobalClass.termAM.Length)
                    {
                        amBuffer.Remove(0, amBuffer.Length);
                    }
                    else
                    {
                        amBuffer.Remove(0, newMsg + GlobalClass.termAM.Length);
                    }
                    if (newData != "")
                    {
                        HandleAMData(newData);
                    }
                    if (amBuffer.Length > 0)
                    {
                        newMsg = amBuffer.ToString().IndexOf(GlobalClass.termAM);
                    }
                    else
                    {
                        newMsg = -1;
                    }
                }
            }
            catch (Exception e)
            {
                GlobalClass.DebugData("ParseAMData Error - " + e.Message);
            }
        }

        /// <summary>
        /// Handles one message that starts with "+OK"; others are ignored. After the first four
        /// characters are dropped, the next four, upper-cased, pick the action and the text from
        /// index 5 on is the argument. Example: "+OK INID 42" leaves "INID 42", so msg is "INID",
        /// str is "42", and instId becomes 42. Messages under three characters, or a non-numeric
        /// argument where a number is needed, throw and are only logged.
        /// </summary>
        private void HandleAMData(string strData)
        {
            try
            {
                if (strData.Substring(0, 3) == "+OK")
                {
                    string msg = "";
                    string str = "";

                    strData = strData.Substring(4);

                    if (strData.Length >= 4)
                    {
                        msg = strData.Substring(0, 4);
                        msg = msg.ToUpper();
                    }
                    if (strData.Length > 5)
                    {
                        str = strData.Substring(5);
                    }


                    switch (msg)
                    {
                        // AETE, the code TimerAMTest sends, needs no action here.
                        case "AETE":
                            break;
                        case "CONN":
                            // Answers CONN by sending H5ID with the Settings installationID, which
                            // is "" if the read fails.
                            SendStreamAM("H5ID " + GetInstallationId());
                            break;
                        case "INID":
                            instId = Convert.ToInt64(str);
                            break;
                        case "DOOR":
                            // DOOR and MOBI act only for the resident of the latest call,
                            // lastResId. DOOR also needs a known TT33 station and
                            // GlobalClass.strCallEntry at 0.
                            if (lastResId == Convert.ToInt64(str))
                            {
                                if (lastStrTT33Station >= 0 && GlobalClass.strCallEntry == 0)
                                {
                                    STRTT33DoorRelease(lastStrTT33Station, lastResId);
                                }
                            }
                            break;
                        case "MOBI":
                            if (lastResId == Convert.ToInt64(str))
                            {
                                // cancel call on mobile app door release
                                STRCancelCall();
                            }
                            break;
                    }
                }
            }
            catch (Exception e)
            {
                GlobalClass.DebugData("HandleAMData Error - " + e.Message);
            }
        }

        private void CloseStreamAM()
        {
            try
            {
                amStream.Close();
            }
            catch (Exception e)
            {
                GlobalClass.DebugData("CloseStreamAM Error - " + e.Message);
            }
        }

        /// <summary>
        /// Sends one message followed by GlobalClass.termAM as UTF-8 and returns whether the write
        /// succeeded. On failure the stream is closed, which ends bgwAM's read loop and so leads to
        /// the reconnect path.
        /// </summary>
        public bool SendStreamAM(string sendData)
        {
            try
            {
                sendData += GlobalClass.termAM;
                Byte[] data = (new System.Text.UTF8Encoding()).GetBytes(sendData);
                amStream.Write(data, 0, data.Length);
                amStream.Flush();
                return true;
            }
            catch (Exception e)
            {
                GlobalClass.DebugData("SendStreamAM Error - " + e.Message);
                CloseStreamAM();
                return false;
            }
        }

        /// <summary>
        /// Reads the first installationID in Settings; any error, including a NULL value, returns
        /// "" without logging.
        /// </summary>
        private string GetInstallationId()
        {
            string installationId = "";
            SqlConnection cn = new DatabaseConnection().cn;
            try {
                SqlCommand cmd = new SqlCommand("Select installationID From Settings", cn);
                SqlDataReader dr = cmd.ExecuteReader();
                if (dr.Read()) {
                    installationId = dr.GetString(0);
                }
                dr.Close();
                dr.Dispose();
                cmd.Dispose();
            }
            catch
            {

            }
            finally
            {
                cn.Dispose();
            }
            return installationId;
        }

        /// <summary>
        /// Sends the keep-alive on each tick while tcpAM reports connected; a failed write goes
        /// through SendStreamAM's close-and-reconnect path.
        /// </summary>
        private void TimerAMTest(object source, System.Timers.ElapsedEventArgs e)
        {
            if (tcpAM.Connected)
            {
                SendStreamAM("AETE");
            }
        }

        /// <summary>
        /// Takes one frame per stream start: the stream is stopped on every frame, and the frame is
        /// saved only when logNextImage is set. A saved frame is written as a JPEG under photos,
        /// its path is attached to log m_mjpeg_log.id, and logNextImage is cleared. On any failure
        /// the flag stays set and nothing is logged.
        /// </summary>
        private void mjpeg_log_FrameReady(object sender, FrameReadyEventArgs e)
        {
            m_mjpeg_log.StopStream();
            if (!m_mjpeg_log.logNextImage)
                return;

            try {
                // Files land in the photos folder that CheckPhotosFolder creates and
                // ClearOutOldJPEGs empties.
                string f = GlobalClass.appDataPath + "photos\\hub_" + DateTime.Now.ToString("MMddyy") + "_" + DateTime.Now.Millisecond.ToString() + ".jpg";
                GlobalClass.DebugData("f = " + f);
                // Through a stream: File maps the path's backslashes (MONO_IOMAP), libgdiplus would not.
                using (FileStream fs = File.Create(f)) e.Bitmap.Save(fs, ImageFormat.Jpeg);
                DBLogUpdate(m_mjpeg_log.id, f);
                m_mjpeg_log.logNextImage = false;
            } catch {

            }
        }

        /// <summary>
        /// Overload that opens its own connection for one update and disposes it afterwards.
        /// </summary>
        private void SaveImage(String image, long id, String field)
        {
            SqlConnection cn = new DatabaseConnection().cn;
            try {
                SaveImage(image, id, field, cn);
            }
            catch (Exception e)
            {
                GlobalClass.DebugData("SaveImage Error - " + e.Message);
            }
            finally
            {
                cn.Dispose();
            }
        }

        /// <summary>
        /// Copies the image file's bytes into column field of the Logs row id, using a parameter
        /// named after the column. The file is deleted only after the update succeeds; on any error
        /// it stays on disk and the error is logged.
        /// </summary>
        private void SaveImage(String image, long id, String field, SqlConnection cn) {
            try {
                byte[] imgdata = ReadFile(image);
                SqlCommand cmd = new SqlCommand("Update Logs Set " + field + " = @" + field + " Where id = " + id, cn);
                cmd.Parameters.Add(new SqlParameter("@" + field, imgdata));
                cmd.ExecuteNonQuery();
                cmd.Dispose();
                KillFile(image);
            } catch (Exception e) {
                GlobalClass.DebugData("SaveImage Error - " + e.Message);
            }
        }

        private byte[] ReadFile(string sPath)
        {
            //Initialize byte array with a null value initially.
            byte[] data = null;
            //Use FileInfo object to get file size.
            System.IO.FileInfo fInfo = new System.IO.FileInfo(sPath);
            long numBytes = fInfo.Length;
            //Open FileStream to read file
            System.IO.FileStream fStream = new System.IO.FileStream(sPath, System.IO.FileMode.Open, System.IO.FileAccess.Read);
            //Use BinaryReader to read file stream into byte array.
            System.IO.BinaryReader br = new System.IO.BinaryReader(fStream);
            //When you use BinaryReader, you need to supply number of bytes to read from file.
            //In this case we want to read entire file. So supplying total number of bytes.
            data = br.ReadBytes((int)numBytes);
            br.Dispose();
            fStream.Dispose();
            return data;
        }

        /// <summary>
        /// Saves a still image from the camera URL into the photos folder and returns its path, or
        /// "" when the download fails, so callers can test for an empty result.
        /// </summary>
        private string DownloadIPCamStillImage(string ipCamURL)
        {
            string f = "";
            WebClient webClient = new WebClient();
            try {
                string filepath = GlobalClass.appDataPath + "photos\\Hub_" + DateTime.Now.ToString("MMddyy") + "_" + DateTime.Now.Millisecond.ToString() + ".jpg";
                webClient.DownloadFile(ipCamURL, filepath);
                f = filepath;
            } catch (Exception e) {
                GlobalClass.DebugData("DownloadIPCamStillImage Error - " + e.Message);
            } finally {
                webClient.Dispose();
            }
            return f;
        }

        /// <summary>
        /// Returns Entries.ipCamURL for an entry and reports through ipCamURL_Mjpeg whether it is a
        /// stream. entryId 0 returns "" at once. A URL containing ".jpg" after its first character
        /// counts as a still image; anything else, including an empty URL, stays marked as a
        /// stream.
        /// </summary>
        private string GetIPCamURL(int entryId, out bool ipCamURL_Mjpeg)
        {
            ipCamURL_Mjpeg = true;
            if (entryId == 0) {
                return "";
            }

            string ipCamURL = "";
            SqlConnection cn = new DatabaseConnection().cn;
            try {
                SqlCommand cmd = new SqlCommand("Select ipCamURL From Entries Where entryId = " + entryId, cn);
                SqlDataReader dr = cmd.ExecuteReader();
                if (dr.Read()) {
                    ipCamURL = dr.GetString(0);
                }
                dr.Close();
                dr.Dispose();
                cmd.Dispose();
            } catch (Exception e) {
                GlobalClass.DebugData("GetIPCamURL Error - " + e.Message);
            } finally {
                cn.Dispose();
            }

            if (ipCamURL.ToLower().IndexOf(".jpg") > 0) 
                ipCamURL_Mjpeg = false;

            return ipCamURL;
        }

        /// <summary>
        /// Creates the photos folder under GlobalClass.appDataPath if missing; the image-saving
        /// methods here write there without checking.
        /// </summary>
        private void CheckPhotosFolder()
        {
            try
            {
                if (!Directory.Exists(GlobalClass.appDataPath + "photos"))
                {
                    Directory.CreateDirectory(GlobalClass.appDataPath + "photos");
                }
            }
            catch (Exception e)
            {
                GlobalClass.DebugData("CheckPhotosFolder Error - " + e.Message);
            }
        }

        /// <summary>
        /// Deletes every .jpg in the photos folder through KillFile.
        /// </summary>
        private void ClearOutOldJPEGs()
        {
            try
            {
                String Patharea = GlobalClass.appDataPath + "photos\\";
                DirectoryInfo directory = new DirectoryInfo(Patharea);
                foreach (FileInfo posTemp in directory.GetFiles("*.jpg"))
                    KillFile(Patharea + posTemp.Name);
            }
            catch (Exception e)
            {
                GlobalClass.DebugData("ClearOutOldJPEGs Error - " + e.Message);
            }
        }

        /// <summary>
        /// Finds the cIndex of an entry that uses STR and matches both addresses. Null addresses
        /// are matched as empty strings, and 0 means no match or an error.
        /// </summary>
        private long STREntryWithAddress(string strAddr1, string strAddr2)
        {
            // returns cIndex
            long returnValue = 0;
            SqlConnection cn = new DatabaseConnection().cn;
            try {
                SqlCommand cmd = new SqlCommand("Select cIndex From Entries Where usingSTR = 'True' And strAddr1 = @strAddr1 And strAddr2 = @strAddr2", cn);
                cmd.Parameters.AddWithValue("@strAddr1", strAddr1 ?? "");
                cmd.Parameters.AddWithValue("@strAddr2", strAddr2 ?? "");
                SqlDataReader dr = cmd.ExecuteReader();
                if (dr.Read()) {
                    returnValue = dr.GetInt64(0);
                }
                dr.Close();
                dr.Dispose();
                cmd.Dispose();
            } catch (Exception e) {
                GlobalClass.DebugData("STREntryWithAddress - Error:" + e.Message);
            } finally {
                cn.Dispose();
            }
            return returnValue;
        }

        /// <summary>
        /// Drains all waiting bytes from spInovonics into inovonicsBuffer, then splits out as many
        /// complete packets as are buffered.
        /// </summary>
        private void spInovonics_DataReceived(object sender, SerialDataReceivedEventArgs e)
        {
            try
            {
                while (spInovonics.BytesToRead > 0)
                {
                    inovonicsBuffer.Add((byte)spInovonics.ReadByte());
                }
                InovonicsProcessDataReceived();
            }
            catch (Exception ex)
            {
                GlobalClass.DebugData("spInovonics_DataReceived() - Error:" + ex.Message);
            }
        }

        private void spInovonics_ErrorReceived(object sender, SerialErrorReceivedEventArgs e)
        {
            GlobalClass.DebugData("spInovonics_ErrorReceived()");
        }

        /// <summary>
        /// Cuts length-prefixed packets off the front of inovonicsBuffer: the byte at index 1 gives
        /// n, and the packet spans n + 1 bytes counted from index 0. Example: a buffer starting x,
        /// 6 needs 7 bytes; with only 5 buffered it waits for more data. Each full packet goes to
        /// InovonicsProcessInput, and the loop repeats while at least two bytes remain.
        /// </summary>
        private void InovonicsProcessDataReceived()
        {
            byte[] bArray;
            int i;
            int NumOfBytesInPacket;
            try {
                while (inovonicsBuffer.Count > 1) {
                    NumOfBytesInPacket = inovonicsBuffer[1];
                    if (inovonicsBuffer.Count < NumOfBytesInPacket + 1) {
                        break;
                    }

                    // A length byte of 0 still makes a 1-byte packet, so each pass removes at
                    // least one byte and the loop cannot stall.
                    bArray = new byte[NumOfBytesInPacket + 1];
                    for (i = 0; i < NumOfBytesInPacket + 1; i++) {
                        bArray[i] = inovonicsBuffer[i];
                    }
                    inovonicsBuffer.RemoveRange(0, NumOfBytesInPacket + 1);
                    InovonicsProcessInput(bArray);
                }
            } catch (Exception e) {
                GlobalClass.DebugData("InovonicsProcessDataReceived - Error:" + e.Message);
            }
        }
    }
}
