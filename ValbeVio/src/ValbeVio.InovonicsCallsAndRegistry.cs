/*
 * Handles what happens when a wireless device call is acknowledged, and also covers STR device
 * lookups and relay packets, periodic device-error counts, replay of queued calls, service hosting
 * and Windows registry access. Acknowledging a call broadcasts "ACKI" and runs the pager, email
 * and CS timer checks. It then looks up the call's device type and sends an acknowledgement page
 * or email only when that type asks for one and the matching timer check returned false. CS timers
 * live in the shared inovonicsCSTimers list. A timer leaves that list, and is disposed, either
 * when it fires or when a matching acknowledgement cancels it. Most database methods open their
 * own connection, dispose it in finally, and log errors through GlobalClass.DebugData instead of
 * throwing.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Configuration.Install;
using System.Data.SqlClient;
using System.Net.Sockets;
using System.ServiceProcess;
using System.Threading;
using System.Timers;
using System.Text;
using Timer = System.Timers.Timer;
using Chilkat;
using ValbeVio.JSON;
using Newtonsoft.Json;

namespace ValbeVio
{
    public partial class ValbeVio
    {
        /// <summary>
        /// Static, so every ValbeVio instance shares one table; its values are cast to HandleClient
        /// when clients are scanned.
        /// </summary>
        public static Hashtable clientsList = new Hashtable();

        /// <summary>
        /// Fires a delayed CS send once: it stops the timer, sends with the device, call type and
        /// resident stored on the timer, then removes the timer from inovonicsCSTimers and disposes
        /// it.
        /// </summary>
        private void InovonicsCSTimer_Tick(Object source, ElapsedEventArgs e)
        {
            try
            {
                InovonicsCSTimer timer = (InovonicsCSTimer)source;
                // Disabling the timer before the send stops it from raising Elapsed again while
                // this handler is still running.
                timer.Enabled = false;

                InovonicsSendCS(timer.deviceId, timer.callType, timer.resId, 0);

                inovonicsCSTimers.Remove(timer);
                timer.Dispose();
            }
            catch (Exception ex)
            {
                GlobalClass.DebugData("InovonicsCSTimer_Tick Error - " + ex.Message);
            }
        }

        /// <summary>
        /// Cancels a pending CS send: it matches on resident, device and call type, then stops,
        /// removes and disposes the timer and returns true. It returns false when nothing matches
        /// or the lookup throws. List.Find returns the first match, so only one timer is cancelled
        /// per call.
        /// </summary>
        private bool InovonicsCheckForCSTimer(long deviceId, string callType)
        {
            bool ret = false;
            // This runs outside the try, so an exception from InovonicsGetResidentID reaches the
            // caller instead of being logged.
            long resId = InovonicsGetResidentID(deviceId);

            try
            {
                InovonicsCSTimer timer = inovonicsCSTimers.Find(delegate(InovonicsCSTimer t) { return (t.resId == resId && t.deviceId == deviceId && t.callType == callType); });
                if (timer != null)
                {
                    timer.Enabled = false;
                    inovonicsCSTimers.Remove(timer);
                    timer.Dispose();

                    ret = true;
                }
            }
            catch (Exception ex)
            {
                GlobalClass.DebugData("InovonicsCheckForCSTimer Error - " + ex.Message);
            }

            return ret;
        }

        /// <summary>
        /// Turns a call id into its device and call type and cancels the matching CS timer; the
        /// bool result of the check is discarded. If no call row has this id, nothing happens.
        /// </summary>
        public void InovonicsCheckForCSTimer_CallId(long id)
        {
            SqlConnection conn = new DatabaseConnection().cn;

            try
            {
                SqlCommand cmd = new SqlCommand("Select deviceId, callType From InovonicsInputCalls Where id = " + id.ToString(), conn);

                SqlDataReader rdr = cmd.ExecuteReader();
                if (rdr.Read())
                {
                    // GetInt64 and GetString require deviceId to be a bigint column and callType a
                    // string column; any other type throws and ends up in the log.
                    long deviceId = rdr.GetInt64(0);
                    string callType = rdr.GetString(1);

                    InovonicsCheckForCSTimer(deviceId, callType);
                }
                rdr.Close();
                rdr.Dispose();
                cmd.Dispose();
            }
            catch (Exception ex)
            {
                GlobalClass.DebugData("InovonicsCheckForCSTimer_CallId Error - " + ex.Message);
            }
            finally
            {
                conn.Dispose();
            }
        }
        
        /// <summary>
        /// The order matters: entries are told about the acknowledgement first, then the timers are
        /// checked, and only then are the acknowledgement page and email decided, using the results
        /// of those checks.
        /// </summary>
        public void InovonicsInputCallAcknowledged(long id, int entryId)
        {
            SendToAllEntries("ACKI " + id.ToString(), entryId);

            // A true result from either check suppresses the matching acknowledgement page or
            // email further down.
            bool p = InovonicsCheckForPagerTimer_CallId(id, true);
            bool em = InovonicsCheckForEmailTimer_CallId(id, true);
            InovonicsCheckForCSTimer_CallId(id);

            SqlConnection conn = new DatabaseConnection().cn;

            try
            {
                SqlCommand cmd = new SqlCommand("Select deviceId, callType From InovonicsInputCalls Where id = " + id.ToString(), conn);

                SqlDataReader rdr = cmd.ExecuteReader();
                if (rdr.Read())
                {
                    long deviceId = rdr.GetInt64(0);
                    string callType = rdr.GetString(1);

                    // Device id gives device type, and device type gives the input settings; those
                    // settings decide whether acknowledgements go out and where.
                    long deviceType = GetInovonicsDeviceType(deviceId);
                                        
                    InovonicsInput i = InovonicsInputSettings(deviceType);

                    if (i.pagerAck || i.emailAck)
                    {
                        long resId = InovonicsGetResidentID(deviceId);

                        // For example, a descr of "Bath pull" produces the text "*CALL ACK* Bath
                        // pull".
                        string d = "*CALL ACK* " + i.descr;

                        // Example: with pagerAck true and p false, a page goes to i.capcode. If a
                        // pager timer was found (p true), no page is sent.
                        if (!p && i.pagerAck) InovonicsSendPage(deviceId, callType, i.capcode, resId, d, 0, "");
                        if (!em && i.emailAck)  InovonicsSendEmail(deviceId, callType, i.email, resId, d, false, 0, "");
                    }
                }
                rdr.Close();
                rdr.Dispose();
                cmd.Dispose();
            }
            catch (Exception ex)
            {
                GlobalClass.DebugData("InovonicsInputCallAcknowledged Error - " + ex.Message);
            }
            finally
            {
                conn.Dispose();
            }
        }

        /// <summary>
        /// Returns the deviceType stored for the address pair. It returns "X" when no row matches,
        /// and "" when the row's deviceType is NULL or the query throws. A null address is matched
        /// as an empty string.
        /// </summary>
        private string GetSTRDeviceType(string hAddr1, string hAddr2)
        {
            string deviceType = "";

            SqlConnection conn = new DatabaseConnection().cn;

            try
            {
                SqlCommand cmd = new SqlCommand("Select deviceType From STRDevices Where strAddr1 = @addr1 And strAddr2 = @addr2", conn);
                cmd.Parameters.AddWithValue("@addr1", hAddr1 ?? "");
                cmd.Parameters.AddWithValue("@addr2", hAddr2 ?? "");

                SqlDataReader rdr = cmd.ExecuteReader();
                if (rdr.Read())
                {
                    if (!rdr.IsDBNull(0)) deviceType = rdr.GetString(0);
                }
                else
                {
                    deviceType = "X";
                }
                rdr.Close();
                rdr.Dispose();
                cmd.Dispose();
            }
            catch (Exception ex)
            {
                GlobalClass.DebugData("GetSTRDeviceType() - Error:" + ex.Message);
            }
            finally
            {
                conn.Dispose();
            }

            return deviceType;
        }

        /// <summary>
        /// Passes a newly received ECI333 address to the first logged-in editor client that is in
        /// STR program mode. The break means only that one client receives it. If no client is in
        /// program mode, nothing is sent and the global programming flags are left unchanged.
        /// </summary>
        private void STRECI333DeviceReceived(long addr1, long addr2)
        {
            try
            {
                foreach (DictionaryEntry entry in clientsList)
                {
                    HandleClient client = (HandleClient)entry.Value;
                    if (client.loggedIn && client.editorConn)
                    {
                        if (client.strProgramMode)
                        {
                            // All four global programming flags are cleared together, and only
                            // when a client in program mode is found.
                            strInProgramMode = false;
                            tt33Programming = false;
                            cardAccessProgramming = false;
                            eciProgramming = false;

                            client.strProgramMode = false;
                            client.tmrSTRProg.Enabled = false;

                            // With addr1 12 and addr2 34, the client receives "ECI3 12,34".
                            client.SendStream(("ECI3 " + addr1.ToString()) + "," + addr2.ToString());
                            break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                GlobalClass.DebugData("STRECI333DeviceReceived Error - " + ex.Message);
            }
        }

        /// <summary>
        /// Builds a 6-byte packet: byte 1 is fixed, bytes 2 and 3 hold the address, and byte 4
        /// holds the relay bits. Bytes 0 and 5 stay zero here. Convert.ToByte throws for an address
        /// outside 0–255; that exception is logged and no packet is sent.
        /// </summary>
        public void STRSetECI333Relay(long addr1, long addr2, int relayState)
        {
            try
            {
                byte[] bytes = new byte[6];

                bytes[1] = 69;
                bytes[2] = Convert.ToByte(addr1);
                bytes[3] = Convert.ToByte(addr2);
                // Base-2 parsing maps the states as follows: 3 gives 6 (bits 1 and 2), 1 gives 2
                // (bit 1), 2 gives 4 (bit 2), and any other state gives 0.
                if (relayState == 3)
                {
                    bytes[4] = Convert.ToByte("110", 2);
                }
                else if (relayState == 1)
                {
                    bytes[4] = Convert.ToByte("010", 2);
                }
                else if (relayState == 2)
                {
                    bytes[4] = Convert.ToByte("100", 2);
                }
                else
                {
                    bytes[4] = Convert.ToByte("000", 2);
                }

                STRSendPacket(bytes);
            }
            catch (Exception ex)
            {
                GlobalClass.DebugData("STRSetECI333Relay Error - " + ex.Message);
            }
        }

        /// <summary>
        /// Reads ap15Phone1 from the first Settings row. It returns "" when there is no row, the
        /// value is NULL, or any error occurs; errors here are swallowed without logging.
        /// </summary>
        private string AP15_GetPhoneNumber()
        {
            string phone = "";

            SqlConnection conn = new DatabaseConnection().cn;

            try
            {
                SqlCommand cmd = new SqlCommand("Select ap15Phone1 From Settings", conn);

                SqlDataReader rdr = cmd.ExecuteReader();
                if (rdr.Read())
                {
                    if (!rdr.IsDBNull(0)) phone = rdr.GetString(0);
                }
                rdr.Close();
                rdr.Dispose();
                cmd.Dispose();
            }
            catch
            {
            }
            finally
            {
                conn.Dispose();
            }

            return phone;
        }

        /// <summary>
        /// Counts devices linked to residents that report low battery or have sent nothing in the
        /// last 65 minutes. Count counts joined rows, so a device linked to two residents adds 2.
        /// </summary>
        public int InovonicsCountDeviceErrors(int toEntryId)
        {
            int errCount = 0;

            SqlConnection conn = new DatabaseConnection().cn;

            string sql = "Select Count(InovonicsDevices.id) From InovonicsDevices " +
                "INNER JOIN InovonicsResDevices ON InovonicsResDevices.deviceId = InovonicsDevices.id " +
                "INNER JOIN Names ON InovonicsResDevices.resId = Names.ID " +
                "Where InovonicsDevices.lowBattery = 'True' Or InovonicsDevices.lastMessage < DateAdd(MINUTE, -65, GetDate())";

            try
            {
                SqlCommand cmd = new SqlCommand(sql, conn);

                SqlDataReader rdr = cmd.ExecuteReader();
                if (rdr.Read())
                {
                    errCount = rdr.GetInt32(0);

                    // A positive toEntryId reports to that one entry and 0 broadcasts to all
                    // entries. A negative value, such as -1, only returns the count without
                    // sending anything.
                    if (toEntryId > 0)
                    {
                        SendToEntry(toEntryId, "IERR " + errCount.ToString());
                    }
                    else if (toEntryId == 0)
                    {
                        SendToAllEntries("IERR " + errCount.ToString(), 0);
                    }
                }
                rdr.Close();
                rdr.Dispose();
                cmd.Dispose();
            }
            catch (Exception ex)
            {
                GlobalClass.DebugData("InovonicsCountDeviceErrors Error - " + ex.Message);
            }
            finally
            {
                conn.Dispose();
            }

            return errCount;
        }

        /// <summary>
        /// Periodic check that sends the error count to all entries, but only while the Inovonics
        /// link is connected.
        /// </summary>
        private void InovonicsCheckTimer(object source, ElapsedEventArgs e)
        {
            if (inovonicsConnected)
            {
                InovonicsCountDeviceErrors(0);
            }
        }

        /// <summary>
        /// Replays each queued call through InovonicsInputCall. A row is deleted only when the
        /// replay returns a value above 0; otherwise it stays queued for the next run. A conversion
        /// error on any row ends the loop for the rest of this pass.
        /// </summary>
        public void CheckInovonicsPendingCalls()
        {
            SqlConnection conn = new DatabaseConnection().cn;

            try
            {
                SqlCommand cmd = new SqlCommand("Select * From InovonicsPendingCalls", conn);

                SqlDataReader rdrPend = cmd.ExecuteReader();
                while (rdrPend.Read())
                {
                    long id = Convert.ToInt64(rdrPend["id"]);
                    long deviceId = Convert.ToInt64(rdrPend["deviceId"]);
                    string callType = Convert.ToString(rdrPend["callType"]);
                    DateTime callDateTime = Convert.ToDateTime(rdrPend["callDateTime"]);

                    // The time is passed in the current culture's text format.
                    if (InovonicsInputCall(deviceId, callType, true, callDateTime.ToString(), false) > 0)
                    {
                        GlobalClass.SQLExecute("Delete From InovonicsPendingCalls Where id = " + id.ToString());
                    }
                }
                rdrPend.Close();
                rdrPend.Dispose();
                cmd.Dispose();
            }
            catch (Exception ex)
            {
                GlobalClass.DebugData("CheckInovonicsPendingCalls - Error:" + ex.Message);
            }
            finally
            {
                conn.Dispose();
            }
        }

        /// <summary>
        /// Releases the designer components container when disposing, then hands off to the base
        /// service cleanup.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null) 
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// The service name set here is the name under which the service control manager knows the
        /// service.
        /// </summary>
        private void InitializeComponent()
        {
            this.ServiceName = "ValbeVio";
        }
    }

    /// <summary>
    /// Service entry point; hosts a single ValbeVio service instance.
    /// </summary>
    static class Program
    {
        /// <summary>
        /// ServiceBase.Run blocks while the service control manager drives the instance, and
        /// returns only after the service stops.
        /// </summary>
        static void Main()
        {
            ServiceBase.Run(new ServiceBase[] { new ValbeVio() });
        }
    }

    /// <summary>
    /// Holds one STR device's address pair, resident, button and device type. test has no
    /// constructor argument, so it stays 0 until it is set.
    /// </summary>
    class STRDevice
    {
        private long m_addr1;
        private long m_addr2;
        private long m_resId;
        private int m_button;
        private int m_test;
        private string m_deviceType;

        public STRDevice(long addr1, long addr2, long resId, int button, string deviceType)
        {
            m_addr1 = addr1;
            m_addr2 = addr2;
            m_resId = resId;
            m_button = button;
            m_deviceType = deviceType;
        }

        public long addr1
        {
            get { return m_addr1;  }
            set { m_addr1 = value; }
        }

        public long addr2
        {
            get { return m_addr2; }
            set { m_addr2 = value; }
        }

        public long resId
        {
            get { return m_resId; }
            set { m_resId = value; }
        }

        public int button
        {
            get { return m_button; }
            set { m_button = value; }
        }

        public int test
        {
            get { return m_test; }
            set { m_test = value; }
        }

        public string deviceType
        {
            get { return m_deviceType; }
            set { m_deviceType = value; }
        }
    }

    /// <summary>
    /// Static registry helpers that pick the hive by text. "HKLM" selects LocalMachine, "HKCU"
    /// selects CurrentUser, and any other value, null included, selects HKEY_USERS under a
    /// ".DEFAULT\" prefix. A null location falls back to GlobalClass.registryLoc, and every
    /// exception is swallowed.
    /// </summary>
    internal class WinRegistry
    {
        /// <summary>
        /// Opens the key for writing and creates it when it does not exist. With the default hive,
        /// a name "Port" and the value 5000 are written under
        /// HKEY_USERS\.DEFAULT\&lt;registryLoc&gt;, and SetValue picks the registry type from the
        /// value's runtime type.
        /// </summary>
        public static void SetRegistryKey(string name, object value, string location = null, string hkey = null)
        {
            try
            {
                if (location == null) location = GlobalClass.registryLoc;

                Microsoft.Win32.RegistryKey regKey;
                if (hkey == "HKLM")
                {
                    regKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(location, true);
                    if (regKey == null)
                    {
                        regKey = Microsoft.Win32.Registry.LocalMachine.CreateSubKey(location);
                    }
                }
                else if (hkey == "HKCU")
                {
                    regKey = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(location, true);
                    if (regKey == null)
                    {
                        regKey = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(location);
                    }
                }
                else
                {
                    regKey = Microsoft.Win32.Registry.Users.OpenSubKey(@".DEFAULT\" + location, true);
                    if (regKey == null)
                    {
                        regKey = Microsoft.Win32.Registry.Users.CreateSubKey(@".DEFAULT\" + location);
                    }
                }

                regKey.SetValue(name, value);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Opens the key read-only and returns the stored value. It returns null when the value is
        /// absent, and also when the subkey is missing or any error occurs, because those paths end
        /// in the swallowed catch. Callers must therefore handle null.
        /// </summary>
        public static object GetRegistryKey(string name, string location = null, string hkey = null)
        {
            object key = null;
            try
            {
                if (location == null) location = GlobalClass.registryLoc;

                Microsoft.Win32.RegistryKey regKey;
                if (hkey == "HKLM")
                {
                    regKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(location);
                }
                else if (hkey == "HKCU")
                {
                    regKey = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(location);
                }
                else
                {
                    regKey = Microsoft.Win32.Registry.Users.OpenSubKey(@".DEFAULT\" + location);
                }

                key = regKey.GetValue(name);
            }
            catch
            {
            }

            return key;
        }

        /// <summary>
        /// Removes a named value, not a subkey. A missing subkey is skipped by the null check.
        /// DeleteValue throws when the value does not exist, and that is caught, so deleting twice
        /// has no further effect. These parameters have no defaults, so callers pass null
        /// explicitly to use registryLoc.
        /// </summary>
        public static void DeleteRegistryKey(string name, string location, string hkey)
        {
            try
            {
                if (location == null) location = GlobalClass.registryLoc;

                Microsoft.Win32.RegistryKey regKey;
                if (hkey == "HKLM")
                {
                    regKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(location, true);
                }
                else if (hkey == "HKCU")
                {
                    regKey = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(location, true);
                }
                else
                {
                    regKey = Microsoft.Win32.Registry.Users.OpenSubKey(@".DEFAULT\" + location, true);
                }
                if (regKey != null) regKey.DeleteValue(name);
            }
            catch
            {
            }
        }
    }

    /// <summary>
    /// Configuration for one STR input, grouped by channel: entries and logging, email, CS, pagers,
    /// family notification, and the ECI333 relay. Each Wait flag is paired with a WaitSec property
    /// that holds its delay in seconds.
    /// </summary>
    class STRInput
    {
        public long callType { get; set; }
        public bool disable { get; set; }
        public string displayAtEntries { get; set; }
        public int delaySeconds { get; set; }
        public string contactType { get; set; }
        public string logEvent { get; set; }
        public string descr { get; set; }

        public bool sendToEmails { get; set; }
        public string email { get; set; }
        public bool emailWait { get; set; }
        public int emailWaitSec { get; set; }
        public bool emailAck { get; set; }
        public bool emailReset { get; set; }

        public bool sendToCS { get; set; }
        public bool csWait { get; set; }
        public int csWaitSec { get; set; }
        public bool csDaysTimes { get; set; }
        public int csDaysTimesWaitSec { get; set; }

        public bool sendToPagers { get; set; }
        public string capcode { get; set; }
        public bool pagerWait { get; set; }
        public int pagerWaitSec { get; set; }
        public bool pagerAck { get; set; }
        public bool pagerReset { get; set; }

        public bool notifyFamily { get; set; }

        public int eci333Relay { get; set; }
        public bool eci333HighPriority { get; set; }
        public bool eci333ActiveLength { get; set; }
        public int eci333ActiveLengthSec { get; set; }
    }
}
