/*
 * Handles the inputs on STR devices: it reads each input's settings from the database, queues and
 * retries STR calls, records input calls, and sends delayed or immediate pager notices about them.
 * Input numbers recur throughout, with the values 130–133 mapped onto database inputs 2–5, and
 * normally-closed inputs shifted up by 128. Hexadecimal device addresses are matched against
 * STRDevices to find the resident, whose name and location build the page text. Pager timers live
 * in the shared strPagerTimers list: STRSendPage adds them, the tick handler sends and removes
 * them, and the acknowledgement path finds and disables them. Log rows are written on thread-pool
 * threads, with optional camera images, and are then queued in UpdateQueue.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.IO.Ports;
using System.Threading;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace ValbeVio
{
    public partial class ValbeVio : System.ServiceProcess.ServiceBase
    {
        /// <summary>
        /// Builds an STRInput from the STRInputs row for inputNum, leaving default field values
        /// when the row is missing, a column is null or the query throws. callType keeps the number
        /// as passed in, before any remapping. Pager, email and CS sub-settings are read only when
        /// their sendTo flag is true, and each wait-seconds value only when its wait flag is true.
        /// </summary>
        private STRInput STRInputSettings(long inputNum)
        {
            STRInput ret = new STRInput();
            ret.callType = inputNum;

            // Remaps 130–133 to rows 2–5, so 131 reads the settings of input 3 while ret.callType
            // stays 131.
            if (inputNum == 130) // Input1 Pressed EC808
            {
                inputNum = 2;
            }
            else if (inputNum == 131) // Input2 Pressed EC808
            {
                inputNum = 3;
            }
            else if (inputNum == 132) // Input3 Pressed EC808
            {
                inputNum = 4;
            }
            else if (inputNum == 133) // Input4 Pressed EC808
            {
                inputNum = 5;
            }

            DatabaseConnection db = new DatabaseConnection();
            SqlConnection cn = db.cn;
            try
            {
                // Filters on the remapped inputNum, not on the value stored in ret.callType.
                SqlCommand cmd = new SqlCommand("Select disable, delaySeconds, displayAtEntries, contactType, logEvent, descr, sendToPagers, capcode, pagerWait, pagerWaitSec, pagerAck, pagerReset, sendToEmails, email, emailWait, emailWaitSec, emailAck, emailReset, sendToCS, csWait, csWaitSec, csDaysTimes, csDaysTimesWaitSec, notifyFamily, eci333Relay, eci333HighPriority, eci333ActiveLength, eci333ActiveLengthSec From STRInputs Where inputNum = " + inputNum.ToString(), cn);
                SqlDataReader dr = cmd.ExecuteReader();
                // Only the first matching row is used; with no row, every field stays at its
                // default.
                if (dr.Read())
                {
                    if (dr["disable"] != DBNull.Value) { ret.disable = Convert.ToBoolean(dr["disable"]); }
                    if (dr["delaySeconds"] != DBNull.Value) { ret.delaySeconds = Convert.ToInt16(dr["delaySeconds"]); }
                    if (dr["displayAtEntries"] != DBNull.Value) { ret.displayAtEntries = Convert.ToString(dr["displayAtEntries"]); }
                    if (dr["contactType"] != DBNull.Value) { ret.contactType = Convert.ToString(dr["contactType"]); }
                    if (dr["logEvent"] != DBNull.Value) { ret.logEvent = Convert.ToString(dr["logEvent"]); }
                    if (dr["descr"] != DBNull.Value) { ret.descr = Convert.ToString(dr["descr"]); }

                    if (dr["sendToPagers"] != DBNull.Value) { ret.sendToPagers = Convert.ToBoolean(dr["sendToPagers"]); }
                    if (ret.sendToPagers)
                    {
                        if (dr["capcode"] != DBNull.Value) { ret.capcode = Convert.ToString(dr["capcode"]); }
                        if (dr["pagerWait"] != DBNull.Value) { ret.pagerWait = Convert.ToBoolean(dr["pagerWait"]); }
                        if (ret.pagerWait) { if (dr["pagerWaitSec"] != DBNull.Value) { ret.pagerWaitSec = Convert.ToInt32(dr["pagerWaitSec"]); } }
                        if (dr["pagerAck"] != DBNull.Value) { ret.pagerAck = Convert.ToBoolean(dr["pagerAck"]); }
                        if (dr["pagerReset"] != DBNull.Value) { ret.pagerReset = Convert.ToBoolean(dr["pagerReset"]); }
                    }

                    if (dr["sendToEmails"] != DBNull.Value) { ret.sendToEmails = Convert.ToBoolean(dr["sendToEmails"]); }
                    if (ret.sendToEmails)
                    {
                        if (dr["email"] != DBNull.Value) { ret.email = Convert.ToString(dr["email"]); }
                        if (dr["emailWait"] != DBNull.Value) { ret.emailWait = Convert.ToBoolean(dr["emailWait"]); }
                        if (ret.emailWait) { if (dr["emailWaitSec"] != DBNull.Value) { ret.emailWaitSec = Convert.ToInt32(dr["emailWaitSec"]); } }
                        if (dr["emailAck"] != DBNull.Value) { ret.emailAck = Convert.ToBoolean(dr["emailAck"]); }
                        if (dr["emailReset"] != DBNull.Value) { ret.emailReset = Convert.ToBoolean(dr["emailReset"]); }
                    }

                    if (dr["sendToCS"] != DBNull.Value) { ret.sendToCS = Convert.ToBoolean(dr["sendToCS"]); }
                    if (ret.sendToCS)
                    {
                        if (dr["csWait"] != DBNull.Value) { ret.csWait = Convert.ToBoolean(dr["csWait"]); }
                        if (ret.csWait) { if (dr["csWaitSec"] != DBNull.Value) { ret.csWaitSec = Convert.ToInt32(dr["csWaitSec"]); } }
                        if (dr["csDaysTimes"] != DBNull.Value) { ret.csDaysTimes = Convert.ToBoolean(dr["csDaysTimes"]); }
                        // The stored csDaysTimes flag only says whether a schedule applies. It is
                        // replaced just below by whether the current time falls inside today's
                        // window.
                        if (ret.csDaysTimes)
                        {
                            if (dr["csDaysTimesWaitSec"] != DBNull.Value) { ret.csDaysTimesWaitSec = Convert.ToInt32(dr["csDaysTimesWaitSec"]); }
                            // The STRInputsSCDaysTimes table is queried with the remapped number
                            // because str is true.
                            ret.csDaysTimes = CSDaysTimesActive(inputNum, true);
                        }
                    }

                    if (dr["notifyFamily"] != DBNull.Value) { ret.notifyFamily = Convert.ToBoolean(dr["notifyFamily"]); }

                    if (dr["eci333Relay"] != DBNull.Value) { ret.eci333Relay = Convert.ToInt32(dr["eci333Relay"]); }
                    if (dr["eci333HighPriority"] != DBNull.Value) { ret.eci333HighPriority = Convert.ToBoolean(dr["eci333HighPriority"]); }
                    if (dr["eci333ActiveLength"] != DBNull.Value) { ret.eci333ActiveLength = Convert.ToBoolean(dr["eci333ActiveLength"]); }
                    if (dr["eci333ActiveLengthSec"] != DBNull.Value) { ret.eci333ActiveLengthSec = Convert.ToInt32(dr["eci333ActiveLengthSec"]); }
                }
                dr.Close();
                dr.Dispose();
                cmd.Dispose();
            }
            catch (Exception ex)
            {
                // Errors are only logged, so the caller still gets whatever fields were filled
                // before the failure.
                GlobalClass.DebugData("STRInputSettings - Error:" + ex.Message);
            }
            finally
            {
                cn.Dispose();
            }

            return ret;
        }

        /// <summary>
        /// Returns true when the current time of day, in whole minutes, lies inside today's
        /// fromTime–toTime window. It reads the STR schedule table when str is true, and otherwise
        /// the schedule keyed by deviceTypeId. With no row for today it returns false, and on any
        /// error it logs and returns false.
        /// </summary>
        private bool CSDaysTimesActive(long inputNum, bool str)
        {
            bool ret = false;
            string strSQL = "";

            DatabaseConnection db = new DatabaseConnection();
            SqlConnection cn = db.cn;
            try
            {
                // DayOfWeek runs from Sunday = 0 to Saturday = 6; after the increment and wrap,
                // Sunday becomes 1, Monday 2, and Saturday (7) wraps to 0, matching the day
                // numbering in the schedule tables.
                int day = (int)DateTime.Now.DayOfWeek;
                day++;
                if (day > 6) { day = 0; }
                if (str)
                {
                    strSQL = "Select fromTime, toTime From STRInputsSCDaysTimes Where inputNum = " + inputNum.ToString() + " And day = " + day.ToString();
                }
                else
                {
                    strSQL = "Select fromTime, toTime From InovonicsSCDaysTimes Where deviceTypeId = " + inputNum.ToString() + " And day = " + day.ToString();
                }
                SqlCommand cmd = new SqlCommand(strSQL, cn);
                SqlDataReader dr = cmd.ExecuteReader();
                if (dr.Read())
                {
                    DateTime fromTime = Convert.ToDateTime(dr["fromTime"]);
                    DateTime toTime = Convert.ToDateTime(dr["toTime"]);
                    DateTime nowTime = DateTime.Now;

                    // Only hours and minutes are compared, so the dates stored with fromTime and
                    // toTime are ignored. For example, 08:30 to 17:00 gives 510 to 1020, and a
                    // current time of 12:15 (735) falls inside.
                    int fromTimeMin = ((fromTime.Hour) * 60) + fromTime.Minute;
                    int toTimeMin = ((toTime.Hour) * 60) + toTime.Minute;
                    int nowTimeMin = ((nowTime.Hour) * 60) + nowTime.Minute;
                    // Both ends are inclusive. A window whose toTime is earlier than its fromTime
                    // never matches, because no minute can be both at or after fromTime and at or
                    // before toTime.
                    if (nowTimeMin >= fromTimeMin && nowTimeMin <= toTimeMin)
                    {
                        ret = true;
                    }
                }
                dr.Close();
                dr.Dispose();
                cmd.Dispose();
            }
            catch (Exception ex)
            {
                GlobalClass.DebugData("CSDaysTimesActive - Error:" + ex.Message);
            }
            finally
            {
                cn.Dispose();
            }

            return ret;
        }

        /// <summary>
        /// Looks up the resident's per-input disable flag, Names.input&lt;pos&gt;dis, for the
        /// device at addr1/addr2. pos is chosen from inputNum, and the branches are tested in
        /// order, so the first match wins. It returns false when no device row matches.
        /// </summary>
        private bool STRInputNotAllowed(long addr1, long addr2, long inputNum)
        {
            bool ret = false;
            string pos = "";
            if (inputNum == 129) // F9 is off
            {
                pos = "2";
            }
            else if (inputNum == 133) // F10 is off
            {
                pos = "3";
            }
            else if (inputNum == 134) // F11 is off
            {
                pos = "4";
            }
            else if (inputNum == 2 || inputNum == 130)
            {
                pos = "5";
            }
            else if (inputNum == 3 || inputNum == 131)
            {
                pos = "6";
            }
            else if (inputNum == 135)
            {
                pos = "7";
            }
            else if (inputNum == 136)
            {
                pos = "8";
            }
            else if (inputNum == 4 || inputNum == 132)
            {
                pos = "9";
            }
            else if (inputNum == 5 || inputNum == 133)
            {
                pos = "10";
            }

            // The addresses are stored as uppercase hexadecimal text with no padding, so 255
            // becomes "FF".
            string tmpAddr1 = addr1.ToString("X");
            string tmpAddr2 = addr2.ToString("X");

            string strSQL = "Select Names.input" + pos + "dis From Names INNER JOIN STRDevices ON STRDevices.resId = Names.ID Where STRDevices.strAddr1 = '" + tmpAddr1 + "' And STRDevices.strAddr2 = '" + tmpAddr2 + "'";
            DatabaseConnection db = new DatabaseConnection();
            SqlConnection cn = db.cn;
            try
            {
                SqlCommand cmd = new SqlCommand(strSQL, cn);
                SqlDataReader dr = cmd.ExecuteReader();
                if (dr.Read())
                {
                    ret = dr.GetBoolean(0);
                }
                dr.Close();
                dr.Dispose();
                cmd.Dispose();
            }
            catch
            { }
            finally
            {
                cn.Dispose();
            }

            return ret;
        }

        /// <summary>
        /// Compares the given address pair with the global active-call address; both halves must
        /// match.
        /// </summary>
        private bool STRHasAnActiveCall(long addr1, long addr2)
        {
            bool ret = false;
            if (GlobalClass.strActiveCallAddr1 == addr1 && GlobalClass.strActiveCallAddr2 == addr2) { ret = true; }
            return ret;
        }

        /// <summary>
        /// -1 in either global address half means no call is active; both must differ from -1 to
        /// report an active call.
        /// </summary>
        private bool STRHasAnActiveCall()
        {
            bool ret = false;
            if (GlobalClass.strActiveCallAddr1 != -1 && GlobalClass.strActiveCallAddr2 != -1) { ret = true; }
            return ret;
        }

        /// <summary>
        /// Resolves the active call's address to a resident with STRGetResidentID and compares it
        /// with resId. When no call is active, no database lookup is made.
        /// </summary>
        private bool STRHasAnActiveCall(long resId)
        {
            bool ret = false;
            if (STRHasAnActiveCall())
            {
                long actResId = STRGetResidentID(GlobalClass.strActiveCallAddr1, GlobalClass.strActiveCallAddr2);
                if (resId == actResId) { ret = true; }
            }
            return ret;
        }

        /// <summary>
        /// Queues a call for CheckSTRPendingCalls to retry. Any matching row is deleted first and
        /// then one new row is inserted, so each address and call type keeps a single pending
        /// entry.
        /// </summary>
        private void STRAddToPendingCalls(long addr1, long addr2, long callType, bool checkDate, bool skipDM)
        {
            // Inputs configured as normally closed, using the flags set by LoadSettings, are
            // queued under callType + 128. For example, callType 2 with s2NormallyClosed set is
            // stored as 130, which matches the 130–133 range handled in STRInputSettings.
            if ((callType == 3 && s1NormallyClosed) || (callType == 2 && s2NormallyClosed) || (callType == 5 && s1ECINormallyClosed) || (callType == 4 && s2ECINormallyClosed))
            {
                callType = callType + 128; //Normally closed, add 128 to callType
            }

            string strSQL = "Delete From STRPendingCalls Where callAddr1 = " + addr1.ToString() + " And callAddr2 = " + addr2.ToString() + " And callType = " + callType.ToString();
            // With checkDate set, only duplicates from the last five minutes are removed, so older
            // rows for the same call stay queued beside the new one. The timestamp is written with
            // the default DateTime string format of the current culture.
            if (checkDate)
            {
                DateTime fiveMinAgo = DateTime.Now.Subtract(new TimeSpan(0, 5, 0));
                strSQL = strSQL + " And callDateTime >= '" + fiveMinAgo + "'";
            }
            strSQL = strSQL + ";";
            // skipDM is stored as the text "True" or "False". The delete and the insert are sent
            // as one batch.
            strSQL = strSQL + "Insert Into STRPendingCalls (callAddr1, callAddr2, callType, callDateTime, skipDM) Values (" + addr1.ToString() + ", " + addr2.ToString() + ", " + callType.ToString() + ", GetDate(), '" + skipDM.ToString() + "');";
            GlobalClass.SQLExecute(strSQL);
        }

        /// <summary>
        /// Removes every queued row for this address and call type, whatever its time. The caller
        /// must pass the callType as stored, including any +128 shift.
        /// </summary>
        private void STRRemovePendingCall(long addr1, long addr2, long callType)
        {
            string strSQL = "Delete From STRPendingCalls Where callAddr1 = " + addr1.ToString() + " And callAddr2 = " + addr2.ToString() + " And callType = " + callType.ToString() + ";";
            GlobalClass.SQLExecute(strSQL);
        }

        /// <summary>
        /// Retries every row in STRPendingCalls through STRCallRequest. A row is deleted by id only
        /// when that call returns a value above zero; otherwise it stays for the next pass. The
        /// stored callDateTime is passed on as a string.
        /// </summary>
        public void CheckSTRPendingCalls()
        {
            DatabaseConnection db = new DatabaseConnection();
            SqlConnection cn = db.cn;
            try
            {
                SqlCommand cmd = new SqlCommand("Select * From STRPendingCalls", cn);
                SqlDataReader dr = cmd.ExecuteReader();
                while (dr.Read())
                {
                    long id = Convert.ToInt64(dr["id"]);
                    long callAddr1 = Convert.ToInt64(dr["callAddr1"]);
                    long callAddr2 = Convert.ToInt64(dr["callAddr2"]);
                    long callType = Convert.ToInt64(dr["callType"]);
                    DateTime callDateTime = Convert.ToDateTime(dr["callDateTime"]);
                    bool skipDM = Convert.ToBoolean(dr["skipDM"]);

                    //Attempt the STR Call, if completed successfully remove it from the pending table
                    if (STRCallRequest(callAddr1, callAddr2, callType, callDateTime.ToString(), skipDM) > 0) // Call was successfully completed
                    {
                        GlobalClass.SQLExecute("Delete From STRPendingCalls Where id = " + id.ToString());
                    }
                }
                dr.Close();
                dr.Dispose();
                cmd.Dispose();
                return;
            }
            catch (Exception ex)
            {
                // An exception stops the pass, and rows not yet reached wait for the next call.
                GlobalClass.DebugData("CheckSTRPendingCalls - Error:" + ex.Message);
                return;
            }
            finally
            {
                cn.Dispose();
            }
        }

        /// <summary>
        /// Broadcasts a "QWIK" message to the entries through SendToAllEntries, passing entryId
        /// along.
        /// </summary>
        public void STRUpdateQwikIDStatus(int entryId)
        {
            SendToAllEntries("QWIK", entryId);
        }

        /// <summary>
        /// Reloads settings and applies them to the serial ports. It refreshes the four
        /// normally-closed flags used by STRAddToPendingCalls, then reconnects the STR translator
        /// and the receiver port when their configured COM ports are set. The pager port is only
        /// closed, when its number changed or was cleared, and the CS port is always closed. Any
        /// exception stops the remaining steps and is logged.
        /// </summary>
        public void LoadSettings()
        {
            try
            {
                // s1 maps to input 3 and s2 to input 2; the ECI pair maps to inputs 5 and 4, the
                // same pairing that STRAddToPendingCalls tests.
                this.s1NormallyClosed = STRGetInputNormallyClosed(3);
                this.s2NormallyClosed = STRGetInputNormallyClosed(2);
                this.s1ECINormallyClosed = STRGetInputNormallyClosed(5);
                this.s2ECINormallyClosed = STRGetInputNormallyClosed(4);

                this.noSTRTest = NoSTRTesting();
                // The device-check timer is only enabled here, never disabled, so turning testing
                // off needs another path to stop it.
                if (!this.noSTRTest && this.strTranConnected) { tmrSTRCheckNextDevice.Enabled = true; }

                int commPort = STRGetCommPort();
                if (commPort > 0)
                {
                    // Disconnects only when the open port's name differs from "COM" plus the
                    // configured number, for example "COM3" against a new setting of 4.
                    // STRConnectTranslator is then called in either case.
                    if (spSTR.PortName != ("COM" + commPort.ToString())) { STRDisconnectTranslator(); }
                    STRConnectTranslator(true, false);
                }
                else
                {
                    // A port number of zero or less means no translator is configured.
                    STRDisconnectTranslator();
                }
                STRSendTranslatorStatus(0);

                commPort = PagerGetCommPort();
                if (commPort > 0)
                {
                    // A changed pager port is only closed here; nothing in this method reopens it.
                    if (spPager.PortName != ("COM" + commPort.ToString())) { PagerCloseCommPort(); }
                }
                else
                {
                    PagerCloseCommPort();
                }

                //CS
                CSCloseCommPort();


                //Inovonics
                int iCommPort = InovonicsGetCommPort();
                if (iCommPort > 0)
                {
                    if (spInovonics.PortName != ("COM" + iCommPort.ToString())) { InovonicsCloseCommPort(); }
                    InovonicsConnect();
                }
                else
                {
                    InovonicsCloseCommPort();
                }
                InovonicsSendReceiverStatus(0);

            }
            catch (Exception ex)
            {
                GlobalClass.DebugData("LoadSettings - Error:" + ex.Message);
            }
        }

        /// <summary>
        /// Reads the normallyClosed flag for one STRInputs row, returning false when the row is
        /// missing or the query fails.
        /// </summary>
        private bool STRGetInputNormallyClosed(long inputNum)
        {
            bool ret = false;
            DatabaseConnection db = new DatabaseConnection();
            SqlConnection cn = db.cn;
            try
            {
                SqlCommand cmd = new SqlCommand("Select normallyClosed From STRInputs Where inputNum = " + inputNum.ToString(), cn);
                SqlDataReader dr = cmd.ExecuteReader();
                if (dr.Read()) { ret = dr.GetBoolean(0); }
                dr.Close();
                dr.Dispose();
                cmd.Dispose();
            }
            catch (Exception ex)
            {
                GlobalClass.DebugData("STRGetInputNormallyClosed - Error:" + ex.Message);
            }
            finally
            {
                cn.Dispose();
            }
            
            return ret;
        }

        /// <summary>
        /// Returns the contactType text for one input, or an empty string when there is no row or
        /// an error occurs.
        /// </summary>
        private string STRGetInputContactType(long inputNum)
        {
            string ret = "";
            DatabaseConnection db = new DatabaseConnection();
            SqlConnection cn = db.cn;
            try
            {
                SqlCommand cmd = new SqlCommand("Select contactType From STRInputs Where inputNum = " + inputNum.ToString(), cn);
                SqlDataReader dr = cmd.ExecuteReader();
                if (dr.Read()) { ret = dr.GetString(0); }
                dr.Close();
                dr.Dispose();
                cmd.Dispose();
            }
            catch (Exception ex)
            {
                GlobalClass.DebugData("STRGetInputContactType - Error:" + ex.Message);
            }
            finally
            {
                cn.Dispose();
            }

            return ret;
        }

        /// <summary>
        /// Inserts an STRInputCalls row with the addresses as hexadecimal text and returns its new
        /// identity, or 0 on failure. The identity is cast to int in SQL and unboxed as int, so an
        /// id beyond the int range would fail the cast and be returned as 0.
        /// </summary>
        private long STRSaveInputCall(long addr1, long addr2, long callType)
        {
            long retId = 0;
            string aAddr1 = addr1.ToString("X");
            string aAddr2 = addr2.ToString("X");

            string strSQL = "Insert Into STRInputCalls (callTime, strCallAddr1, strCallAddr2, inputNum) Values (GetDate(), '" + aAddr1 + "', '" + aAddr2 + "', '" + callType.ToString() + "'); Select Cast(SCOPE_IDENTITY() As int);";
            DatabaseConnection db = new DatabaseConnection();
            SqlConnection cn = db.cn;
            try
            {
                SqlCommand cmd = new SqlCommand(strSQL, cn);
                retId = (int)cmd.ExecuteScalar();
                cmd.Dispose();
            }
            catch (Exception ex)
            {
                GlobalClass.DebugData("STRSaveInputCall - Error:" + ex.Message);
            }
            finally
            {
                cn.Dispose();
            }

            return retId;

        }

        /// <summary>
        /// Handles a call acknowledged at an entry. It broadcasts "ACKC &lt;id&gt;", stops any
        /// pending pager, email and CS timers for the call, and then, depending on the input's
        /// settings, sends a "*CALL ACK*" page or email. The timer checks run before the lookup,
        /// because their results decide whether the acknowledgement notice is sent.
        /// </summary>
        public void STRInputCallAcknowledged(long id, int entryId)
        {
            SendToAllEntries("ACKC " + id.ToString(), entryId);

            // Passing true disables a matching pager or email timer but leaves it in its list.
            // pAck and eAck are true when such a timer was found, meaning the delayed notice had
            // not yet gone out.
            bool pAck = STRCheckForPagerTimer_CallId(id, true);
            bool eAck = STRCheckForEmailTimer_CallId(id, true);
            STRCheckForCSTimer_CallId(id);

            DatabaseConnection db = new DatabaseConnection();
            SqlConnection cn = db.cn;
            try
            {
                SqlCommand cmd = new SqlCommand("Select strCallAddr1, strCallAddr2, inputNum From STRInputCalls Where id = " + id.ToString(), cn);
                SqlDataReader dr = cmd.ExecuteReader();
                if (dr.Read())
                {
                    string callAddr1 = Convert.ToString(dr["strCallAddr1"]);
                    string callAddr2 = Convert.ToString(dr["strCallAddr2"]);
                    long inputNum = Convert.ToInt64(dr["inputNum"]);

                    // The stored inputNum may be 130–133; STRInputSettings remaps it for the
                    // lookup.
                    STRInput input = STRInputSettings(inputNum);
                    if (input.pagerAck || input.emailAck)
                    {
                        // The stored address strings are parsed back to numbers using
                        // dongleMemAdd1 as the base argument of Convert.ToInt32, before the
                        // resident is resolved.
                        long callResId = STRGetResidentID(Convert.ToInt32(callAddr1, dongleMemAdd1), Convert.ToInt32(callAddr2, dongleMemAdd1));
                        string msg = "*CALL ACK* " + input.descr;
                        // The acknowledgement page goes out only when the input asks for it and no
                        // pending pager timer was found. A wait of 0 sends it at once.
                        if (!pAck && input.pagerAck)
                        {
                            STRSendPage(inputNum, input.capcode, callResId, msg, 0, "");
                        }
                        if (!eAck && input.emailAck)
                        {
                            STRSendEmail(inputNum, input.email, callResId, msg, false, 0, "");
                        }
                    }
                }
                dr.Close();
                dr.Dispose();
                cmd.Dispose();
                return;
            }
            catch (Exception ex)
            {
                GlobalClass.DebugData("STRInputCallAcknowledged Error - " + ex.Message);
                return;
            }
            finally
            {
                cn.Dispose();
            }
        }
      
        /// <summary>
        /// Broadcasts "CLOS &lt;id&gt;" to the entries; nothing is changed in the database here.
        /// </summary>
        public void STRInputCallClosed(long id, int entryId)
        {
            SendToAllEntries("CLOS " + id.ToString(), entryId);
        }

        /// <summary>
        /// The DBLog overloads fill entryId with 0 and image with "" and end in DBLogT queued on
        /// the thread pool. The caller returns at once, and log rows written in quick succession
        /// may be saved in any order.
        /// </summary>
        private void DBLog(long resId, string action, string data)
        {
            DBLog(resId, action, data, 0);
        }

        private void DBLog(long resId, string action, string data, int entryId)
        {
            DBLog(resId, action, data, entryId, "");
        }

        private void DBLog(long resId, string action, string data, int entryId, string image)
        {
            ThreadPool.QueueUserWorkItem(o => DBLogT(resId, action, data, entryId, image));
        }

        /// <summary>
        /// Saves one log row and may attach a camera image. With no image given and a non-MJPEG
        /// camera URL, a still is downloaded before saving. With an MJPEG URL, the row is saved
        /// first, and m_mjpeg_log is primed with its id so the next frame parsed from the stream is
        /// logged against it. All exceptions are swallowed.
        /// </summary>
        private void DBLogT(long resId, string action, string data, int entryId, string image)
        {
            try
            {
                bool isMJPEG;
                // GetIPCamURL sets isMJPEG, which selects between the two image paths below.
                string ipCamURL = GetIPCamURL(entryId, out isMJPEG);

                if (image == "" && ipCamURL != "" && !isMJPEG) { image = DownloadIPCamStillImage(ipCamURL); }

                long lastLogId = DBLogSave(resId, action, data, entryId, image);

                if (image == "" && ipCamURL != "" && isMJPEG)
                {
                    // m_mjpeg_log is one shared instance, so each MJPEG-logged call overwrites the
                    // id and fields of the one before it.
                    m_mjpeg_log.id = lastLogId;
                    m_mjpeg_log.resId = resId;
                    m_mjpeg_log.action = action;
                    m_mjpeg_log.data = data;
                    m_mjpeg_log.entryId = entryId;
                    m_mjpeg_log.logNextImage = true;

                    m_mjpeg_log.ParseStream(new Uri(ipCamURL));
                }
            }
            catch { }

        }

        /// <summary>
        /// Inserts a Logs row and returns its bigint identity, or 0 on error. Null text becomes "",
        /// action is cut to 100 characters and data and the machine name to 250 (a 120-character
        /// action keeps its first 100), and single quotes are doubled inside the literals.
        /// </summary>
        private long DBLogSave(long resId, string action, string data, int entryId, string image)
        {
            long retId = 0;

            DatabaseConnection db = new DatabaseConnection();
            SqlConnection cn = db.cn;
            try
            {
                string computerName = Environment.MachineName;
                if (action == null) { action = ""; }
                if (data == null) { data = ""; }
                if (image == null) { image = ""; }

                if (action.Length > 100) { action = action.Substring(0, 100); }
                if (data.Length > 250) { data = data.Substring(0, 250); }
                if (computerName.Length > 250) { computerName = computerName.Substring(0, 250); }

                string strSQL = "Insert Into Logs (entryId, residentId, aDateTime, action, data, computerName) Values (" + entryId.ToString() + ", " + resId.ToString() + ", GetDate(), '" + action.Replace("'", "''") + "', '" + data.Replace("'", "''") + "', '" + computerName.Replace("'", "''") + "'); Select Cast(SCOPE_IDENTITY() As bigint);";
                SqlCommand cmd = new SqlCommand(strSQL, cn);

                // The SQL cast to bigint makes the scalar a boxed long, which matches this
                // unboxing.
                retId = (long)cmd.ExecuteScalar();

                cmd.Dispose();

                if (image != "" && File.Exists(image))
                {
                    // The image is saved against the new log id on the same connection, before it
                    // is disposed in finally. A path that does not exist is skipped.
                    SaveImage(image, retId, "photo", cn);
                }


                // Each saved log is also queued in UpdateQueue under table "Logs", with resId 0.
                if (retId > 0) { UpdateQueue("Logs", 0, retId); }
            }
            catch (Exception ex)
            {
                GlobalClass.DebugData("DBLogSave Error - " + ex.Message);
            }
            finally
            {
                cn.Dispose();
            }

            return retId;
        }

        /// <summary>
        /// Attaches an image file to an existing log row, using the SaveImage overload without a
        /// connection; an empty or missing path does nothing.
        /// </summary>
        private void DBLogUpdate(long id, string image)
        {
            if (image != "" && File.Exists(image))
            {
                SaveImage(image, id, "photo");
            }
        }

        /// <summary>
        /// Queues a changed record: the table name is quote-escaped, and the ids are written as
        /// numbers.
        /// </summary>
        private void UpdateQueue(string table, Int64 resId, Int64 id)
        {
            GlobalClass.SQLExecute("Insert Into UpdateQueue (tableName, resId, recordId) Values ('" + table.Replace("'", "''") + "', " + resId.ToString() + ", " + id.ToString() + ");");
        }

        /// <summary>
        /// Finds the resident owning the STR device at addr1/addr2, returning 0 when none matches.
        /// Several Names rows can share a device. Each row's button column picks which buttonNType
        /// to test (button 2 reads button2Type), and the first row whose type is "S" wins.
        /// </summary>
        private long STRGetResidentID(long addr1, long addr2)
        {
            long retResId = 0;
            String tmpAddr1 = addr1.ToString("X");
            String tmpAddr2 = addr2.ToString("X");
            String strSQL = "Select STRDevices.resId, STRDevices.button, Names.button1Type, Names.button2Type, Names.button3Type From Names INNER JOIN STRDevices ON STRDevices.resId = Names.ID Where STRDevices.strAddr1 = '" + tmpAddr1 + "' And STRDevices.strAddr2 = '" + tmpAddr2 + "'";
           
            DatabaseConnection db = new DatabaseConnection();
            SqlConnection cn = db.cn;
            try
            {
                SqlCommand cmd = new SqlCommand(strSQL, cn);
                SqlDataReader dr = cmd.ExecuteReader();
                while (dr.Read())
                {
                    Int32 button = 0;
                    if (dr["button"] != DBNull.Value) { button = Convert.ToInt32(dr["button"]); }

                    if (dr["button" + button.ToString() + "Type"].ToString() == "S")
                    {
                        // Column 0 is STRDevices.resId and must be a bigint for GetInt64 to
                        // succeed.
                        retResId = dr.GetInt64(0);
                        break;
                    }
                }
                dr.Close();
                dr.Dispose();
                cmd.Dispose();
            }
            catch (Exception ex)
            {
                GlobalClass.DebugData("STRGetResidentID Error - " + ex.Message);
            }
            finally
            {
                cn.Dispose();
            }

            return retResId;
        }

        /// <summary>
        /// Sends a page for an input, either now or after pagerWaitSec seconds. An empty msg means
        /// a fresh call, so the text is built from descr and the resident's name and location. A
        /// non-empty msg comes from STRPagerTimer_Tick, which passes wait 0 so the page goes out
        /// immediately. It pages the given capcode and then every resident listed for the input in
        /// STRInputPagers.
        /// </summary>
        private void STRSendPage(long inputNum, string capcode, long resId, string descr, int pagerWaitSec, string msg)
        {
            if (msg == "") //If its not blank its coming from a timer tick, it already knows the resident info
            {
                string name, location, phone;
                GetResidentInfo(resId, out name, out location, out phone);

                // Empty parts are dropped with their separators. The result reads "descr - name -
                // location - time", and the time is formatted as M/d/yy h:mm tt.
                if (name != "") { name = name + " - "; }
                if (location != "") { location = location + " - "; }

                msg = descr + " - " + name + location + DateTime.Now.ToString("M/d/yy h:mm tt");
            }


            // A delayed page is held in strPagerTimers so STRCheckForPagerTimer can find it by
            // resident and input before it fires. The interval is in milliseconds, so 30 seconds
            // becomes 30000.
            if (pagerWaitSec > 0)
            {
                STRPagerTimer aTimer = new STRPagerTimer(inputNum, capcode, resId, msg);
                strPagerTimers.Add(aTimer);
                aTimer.Elapsed += new System.Timers.ElapsedEventHandler(STRPagerTimer_Tick);
                aTimer.Interval = pagerWaitSec * 1000;
                aTimer.Enabled = true;
            }
            else
            {
                if (capcode != "")
                {
                    // The capcode from the input settings is paged first; an empty capcode skips
                    // only this step.
                    SendPage(capcode, msg);
                }


                DatabaseConnection db = new DatabaseConnection();
                SqlConnection cn = db.cn;
                try
                {
                    SqlCommand cmd = new SqlCommand("Select resId From STRInputPagers Where inputNum = " + inputNum.ToString(), cn);
                    SqlDataReader dr = cmd.ExecuteReader();
                    while (dr.Read())
                    {
                        // Each listed resident's own capcode from Names is used, and residents
                        // without one are skipped.
                        long aResId = Convert.ToInt64(dr["resId"]);
                        string aCapcode = GetCapcode(aResId);
                        if (aCapcode != "")
                        {
                            SendPage(aCapcode, msg);
                        }
                    }
                    dr.Close();
                    dr.Dispose();
                    cmd.Dispose();
                }
                catch (Exception ex)
                {
                    GlobalClass.DebugData("STRSendPage Error - " + ex.Message);
                    return;
                }
                finally
                {
                    cn.Dispose();
                }
            }


        }

        /// <summary>
        /// Fills name, location and phone from the Names row for resId, leaving all three empty
        /// when there is no row or an error occurs. For the name, company wins over a person;
        /// otherwise it is "last, first", or just the last name when the first name is empty.
        /// </summary>
        private void GetResidentInfo(long resId, out string name, out string location, out string phone)
        {
            name = "";
            location = "";
            phone = "";
            string strSQL = "Select firstName, lastName, company, suite, building, floor, button1Type, button2Type, button3Type, phone1, phone2, phone3 From Names Where id = " + resId.ToString();
            DatabaseConnection db = new DatabaseConnection();
            SqlConnection cn = db.cn;
            try
            {
                SqlCommand cmd = new SqlCommand(strSQL, cn);
                SqlDataReader dr = cmd.ExecuteReader();
                if (dr.Read())
                {
                    string firstName = "";
                    string lastName = "";
                    string company = "";
                    string suite = "";
                    int building = 0;
                    string floor = "";

                    if (dr["firstName"] != DBNull.Value) { firstName = Convert.ToString(dr["firstName"]); }
                    if (dr["lastName"] != DBNull.Value) { lastName = Convert.ToString(dr["lastName"]); }
                    if (dr["company"] != DBNull.Value) { company = Convert.ToString(dr["company"]); }
                    if (dr["suite"] != DBNull.Value) { suite = Convert.ToString(dr["suite"]); }
                    if (dr["building"] != DBNull.Value) { building = Convert.ToInt16(dr["building"]); }
                    if (dr["floor"] != DBNull.Value) { floor = Convert.ToString(dr["floor"]); }

                    if (company != "") { name = company; }
                    else if (firstName != "") { name = lastName + ", " + firstName; }
                    else { name = lastName; }

                    // Suite "101" and floor "2" give "101 FL:2". Floor alone gives "FL: 2", with a
                    // space after the colon.
                    if (suite != "" && floor != "") { location = suite + " FL:" + floor; }
                    else if (suite != "") { location = suite; }
                    else if (floor != "") { location = "FL: " + floor; }

                    // The entry name for the building is appended after a space, and Trim removes
                    // that space when either part is empty.
                    location = location + " ";
                    if (building > 0) { location = location + GetEntryName(building); }
                    location = location.Trim();

                    // The phone is the first non-empty phoneN whose buttonNType is "P", checked
                    // from button 1 to 3.
                    for (int i = 1; i <= 3; i++)
                    {
                        if (dr["button" + i.ToString() + "Type"] != DBNull.Value && Convert.ToString(dr["button" + i.ToString() + "Type"]) == "P")
                        {
                            if (dr["phone" + i.ToString()] != DBNull.Value && Convert.ToString(dr["phone" + i.ToString()]) != "")
                            {
                                phone = Convert.ToString(dr["phone" + i.ToString()]);
                                break;
                            }
                        }
                    }
                }
                dr.Close();
                dr.Dispose();
                cmd.Dispose();
                return;
            }
            catch (Exception ex)
            {
                GlobalClass.DebugData("GetResidentInfo Error - " + ex.Message);
                return;
            }
            finally
            {
                cn.Dispose();
            }

        }

        /// <summary>
        /// Returns the entryName for entryId, or "" when there is no row or the query fails.
        /// </summary>
        private string GetEntryName(int entryId)
        {
            string entryName = "";

            DatabaseConnection db = new DatabaseConnection();
            SqlConnection cn = db.cn;
            try
            {
                SqlCommand cmd = new SqlCommand("Select entryName From Entries Where entryId = " + entryId.ToString(), cn);
                SqlDataReader dr = cmd.ExecuteReader();
                if (dr.Read()) { entryName = dr.GetString(0); }
                dr.Close();
                dr.Dispose();
                cmd.Dispose();
                return entryName;
            }
            catch (Exception ex)
            {
                GlobalClass.DebugData("GetEntryName Error - " + ex.Message);
                return entryName;
            }
            finally
            {
                cn.Dispose();
            }

        }

        /// <summary>
        /// Returns the resident's capcode, or "" when the row is missing, the value is null or the
        /// query fails. STRSendPage skips paging when the result is empty.
        /// </summary>
        private string GetCapcode(long resId)
        {
            string retCapcode = "";

            DatabaseConnection db = new DatabaseConnection();
            SqlConnection cn = db.cn;
            try
            {
                SqlCommand cmd = new SqlCommand("Select capcode From Names Where id = " + resId.ToString(), cn);
                SqlDataReader dr = cmd.ExecuteReader();
                if (dr.Read()) 
                {
                    if (dr["capcode"] != DBNull.Value) { retCapcode = Convert.ToString(dr["capcode"]); }
                }
                dr.Close();
                dr.Dispose();
                cmd.Dispose();
                return retCapcode;
            }
            catch (Exception ex)
            {
                GlobalClass.DebugData("GetCapcode Error - " + ex.Message);
                return retCapcode;
            }
            finally
            {
                cn.Dispose();
            }
        }

        /// <summary>
        /// Fires once per delayed page. System.Timers.Timer repeats by default, so it is disabled
        /// first, then the stored message is sent immediately, and the timer is removed from the
        /// list and disposed.
        /// </summary>
        private void STRPagerTimer_Tick(Object source, System.Timers.ElapsedEventArgs e)
        {
            try
            {
                STRPagerTimer pagerTimer = (STRPagerTimer)source;
                pagerTimer.Enabled = false;
                STRSendPage(pagerTimer.inputNum, pagerTimer.capcode, pagerTimer.resId, "", 0, pagerTimer.msg);
                strPagerTimers.Remove(pagerTimer);
                pagerTimer.Dispose();
            }
            catch (Exception ex)
            {
                GlobalClass.DebugData("STRPagerTimer_Tick Error - " + ex.Message);
            }
        }

        /// <summary>
        /// Looks for a pending pager timer for the resident at addr1/addr2 and inputNum, and
        /// reports whether one was found. A found timer is always disabled so its page is not sent;
        /// it is removed and disposed only when dontDisposeTimer is false. Only the first match is
        /// handled.
        /// </summary>
        private bool STRCheckForPagerTimer(long addr1, long addr2, long inputNum, bool dontDisposeTimer)
        {
            bool ret = false;
            long resId = STRGetResidentID(addr1, addr2);
            try
            {
                // The resident is resolved before the search. When the device has no resident,
                // resId is 0 and only timers created with resId 0 can match.
                STRPagerTimer aTimer = strPagerTimers.Find(delegate(STRPagerTimer t) { return (t.resId == resId && t.inputNum == inputNum); });
                if (aTimer != null)
                {
                    aTimer.Enabled = false;
                    if (!dontDisposeTimer)
                    {
                        strPagerTimers.Remove(aTimer);
                        aTimer.Dispose();
                    }
                    ret = true;
                }
            }
            catch (Exception ex)
            {
                GlobalClass.DebugData("STRCheckForPagerTimer Error - " + ex.Message);
            }
            return ret;
        }

        /// <summary>
        /// Maps a call id from STRInputCalls to its address and input and delegates to
        /// STRCheckForPagerTimer. It returns false when the id has no row or an error occurs.
        /// </summary>
        public bool STRCheckForPagerTimer_CallId(long id, bool dontDisposeTimer)
        {
            bool ret = false;

            DatabaseConnection db = new DatabaseConnection();
            SqlConnection cn = db.cn;
            try
            {
                SqlCommand cmd = new SqlCommand("Select strCallAddr1, strCallAddr2, inputNum From STRInputCalls Where id = " + id.ToString(), cn);
                SqlDataReader dr = cmd.ExecuteReader();
                if (dr.Read())
                {
                    string callAddr1 = Convert.ToString(dr["strCallAddr1"]);
                    string callAddr2 = Convert.ToString(dr["strCallAddr2"]);
                    long inputNum = Convert.ToInt64(dr["inputNum"]);
                    // The hexadecimal address text is parsed with dongleMemAdd1 as the base
                    // argument, as in STRInputCallAcknowledged, so both paths resolve the same
                    // resident.
                    ret = STRCheckForPagerTimer(Convert.ToInt32(callAddr1, dongleMemAdd1), Convert.ToInt32(callAddr2, dongleMemAdd1), inputNum, dontDisposeTimer);
                }
                dr.Close();
                dr.Dispose();
                cmd.Dispose();
                return ret;
            }
            catch (Exception ex)
            {
                GlobalClass.DebugData("STRCheckForPagerTimer_CallId Error - " + ex.Message);
                return ret;
            }
            finally
            {
                cn.Dispose();
            }
        }
    }
}
