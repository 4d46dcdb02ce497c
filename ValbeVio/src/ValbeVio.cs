/*
 * Defines the shared pieces of a TCP hub service. Small timer subclasses carry device addresses,
 * call types or message details, which an Elapsed handler can read back from the sender object.
 * GlobalClass holds static state used everywhere: registry-backed SQL settings with fallback
 * defaults, a queued monthly text log, SQL execution helpers and form-POST helpers. StartClient
 * creates one HandleClient per TCP connection and runs its read loop on a thread-pool thread. That
 * loop sends a CONN banner, splits incoming UTF-8 text on GlobalClass.termStr and dispatches
 * four-letter commands; a client must log in with PASS, after ENTR or EDIT, before other commands
 * are forwarded to the ValbeVio instance, otherwise it gets NOTL and is closed. Connections are
 * tied to database rows through the Entries.cIndex column and the shared clientsList hashtable,
 * both keyed by the connection index.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.ServiceProcess;
using System.Text;
using System.Threading;
using System.Timers;
using Newtonsoft.Json;

namespace ValbeVio
{
    /// <summary>
    /// A timer that also carries two device addresses and a numeric call type, which an Elapsed
    /// handler can read back by casting the sender.
    /// </summary>
    internal class DoorMonActive : System.Timers.Timer
    {
        private long m_addr1;
        private long m_addr2;
        private long m_callType;
        public DoorMonActive(long addr1, long addr2, long callType)
        {
            m_addr1 = addr1;
            m_addr2 = addr2;
            m_callType = callType;
        }

        public long addr1
        {
            get { return m_addr1; }
            set { m_addr1 = value; }
        }

        public long addr2
        {
            get { return m_addr2; }
            set { m_addr2 = value; }
        }

        public long callType
        {
            get { return m_callType; }
            set { m_callType = value; }
        }
    }

    /// <summary>
    /// A timer carrying a resident id, a code string and a queue string; note that the
    /// constructor's button argument is what gets stored as queue.
    /// </summary>
    internal class DoorMonCodeCheck : System.Timers.Timer
    {
        private long m_resId;
        private string m_dmCode = "";
        private string m_queue = "";
        public DoorMonCodeCheck(long resId, string dmCode, string button)
        {
            m_resId = resId;
            m_dmCode = dmCode;
            m_queue = button;
        }

        public long resId
        {
            get { return m_resId; }
            set { m_resId = value; }
        }

        public string dmCode
        {
            get { return m_dmCode; }
            set { m_dmCode = value; }
        }

        public string queue
        {
            get { return m_queue; }
            set { m_queue = value; }
        }
    }

    /// <summary>
    /// A plain value holder, not a timer: two device addresses and the wanted LED state.
    /// </summary>
    internal class DoorMonLED
    {
        private long m_addr1;
        private long m_addr2;
        private bool m_ledOn;
        public DoorMonLED(long addr1, long addr2, bool ledOn)
        {
            m_addr1 = addr1;
            m_addr2 = addr2;
            m_ledOn = ledOn;
        }

        public long addr1
        {
            get { return m_addr1; }
            set { m_addr1 = value; }
        }

        public long addr2
        {
            get { return m_addr2; }
            set { m_addr2 = value; }
        }

        public bool ledOn
        {
            get { return m_ledOn; }
            set { m_ledOn = value; }
        }
    }

    /// <summary>
    /// A timer carrying only the two device addresses it was started for.
    /// </summary>
    internal class DoorMonOnTimer : System.Timers.Timer
    {
        private long m_addr1;
        private long m_addr2;
        public DoorMonOnTimer(long addr1, long addr2)
        {
            m_addr1 = addr1;
            m_addr2 = addr2;
        }

        public long addr1
        {
            get { return m_addr1; }
            set { m_addr1 = value; }
        }

        public long addr2
        {
            get { return m_addr2; }
            set { m_addr2 = value; }
        }
    }

    /// <summary>
    /// Per-device state record holding two input states, tamper, reset with the time it arrived,
    /// low battery and the time of the last message; the DateTime properties stay at
    /// DateTime.MinValue until assigned.
    /// </summary>
    internal class InovonicsDevice
    {
        public long id { get; set; }
        public bool input1 { get; set; }
        public bool input2 { get; set; }
        public bool tamper { get; set; }

        public bool reset { get; set; }

        public DateTime resetReceived { get; set; }

        public bool lowBattery { get; set; }
        public DateTime lastMessage { get; set; }
    }

    /// <summary>
    /// A timer carrying everything needed to send one email once it fires: device id, call type as
    /// text, address, resident id, description and message; family is the only member not set by
    /// the constructor and starts false.
    /// </summary>
    internal class InovonicsEmailTimer : System.Timers.Timer
    {
        private long m_deviceId;
        private string m_callType;
        private string m_email;
        private long m_resId;
        private string m_descr;
        private string m_msg;
        public InovonicsEmailTimer(long deviceId, string callType, string email, long resId, string descr, string msg)
        {
            m_deviceId = deviceId;
            m_callType = callType;
            m_email = email;
            m_resId = resId;
            m_descr = descr;
            m_msg = msg;
        }

        public long deviceId
        {
            get { return m_deviceId; }
            set { m_deviceId = value; }
        }

        public string callType
        {
            get { return m_callType; }
            set { m_callType = value; }
        }

        public string email
        {
            get { return m_email; }
            set { m_email = value; }
        }

        public long resId
        {
            get { return m_resId; }
            set { m_resId = value; }
        }

        public string descr
        {
            get { return m_descr; }
            set { m_descr = value; }
        }

        public string msg
        {
            get { return m_msg; }
            set { m_msg = value; }
        }

        public bool family { get; set; }
    }

    /// <summary>
    /// Same pattern as InovonicsEmailTimer, but carrying a pager capcode instead of an email
    /// address and description.
    /// </summary>
    internal class InovonicsPagerTimer : System.Timers.Timer
    {
        private long m_deviceId;
        private string m_callType;
        private string m_capcode;
        private long m_resId;
        private string m_msg;
        public InovonicsPagerTimer(long deviceId, string callType, string capcode, long resId, string msg)
        {
            m_deviceId = deviceId;
            m_callType = callType;
            m_capcode = capcode;
            m_resId = resId;
            m_msg = msg;
        }

        public long deviceId
        {
            get { return m_deviceId; }
            set { m_deviceId = value; }
        }

        public string callType
        {
            get { return m_callType; }
            set { m_callType = value; }
        }

        public string capcode
        {
            get { return m_capcode; }
            set { m_capcode = value; }
        }

        public long resId
        {
            get { return m_resId; }
            set { m_resId = value; }
        }

        public string msg
        {
            get { return m_msg; }
            set { m_msg = value; }
        }
    }

    /// <summary>
    /// A timer keyed by two addresses and a numeric call type, the same shape as DoorMonActive.
    /// </summary>
    internal class STRECI333RelayTimer : System.Timers.Timer
    {
        private long m_addr1;
        private long m_addr2;
        private long m_callType;
        public STRECI333RelayTimer(long addr1, long addr2, long callType)
        {
            m_addr1 = addr1;
            m_addr2 = addr2;
            m_callType = callType;
        }

        public long addr1
        {
            get { return m_addr1; }
            set { m_addr1 = value; }
        }

        public long addr2
        {
            get { return m_addr2; }
            set { m_addr2 = value; }
        }

        public long callType
        {
            get { return m_callType; }
            set { m_callType = value; }
        }
    }

    /// <summary>
    /// An email timer keyed by a numeric input number rather than a device id; family is left false
    /// unless set after construction.
    /// </summary>
    internal class STREmailTimer : System.Timers.Timer
    {
        private long m_inputNum;
        private string m_email;
        private long m_resId;
        private string m_descr;
        private string m_msg;
        public STREmailTimer(long inputNum, string email, long resId, string descr, string msg)
        {
            m_inputNum = inputNum;
            m_email = email;
            m_resId = resId;
            m_descr = descr;
            m_msg = msg;
        }

        public long inputNum
        {
            get { return m_inputNum; }
            set { m_inputNum = value; }
        }

        public string email
        {
            get { return m_email; }
            set { m_email = value; }
        }

        public long resId
        {
            get { return m_resId; }
            set { m_resId = value; }
        }

        public string descr
        {
            get { return m_descr; }
            set { m_descr = value; }
        }

        public string msg
        {
            get { return m_msg; }
            set { m_msg = value; }
        }

        public bool family { get; set; }
    }

    /// <summary>
    /// Static settings and helpers shared by every connection and the hub; none of its members hold
    /// per-client state.
    /// </summary>
    internal class GlobalClass
    {
        /// <summary>
        /// Rebuilt on every read; the trailing backslash lets callers append a bare file name, as
        /// LogT does.
        /// </summary>
        public static string appDataPath
        { 
            get { return Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + @"\PelviRioHub\"; }         
        }
        /// <summary>
        /// Checked by each HandleClientComm loop before every read, so setting it ends client loops
        /// after their current blocking read returns.
        /// </summary>
        private static bool m_isStopped = false;
        public static bool isStopped
        {
            get { return m_isStopped; }
            set { m_isStopped = value; }
        }
        public static long databaseID = 0;
        /// <summary>
        /// Appended to every outgoing message by SendStream and searched for in the incoming buffer
        /// to cut it into commands; its length (6) decides how many characters are removed after
        /// each command.
        /// </summary>
        static readonly string m_termStr = ":AEStr";
        public static string termStr
        {
            get { return m_termStr; }
        }
        static readonly int m_port = 9286;
        public static int port
        {
            get { return m_port; }
        }
        static readonly string m_registryLoc = @"Software\CytaLin Inc.\PelviRio";
        static readonly string m_sqlDb = "PelviRio";
        /// <summary>
        /// The NUL character, used to separate fields inside command data; for example, a CALL
        /// payload is five numbers joined by it and split apart again in HandleClient.
        /// </summary>
        static readonly char m_sepChar = Convert.ToChar(0);
        public static char sepChar
        {
            get { return m_sepChar; }
        }
        public static int strCallEntry = 0;
        /// <summary>
        /// Reported to each non-editor client right after a successful PASS, inside the ACTI
        /// message.
        /// </summary>
        public static long strActiveCallAddr1 = 0;
        public static long strActiveCallAddr2 = 0;
        public static long strTT33Station = -1;
        /// <summary>
        /// Registry read errors are swallowed; a missing or empty value falls back to localhost.
        /// sqlPort and sqlUid below follow the same pattern with their own defaults.
        /// </summary>
        public static string sqlServer
        {
            get
            {
                string svalue = "";
                try
                {
                    object value1 = WinRegistry.GetRegistryKey("sqlServer", null, null);
                    if (value1 != null)
                    {
                        svalue = value1.ToString();
                    }
                }
                catch
                {
                }
                if (svalue == "")
                {
                    svalue = "localhost";
                }
                return svalue;
            }
        }

        public static string sqlPort
        {
            get
            {
                string svalue = "";
                try
                {
                    object value1 = WinRegistry.GetRegistryKey("sqlPort", null, null);
                    if (value1 != null)
                    {
                        svalue = value1.ToString();
                    }
                }
                catch
                {
                }
                if (svalue == "")
                {
                    svalue = "1433";
                }
                return svalue;
            }
        }

        public static string sqlUid
        {
            get
            {
                string svalue = "";
                try
                {
                    object value1 = WinRegistry.GetRegistryKey("sqlUID", null, null);
                    if (value1 != null)
                    {
                        svalue = value1.ToString();
                    }
                }
                catch
                {
                }

                if (svalue == "")
                {
                    svalue = "sa";
                }
                return svalue;
            }
        }

        /// <summary>
        /// Lookup order: sqlPWDq decoded with SQLDecrypt, then plain sqlPWD, then
        /// CheckForSQLPasswordInRegistry. Any exception stops the search and returns svalue as it
        /// stood; if SQLDecrypt throws, that is the undecoded registry text. The result also serves
        /// as the client login password in HandleClient.CheckPassword, so it is read fresh on every
        /// PASS.
        /// </summary>
        public static string sqlPwd
        {
            get
            {
                string svalue = "";
                try
                {
                    object value1 = WinRegistry.GetRegistryKey("sqlPWDq", null, null);
                    if (value1 != null)
                    {
                        svalue = value1.ToString();
                    }
                    if (svalue != "")
                    {
                        svalue = SQLDecrypt(svalue);
                    }
                    else
                    {
                        value1 = WinRegistry.GetRegistryKey("sqlPWD", null, null);
                        if (value1 != null)
                        {
                            svalue = value1.ToString();
                        }
                    }
                    if (svalue == "")
                    {
                        svalue = CheckForSQLPasswordInRegistry();
                    }
                }
                catch
                {
                }
                return svalue;
            }
        }

        public static string sqlDb
        {
            get { return m_sqlDb; }
        }

        public static string registryLoc
        {
            get { return m_registryLoc; }
        }

        /// <summary>
        /// Public entry point to the private queued Log.
        /// </summary>
        public static void DebugData(string data)
        {
            Log(data);
        }

        public static String aeAMServer = "relay.example";
        public static int aeAMServerPort = 8080;
        public static string termAM = ":tAEStr";


        /// <summary>
        /// Public buffer of timestamped lines waiting to be written; it is also the lock object for
        /// both enqueueing and flushing, so any other code touching it must lock it as well.
        /// </summary>
        public static List<String> logQueue = new List<String>();
        /// <summary>
        /// Trims the message and drops it if empty, then stamps it with local time to the
        /// millisecond, e.g. "[yyyy-MM-dd HH:mm:ss.fff] Started". The caller returns without
        /// waiting for the disk write.
        /// </summary>
        static private void Log(String msg)
        {
            msg = msg.Trim();
            if (msg == "")
                return;
            lock (logQueue) logQueue.Add("[" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + "] " + msg);

            // One writer at a time: a second File.AppendText on the open log fails (sharing violation), and its line waited for the next message.
            ThreadPool.QueueUserWorkItem(o => { lock (logQueue) LogT(); });
        }

        /// <summary>
        /// Runs only inside lock(logQueue). It drains the whole queue in one pass, so one flush can
        /// write lines queued by several Log calls, and the work items that follow find it empty
        /// and return at once. If opening the file fails, the lines stay queued for the next flush.
        /// </summary>
        static private void LogT()
        {
            if (logQueue.Count == 0)
                return;
            try
            {
                StreamWriter txt;
                // The name carries only year and month, so each calendar month starts a new file
                // under appDataPath.
                string logFile = "AE v5 Event Log " + DateTime.Now.ToString("yyyy-MM") + ".txt";
                if (!File.Exists(appDataPath + logFile))
                    txt = File.CreateText(appDataPath + logFile);
                else
                    txt = File.AppendText(appDataPath + logFile);

                // Removing from the head writes lines oldest first, in the order Log queued them.
                while (logQueue.Count > 0)
                {
                    txt.WriteLine(logQueue[0]);
                    logQueue.RemoveAt(0);
                }

                txt.Close();
            }
            catch
            {
            }
        }


        /// <summary>
        /// A timeout of -1 leaves the command timeout at the SqlCommand default.
        /// </summary>
        public static bool SQLExecute(string sqlstr)
        {
            return SQLExecute(sqlstr, -1);
        }

        /// <summary>
        /// Opens a fresh connection per call and disposes it in finally. It returns true only when
        /// ExecuteNonQuery completes; errors are logged and give false. The statement runs exactly
        /// as passed, so callers must escape literals themselves, as UpdateQueue does by doubling
        /// single quotes.
        /// </summary>
        public static bool SQLExecute(string sqlstr, int commandTimeout)
        {
            // Function to execute a SQL Command like INSERT, UPDATE, and DELETE.
            bool result = false;
            // Created outside the try, so an exception while obtaining the connection reaches the
            // caller instead of returning false.
            SqlConnection dbConn = new DatabaseConnection().cn;
            try
            {
                SqlCommand myCommand = new SqlCommand(sqlstr, dbConn);
                // Only zero or positive values are applied; zero means no limit for SqlCommand.
                if (commandTimeout >= 0)
                {
                    myCommand.CommandTimeout = commandTimeout;
                }

                myCommand.ExecuteNonQuery();
                myCommand.Dispose();
                result = true;
            }
            catch (Exception ex)
            {
                DebugData("SQLExecute Error - " + ex.Message);
            }
            finally
            {
                dbConn.Dispose();
            }
            return result;
        }

        /// <summary>
        /// Writes each character's code as a three-digit, zero-padded decimal, e.g. "ab" becomes
        /// "097098". Because SQLDecrypt reads exactly three digits per character, only codes 0 to
        /// 999 round-trip.
        /// </summary>
        public static string SQLEncrypt(string password)
        {
            string encryptedPass = "";
            for(int i = 0; i < password.Length; i++)
            {
                int charNum = Convert.ToInt32(Convert.ToChar(password.Substring(i, 1)));
                encryptedPass += string.Format("{0:D3}", charNum);
            }
            return encryptedPass;
        }

        /// <summary>
        /// Reverses SQLEncrypt three digits at a time: "097098" gives 97 then 98, i.e. "ab". A
        /// length that is not a multiple of three makes Substring throw, and non-digits make
        /// Convert.ToInt32 throw.
        /// </summary>
        public static string SQLDecrypt(string data)
        {
            string password = "";
            for (int i = 0; i < data.Length; i += 3)
            {
                int charNum = Convert.ToInt32(data.Substring(i, 3));
                password += Convert.ToChar(charNum).ToString();
            }
            return password;
        }

        /// <summary>
        /// Queues a change notice row. Only the table name needs quote doubling, since both ids are
        /// formatted numbers; SQLExecute's result is ignored.
        /// </summary>
        public static void UpdateQueue(string table, long resId, long id)
        {
            GlobalClass.SQLExecute("Insert Into UpdateQueue (tableName, resId, recordId) Values ('" + table.Replace("'", "''") + "', " + resId.ToString() + ", " + id.ToString() + ");");
        }

        /// <summary>
        /// Reached from sqlPwd after both default-location lookups are empty, so the first read
        /// here normally finds nothing. It then tries the HKCU hive and next HKLM, each time
        /// preferring the encoded sqlPWDq over plain sqlPWD. A value found in either hive is
        /// written back encoded as sqlPWDq at the default location, so the next sqlPwd read finds
        /// it on its first lookup.
        /// </summary>
        public static string CheckForSQLPasswordInRegistry()
        {
            string svalue = "";

            try
            {
                object value1 = WinRegistry.GetRegistryKey("sqlPWDq", null, null);
                if (value1 != null)
                {
                    svalue = value1.ToString();
                }

                if(svalue == "")
                {
                    value1 = WinRegistry.GetRegistryKey("sqlPWDq", null, "HKCU");
                    if (value1 != null)
                    {
                        svalue = value1.ToString();
                    }
                    if (svalue != "")
                    {
                        svalue = SQLDecrypt(svalue);
                    }
                    else
                    {
                        value1 = WinRegistry.GetRegistryKey("sqlPWD", null, "HKCU");
                        if (value1 != null)
                        {
                            svalue = value1.ToString();
                        }
                    }
                    if (svalue != "")
                    {
                        WinRegistry.SetRegistryKey("sqlPWDq", SQLEncrypt(svalue), null, null);
                    }
                }

                // Skipped when HKCU already produced a value, so HKLM is consulted only as the
                // last resort.
                if (svalue == "")
                {
                    value1 = WinRegistry.GetRegistryKey("sqlPWDq", null, "HKLM");
                    if (value1 != null)
                    {
                        svalue = value1.ToString();
                    }
                    if (svalue != "")
                    {
                        svalue = SQLDecrypt(svalue);
                    }
                    else
                    {
                        value1 = WinRegistry.GetRegistryKey("sqlPWD", null, "HKLM");
                        if (value1 != null)
                        {
                            svalue = value1.ToString();
                        }
                    }
                    if (svalue != "")
                    {
                        WinRegistry.SetRegistryKey("sqlPWDq", SQLEncrypt(svalue), null, null);
                    }
                }
            }
            catch
            {
            }
            return svalue;
        }

        public static readonly string apiUrl = "https://portal.example/service/";

        /// <summary>
        /// Builds an application/x-www-form-urlencoded body of field=value pairs joined by &amp;,
        /// pairing field and fieldData by index; fieldData needs at least as many entries as field.
        /// It returns the response text, or "" after logging any failure.
        /// </summary>
        public static string PostPageRequest(string url, List<string> field, List<string> fieldData)
        {
            string result = "";
            // Values are escaped in pieces of at most 65000 characters to stay within
            // Uri.EscapeDataString's input length limit.
            int maxData = 65000;
            try
            {
                StringBuilder data = new StringBuilder();
                for (int i = 0; i <= field.Count - 1; i++)
                {
                    if (i > 0)
                    {
                        data.Append("&");
                    }
                    StringBuilder strFieldData = new StringBuilder();
                    // Example: a 130001-character value gives 130001/65000 = 2, so ii runs 0..2.
                    // Pieces 0 and 1 take 65000 characters each and piece 2 takes the last
                    // character. At exactly 130000 characters, the last piece is empty and adds
                    // nothing.
                    for (int ii = 0; ii <= fieldData[i].Length / maxData; ii++)
                    {
                        if (ii < fieldData[i].Length / maxData)
                        {
                            strFieldData.Append(Uri.EscapeDataString(fieldData[i].Substring(maxData * ii, maxData)));
                        }
                        else
                        {
                            strFieldData.Append(Uri.EscapeDataString(fieldData[i].Substring(maxData * ii)));
                        }
                    }
                    data.Append(field[i] + "=" + strFieldData);
                }
                result = PostDataRequest(url, data);
            }
            catch (Exception ex)
            {
                Log("PostPageRequest Error - " + ex.Message);
            }
            return result;
        }

        /// <summary>
        /// Sends the body as UTF-8 and reads the whole response as a string. ContentLength is the
        /// byte count, not the character count, which differs for non-ASCII text. GetResponse
        /// throws on non-success HTTP status, so such responses are logged here and give "".
        /// </summary>
        private static string PostDataRequest(string url, StringBuilder data)
        {
            string result = "";
            try
            {
                HttpWebRequest actionReq = (HttpWebRequest)WebRequest.Create(url);
                actionReq.Method = "POST";
                actionReq.ContentType = "application/x-www-form-urlencoded";
                var encoding = new UTF8Encoding();
                byte[] bytes = encoding.GetBytes(data.ToString());
                actionReq.ContentLength = bytes.Length;
                using (Stream outputStream = actionReq.GetRequestStream())
                {
                    outputStream.Write(bytes, 0, bytes.Length);
                }
                using (HttpWebResponse response = actionReq.GetResponse() as HttpWebResponse)
                {
                    result = new StreamReader(response.GetResponseStream()).ReadToEnd();
                }
            }
            catch (Exception ex)
            {
                Log("PostDataRequest Error - " + ex.Message);
                Log("PostDataRequest Data - " + ex.Data);
                Log("PostDataRequest Source - " + ex.Source);
                Log("PostDataRequest StackTrace - " + ex.StackTrace);
                Log("PostDataRequest TargetSite - " + ex.TargetSite);
                Log("PostDataRequest InnerException - " + ex.InnerException);
                Log("PostDataRequest HelpLink - " + ex.HelpLink);
            }
            return result;
        }
    }

    /// <summary>
    /// Serves one TCP connection: it parses and answers commands and forwards call, device and
    /// editor requests to the shared ValbeVio instance.
    /// </summary>
    internal class HandleClient
    {
        private TcpClient tcpClient;
        private Hashtable clientsList;
        private NetworkStream clientStream;
        /// <summary>
        /// Key for this connection in clientsList and the value written to Entries.cIndex by
        /// UpdateIndex; 0 after CloseConnection.
        /// </summary>
        public long cIndex;
        /// <summary>
        /// Set by ENTR; it stays 0 if a client sends PASS without ENTR.
        /// </summary>
        public int entryId;
        /// <summary>
        /// Together with editorConn, decides whether unrecognised commands go to
        /// HandleEditorInData, HandleLoggedInData or get a NOTL reply.
        /// </summary>
        public bool loggedIn;
        public bool editorConn;
        private ValbeVio valbeVio;
        public bool strProgramMode;
        public bool inovonicsProgramMode;
        /// <summary>
        /// One-shot 60-second limits on STR and Inovonics programming sessions, started in
        /// CheckProgrammingMode and InovonicsCheckProgrammingMode.
        /// </summary>
        public System.Timers.Timer tmrSTRProg;
        public System.Timers.Timer tmrInovonicsProg;

        /// <summary>
        /// Stores the shared references, then creates both programming timers. They start disabled
        /// and are enabled only when a programming session begins. The read loop then runs on a
        /// thread-pool thread, so the caller returns at once.
        /// </summary>
        public void StartClient(TcpClient inTcpClient, long inCounter, Hashtable inClientsList, ValbeVio inValbeVio)
        {
            tcpClient = inTcpClient;
            cIndex = inCounter;
            clientsList = inClientsList;
            valbeVio = inValbeVio;
            tmrSTRProg = new System.Timers.Timer();
            tmrSTRProg.Elapsed += STRProgTimer;
            tmrSTRProg.Interval = 60000;
            tmrInovonicsProg = new System.Timers.Timer();
            tmrInovonicsProg.Elapsed += InovonicsProgTimer;
            tmrInovonicsProg.Interval = 60000;
            try
            {
                ThreadPool.QueueUserWorkItem(o => { HandleClientComm(); });
            }
            catch
            {
            }
        }
        /// <summary>
        /// Sends the banner, then reads up to 4096 bytes at a time into a growing text buffer and
        /// handles every complete command found in it. A read error, a zero-byte read (peer closed)
        /// or isStopped ends the loop, and the connection is then closed with its database index
        /// cleared.
        /// </summary>
        private void HandleClientComm()
        {
            clientStream = tcpClient.GetStream();

            byte[] bytesFrom = new byte[4096];
            int bytesRead = 0;
            string dataFromClient = "";
            int FoundCommand = 0;
            string strTemp = "";
            StringBuilder data = new StringBuilder();

            // Get Version Number
            System.Version Ver = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version;
            // Send Connect Message.
            dataFromClient = "CONN" + " " + "PelviRio Hub" + " " + "v" +
            Ver.Major.ToString() + "." + Ver.Minor.ToString() + "." + Ver.Build.ToString() +
                Environment.NewLine;
         
            SendStream(dataFromClient);
            // Loop
            while (!GlobalClass.isStopped)
            {
                // Read Stream
                bytesRead = 0;
                try
                {
                    bytesRead = clientStream.Read(bytesFrom, 0, 4096);
                }
                catch
                {
                    break;
                }
                if (bytesRead == 0)
                {
                    break;
                }
                
                // Parsing errors are swallowed so the loop keeps reading; HandleData already logs
                // its own errors.
                try
                {
                    // Convert to text from UTF-8.
                    System.Text.UTF8Encoding enc = new System.Text.UTF8Encoding();
                    data.Append(enc.GetString(bytesFrom, 0, bytesRead));

                    // Example with buffer "PING:AEStrENTR 7:AE": the match at 4 gives "PING", and
                    // 4 + 6 characters are removed, leaving "ENTR 7:AE". No terminator remains, so
                    // that partial command stays buffered until a later read completes it.
                    FoundCommand = data.ToString().IndexOf(GlobalClass.termStr);
                    while (FoundCommand > -1)
                    {
                        // Go through one or more commands.
                        if (FoundCommand == 0)
                        {
                            strTemp = "";
                        }
                        else
                        {
                            strTemp = data.ToString().Substring(0, FoundCommand);
                        }
                        // Both branches remove FoundCommand + termStr.Length characters; the first
                        // simply covers the case where that is the whole buffer.
                        if (data.Length == FoundCommand + GlobalClass.termStr.Length)
                        {
                            data.Remove(0, data.Length);
                        }
                        else
                        {
                            data.Remove(0, FoundCommand + GlobalClass.termStr.Length);
                        }
                        // A terminator with nothing before it is consumed without calling
                        // HandleData.
                        if (strTemp != "")
                        {
                            HandleData(strTemp);
                        }
                        if (data.Length > 0)
                        {
                            // Look for another command.
                            FoundCommand = data.ToString().IndexOf(GlobalClass.termStr);
                        }
                        else
                        {
                            FoundCommand = -1;
                        }
                    }
                }
                catch
                {
                }
            }
            CloseConnection(true);
        }

        /// <summary>
        /// Appends the terminator to every message. A failed write closes the connection and clears
        /// its database index. Besides this connection's own thread, the timer handlers and
        /// CheckLogin on another connection also call it.
        /// </summary>
        public void SendStream(string sendData)
        {
            // Function to send a string down the TCP connection.
            try
            {
                // Convert to byte array and send.
                byte[] outStream = new System.Text.UTF8Encoding().GetBytes(sendData + GlobalClass.termStr);
                clientStream.Write(outStream, 0, outStream.Length);
                clientStream.Flush();
            }
            catch
            {
                CloseConnection(true);
            }
        }

        /// <summary>
        /// Close errors, such as an already closed stream, are ignored. ClearIndex has to run
        /// before cIndex is zeroed, because it matches rows by cIndex; a second call finds 0 and
        /// touches no rows. The connection is not removed from clientsList here.
        /// </summary>
        public void CloseConnection(bool updateDB)
        {
            try
            {
                clientStream.Close();
                tcpClient.Close();
            }
            catch
            {
            }
            loggedIn = false;
            if (updateDB == true)
            {
                ClearIndex();
            }
            cIndex = 0;
        }

        /// <summary>
        /// True only when Entries has a row with this id. Any database error also yields false,
        /// which makes ENTR reply false and disconnect.
        /// </summary>
        private bool CheckValidEntry(Int32 id)
        {
            // Function to check if this is a valid entry id.
            bool result = false;
            SqlConnection dbConn = new DatabaseConnection().cn;
            try
            {
                SqlCommand myCommand = new SqlCommand("Select entryId From Entries Where entryId = " + id.ToString(), dbConn);
                SqlDataReader myReader = myCommand.ExecuteReader();
                if (myReader.Read())
                {
                    result = true;
                }
                myReader.Close();
                myReader.Dispose();
                myCommand.Dispose();
            }
            catch
            {
            }
            finally
            {
                dbConn.Dispose();
            }
            return result;
        }


        /// <summary>
        /// Ordinal, case-sensitive comparison with the password from the registry. An empty
        /// password is always rejected, so with no password configured no client can log in.
        /// </summary>
        private bool CheckPassword(string password)
        {
            bool result = false;
            if (password != "" && string.Equals(password, GlobalClass.sqlPwd, StringComparison.Ordinal))
            {
                result = true;
            }
            return result;
        }

        /// <summary>
        /// The first four characters, uppercased, form the command and data starts at index 5,
        /// skipping one separator: "entr 12" gives "ENTR" and "12". "PING" or "PING " give empty
        /// data, and input shorter than four characters gives an empty command that falls to
        /// default.
        /// </summary>
        private void HandleData(string strData)
        {
            try
            {
                // Get command from data.
                string strCommand = "";
                string strCommandData = "";
                if (strData.Length >= 4)
                {
                    strCommand = strData.Substring(0, 4);
                    strCommand = strCommand.ToUpper();
                }
                if (strData.Length > 5)
                {
                    strCommandData = strData.Substring(5);
                }

                // Handle command.
                switch (strCommand)
                {
                    // Non-numeric data makes Convert.ToInt32 throw before entryId changes; the
                    // outer catch logs it and no reply is sent.
                    case "ENTR":
                        // Entry. ENTR Entry#
                        entryId = Convert.ToInt32(strCommandData);
                        if(CheckValidEntry(entryId) == true)
                        {
                            SendStream(strCommand + " true");
                        }
                        else
                        {
                            SendStream(strCommand + " false");
                            CloseConnection(true);
                        }
                        break;
                    // Marks the connection as an editor; after PASS, its remaining commands go to
                    // HandleEditorInData instead of HandleLoggedInData.
                    case "EDIT":
                        // AE Editor..
                        editorConn = true;
                        SendStream(strCommand);
                        break;
                    case "PASS":
                        // Password.
                        if (CheckPassword(strCommandData) == true)
                        {
                            // Editors only get the reply; they are not recorded in Entries and
                            // receive no status push.
                            if (editorConn == true)
                            {
                                SendStream(strCommand + " true");
                                loggedIn = true;
                            }
                            else
                            {
                                // CheckLogin must run before UpdateIndex: it finds the entry's
                                // previous connection through the index still stored, while
                                // UpdateIndex then overwrites that index with this connection's.
                                CheckLogin();
                                UpdateIndex();
                                SendStream(strCommand + " true");
                                loggedIn = true;
                                // The two active-call addresses are sent separated by sepChar.
                                SendStream("ACTI " + GlobalClass.strActiveCallAddr1.ToString() + GlobalClass.sepChar.ToString() + GlobalClass.strActiveCallAddr2.ToString());
                                // After login, the client gets translator status, device error
                                // counts and any pending STR and Inovonics calls.
                                valbeVio.STRSendTranslatorStatus(entryId);
                                valbeVio.STRCountDeviceErrors(entryId);
                                valbeVio.CheckSTRPendingCalls();
                                valbeVio.InovonicsCountDeviceErrors(entryId);
                                valbeVio.CheckInovonicsPendingCalls();
                            }
                        }
                        else
                        {
                            SendStream(strCommand + " false");
                            CloseConnection(true);
                        }
                        break;
                    case "QUIT":
                        // Disconnect.
                        SendStream(strCommand + " ...thanks for using PelviRio");
                        CloseConnection(true);
                        break;
                    // Accepted without a reply and without needing login.
                    case "PING":
                        break;
                    default:
                        // The editor check comes first, so an editor connection never reaches
                        // HandleLoggedInData; commands that neither handler knows are ignored
                        // without a reply.
                        if (loggedIn == true && editorConn == true)
                        {
                            HandleEditorInData(strCommand, strCommandData);
                        }
                        else if(loggedIn == true)
                        {
                            HandleLoggedInData(strCommand, strCommandData);
                        }
                        else
                        {
                            SendStream("NOTL Not logged in!");
                            CloseConnection(true);
                        }

                        break;
                }

            }
            catch (Exception ex)
            {
                GlobalClass.DebugData("HandleClient.HandleData Error - " + ex.Message);
            }
        }

        /// <summary>
        /// Forwards station commands to the hub. Numeric parsing for ACKC, CLOS and ACKI throws on
        /// bad data, and the catch here logs it.
        /// </summary>
        private void HandleLoggedInData(string command, string data)
        {
            try
            {
                switch (command)
                {
                    case "CALL":
                        STRMakeCall(data);
                        break;
                    case "TT33":
                        STRTT33Call(data);
                        break;
                    case "CANC":
                        STRCancelCall();
                        break;
                    case "NEXT":
                        STRCallNext(data);
                        break;
                    case "MLED":
                        STRSetButton1LED(data);
                        break;
                    case "QWIK":
                        STRUpdateQwikIDStatus();
                        break;
                    case "ACKC":
                        STRInputCallAcknowledged(Convert.ToInt64(data));
                        break;
                    case "CLOS":
                        STRInputCallClosed(Convert.ToInt64(data));
                        break;
                    case "SEML":
                        SendEmail(data);
                        break;
                    case "SPAG":
                        SendPage(data);
                        break;
                    case "SCEN":
                        SendCS(data);
                        break;
                    case "ACKI":
                        InovonicsInputCallAcknowledged(Convert.ToInt64(data));
                        break;

                }
            }
            catch (Exception ex)
            {
                GlobalClass.DebugData("HandleClient.HandleLoggedInData Error - " + ex.Message);
            }
        }

        /// <summary>
        /// Records this connection's index on the entry row.
        /// </summary>
        private void UpdateIndex()
        {
            GlobalClass.SQLExecute("Update Entries Set cIndex = " + cIndex.ToString() + " Where entryId = " + entryId.ToString());
        }

        /// <summary>
        /// Matches by index rather than entryId, so when a newer connection for the same entry has
        /// already overwritten the row, closing the old one leaves the new index in place.
        /// </summary>
        private void ClearIndex()
        {
            if (cIndex > 0)
            {
                GlobalClass.SQLExecute("Update Entries Set cIndex = 0 Where cIndex = " + cIndex.ToString());
            }
        }

        /// <summary>
        /// If the entry already has a connection index, that connection is sent DISC but is not
        /// closed here. A missing hashtable key casts to null, and the resulting exception is
        /// swallowed.
        /// </summary>
        private void CheckLogin()
        {
            long oldIndex = 0;
            oldIndex = valbeVio.GetCIndex(entryId);
            if (oldIndex > 0)
            {
                try
                {
                    ((HandleClient)clientsList[oldIndex]).SendStream("DISC");
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Expects five sepChar-separated fields, four longs then an int, and adds this
        /// connection's entryId; a missing field throws IndexOutOfRangeException, which is logged.
        /// </summary>
        private void STRMakeCall(string data)
        {
            try
            {
                string[] strData = data.Split(GlobalClass.sepChar);
                valbeVio.STRMakeCall(Convert.ToInt64(strData[0]), Convert.ToInt64(strData[1]), Convert.ToInt64(strData[2]), Convert.ToInt64(strData[3]), Convert.ToInt32(strData[4]), entryId);
            }
            catch (Exception ex)
            {
                GlobalClass.DebugData("HandleClient.STRMakeCall Error - " + ex.Message);
            }
        }

        private void STRTT33Call(string data)
        {
            try
            {
                string[] strData = data.Split(GlobalClass.sepChar);
                // The fourth field goes through Convert.ToBoolean, which accepts "True" or "False"
                // in any case and throws on anything else.
                valbeVio.STRTT33Call(Convert.ToInt64(strData[0]), Convert.ToInt64(strData[1]), Convert.ToInt64(strData[2]), Convert.ToBoolean(strData[3]), entryId);
            }
            catch (Exception ex)
            {
                GlobalClass.DebugData("HandleClient.STRTT33Call Error - " + ex.Message);
            }
        }

        private void STRCancelCall()
        {
            try
            {
                valbeVio.STRCancelCall(entryId);
            }
            catch (Exception ex)
            {
                GlobalClass.DebugData("HandleClient.STRCancelCall Error - " + ex.Message);
            }
        }

        private void STRCallNext(string data)
        {
            try
            {
                string[] strData = data.Split(GlobalClass.sepChar);
                valbeVio.STRCallNext(Convert.ToInt64(strData[0]), Convert.ToInt64(strData[1]), entryId);
            }
            catch (Exception ex)
            {
                GlobalClass.DebugData("HandleClient.STRCallNext Error - " + ex.Message);
            }
        }

        private void STRSetButton1LED(string data)
        {
            try
            {
                string[] strData = data.Split(GlobalClass.sepChar);
                // Two addresses and the LED state, parsed as for STRTT33Call.
                valbeVio.STRSetButton1LED(Convert.ToInt64(strData[0]), Convert.ToInt64(strData[1]), Convert.ToBoolean(strData[2]));
            }
            catch (Exception ex)
            {
                GlobalClass.DebugData("HandleClient.STRSetButton1LED Error - " + ex.Message);
            }
        }

        /// <summary>
        /// These three forwarders have no try block; their exceptions reach the catch in
        /// HandleLoggedInData.
        /// </summary>
        private void STRUpdateQwikIDStatus()
        {
            valbeVio.STRUpdateQwikIDStatus(entryId);
        }

        private void STRInputCallAcknowledged(long id)
        {
            valbeVio.STRInputCallAcknowledged(id, entryId);
        }

        private void STRInputCallClosed(long id)
        {
            valbeVio.STRInputCallClosed(id, entryId);
        }

        /// <summary>
        /// Needs at least seven fields, the fifth an int; without an eighth field, "" is passed in
        /// its place, and fewer than seven fields throw and are logged.
        /// </summary>
        private void SendEmail(string data)
        {
            try
            {
                string[] strData = data.Split(GlobalClass.sepChar);
                if(strData.Length >= 8)
                { 
                    valbeVio.SendEmail(strData[0], strData[1], strData[2], strData[3], Convert.ToInt32(strData[4]), strData[5], strData[6], strData[7]);
                }
                else
                {
                    valbeVio.SendEmail(strData[0], strData[1], strData[2], strData[3], Convert.ToInt32(strData[4]), strData[5], strData[6], "");
                }
            }
            catch (Exception ex)
            {
                GlobalClass.DebugData("HandleClient.SendEmail Error - " + ex.Message);
            }
        }

        /// <summary>
        /// Needs two fields; one field throws IndexOutOfRangeException, which is logged.
        /// </summary>
        private void SendPage(string data)
        {
            try
            {
                string[] strData = data.Split(GlobalClass.sepChar);
                valbeVio.SendPage(strData[0], strData[1]);
            }
            catch (Exception ex)
            {
                GlobalClass.DebugData("HandleClient.SendPage Error - " + ex.Message);
            }
        }

        /// <summary>
        /// With a single field, that value is passed as both arguments.
        /// </summary>
        private void SendCS(string data)
        {
            try
            {
                string[] strData = data.Split(GlobalClass.sepChar);
                if(strData.Length > 1)
                {
                    valbeVio.SendCS(strData[0], strData[1]);
                }
                else
                {
                    valbeVio.SendCS(strData[0], strData[0]);
                }
            }
            catch (Exception ex)
            {
                GlobalClass.DebugData("HandleClient.SendCS Error - " + ex.Message);
            }
        }

        /// <summary>
        /// UPDE sends UPDE to one entry and UPDA sends it to every entry; UPDH reloads hub
        /// settings. PROG, PCRD, TT33 and PECI request STR programming, and PROI requests Inovonics
        /// programming. SERC makes this connection the search-mode owner by index and SERD clears
        /// it.
        /// </summary>
        private void HandleEditorInData(string command, string data)
        {
            try
            {
                switch (command)
                {
                    case "UPDE":
                        valbeVio.SendToEntry(Convert.ToInt32(data), command);
                        break;
                    case "UPDA":
                        valbeVio.SendToAllEntries("UPDE", 0);
                        break;
                    case "UPDH":
                        valbeVio.LoadSettings();
                        break;
                    case "PROG":
                        CheckProgrammingMode(command);
                        break;
                    case "PCRD":
                        CheckProgrammingMode(command);
                        break;
                    case "TT33":
                        CheckProgrammingMode(command);
                        break;
                    case "PECI":
                        CheckProgrammingMode(command);
                        break;
                    // Clears every STR programming flag and stops this connection's timer without
                    // checking which editor started the session, and sends no reply.
                    case "CANC":
                        tmrSTRProg.Enabled = false;
                        strProgramMode = false;
                        valbeVio.strInProgramMode = false;
                        valbeVio.tt33Programming = false;
                        valbeVio.cardAccessProgramming = false;
                        valbeVio.eciProgramming = false;
                        break;
                    case "SERC":
                        valbeVio.strInSearchMode = cIndex;
                        break;
                    case "SERD":
                        valbeVio.strInSearchMode = 0;
                        break;
                    case "PROI":
                        InovonicsCheckProgrammingMode(command);
                        break;
                    case "CANI":
                        tmrInovonicsProg.Enabled = false;
                        inovonicsProgramMode = false;
                        valbeVio.inovonicsInProgramMode = false;
                        break;
                }
            }
            catch (Exception ex)
            {
                GlobalClass.DebugData("HandleClient.HandleEditorInData Error - " + ex.Message);
            }
        }

        /// <summary>
        /// One STR programming session at a time across the hub: ALRD if one is active, NOHB if the
        /// translator is not connected. Otherwise it sets the flags, starts the 60-second timer and
        /// echoes the command back. PROG sets only the general flag, while TT33, PCRD and PECI each
        /// also set their own.
        /// </summary>
        private void CheckProgrammingMode(string command)
        {
            try
            {
                if (valbeVio.strTranConnected == true)
                {
                    if (valbeVio.strInProgramMode == true)
                    {
                        SendStream("ALRD");
                    }
                    else
                    {
                        strProgramMode = true;
                        valbeVio.strInProgramMode = true;
                        // Enabling from the disabled state starts a fresh 60-second countdown that
                        // ends in STRProgTimer unless CANC stops it first.
                        tmrSTRProg.Enabled = true;
                        if (command == "TT33")
                        {
                            valbeVio.tt33Programming = true;
                        }
                        else if (command == "PCRD")
                        {
                            valbeVio.cardAccessProgramming = true;
                        }
                        else if(command == "PECI")
                        {
                            valbeVio.eciProgramming = true;
                        }
                        SendStream(command);
                    }
                }
                else
                {
                    SendStream("NOHB");
                }
            }
            catch (Exception ex)
            {
                GlobalClass.DebugData("HandleClient.CheckProgrammingMode Error - " + ex.Message);
            }
        }

        /// <summary>
        /// Runs on a thread-pool thread when 60 seconds pass. Disabling itself makes it fire once;
        /// it then clears the same flags as CANC and tells the editor with DISP.
        /// </summary>
        void STRProgTimer(object source, ElapsedEventArgs e)
        {
            tmrSTRProg.Enabled = false;
            strProgramMode = false;
            valbeVio.strInProgramMode = false;
            valbeVio.tt33Programming = false;
            valbeVio.cardAccessProgramming = false;
            valbeVio.eciProgramming = false;
            SendStream("DISP");
        }

        /// <summary>
        /// Inovonics counterpart of CheckProgrammingMode, replying ALRI when a session is already
        /// active, NOHI when the receiver is not connected, or echoing PROI.
        /// </summary>
        private void InovonicsCheckProgrammingMode(string command)
        {
            try
            {
                if (valbeVio.inovonicsConnected == true)
                {
                    if (valbeVio.inovonicsInProgramMode == true)
                    {
                        SendStream("ALRI");
                    }
                    else
                    {
                        inovonicsProgramMode = true;
                        valbeVio.inovonicsInProgramMode = true;
                        tmrInovonicsProg.Enabled = true;
                        SendStream(command);
                    }
                }
                else
                {
                    SendStream("NOHI");
                }
            }
            catch (Exception ex)
            {
                GlobalClass.DebugData("HandleClient.InovonicsCheckProgrammingMode Error - " + ex.Message);
            }
        }

        /// <summary>
        /// Ends the Inovonics session after 60 seconds and notifies the editor with DISI.
        /// </summary>
        void InovonicsProgTimer(object source, ElapsedEventArgs e)
        {
            tmrInovonicsProg.Enabled = false;
            inovonicsProgramMode = false;
            valbeVio.inovonicsInProgramMode = false;
            SendStream("DISI");
        }

        /// <summary>
        /// Passes this connection's entryId along with the call id to the hub.
        /// </summary>
        private void InovonicsInputCallAcknowledged(long id)
        {
            valbeVio.InovonicsInputCallAcknowledged(id, entryId);
        }
    }
}
