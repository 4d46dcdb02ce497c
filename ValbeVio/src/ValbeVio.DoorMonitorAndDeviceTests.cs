/*
 * Runs the delayed and periodic work for addressed devices: deferred input calls, relay resets,
 * queued notification emails, door-monitor arming, code entry and alarms, LED refresh, and a
 * round-robin test of each device. Most features share one pattern: a timer subclass carries the
 * device address, is added to a shared list, and on Elapsed is disabled, acts, is removed from the
 * list and is disposed, while matching Check or Disable methods find the same entry by address and
 * cancel it. Door-monitor state lives in the STRDevices columns doorMonOn, dmDateTime and
 * dmShuntEnd, which SetDoorMonitorOn writes and IsDoorMonitorOn reads back. Device testing walks
 * strDevices with cSTRDeviceIndex, arms tmrSTRDevice as a reply timeout, and STRTestReply or
 * STRDeviceTimer then decides whether to move on.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.IO.Ports;
using System.Net.Sockets;
using System.ServiceProcess;
using System.Threading;
using System.Timers;
using Newtonsoft.Json;

namespace ValbeVio {
    public partial class ValbeVio : ServiceBase {
        /// <summary>
        /// Raises the input call that was held back, with the address, call type and device type
        /// stored on the timer, then drops the timer from inputCallTimers.
        /// </summary>
        private void InputCallTimer_Tick(object source, ElapsedEventArgs e) {
            try {
                var t = (STRInputCallTimer)source;
                // Stopping first keeps an auto-resetting timer from firing a second time while the
                // call is being made.
                t.Enabled = false;
                STRInputCall(t.addr1, t.addr2, t.callType, true, "", true, false, t.deviceType);
                // If STRInputCall throws, removal and disposal are skipped and the stopped timer
                // stays in the list, where CheckForInputCallTimer can still find and clear it.
                inputCallTimers.Remove(t);
                t.Dispose();
            } catch (Exception ex) {
                GlobalClass.DebugData("InputCallTimer_Tick Error - " + ex.Message);
            }
        }
        /// <summary>
        /// Calls STRSetECI333Relay with 0 for the stored address once the hold time ends, then
        /// drops the timer from eci333RelayTimers.
        /// </summary>
        private void ECI333RelayTimer_Tick(object source, ElapsedEventArgs e) {
            try {
                var t = (STRECI333RelayTimer)source;
                t.Enabled = false;
                STRSetECI333Relay(t.addr1, t.addr2, 0);
                eci333RelayTimers.Remove(t);
                t.Dispose();
            } catch (Exception ex) {
                GlobalClass.DebugData("ECI333RelayTimer_Tick Error - " + ex.Message);
            }
        }
        /// <summary>
        /// Cancels a pending delayed input call that matches address and call type, and returns
        /// true if one was waiting. List.Find returns only the first match, so one call cancels at
        /// most one timer.
        /// </summary>
        private bool CheckForInputCallTimer(long addr1, long addr2, long callType) {
            var bFound = false;
            try {
                var t = inputCallTimers.Find(c => (c.addr1 == addr1 && c.addr2 == addr2 && c.callType == callType));
                if (t != null) {
                    t.Enabled = false;
                    inputCallTimers.Remove(t);
                    t.Dispose();
                    bFound = true;
                }
            } catch (Exception ex) {
                GlobalClass.DebugData("CheckForInputCallTimer Error - " + ex.Message);
            }
            return bFound;
        }
        /// <summary>
        /// Matches on the two address parts alone; callType does not take part in the lookup, so
        /// any relay timer at that address is cancelled.
        /// </summary>
        private bool STRCheckForECI333Timer(long addr1, long addr2, long callType) {
            var bFound = false;
            try {
                var t = eci333RelayTimers.Find(c => (c.addr1 == addr1 && c.addr2 == addr2));
                if (t != null) {
                    t.Enabled = false;
                    eci333RelayTimers.Remove(t);
                    t.Dispose();
                    bFound = true;
                }
            } catch (Exception ex) {
                GlobalClass.DebugData("STRCheckForECI333Timer Error - " + ex.Message);
            }
            return bFound;
        }
        /// <summary>
        /// Mails a description and body for an input, either now or after emailWaitSec seconds. An
        /// explicit address gets its own mail, and every address from the database is mailed as
        /// well: the resident's NotificationF rows when family is set, otherwise Notification rows
        /// linked to the input through STRInputEmails.
        /// </summary>
        private void STRSendEmail(long inputNum, string email, long resId, string descr, bool family,
            int emailWaitSec, string msg) {
            // An empty description falls back to a fixed default, which is used both as the
            // subject and as the first line of the body.
            if (descr == "") descr = "PelviRio";
            // Without a message, the body is built from the resident's name, location and phone.
            // Each non-empty part ends in a newline, and a blank line follows the block when any
            // part is present. Example: name "A", location "", phone "5" gives "A\n5\n\n" ahead of
            // the closing line.
            if (msg == "") {
                GetResidentInfo(resId, out var name, out var location, out var phone);
                if (name != "") name += "\n";
                if (location != "") location += "\n";
                if (phone != "") phone += "\n";
                // The extra newline is attached to phone because phone is the last part joined,
                // even when phone itself was empty.
                if (name + location + phone != "") phone += "\n";
                msg = descr + "\n\n" + name + location + phone + "This message was automatically sent from PelviRio.";
            }
            // With a wait time the mail is queued instead of sent. The timer later calls back in
            // with a wait of zero and the same family flag.
            if (emailWaitSec > 0) {
                // The body built above is stored on the timer, so the delayed send reuses it
                // instead of reading the resident again.
                var emailTimer = new STREmailTimer(inputNum, email, resId, descr, msg) { family = family };
                strEmailTimers.Add(emailTimer);
                emailTimer.Elapsed += EmailTimer_Tick;
                // The interval is in milliseconds, so a 30 second wait becomes 30000.
                emailTimer.Interval = emailWaitSec * 1000;
                emailTimer.Enabled = true;
                return;
            }
            // The explicit address is mailed in addition to the database list, so an address that
            // appears in both receives two copies.
            if (email != "") SendEmail(email, "", descr, msg, 0, "", "", "");
            var cn = new DatabaseConnection().cn;
            try {
                string sql;
                if (family) sql = "Select email From NotificationF Where resId = @resId";
                else sql = "Select A.email From Notification As A Left Join STRInputEmails As B On A.resId = B.resId Where B.inputNum = @inputNum";
                var cmd = new SqlCommand(sql, cn);
                if (family) cmd.Parameters.AddWithValue("@resId", resId);
                else cmd.Parameters.AddWithValue("@inputNum", inputNum);
                var reader = cmd.ExecuteReader();
                while (reader.Read()) {
                    var em = "";
                    if (reader["email"] != DBNull.Value) em = Convert.ToString(reader["email"]);
                    if (em != "") SendEmail(em, "", descr, msg, 0, "", "", "");
                }
                reader.Close();
                reader.Dispose();
                cmd.Dispose();
            } catch (Exception ex) {
                GlobalClass.DebugData("STRSendEmail Error - " + ex.Message);
            } finally {
                // The connection is disposed in finally, so it is released even when the query or
                // a send throws; the reader and command are disposed only on the normal path.
                cn.Dispose();
            }
        }
        /// <summary>
        /// Calls STRSendEmail again with a wait of zero so the mail goes out at once instead of
        /// being queued again. The stored message is never empty because STRSendEmail builds a body
        /// before queueing, so the body is not rebuilt.
        /// </summary>
        private void EmailTimer_Tick(object source, ElapsedEventArgs e) {
            try {
                var t = (STREmailTimer)source;
                t.Enabled = false;
                STRSendEmail(t.inputNum, t.email, t.resId, t.descr, t.family, 0, t.msg);
                strEmailTimers.Remove(t);
                t.Dispose();
            } catch (Exception ex) {
                GlobalClass.DebugData("EmailTimer_Tick Error - " + ex.Message);
            }
        }
        /// <summary>
        /// Resolves the address to a resident and looks for an email queued for that resident and
        /// input. The timer is always stopped. With dontDisposeTimer set, it stays in
        /// strEmailTimers but will not send unless something enables it again.
        /// </summary>
        private bool STRCheckForEmailTimer(long addr1, long addr2, long inputNum, bool dontDisposeTimer) {
            var bFound = false;
            var resId = STRGetResidentID(addr1, addr2);
            try {
                var t = strEmailTimers.Find(c => (c.resId == resId && c.inputNum == inputNum));
                if (t != null) {
                    t.Enabled = false;
                    if (!dontDisposeTimer) {
                        strEmailTimers.Remove(t);
                        t.Dispose();
                    }
                    bFound = true;
                }
            } catch (Exception ex) {
                GlobalClass.DebugData("STRCheckForEmailTimer Error - " + ex.Message);
            }
            return bFound;
        }
        /// <summary>
        /// Loads the address and input number of a call by id and passes them to
        /// STRCheckForEmailTimer. An unknown id or a failed query returns false.
        /// </summary>
        public bool STRCheckForEmailTimer_CallId(long id, bool dontDisposeTimer) {
            var bFound = false;
            var cn = new DatabaseConnection().cn;
            try {
                var cmd = new SqlCommand("Select strCallAddr1, strCallAddr2, inputNum From STRInputCalls Where id = @id", cn);
                cmd.Parameters.AddWithValue("@id", id);
                var reader = cmd.ExecuteReader();
                if (reader.Read()) {
                    var addr1 = Convert.ToString(reader["strCallAddr1"]);
                    var addr2 = Convert.ToString(reader["strCallAddr2"]);
                    var inputNum = Convert.ToInt64(reader["inputNum"]);
                    // The stored address strings are parsed with dongleMemAdd1 as the fromBase
                    // argument of Convert.ToInt32.
                    bFound = STRCheckForEmailTimer(Convert.ToInt32(addr1, dongleMemAdd1), Convert.ToInt32(addr2, dongleMemAdd1), inputNum, dontDisposeTimer);
                }
                reader.Close();
                reader.Dispose();
                cmd.Dispose();
            } catch (Exception ex) {
                GlobalClass.DebugData("STRCheckForEmailTimer_CallId Error - " + ex.Message);
            } finally {
                cn.Dispose();
            }
            return bFound;
        }
        /// <summary>
        /// Returns the device's doorMonOn flag along with its resident id and that resident's
        /// dmCode. A missing row or a failed query gives false, 0 and "", and a null doorMonOn
        /// counts as off. Because of the inner join, a device without a Names row is treated as
        /// absent.
        /// </summary>
        private bool IsDoorMonitorOn(long addr1, long addr2, out long resId, out string dmCode) {
            var on = false;
            resId = 0L; dmCode = "";
            // Addresses are matched as uppercase hex text, so 26 becomes "1A" and 255 becomes
            // "FF".
            var a1 = addr1.ToString("X");
            var a2 = addr2.ToString("X");
            var cn = new DatabaseConnection().cn;
            try {
                var cmd = new SqlCommand("Select STRDevices.doorMonOn, STRDevices.resId, Names.dmCode From STRDevices INNER JOIN Names ON STRDevices.resId = Names.ID Where STRDevices.strAddr1 = @addr1 And STRDevices.strAddr2 = @addr2", cn);
                cmd.Parameters.AddWithValue("@addr1", a1);
                cmd.Parameters.AddWithValue("@addr2", a2);
                var reader = cmd.ExecuteReader();
                if (reader.Read()) {
                    if (reader["doorMonOn"] != DBNull.Value) on = Convert.ToBoolean(reader["doorMonOn"]);
                    resId = Convert.ToInt64(reader["resId"]);
                    if (reader["dmCode"] != DBNull.Value) dmCode = Convert.ToString(reader["dmCode"]);
                }
                reader.Close();
                reader.Dispose();
                cmd.Dispose();
            } catch (Exception ex) {
                GlobalClass.DebugData("IsDoorMonitorOn Error - " + ex.Message);
            } finally {
                cn.Dispose();
            }
            return on;
        }
        /// <summary>
        /// Reports whether the monitor is armed for alarm purposes. A monitor switched on less than
        /// strDmSec seconds ago still counts as off, and shunted is set while dmShuntEnd is in the
        /// future. Both checks use the database's GetDate(), the same clock SetDoorMonitorOn uses
        /// to stamp dmDateTime.
        /// </summary>
        private bool IsDoorMonitorOn(long addr1, long addr2, int strDmSec, out bool shunted) {
            var on = false; shunted = false;
            var a1 = addr1.ToString("X");
            var a2 = addr2.ToString("X");
            var cn = new DatabaseConnection().cn;
            try {
                var cmd = new SqlCommand("Select doorMonOn, dmDateTime, GetDate(), dmShuntEnd From STRDevices Where strAddr1 = @addr1 And strAddr2 = @addr2", cn);
                cmd.Parameters.AddWithValue("@addr1", a1);
                cmd.Parameters.AddWithValue("@addr2", a2);
                var reader = cmd.ExecuteReader();
                if (reader.Read()) {
                    if (reader["doorMonOn"] != DBNull.Value) {
                        on = Convert.ToBoolean(reader["doorMonOn"]);
                        var dbNow = reader.GetDateTime(2);
                        // Example: strDmSec 45 and dmDateTime 10:00:00 mean the monitor counts as
                        // on only after 10:00:45. At exactly 10:00:45 it is still off because the
                        // test is <=. A strDmSec of zero skips the grace period.
                        if (on && strDmSec > 0) {
                            var dmDateTime = Convert.ToDateTime(reader["dmDateTime"]);
                            var dmDateTime2 = dmDateTime.Add(new TimeSpan(0, 0, 0, strDmSec));
                            if (dbNow <= dmDateTime2) on = false;
                        }
                        // The shunt is checked only while the monitor is on, so shunted is always
                        // false when this returns false.
                        if (on && reader["dmShuntEnd"] != DBNull.Value && Convert.ToDateTime(reader["dmShuntEnd"]) > dbNow) shunted = true;
                    }
                }
                reader.Close();
                reader.Dispose();
                cmd.Dispose();
            } catch (Exception ex) {
                GlobalClass.DebugData("IsDoorMonitorOn Error - " + ex.Message);
            } finally {
                cn.Dispose();
            }
            return on;
        }
        /// <summary>
        /// Rebuilds doorMonLEDs from every device whose deviceType is null or empty, then starts
        /// sending them. A monitor that is on with a code queues LED on. A monitor that is on
        /// without a code is switched off in the database and queues LED off. A monitor that is off
        /// with a code queues LED off. A monitor that is off without a code queues nothing.
        /// </summary>
        private void STRCheckAllDoorMonitors() {
            doorMonLEDs.Clear();
            var cmdText = "Select STRDevices.id, STRDevices.doorMonOn, STRDevices.strAddr1, STRDevices.strAddr2, Names.dmCode " +
                "From STRDevices INNER JOIN Names ON STRDevices.resId = Names.ID Where STRDevices.deviceType Is Null Or STRDevices.deviceType = ''";
            var cn = new DatabaseConnection().cn;
            try {
                var cmd = new SqlCommand(cmdText, cn);
                var reader = cmd.ExecuteReader();
                while (reader.Read()) {
                    var doorMonOn = false; var dmCode = "";
                    var id = Convert.ToInt64(reader["id"]);
                    if (reader["doorMonOn"] != DBNull.Value) doorMonOn = Convert.ToBoolean(reader["doorMonOn"]);
                    if (reader["dmCode"] != DBNull.Value) dmCode = Convert.ToString(reader["dmCode"]);
                    var a1 = Convert.ToString(reader["strAddr1"]); var a2 = Convert.ToString(reader["strAddr2"]);
                    var addr1 = Convert.ToInt32(a1, dongleMemAdd1); var addr2 = Convert.ToInt32(a2, dongleMemAdd1);
                    if (doorMonOn) {
                        if (dmCode != "") {
                            doorMonLEDs.Add(new DoorMonLED(addr1, addr2, true));
                        } else {
                            // A device that is armed but whose resident has no code is disarmed
                            // here, with ledOn and dmShuntEnd cleared in the same update.
                            GlobalClass.SQLExecute("Update STRDevices Set ledOn = 'False', doorMonOn = 'False', dmShuntEnd = Null Where id = " + id);
                            doorMonLEDs.Add(new DoorMonLED(addr1, addr2, false));
                        }
                    } else {
                        if (dmCode != "") {
                            doorMonLEDs.Add(new DoorMonLED(addr1, addr2, false));
                        }
                    }
                }
                reader.Close();
                reader.Dispose();
                cmd.Dispose();
            } catch (Exception ex) {
                GlobalClass.DebugData("STRCheckAllDoorMonitors Error - " + ex.Message);
            } finally {
                cn.Dispose();
            }
            // The first entry is sent at once, and the rest go out one per tmrDoorMonLED tick
            // through ProcessNextCheckDoorMonitor.
            if (doorMonLEDs.Count > 0) ProcessNextCheckDoorMonitor();
        }
        /// <summary>
        /// Returns the resident's dmCode for the device, or "" when no row matches, the value is
        /// null or the query fails.
        /// </summary>
        private string GetDoorMonitorCode(long addr1, long addr2) {
            var cn = new DatabaseConnection().cn;
            var a1 = addr1.ToString("X"); var a2 = addr2.ToString("X");
            var dmCode = "";
            try {
                var cmd = new SqlCommand("Select Names.dmCode From Names INNER JOIN STRDevices ON Names.ID = STRDevices.resId Where STRDevices.strAddr1 = @addr1 And STRDevices.strAddr2 = @addr2", cn);
                cmd.Parameters.AddWithValue("@addr1", a1);
                cmd.Parameters.AddWithValue("@addr2", a2);
                var reader = cmd.ExecuteReader();
                if (reader.Read()) {
                    if (reader["dmCode"] != DBNull.Value) dmCode = reader["dmCode"].ToString();
                }
                reader.Close();
                reader.Dispose();
                cmd.Dispose();
            } catch (Exception ex) {
                GlobalClass.DebugData("GetDoorMonitorCode Error - " + ex.Message);
            } finally {
                cn.Dispose();
            }
            return dmCode;
        }
        /// <summary>
        /// Arms the monitor only when the device has no active call, the monitor is not already on,
        /// and the resident has a code. IsDoorMonitorOn fills dmCode from the row even when it
        /// returns false, which makes the last check possible.
        /// </summary>
        private void CheckToActivateDoorMonitor(long addr1, long addr2) {
            if (STRHasAnActiveCall(addr1, addr2)) return;
            if (IsDoorMonitorOn(addr1, addr2, out var resId, out var dmCode)) return;
            // Arming waits two seconds in STRSetDoorMonTimer, and STRDisableDoorMonTimer can
            // cancel it within that window.
            if (dmCode != "") STRSetDoorMonTimer(addr1, addr2);
        }
        private void STRSetDoorMonTimer(long addr1, long addr2) {
            var otimer = new DoorMonOnTimer(addr1, addr2);
            doorMonOnTimers.Add(otimer);
            otimer.Elapsed += DoorMonOnTimer_Tick;
            otimer.Interval = 2000;
            otimer.Enabled = true;
        }
        /// <summary>
        /// Lights the LED, stores the monitor as on with dmDateTime set to now, and logs against
        /// the resident. The timestamp starts the strDmSec grace period that IsDoorMonitorOn
        /// applies.
        /// </summary>
        private void DoorMonOnTimer_Tick(object source, ElapsedEventArgs e) {
            try {
                var t = (DoorMonOnTimer)source;
                t.Enabled = false;
                STRSetButton1LED(t.addr1, t.addr2, true);
                SetDoorMonitorOn(true, t.addr1, t.addr2);
                var resId = STRGetResidentID(t.addr1, t.addr2);
                DBLog(resId, "Door Monitor Enabled at device", "");
                doorMonOnTimers.Remove(t);
                t.Dispose();
            } catch (Exception ex) {
                GlobalClass.DebugData("DoorMonOnTimer_Tick Error - " + ex.Message);
            }
        }
        /// <summary>
        /// Writes the bool as 'True' or 'False'. Both turning on and turning off restamp dmDateTime
        /// with the server time and clear any shunt.
        /// </summary>
        private void SetDoorMonitorOn(bool on, long addr1, long addr2) {
            var a1 = addr1.ToString("X");
            var a2 = addr2.ToString("X");
            GlobalClass.SQLExecute("Update STRDevices Set doorMonOn = '" + on + "', dmDateTime = GetDate(), dmShuntEnd = Null Where strAddr1 = '" + a1 + "' And strAddr2 = '" + a2 + "'");
        }
        private void STRDisableDoorMonTimer(long addr1, long addr2) {
            try {
                var t = doorMonOnTimers.Find(c => (c.addr1 == addr1 && c.addr2 == addr2));
                if (t != null) {
                    t.Enabled = false;
                    doorMonOnTimers.Remove(t);
                    t.Dispose();
                }
            } catch (Exception ex) {
                GlobalClass.DebugData("STRDisableDoorMonTimer Error - " + ex.Message);
            }
        }
        /// <summary>
        /// Collects button presses per resident and code and compares the newest dmCode.Length
        /// characters with the code. Example: code "123" with presses 4, 1, 2, 3 gives "4", "41",
        /// "412", then "4123", which is trimmed to "123" and matches. A match cancels any pending
        /// alarm, turns the LED off, disarms the device and logs the change.
        /// </summary>
        private void CheckDoorMonitorCode(long resId, string dmCode, string button, long addr1, long addr2) {
            try {
                var t = doorMonCodeChecks.Find(c => (c.resId == resId && c.dmCode == dmCode));
                if (t != null) t.queue += button;
                else {
                    t = new DoorMonCodeCheck(resId, dmCode, button);
                    doorMonCodeChecks.Add(t);
                    t.Elapsed += DoorMonCodeCheck_Tick;
                    // The 60 seconds count from the first press only, because later presses append
                    // to the queue without restarting the timer.
                    t.Interval = 60000; // 60 seconds
                    t.Enabled = true;
                }
                // Keeping a sliding window means a wrong leading press does not block a correct
                // entry typed right after it.
                if ((t.queue.Length > dmCode.Length)) t.queue = t.queue.Substring(t.queue.Length - dmCode.Length);
                if (t.queue == dmCode) {
                    t.Enabled = false;
                    doorMonCodeChecks.Remove(t);
                    t.Dispose();
                    // Turn off
                    var a = doorMonActives.Find(c => (c.addr1 == addr1 && c.addr2 == addr2));
                    if (a != null) {
                        a.Enabled = false;
                        doorMonActives.Remove(a);
                        a.Dispose();
                    }
                    STRSetButton1LED(addr1, addr2, false);
                    SetDoorMonitorOn(false, addr1, addr2);
                    DBLog(resId, "Door Monitor Disabled at device", "");
                }
            } catch (Exception ex) {
                GlobalClass.DebugData("CheckDoorMonitorCode Error - " + ex.Message);
            }
        }
        /// <summary>
        /// When the entry window expires, the partial entry is discarded so stale presses cannot
        /// combine with later ones.
        /// </summary>
        private void DoorMonCodeCheck_Tick(object source, ElapsedEventArgs e) {
            try {
                var t = (DoorMonCodeCheck)source;
                t.Enabled = false;
                doorMonCodeChecks.Remove(t);
                t.Dispose();
            } catch (Exception ex) {
                GlobalClass.DebugData("DoorMonCodeCheck_Tick Error - " + ex.Message);
            }
        }
        /// <summary>
        /// Reads strDmSec from the first Settings row and falls back to 45 when there is no row,
        /// the value is null or the query fails.
        /// </summary>
        private int STRDoorMonSeconds() {
            var seconds = 45;
            var cn = new DatabaseConnection().cn;
            try {
                var cmd = new SqlCommand("Select strDmSec From Settings", cn);
                var reader = cmd.ExecuteReader();
                if (reader.Read()) {
                    if (reader["strDmSec"] != DBNull.Value) seconds = Convert.ToInt32(reader["strDmSec"]);
                }
                reader.Close();
                reader.Dispose();
                cmd.Dispose();
            } catch (Exception ex) {
                GlobalClass.DebugData("STRDoorMonSeconds Error - " + ex.Message);
            } finally {
                cn.Dispose();
            }
            return seconds;
        }
        /// <summary>
        /// Starts the alarm countdown when the device is armed past its grace period and not
        /// shunted. Only one DoorMonActive timer exists per address and call type, so repeated
        /// events while the countdown runs add nothing.
        /// </summary>
        private void DoorMonitorCall(long addr1, long addr2, long callType) {
            try {
                var strDmSec = STRDoorMonSeconds();
                var on = IsDoorMonitorOn(addr1, addr2, strDmSec, out var shunted);
                if (on && !shunted) {
                    var t = doorMonActives.Find(c => (c.addr1 == addr1 && c.addr2 == addr2 && c.callType == callType));
                    if (t == null) {
                        t = new DoorMonActive(addr1, addr2, callType);
                        doorMonActives.Add(t);
                        t.Elapsed += DoorMonActive_Tick;
                        // Example: 45 seconds becomes 45000 ms. Zero or a negative setting becomes
                        // 1 ms, because a System.Timers.Timer interval must be greater than zero.
                        t.Interval = Math.Max(1, strDmSec * 1000);
                        t.Enabled = true;
                    }
                }
            } catch (Exception ex) {
                GlobalClass.DebugData("DoorMonitorCall Error - " + ex.Message);
            }
        }
        /// <summary>
        /// Runs when the countdown ends without the code having been entered. It raises the input
        /// call, turns the LED off and disarms the device in the database.
        /// </summary>
        private void DoorMonActive_Tick(object source, ElapsedEventArgs e) {
            try {
                var t = (DoorMonActive)source;
                t.Enabled = false;
                STRInputCall(t.addr1, t.addr2, t.callType, true, "", false, true, "");
                STRSetButton1LED(t.addr1, t.addr2, false);
                SetDoorMonitorOn(false, t.addr1, t.addr2);
                doorMonActives.Remove(t);
                t.Dispose();
            } catch (Exception ex) {
                GlobalClass.DebugData("DoorMonActive_Tick Error - " + ex.Message);
            }
        }
        /// <summary>
        /// Sends the first queued LED state and removes it. The timer is re-enabled only while
        /// entries remain, so the list drains one entry per interval.
        /// </summary>
        private void ProcessNextCheckDoorMonitor() {
            try {
                if (doorMonLEDs.Count > 0) {
                    STRSetButton1LED(doorMonLEDs[0].addr1, doorMonLEDs[0].addr2, doorMonLEDs[0].ledOn);
                    doorMonLEDs.RemoveAt(0);
                }
                if (doorMonLEDs.Count > 0) tmrDoorMonLED.Enabled = true;
            } catch (Exception ex) {
                GlobalClass.DebugData("ProcessNextCheckDoorMonitor Error - " + ex.Message);
            }
        }
        /// <summary>
        /// The timer is stopped first, so the next tick comes only when ProcessNextCheckDoorMonitor
        /// enables it again.
        /// </summary>
        private void DoorMonLEDTimer(object source, ElapsedEventArgs e) {
            tmrDoorMonLED.Enabled = false;
            ProcessNextCheckDoorMonitor();
        }
        /// <summary>
        /// Reloads the test list from every device that has a Names row. The index is set to -1 so
        /// that the first STRCheckNextDevice call increments it to 0. When noSTRTest is set, the
        /// list stays empty and no cycle starts.
        /// </summary>
        private void STRSetupDeviceChecking() {
            strDevices.Clear();
            cSTRDeviceIndex = -1;
            if (noSTRTest) return;
            var cn = new DatabaseConnection().cn;
            var cmdText = "Select STRDevices.button, STRDevices.strAddr1, STRDevices.strAddr2, STRDevices.resId, STRDevices.deviceType " +
                "From STRDevices INNER JOIN Names ON Names.ID = STRDevices.resId";
            try {
                var cmd = new SqlCommand(cmdText, cn);
                var reader = cmd.ExecuteReader();
                while (reader.Read()) {
                    var strAddr1 = Convert.ToString(reader["strAddr1"]);
                    var strAddr2 = Convert.ToString(reader["strAddr2"]);
                    var addr1 = Convert.ToInt32(strAddr1, dongleMemAdd1);
                    var addr2 = Convert.ToInt32(strAddr2, dongleMemAdd1);
                    var resId = Convert.ToInt64(reader["resId"]);
                    int cButton = 0;
                    if (reader["button"] != DBNull.Value) cButton = Convert.ToInt32(reader["button"]);
                    string deviceType = "";
                    if (reader["deviceType"] != DBNull.Value) deviceType = Convert.ToString(reader["deviceType"]);
                    strDevices.Add(new STRDevice(addr1, addr2, resId, cButton, deviceType));
                }
                reader.Close();
                reader.Dispose();
                cmd.Dispose();
            } catch (Exception ex) {
                GlobalClass.DebugData("STRSetupDeviceChecking Error - " + ex.Message);
            } finally {
                cn.Dispose();
            }
            // The cycle starts only when at least one device was loaded.
            if (strDevices.Count > 0) tmrSTRCheckNextDevice.Enabled = true;
        }
        /// <summary>
        /// Tests the next device in turn. While the translator is disconnected or any call is
        /// active, it only re-arms the check timer to try again later.
        /// </summary>
        private void STRCheckNextDevice() {
            if (noSTRTest) return;
            try {
                if (strDevices.Count > 0) {
                    if (!strTranConnected) tmrSTRCheckNextDevice.Enabled = true;
                    else {
                        if (STRHasAnActiveCall()) tmrSTRCheckNextDevice.Enabled = true;
                        else {
                            cSTRDeviceIndex++;
                            // Example: with 3 devices, index 2 becomes 3, which wraps to 0.
                            if (cSTRDeviceIndex >= strDevices.Count) cSTRDeviceIndex = 0;
                            STRSendTest(strDevices[cSTRDeviceIndex]);
                        }
                    }
                }
            } catch (Exception ex) {
                GlobalClass.DebugData("STRCheckNextDevice Error - " + ex.Message);
            }
        }
        private void STRCheckNextDeviceTimer(object source, ElapsedEventArgs e) {
            tmrSTRCheckNextDevice.Enabled = false;
            STRCheckNextDevice();
        }
        /// <summary>
        /// Enables tmrSTRDevice before sending, so the reply timeout runs even if building or
        /// sending the packet throws. The test counter on the device records how many attempts it
        /// has had.
        /// </summary>
        private void STRSendTest(STRDevice d) {
            tmrSTRDevice.Enabled = true;
            d.test++;
            try {
                var txBuff = new byte[5];
                txBuff[1] = 0x41; // "A"
                // Convert.ToByte throws OverflowException for an address above 255. The exception
                // is logged by the catch below.
                txBuff[2] = Convert.ToByte(d.addr1);
                txBuff[3] = Convert.ToByte(d.addr2);
                STRSendPacket(txBuff);
            } catch (Exception ex) {
                GlobalClass.DebugData("STRSendTest Error - " + ex.Message);
            }
        }
        /// <summary>
        /// Accepts a reply only while a test is outstanding and only from the device currently
        /// being tested. Replies arriving late or from another address are ignored.
        /// </summary>
        private void STRTestReply(byte[] br) {
            if (!tmrSTRDevice.Enabled) return;
            long addr1 = br[2];
            long addr2 = br[3];
            if (strDevices.Count == 0) return;
            if (addr1 != strDevices[cSTRDeviceIndex].addr1 || addr2 != strDevices[cSTRDeviceIndex].addr2) return;
            tmrSTRDevice.Enabled = false;
            // For status 1, 3, 5 or 7, the LED can only be switched off; for any other value, it
            // can only be switched on. In each case a write happens only when STRShouldLedBeOn
            // disagrees with the reported state.
            if (br[4] == 0x01 || br[4] == 0x03 || br[4] == 0x05 || br[4] == 0x07) {
                if (!STRShouldLedBeOn(addr1, addr2)) STRSetButton1LED(addr1, addr2, false);
            } else {
                if (STRShouldLedBeOn(addr1, addr2)) STRSetButton1LED(addr1, addr2, true);
            }
            // A successful reply clears this device's err flag and removes it from the current
            // pass.
            STRUpdateDeviceErr(false);
        }
        /// <summary>
        /// The LED should be on when the door monitor is on. Otherwise it should be on for waiting
        /// packages, but only when the resident has no door-monitor code.
        /// </summary>
        private bool STRShouldLedBeOn(long addr1, long addr2) {
            var on = false;
            if (IsDoorMonitorOn(addr1, addr2, out var resId, out string dmCode)) on = true;
            else {
                if (dmCode == "" && PackagesWaiting(resId) > 0) on = true;
            }
            return on;
        }
        /// <summary>
        /// Counts the resident's packages that have no pickUpDate, and returns 0 when the query
        /// fails.
        /// </summary>
        private int PackagesWaiting(long resId) {
            var count = 0;
            var cn = new DatabaseConnection().cn;
            try {
                var cmd = new SqlCommand("Select Count(nameId) From Packages Where nameId = @resId And pickUpDate Is Null", cn);
                cmd.Parameters.AddWithValue("@resId", resId);
                var reader = cmd.ExecuteReader();
                if (reader.Read()) {
                    count = reader.GetInt32(0);
                }
                reader.Close();
                reader.Dispose();
                cmd.Dispose();
            } catch (Exception ex) {
                GlobalClass.DebugData("PackagesWaiting Error - " + ex.Message);
            } finally {
                cn.Dispose();
            }
            return count;
        }
        /// <summary>
        /// Stores err for the current device and removes it from the pass. Example: [A, B, C] at
        /// index 1 loses B and becomes [A, C] at index 0, so the next increment lands on C. When
        /// the list empties, it is reloaded and a new pass begins. A change in the error total is
        /// sent to all entries.
        /// </summary>
        private void STRUpdateDeviceErr(bool error) {
            try {
                // Passing -1 only counts errors, because values below zero send nothing.
                int errorCount = STRCountDeviceErrors(-1);
                var a1 = strDevices[cSTRDeviceIndex].addr1.ToString("X");
                var a2 = strDevices[cSTRDeviceIndex].addr2.ToString("X");
                GlobalClass.SQLExecute("Update STRDevices Set err = '" + error + "' Where strAddr1 = '" + a1 + "' And strAddr2 = '" + a2 + "'");
                strDevices.RemoveAt(cSTRDeviceIndex);
                cSTRDeviceIndex -= 1;
                if (strDevices.Count > 0) tmrSTRCheckNextDevice.Enabled = true;
                else STRSetupDeviceChecking();
                int errorCount2 = STRCountDeviceErrors(-1);
                if (errorCount != errorCount2) {
                    // The broadcast runs on a thread-pool thread so the test cycle does not wait
                    // for the sends.
                    System.Threading.ThreadPool.QueueUserWorkItem(new WaitCallback(o => {
                        SendToAllEntries("DERR " + errorCount2, 0);
                    }));
                }
            } catch (Exception ex) {
                GlobalClass.DebugData("STRUpdateDeviceErr Error - " + ex.Message);
            }
        }
        /// <summary>
        /// Clears the err flag on every device row, and any failure is logged.
        /// </summary>
        private void ResetSTRDeviceErrors() {
            try {
                GlobalClass.SQLExecute("Update STRDevices Set err = 'false'");
            } catch (Exception ex) {
                GlobalClass.DebugData("ResetSTRDeviceErrors Error - " + ex.Message);
            }
        }
        /// <summary>
        /// Handles a missing reply. The device stays in the list and is tested again when the
        /// round-robin comes back to it. It is marked in error once its test count exceeds
        /// maxSTRErrorCount; with a limit of 3, that happens on the fourth timeout.
        /// </summary>
        private void STRDeviceTimer(object source, ElapsedEventArgs e) {
            try {
                tmrSTRDevice.Enabled = false;
                GlobalClass.DebugData("STR Device no response (" + strDevices[cSTRDeviceIndex].test + ") - Address: " + strDevices[cSTRDeviceIndex].addr1 + " " + strDevices[cSTRDeviceIndex].addr2);
                if ((strDevices[cSTRDeviceIndex].test <= maxSTRErrorCount)) tmrSTRCheckNextDevice.Enabled = true;
                else STRUpdateDeviceErr(true);

            } catch (Exception ex) {
                GlobalClass.DebugData("STRDeviceTimer Error - " + ex.Message);
            }
        }
        /// <summary>
        /// Counts flagged devices that have a resident. The DERR count goes to one entry when
        /// toEntryId is positive, to all entries when it is 0, and to none when it is negative.
        /// </summary>
        public int STRCountDeviceErrors(int toEntryId) {
            var count = 0;
            var cn = new DatabaseConnection().cn;
            var cmdText = "Select Count(err) From STRDevices INNER JOIN Names ON STRDevices.resId = Names.ID Where STRDevices.err = 'True'";
            try {
                var cmd = new SqlCommand(cmdText, cn);
                var reader = cmd.ExecuteReader();
                if (reader.Read()) {
                    count = reader.GetInt32(0);
                    if (toEntryId > 0) SendToEntry(toEntryId, "DERR " + count);
                    else if (toEntryId == 0) SendToAllEntries("DERR " + count, 0);
                }
                reader.Close();
                reader.Dispose();
                cmd.Dispose();
            } catch (Exception ex) {
                GlobalClass.DebugData("STRCountDeviceErrors Error - " + ex.Message);
            } finally {
                cn.Dispose();
            }
            return count;
        }
        /// <summary>
        /// Uses the same routing as STRCountDeviceErrors: a positive id reaches one entry, 0
        /// reaches all, and a negative id sends nothing.
        /// </summary>
        public void STRSendTranslatorStatus(int toEntryId) {
            if (toEntryId > 0) SendToEntry(toEntryId, "TRAN " + strTranConnected);
            else if (toEntryId == 0) SendToAllEntries("TRAN " + strTranConnected, 0);
        }
        /// <summary>
        /// Creates the folder if it is missing and stores its path in the registry; any failure is
        /// silently ignored.
        /// </summary>
        private void CheckAppFolder(string path) {
            try {
                if (!Directory.Exists(path)) Directory.CreateDirectory(path);
                WinRegistry.SetRegistryKey("appFolder", path, null, null);
            } catch { }
        }
        /// <summary>
        /// Starts a 2.5 second timer for a button press at this address. If
        /// STRDisableCircleButtonTimer does not remove it first, the tick hands the address to the
        /// programming editor.
        /// </summary>
        private void STRSetCircleButtonTimer(long addr1, long addr2) {
            try {
                var t = new CircleButtonTimer(addr1, addr2);
                circleButtonTimers.Add(t);
                t.Elapsed += CircleButtonTimer_Tick;
                t.Interval = 2500; // 2.5 seconds
                t.Enabled = true;
            } catch (Exception ex) {
                GlobalClass.DebugData("STRSetCircleButtonTimer Error - " + ex.Message);
            }
        }
        private void CircleButtonTimer_Tick(object source, ElapsedEventArgs e) {
            try {
                var t = (CircleButtonTimer)source;
                t.Enabled = false;
                // In program mode, the first logged-in editor client in program mode receives the
                // address. All programming flags and that client's program timer are cleared, and
                // break keeps any other client from receiving it.
                if (strInProgramMode) {
                    foreach (System.Collections.DictionaryEntry cl in clientsList) {
                        var handler = (HandleClient)cl.Value;
                        if (handler.loggedIn && handler.editorConn && handler.strProgramMode) {
                            strInProgramMode = false;
                            tt33Programming = false;
                            cardAccessProgramming = false;
                            eciProgramming = false;
                            handler.strProgramMode = false;
                            handler.tmrSTRProg.Enabled = false;
                            // The addresses are sent as decimal numbers separated by a comma.
                            handler.SendStream("ADDR " + t.addr1 + "," + t.addr2);
                            break;
                        }
                    }
                }
            } catch (Exception ex) {
                GlobalClass.DebugData("CircleButtonTimer_Tick Error - " + ex.Message);
            }
        }
        /// <summary>
        /// Returns true only when the timer had already fired, which the tick marks by leaving it
        /// disabled. A timer that is still running is cancelled and returns false. In both cases
        /// the entry is removed and disposed.
        /// </summary>
        private bool STRDisableCircleButtonTimer(long addr1, long addr2) {
            var bFound = false;
            try {
                var t = circleButtonTimers.Find(c => (c.addr1 == addr1 && c.addr2 == addr2));
                if (t != null) {
                    if (t.Enabled) t.Enabled = false;
                    else bFound = true;
                    circleButtonTimers.Remove(t);
                    t.Dispose();
                }
            } catch (Exception ex) {
                GlobalClass.DebugData("STRDisableCircleButtonTimer Error - " + ex.Message);
            }
            return bFound;
        }
	}
}
