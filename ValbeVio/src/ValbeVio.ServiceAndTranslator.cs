/*
 * Runs the core of a Windows service that bridges a SQL Server database, several serial devices
 * and TCP clients. The constructor hooks up the serial ports and background workers and starts a
 * one-shot database timer. Once the database answers, LoadDatabase applies schema additions, loads
 * settings and starts a listener thread for clients. The STR translator link uses length-prefixed,
 * checksummed packets, and strTranConnected is kept current by a handshake, a repeating ping and a
 * ping-reply timeout. Received packets are split out of strBuffer and dispatched on their command
 * byte, while pages are framed and written to a second port on the thread pool.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.SqlClient;
using System.IO.Ports;
using System.Net;
using System.Net.Sockets;
using System.ServiceProcess;
using System.Text;
using System.Threading;
using System.Timers;
using Timer = System.Timers.Timer;

namespace ValbeVio
    {
    public partial class ValbeVio: ServiceBase
        {
        #region Variables
        /// <summary>
        /// The timers are static, so every instance of this class would share them; most handlers
        /// disable their own timer so it fires once, and tmrSTRPing is left repeating.
        /// </summary>
        private static Timer tmrDatabase;
        private static Timer tmrSTRPing;
        private static Timer tmrSTRPingReply;
        private static Timer tmrSTRHandshake;
        private static Timer tmrClients;
        private static Timer tmrDoorMonLED;
        private static Timer tmrSTRCheckNextDevice;
        private static Timer tmrSTRDevice;
        private static Timer tmrDongle;
        private static Timer tmrBackup;
        private static Timer tmrRelay;
        private static Timer tmrAMReconnect;
        private static Timer tmrAMTest;
        private static Timer tmrInovonicsConnect;
        private static Timer tmrInovonicsCheck;

        /// <summary>
        /// Each device gets its own SerialPort; only the port name is set when a port is opened,
        /// and the other line settings keep their defaults apart from DTR, which the constructor
        /// turns on.
        /// </summary>
        private SerialPort spSTR = new SerialPort();
        private SerialPort spPager = new SerialPort();
        private SerialPort spCS = new SerialPort();
        private SerialPort spRelay = new SerialPort();
        private SerialPort spInovonics = new SerialPort();
        /// <summary>
        /// Bytes from spRelay gather here between DataReceived events.
        /// </summary>
        private List<byte> relayBuffer = new List<byte>();
        private Boolean[,] relayState = new Boolean[16, 33];
        private String[,] relayStateEnd = new String[16, 33];
        private Boolean relayBoardsChecked = false;
        private int serialCommPort = 0;
        private int cRelayEndB;
        private int cRelayEndR;
        private DateTime cRelayEnd;
        /// <summary>
        /// Holds the command byte of the most recent packet written by STRSendPacket;
        /// STRProcessInput reads it to tell which request a reply with command 16 answers.
        /// </summary>
        private byte lastBS = 0;
        /// <summary>
        /// Collects raw bytes from spSTR across DataReceived events; STRProcessDataReceived takes
        /// whole packets from the front and leaves any partial packet for the next event.
        /// </summary>
        private List<byte> strBuffer = new List<byte>();

        private List<STRInputCallTimer> inputCallTimers = new List<STRInputCallTimer>();
        private List<InovonicsInputCallTimer> inovonicsInputCallTimers = new List<InovonicsInputCallTimer>();
        private List<STRPagerTimer> strPagerTimers = new List<STRPagerTimer>();
        private List<STREmailTimer> strEmailTimers = new List<STREmailTimer>();
        private List<InovonicsPagerTimer> inovonicsPagerTimers = new List<InovonicsPagerTimer>();
        private List<InovonicsEmailTimer> inovonicsEmailTimers = new List<InovonicsEmailTimer>();
        private List<STRCSTimer> strCSTimers = new List<STRCSTimer>();
        private List<InovonicsCSTimer> inovonicsCSTimers = new List<InovonicsCSTimer>();
        private List<DoorMonOnTimer> doorMonOnTimers = new List<DoorMonOnTimer>();
        private List<DoorMonCodeCheck> doorMonCodeChecks = new List<DoorMonCodeCheck>();
        private List<DoorMonActive> doorMonActives = new List<DoorMonActive>();
        private List<CircleButtonTimer> circleButtonTimers = new List<CircleButtonTimer>();
        private List<STRECI333RelayTimer> eci333RelayTimers = new List<STRECI333RelayTimer>();
        private List<DoorMonLED> doorMonLEDs = new List<DoorMonLED>();
        private List<STRDevice> strDevices = new List<STRDevice>();
        private List<STRPacket> strPacketQueue = new List<STRPacket>();
        /// <summary>
        /// -1 means no device is selected yet.
        /// </summary>
        private int cSTRDeviceIndex = -1;
        public Boolean strTranConnected = false;
        private Boolean s1NormallyClosed;
        private Boolean s2NormallyClosed;
        private Boolean s1ECINormallyClosed;
        private Boolean s2ECINormallyClosed;
        private Boolean noSTRTest = false;
        private TcpListener tcpListener;
        private Thread listenThread;
        public Boolean strInProgramMode = false;
        public Boolean tt33Programming = false;
        public Boolean cardAccessProgramming = false;
        public Boolean eciProgramming = false;
        /// <summary>
        /// Any value above zero makes accepted card-access tags also go to STRCardAccessTagSearch.
        /// </summary>
        public long strInSearchMode = 0;

        private List<Byte> inovonicsBuffer = new List<Byte>();
        public Boolean inovonicsConnected = false;
        public Boolean inovonicsInProgramMode = false;

        private const int dongleMemAdd1 = 16;
        private const int dongleValue1 = 11;
        private const int dongleMemAdd2 = 17;
        private const int dongleValue2 = 12;

        private BackgroundWorker bgwLoginAM = new BackgroundWorker();
        private BackgroundWorker bgwAM = new BackgroundWorker();
        private TcpClient tcpAM = new TcpClient();
        private NetworkStream amStream;
        private StringBuilder amBuffer = new StringBuilder();
        private long instId;
        private long lastResId;
        private long lastStrTT33Station;
        private String centralStationType = "";
        private int maxSTRErrorCount = 5;
        private MjpegDecoder_Log m_mjpeg_log;
        private double fileProgress;
        private IContainer components;
        #endregion

        /// <summary>
        /// Order matters: event handlers are attached before any port is opened, and SetupTimers
        /// must create tmrDatabase before StartDatabaseTimer uses it. The first database attempt
        /// runs 1 s later and the first client check 5 s later, both on timer threads, so work
        /// starts from the constructor and not from OnStart.
        /// </summary>
        public ValbeVio()
            {
            InitializeComponent();
            this.spSTR.DtrEnable = true;
            this.spSTR.DataReceived += new SerialDataReceivedEventHandler(this.spSTR_DataReceived);
            this.spSTR.ErrorReceived += new SerialErrorReceivedEventHandler(this.spSTR_ErrorReceived);
            this.spPager.DtrEnable = true;
            this.spRelay.DtrEnable = true;
            this.spRelay.DataReceived += new SerialDataReceivedEventHandler(this.spRelay_DataReceived);
            this.spRelay.ErrorReceived += new SerialErrorReceivedEventHandler(this.spRelay_ErrorReceived);
            this.spCS.DtrEnable = true;
            this.spCS.ErrorReceived += new SerialErrorReceivedEventHandler(this.spCS_ErrorReceived);
            this.spInovonics.DataReceived += new SerialDataReceivedEventHandler(this.spInovonics_DataReceived);
            this.spInovonics.ErrorReceived += new SerialErrorReceivedEventHandler(this.spInovonics_ErrorReceived);
            this.bgwLoginAM.DoWork += new DoWorkEventHandler(this.bgwLoginAM_DoWork);
            this.bgwLoginAM.RunWorkerCompleted += new RunWorkerCompletedEventHandler(this.bgwLoginAM_RunWorkerCompleted);
            this.bgwAM.WorkerReportsProgress = true;
            this.bgwAM.DoWork += new DoWorkEventHandler(this.bgwAM_DoWork);
            this.bgwAM.ProgressChanged += new ProgressChangedEventHandler(this.bgwAM_ProgressChanged);
            this.bgwAM.RunWorkerCompleted += new RunWorkerCompletedEventHandler(this.bgwAM_RunWorkerCompleted);
            this.m_mjpeg_log = new MjpegDecoder_Log();
            this.m_mjpeg_log.FrameReady += new EventHandler<FrameReadyEventArgs>(this.mjpeg_log_FrameReady);
            this.m_mjpeg_log.logNextImage = false;
            CheckAppFolder(GlobalClass.appDataPath);
            SetupTimers();
            StartDatabaseTimer(1000);
            StartClientTimer(5000);
            CheckPhotosFolder();

            }

        /// <summary>
        /// Only clears the stop flag and logs, because the constructor has already scheduled the
        /// timers that do the real start-up.
        /// </summary>
        protected override void OnStart(string[] args)
            {
            GlobalClass.isStopped = false;
            GlobalClass.DebugData("AE Hub Started");
            }

        protected override void OnStop()
            {
            // The flag is set first so that the ListenForClients loop sees it when Stop makes the
            // blocking AcceptTcpClient throw.
            GlobalClass.isStopped = true;
            // tcpListener stays null if LoadDatabase never succeeded, so Stop can throw here; the
            // empty catch lets shutdown carry on.
            try
                {
                tcpListener.Stop();
                }
            catch { }
            CloseAllClients();
            ResetEntryIndexes();
            STRDisconnectTranslator();
            PagerCloseCommPort();
            CSCloseCommPort();
            CloseStreamAM();
            GlobalClass.DebugData("AE Hub Stopped");
            }

        /// <summary>
        /// Creates every timer except tmrClients, which StartClientTimer builds. Only tmrAMTest and
        /// tmrInovonicsCheck are enabled here, while the rest wait for code that starts them.
        /// Timers with no interval set here get one from their Start method or from SetBackupTimer.
        /// </summary>
        private void SetupTimers()
            {
            tmrDatabase = new Timer();
            tmrDatabase.Elapsed += new ElapsedEventHandler(this.DatabaseTimer);

            tmrSTRPing = new Timer();
            tmrSTRPing.Elapsed += new ElapsedEventHandler(this.STRPingTimer);

            tmrSTRPingReply = new Timer();
            tmrSTRPingReply.Elapsed += new ElapsedEventHandler(this.STRPingReplyTimer);

            tmrSTRHandshake = new Timer();
            tmrSTRHandshake.Elapsed += new ElapsedEventHandler(this.STRHandshakeTimer);

            tmrDoorMonLED = new Timer();
            tmrDoorMonLED.Elapsed += new ElapsedEventHandler(this.DoorMonLEDTimer);
            tmrDoorMonLED.Interval = 100;

            tmrSTRCheckNextDevice = new Timer();
            tmrSTRCheckNextDevice.Elapsed += new ElapsedEventHandler(this.STRCheckNextDeviceTimer);
            tmrSTRCheckNextDevice.Interval = 15000;

            tmrSTRDevice = new Timer();
            tmrSTRDevice.Elapsed += new ElapsedEventHandler(this.STRDeviceTimer);
            tmrSTRDevice.Interval = 3000;

            tmrDongle = new Timer();
            tmrDongle.Elapsed += new ElapsedEventHandler(this.DongleTimer);
            tmrDongle.Interval = 60000;

            tmrBackup = new Timer();
            tmrBackup.Elapsed += new ElapsedEventHandler(this.BackupTimer);
            SetBackupTimer();

            tmrRelay = new Timer();
            tmrRelay.Elapsed += new ElapsedEventHandler(this.TimerRelay);

            tmrAMReconnect = new Timer();
            tmrAMReconnect.Elapsed += new ElapsedEventHandler(this.TimerAMReconnect);
            tmrAMReconnect.Interval = 60000;

            tmrAMTest = new Timer();
            tmrAMTest.Elapsed += new ElapsedEventHandler(this.TimerAMTest);
            tmrAMTest.Interval = 60000;
            tmrAMTest.Enabled = true;

            tmrInovonicsConnect = new Timer();
            tmrInovonicsConnect.Elapsed += new ElapsedEventHandler(this.InovonicsConnectTimer);
            tmrInovonicsConnect.Interval = 30000;

            tmrInovonicsCheck = new Timer();
            tmrInovonicsCheck.Elapsed += new ElapsedEventHandler(this.InovonicsCheckTimer);
            tmrInovonicsCheck.Interval = 300000;
            tmrInovonicsCheck.Enabled = true;
            }

        #region DatabaseTimer
        /// <summary>
        /// Disabling, setting the interval and re-enabling restarts the countdown from zero, even
        /// if the timer was already running. The StartSTRPing, StartSTRPingReply and
        /// StartSTRHandshake methods use the same pattern.
        /// </summary>
        private void StartDatabaseTimer(long interval)
            {
            tmrDatabase.Enabled = false;
            tmrDatabase.Interval = interval;
            tmrDatabase.Enabled = true;
            }

        /// <summary>
        /// Disabling first makes the tick one-shot; LoadDatabase re-arms the timer itself only when
        /// the database test fails.
        /// </summary>
        private void DatabaseTimer(object source, System.Timers.ElapsedEventArgs e)
            {
            tmrDatabase.Enabled = false;
            LoadDatabase();
            }
        #endregion

        #region STRPingTimer
        private void StartSTRPingTimer(long interval)
            {
            tmrSTRPing.Enabled = false;
            tmrSTRPing.Interval = interval;
            tmrSTRPing.Enabled = true;
            }

        /// <summary>
        /// tmrSTRPing keeps AutoReset, so this sends a ping every interval until
        /// STRDisconnectTranslator disables it. Each ping arms the 2.5 s reply timeout.
        /// </summary>
        private void STRPingTimer(object source, System.Timers.ElapsedEventArgs e)
            {
            STRSendPing();
            }
        #endregion

        #region STRPingReplyTimer
        private void StartSTRPingReplyTimer(long interval)
            {
            tmrSTRPingReply.Enabled = false;
            tmrSTRPingReply.Interval = interval;
            tmrSTRPingReply.Enabled = true;
            }

        /// <summary>
        /// Runs when no ping (command 40) came back within 2.5 s of STRSendPing. The timer is
        /// disabled so the timeout fires only once per ping.
        /// </summary>
        private void STRPingReplyTimer(object source, System.Timers.ElapsedEventArgs e)
            {
            tmrSTRPingReply.Enabled = false;

            //Translator has not responded to the ping
            if (this.strTranConnected)
                {
                // The link is marked down before status is reported, so STRSendTranslatorStatus
                // sees the new state. STRNoTranslator moves pinging to every 3 s, and each later
                // unanswered ping brings the code back here for another reconnect attempt with a
                // port reset.
                this.strTranConnected = false;
                STRNoTranslator();

                GlobalClass.DebugData("STRPingReplyTimer");
                STRSendTranslatorStatus(0);
                }
            //Either retry the connection or set up for retrying the connection
            STRConnectTranslator(false, true);
            }
        #endregion

        #region STRHandshakeTimer
        private void StartSTRHandshakeTimer(long interval)
            {
            tmrSTRHandshake.Enabled = false;
            tmrSTRHandshake.Interval = interval;
            tmrSTRHandshake.Enabled = true;
            }

        /// <summary>
        /// Fires 5 s after a first-connect handshake request if no handshake packet (34) has
        /// arrived to disable it. The retry passes firstConnect=false, so it does not start this
        /// timer again; later retries come from the ping and reply-timeout cycle that
        /// STRNoTranslator starts.
        /// </summary>
        private void STRHandshakeTimer(object source, System.Timers.ElapsedEventArgs e)
            {
            tmrSTRHandshake.Enabled = false;
            STRNoTranslator();
            STRConnectTranslator(false, true);
            }
        #endregion

        /// <summary>
        /// Runs on the timer thread. If the connection test fails, it tries again every 15 s until
        /// it succeeds.
        /// </summary>
        private void LoadDatabase()
            {
            if (TestDatabase())
                {
                GlobalClass.DebugData("Connected to DB");
                GlobalClass.databaseID = GetDatabaseID();

                // Make sure additions are in database
                DBUpgrade.CheckForLanguagesTable();
                // The schema checks run before ResetEntryIndexes and LoadSettings, so those calls
                // can rely on the added tables and fields being present.
                DBUpgrade.CheckForV250FieldAdditions();
                DBUpgrade.CheckForV300FieldAdditions();
                DBUpgrade.CheckForV400FieldAdditions();
                DBUpgrade.CheckForV500FieldAdditions();

                // ResetEntryIndexes and ResetSTRDeviceErrors run before LoadSettings, so entry and
                // device state start fresh for each load.
                ResetEntryIndexes();
                ResetSTRDeviceErrors();
                LoadSettings();
                try
                    {
                    // The listener binds to every local address on the port from the settings. If
                    // the constructor throws, it is logged here, while a failure in
                    // tcpListener.Start is logged inside ListenForClients on the new thread.
                    this.tcpListener = new TcpListener(IPAddress.Any, GlobalClass.port);
                    this.listenThread = new Thread(new ThreadStart(ListenForClients));
                    this.listenThread.Start();
                    GlobalClass.DebugData("Listening on port " + GlobalClass.port);
                    }
                catch (Exception ex)
                    {
                    GlobalClass.DebugData("LoadDatabase Error - " + ex.Message);
                    }
                // The dongle is checked once now and then every 60 s by tmrDongle.
                CheckForDongle();
                tmrDongle.Enabled = true;
                ConnectToAM();
                ClearOutOldJPEGs();
                }
            else
                StartDatabaseTimer(15000);
            }

        /// <summary>
        /// The connection is never opened here, so the result is true only if DatabaseConnection
        /// hands back cn already in the Open state. Any exception also gives false, and the
        /// connection is disposed either way.
        /// </summary>
        private bool TestDatabase()
            {
            
            Boolean rTest = false;

            SqlConnection cn = new DatabaseConnection().cn;
            try
                { 
                if (cn.State == System.Data.ConnectionState.Open) 
                    { 
                    rTest = true; 
                    }
                }
            catch { }
            finally { cn.Dispose(); }; // finally

            return rTest;

            
            }

        #region STR Translator Connection/Disconnection
        /// <summary>
        /// Does nothing while strTranConnected is true. Otherwise it clears the active address,
        /// opens or reopens the port, and sends a handshake request if the port is open. If the
        /// port is closed or anything throws, it falls back to STRNoTranslator so the ping timer
        /// keeps driving retries.
        /// </summary>
        private void STRConnectTranslator(Boolean firstConnect, Boolean resetPort)
            {
            try
                {
                if (!this.strTranConnected)
                    {
                    STRSetActiveAddr(-1, -1); // just to make sure not in the middle of a message
                    STROpenCommPort(resetPort);
                    if (spSTR.IsOpen)
                        STRSendHandshakeRequest(firstConnect);
                    else
                        STRNoTranslator();
                    }
                }
            catch (Exception ex)
                {
                STRNoTranslator();
                GlobalClass.DebugData("STRConnectTranslator() - Error:" + ex.Message);
                }
            }

        /// <summary>
        /// The port number is read from Settings on every call, so a changed setting takes effect
        /// on the next reconnect.
        /// </summary>
        private void STROpenCommPort(Boolean resetPort)
            {
            try
                {
                // STRGetCommPort returns -1 when there is no row or the query fails, and 0 means
                // no port. Both go to the else branch, which closes the port.
                int tCommPort = STRGetCommPort();
                if (tCommPort > 0) // 0=none, 1='01', 2='02',...
                    {
                    // With resetPort, an open port is closed first, so the next check fails and
                    // the port is opened again from scratch. For example, a setting of 3 gives
                    // "COM3".
                    if (this.spSTR.IsOpen && resetPort) // already open but need to reset - close port
                        {
                        STRCloseCommPort();
                        GlobalClass.DebugData("STROpenCommPort() - Port reset");
                        }

                    // Without a reset, an open port with the right name is left alone. An open
                    // port with a different name falls to the else branch, where setting PortName
                    // on an open SerialPort throws, the catch closes it, and the next retry opens
                    // the new name.
                    if (this.spSTR.IsOpen && this.spSTR.PortName == "COM" + tCommPort.ToString()) // already open and correct
                        {
                        GlobalClass.DebugData("STROpenCommPort() - Port is already set and Open");
                        }
                    else
                        {
                        this.spSTR.PortName = "COM" + tCommPort.ToString();
                        this.spSTR.Open();
                        }
                    }
                else
                    {
                    STRCloseCommPort();
                    GlobalClass.DebugData("STROpenCommPort() - No comm port settings - commPort=" + tCommPort.ToString());
                    }
                }
            catch (Exception ex)
                {
                GlobalClass.DebugData("STROpenCommPort() - Error:" + ex.Message);
                STRCloseCommPort();
                }
            }

        private void STRCloseCommPort()
            {
            try
                {
                if (this.spSTR.IsOpen)
                    this.spSTR.Close();
                }
            catch (Exception ex)
                {
                GlobalClass.DebugData("STRCloseCommPort() - Error:" + ex.Message);
                }
            }

        /// <summary>
        /// The strCommPort column is read with GetByte, so stored values run from 0 to 255. Only
        /// the first row of Settings is used.
        /// </summary>
        private Int32 STRGetCommPort()
            {
            Int32 rCommPort = -1; //no setting of 0 in Settings

            SqlConnection cn = new DatabaseConnection().cn;
            try
                {
                SqlCommand command = new SqlCommand("Select strCommPort From Settings", cn);
                SqlDataReader reader = command.ExecuteReader();
                if (reader.Read())
                    rCommPort = reader.GetByte(0);

                reader.Close();
                reader.Dispose();
                command.Dispose();
                }
            catch { }
            finally { cn.Dispose(); }; // finally
            return rCommPort;
            }

        /// <summary>
        /// The caller builds the array with room for a length byte at index 0 and a checksum at the
        /// last index, and fills only the command at index 1 and any payload. This method writes
        /// both framing bytes into the caller's array before sending.
        /// </summary>
        private void STRSendPacket(Byte[] bs)
            {
            try
                {
                if (spSTR.IsOpen)
                    {
                    // The length byte excludes itself and the checksum. A three-byte OK packet
                    // gets 1 here, which matches how STRProcessDataReceived reads lengths.
                    bs[0] = System.Convert.ToByte(bs.Length - 2);
                    bs[bs.Length - 1] = System.Convert.ToByte(STRCheckSum(bs));
                    // The command is recorded before the write, so a reply that arrives during the
                    // 100 ms sleep is still matched to this packet.
                    lastBS = bs[1];
                    spSTR.Write(bs, 0, bs.Length);
                    // Blocks the calling thread, which may be a timer, thread-pool or serial-event
                    // thread, so back-to-back packets are spaced at least 100 ms apart.
                    Thread.Sleep(100); // gives time for transmit successions
                    }
                else
                    {
                    GlobalClass.DebugData("STRSendPacket() - spSTR.IsOpen = false");
                    }
                }
            catch (Exception ex)
                {
                GlobalClass.DebugData("STRSendPacket() - Error:" + ex.Message);
                }
            }

        /// <summary>
        /// Sums the bytes between the length byte and the checksum slot, keeps the low 8 bits and
        /// subtracts that from 255. For {_, 16, _}: 16 % 256 = 16 and 255 - 16 = 239, so STRSendOK
        /// sends {1, 16, 239}.
        /// </summary>
        private int STRCheckSum(byte[] bs)
            {
            try
                {
                int rValue = 0;
                // Index 0 (length) and the last index (checksum slot) are left out of the sum.
                for (int i = 1; i < bs.Length - 1; i++)
                    rValue += bs[i];

                rValue = rValue % 256;
                rValue = 255 - rValue;
                return rValue;
                }
            catch (Exception ex)
                {
                GlobalClass.DebugData("STRCheckSum() - Error:" + ex.Message);
                return 0;
                }
            }

        #region STR Serial Received
        /// <summary>
        /// Runs on a SerialPort event thread. It drains everything buffered now and then parses, so
        /// a packet split across several events is finished on a later one.
        /// </summary>
        private void spSTR_DataReceived(object sender, System.IO.Ports.SerialDataReceivedEventArgs e)
            {
            try
                {
                // BytesToRead is checked again on every pass, so bytes that arrive during the loop
                // are taken too.
                while (spSTR.BytesToRead > 0)
                    strBuffer.Add((byte)spSTR.ReadByte());
                STRProcessDataReceived();
                }
            catch (Exception ex)
                { GlobalClass.DebugData("spSTR_DataReceived() - Error:" + ex.Message); }
            }

        private void spSTR_ErrorReceived(object sender, System.IO.Ports.SerialErrorReceivedEventArgs e)
            {
            GlobalClass.DebugData("spSTR_ErrorReceived()");
            }
        #endregion

        /// <summary>
        /// Byte 0 of each packet gives the count of bytes after the command byte, including the
        /// checksum, so a full packet is that count plus 2. For example, with [4, 48, a, b, c, k,
        /// 1, …] buffered, 6 bytes are taken as a call request and the 1 stays as the start of the
        /// next packet.
        /// </summary>
        private void STRProcessDataReceived()
            {
            try
                {
                while (strBuffer.Count > 0)
                    {
                    int bytesInPacket = (int)strBuffer[0]; // 1st byte says # bytes in packet (not counting 1st 2 nor checksum)
                    // When the buffer holds less than a whole packet, the loop stops and leaves
                    // the bytes in place until more data arrives.
                    if (strBuffer.Count < bytesInPacket + 2)
                        break; //need more bytes to read full packet

                    // The copy keeps the checksum byte as the last element, and the bytes are
                    // removed from strBuffer before dispatch so a handler that throws does not
                    // leave the packet to be read again.
                    Byte[] buffer = new byte[bytesInPacket + 2];
                    for (int i = 0; i < bytesInPacket + 2; i++) //move to array for easier viewing
                        buffer[i] = strBuffer[i];
                    //remove from list
                    strBuffer.RemoveRange(0, bytesInPacket + 2);

                    STRProcessInput(buffer);
                    }
                }
            catch (Exception ex)
                {
                GlobalClass.DebugData("STRProcessDataReceived - Error:" + ex.Message);
                }
            }

        /// <summary>
        /// Dispatches on the command byte at br[1], with payload from br[2]. Most request types are
        /// acknowledged with STRSendOK before they are acted on. A packet too short for the indexes
        /// a branch reads throws and is only logged.
        /// </summary>
        private void STRProcessInput(byte[] br)
            {
            try
                {
                // A reply is acted on only when the last packet sent was a handshake request (32).
                // The acknowledgement (33) that is sent back is followed by the translator's
                // handshake packet (34), which finishes the connection.
                if (br[1] == 16) // Reply to our sent message was here
                    {
                    if (lastBS == 32) // handshake request
                        {
                        Byte[] bs = new byte[3];
                        bs[1] = 33; // acknowledge

                        STRSendPacket(bs);
                        }
                    }
                else if (br[1] == 34) // handshake
                    STRHandshakeComplete();
                else if (br[1] == 17) // fault
                    STRFaultReceived(br[2]);
                else if (br[1] == 40) // ping
                    STRPingReceived();
                else if (br[1] == 48) // call request
                    {
                    // The OK goes out before the call is handled, so any delay in STRCallRequest
                    // does not hold up the acknowledgement.
                    STRSendOK();
                    STRCallRequest(br[2], br[3], br[4], "", false);
                    }
                else if (br[1] == 49) // test reply
                    {
                    STRTestReply(br);
                    }
                else if (br[1] == 57) // pass through
                    {
                    // mode, tone, voltage
                    STRSendOK();
                    // While the panel is being programmed, key presses go to PanelButtonReceived
                    // and are not handled as panel calls.
                    if (strInProgramMode && tt33Programming)
                        PanelButtonReceived(br[2], br[3]);
                    else
                        STRPanelCall(br[2], br[3]);
                    }
                else if (br[1] == 80) // status
                    {
                    STRStatusReceived(br);
                    }
                else if (br[1] == 50) // card access
                    {
                    STRSendOK();
                    if (strInProgramMode && cardAccessProgramming)
                        {
                        // In programming mode, a tag is recorded and always answered with the
                        // positive tone, so no access check or log entry takes place.
                        STRCardAccessTagReceived(br[4], br[5], br[6], br[7], br[8]);
                        STRSendCardAccessTone(true, 0, br[2], br[3]);
                        }
                    else
                        {
                        String doorType;
                        long strDoorAddr1;
                        long strDoorAddr2;
                        Int32 relay;
                        Int32 doorSeconds;
                        long resId;
                        String location;
                        String tagNumber;
                        // Because they are out parameters, STRCardAccessAllowed has to assign all
                        // of them on every return. That is why the rejection branch can still log
                        // resId, location and tagNumber.
                        if (STRCardAccessAllowed(br[2], br[3], br[4], br[5], br[6], br[7], br[8], out doorType, out strDoorAddr1, out strDoorAddr2, out relay, out doorSeconds, out resId, out location, out tagNumber))
                            {
                            // Only door type "S" leads to a release through
                            // STRSendDoorRelease_SM333. Any other type gets the refusal tone, but
                            // the access is still logged as a valid tag.
                            if (doorType == "S")
                                STRSendDoorRelease_SM333(strDoorAddr1, strDoorAddr2, relay, doorSeconds);
                            else //"L"
                                STRSendCardAccessTone(false, 0, br[2], br[3]); // gripe that door isn't authorized
                            
                            DBLog(resId, "QwikAccess Tag", (location + " [Tag:" + tagNumber + "]").Trim());
                            
                            }
                        else
                            {
                            STRSendCardAccessTone(false, 0, br[2], br[3]); // gripe that card isn't authorized
                            DBLog(resId, "Invalid QwikAccess Tag", (location + " [Tag:" + tagNumber + "]").Trim());
                            }
                        // The search check runs after the access decision, whether the tag was
                        // allowed or not.
                        if (strInSearchMode > 0)
                            STRCardAccessTagSearch(br[4], br[5], br[6], br[7], br[8]);
                        }
                    }
                else if (br[1] == 51) // card type
                    {
                    STRSendOK();
                    // Only device types 0 and 3 are answered with a tone, positive in programming
                    // mode and refusal otherwise. Other types get only the OK.
                    if (strInProgramMode && cardAccessProgramming)
                        {
                        STRCardAccessDeviceReceived(br[2], br[3], br[4]);
                        // programmer beeps at ok-new, but not at ok-already known
                        // need to let it know we received good info, otherwise it times out
                        if (br[2] == 0 || br[2] == 3)
                            STRSendCardAccessTone(true, br[2], br[3], br[4]);
                        }
                    else
                        // occurs when translator is in normal mode
                        // we shouldn't, but can receive this non-request request when caller is using tt33
                        // receive while in search mode (out of range)
                        if (br[2] == 0 || br[2] == 3)
                            STRSendCardAccessTone(false, br[2], br[3], br[4]);
                    }
                else if (br[1] == 52) // code access
                    {
                    STRSendOK();
                    String doorType;
                    long strDoorAddr1;
                    long strDoorAddr2;
                    Int32 relay;
                    Int32 doorSeconds;
                    long resId;
                    String location;

                    // The flow follows card access, with tone mode 3 for refusals and no tag
                    // number in the log text. It has no programming-mode or search-mode branch.
                    if (STRAccessCodeAllowed(br[2], br[3], br[4], br[5], br[6], br[7], br[8]
                                            , out doorType, out strDoorAddr1, out strDoorAddr2, out relay, out doorSeconds, out resId, out location))
                        {
                        if (doorType == "S")
                            STRSendDoorRelease_SM333(strDoorAddr1, strDoorAddr2, relay, doorSeconds);
                        else //"L"
                            STRSendCardAccessTone(false, 3, br[2], br[3]); // gripe that door isn't authorized

                        DBLog(resId, "QwikAccess Code", location);
                        }
                    else
                        {
                        STRSendCardAccessTone(false, 3, br[2], br[3]); // gripe that access code isn't authorized

                        DBLog(resId, "Invalid QwikAccess Code", location);
                        }
                    }
                else if (br[1] == 153) // disconnect
                    STRTranslatorDisconnected();
                }
            catch (Exception ex)
                {
                GlobalClass.DebugData("STRProcessInput - Error:" + ex.Message);
                }
            } //private void STRProcessInput(byte[] br)

        /// <summary>
        /// Acknowledgement packet with command 16 and no payload, for example {1, 16, 239} once
        /// framed.
        /// </summary>
        private void STRSendOK()
            {
            Byte[] bs = new Byte[3];
            bs[1] = 16;

            STRSendPacket(bs);
            }

        /// <summary>
        /// A first connect also starts the 5 s handshake timeout. Reconnects do not, and they rely
        /// on the ping cycle that STRNoTranslator started instead.
        /// </summary>
        private void STRSendHandshakeRequest(bool firstConnect)
            {
            try
                {
                Byte[] bs = new Byte[3];
                bs[1] = 32;

                STRSendPacket(bs);
                if (firstConnect)
                    StartSTRHandshakeTimer(5000); // 5 seconds
                }
            catch (Exception ex)
                {
                GlobalClass.DebugData("STRSendHandshakeRequest - Error:" + ex.Message);
                }
            }

        private void STRHandshakeComplete()
            {
            // The handshake timeout is stopped first so it cannot fire and tear down the link that
            // is being set up here.
            tmrSTRHandshake.Enabled = false;
            STRSendOK();
            // The flag is set before the ping timer starts, so the first reply timeout can find
            // the link marked up and report it down.
            strTranConnected = true;
            // From here a ping goes out every 12 s, and each one must be answered within 2.5 s.
            StartSTRPingTimer(12000); // check at 12 secs
            GlobalClass.DebugData("STRHandshakeComplete");
            STRSendTranslatorStatus(0);

            // first call can timeout so made into a thread
            try
                {
                ThreadPool.QueueUserWorkItem(o => STRCheckAllDoorMonitors());
                ThreadPool.QueueUserWorkItem(o => STRSetupDeviceChecking());
                }
            catch (Exception ex)
                {
                GlobalClass.DebugData("STRHandshakeComplete() - Error:" + ex.Message);
                }
            }

        /// <summary>
        /// Only the port is closed, and strTranConnected is left true. The next ping cannot be
        /// written, its reply timer expires, and STRPingReplyTimer marks the link down and reopens
        /// the port.
        /// </summary>
        private void STRTranslatorDisconnected()
            {
            STRCloseCommPort();
            }

        /// <summary>
        /// The raw code goes to the STR call entry as "FAUL" and the code in decimal, before it is
        /// logged. Known codes 1 to 10 get a text, and any other code is logged in hex; for
        /// example, 12 is sent as "FAUL 12" and logged as "Fault Type: 0C".
        /// </summary>
        private void STRFaultReceived(int fault)
            {
            try
                {
                string tString = "";
                SendToEntry(GlobalClass.strCallEntry, "FAUL " + fault.ToString());

                switch (fault)
                    {
                    case 0x01:
                        tString = "Fault - Check Sum Error";
                        break;
                    case 0x02:
                        tString = "Fault - To many bytes";
                        break;
                    case 0x03:
                        tString = "Fault - Timeout PC Phone - No reaction from user. Hook is not lift off between timeout time";
                        break;
                    case 0x04:
                        tString = "Fault - Timeout PC Phone - No Device. Device Number does not exist or PC Phone connection fault.";
                        break;
                    case 0x05:
                        tString = "Fault - Timeout Apartment - No Device. Serial Number does not exist or Apartment connection fault.";
                        break;
                    case 0x06:
                        tString = "Fault - Timeout Apartment - No reaction from user. Hook button isn't pushed between timeout time";
                        break;
                    case 0x07:
                        tString = "Fault - Handshake Error";
                        break;
                    case 0x08:
                        tString = "Multicall Locked";
                        break;
                    case 0x09:
                        tString = "Multicall Apartment Timeout";
                        break;
                    case 0x0A:
                        tString = "Multicall Still Active";
                        break;
                    default:
                        tString = "Fault Type: " + fault.ToString("X2");
                        break;
                    }
                GlobalClass.DebugData("STRFaultReceived - " + tString);
                }
            catch (Exception ex)
                {
                GlobalClass.DebugData("STRFaultReceived - Error:" + ex.Message);
                }
            }

        /// <summary>
        /// The reply timeout is armed before the write, so a ping that fails to send, for example
        /// on a closed port, still ends in a timeout and a reconnect.
        /// </summary>
        private void STRSendPing()
            {
            this.StartSTRPingReplyTimer(2500);

            Byte[] bs = new Byte[3];
            bs[1] = 40;

            STRSendPacket(bs);
            }

        /// <summary>
        /// Any incoming ping packet cancels the pending timeout. If the link was marked down, it is
        /// marked up again and the status is sent without a new handshake.
        /// </summary>
        private void STRPingReceived()
            {
            tmrSTRPingReply.Enabled = false;
            if (!strTranConnected)
                {
                strTranConnected = true;
                GlobalClass.DebugData("STRPingReceived");
                STRSendTranslatorStatus(0);
                }
            }

        /// <summary>
        /// The disconnect packet (153) is sent only when the link is marked connected. The ping
        /// timer is stopped at the same time, so no reconnect cycle follows.
        /// </summary>
        private void STRDisconnectTranslator()
            {
            try
                {
                STRSetActiveAddr(-1, -1); // just to make sure not in the middle of a message
                if (strTranConnected)
                    {
                    this.strTranConnected = false;
                    tmrSTRPing.Enabled = false;
                    Byte[] bs = new Byte[3];
                    bs[1] = 153;
                    STRSendPacket(bs);
                    GlobalClass.DebugData("STRDisconnectTranslator");
                    }
                }
            catch (Exception ex)
                {
                GlobalClass.DebugData("STRDisconnectTranslator() - Error:" + ex.Message);
                }
            }

        /// <summary>
        /// Starts the ping timer at 3 s. Each tick arms a reply timeout whose expiry calls
        /// STRConnectTranslator with a port reset, and this loop repeats until a handshake or ping
        /// restores strTranConnected.
        /// </summary>
        private void STRNoTranslator()
            {
            this.StartSTRPingTimer(3000);
            }
        #endregion

        /// <summary>
        /// Same query pattern as STRGetCommPort: -1 when there is no row or on any error, and
        /// otherwise the byte stored in pagerCommPort.
        /// </summary>
        private Int32 PagerGetCommPort()
            {

            Int32 rCommPort = -1; //no setting of 0 in Settings

            SqlConnection cn = new DatabaseConnection().cn;
            try
                {
                SqlCommand command = new SqlCommand("Select pagerCommPort From Settings", cn);
                SqlDataReader reader = command.ExecuteReader();
                if (reader.Read())
                    rCommPort = reader.GetByte(0);

                reader.Close();
                reader.Dispose();
                command.Dispose();
                }
            catch { }
            finally { cn.Dispose(); }; // finally
            return rCommPort;
           
            }

        /// <summary>
        /// The port is opened on demand and kept open. The setting is read only when the port is
        /// closed, so a changed port number takes effect only after PagerCloseCommPort.
        /// </summary>
        private void PagerOpenCommPort()
            {
            try
                {
                if (!this.spPager.IsOpen)
                    {
                    int tCommPort = PagerGetCommPort();
                    if (tCommPort > 0) // 0=none, 1='01', 2='02',...
                        {
                        this.spPager.PortName = "COM" + tCommPort.ToString();
                        this.spPager.Open();
                        }
                    else
                        {
                        GlobalClass.DebugData("PagerOpenCommPort() - No comm port settings - commPort=" + tCommPort.ToString());
                        }
                    }
                }
            catch (Exception ex)
                {
                GlobalClass.DebugData("PagerOpenCommPort() - Error:" + ex.Message);
                PagerCloseCommPort();
                }
            }

        private void PagerCloseCommPort()
            {
            try
                {
                if (this.spPager.IsOpen)
                    this.spPager.Close();
                }
            catch (Exception ex)
                {
                GlobalClass.DebugData("PagerCloseCommPort() - Error:" + ex.Message);
                }
            }

        /// <summary>
        /// Queues the page on the thread pool so the caller does not wait for the port to open or
        /// for the serial write. Pages queued close together can run at the same time on different
        /// threads.
        /// </summary>
        public void SendPage(String capcode, String msg)
            {
            try
                {
                ThreadPool.QueueUserWorkItem(o => SendPageT(capcode, msg));
                }
            catch (Exception ex)
                {
                GlobalClass.DebugData("SendPage() - Error:" + ex.Message);
                }
            }

        private void SendPageT(String capcode, String msg)
            {
            try
                {
                PagerOpenCommPort();
                if (spPager.IsOpen)
                    {
                    // The message is cut to its first 2499 characters, and the checksum is
                    // computed on the shortened text so that it matches what is sent.
                    if (msg.Length > 2499) msg = msg.Substring(0, 2499);
                    String chkSum = PagerCheckSum(capcode, msg);
                    String stx = Convert.ToChar(2).ToString();
                    String etx = Convert.ToChar(3).ToString();
                    String cr = Convert.ToChar(13).ToString();
                    String esc = Convert.ToChar(27).ToString();
                    // Frame layout: STX, capcode, "A14", CR, message, CR, ETX, three-character
                    // checksum, CR, ESC, "PG1", CR. For capcode "1" with an empty message this
                    // gives STX "1A14" CR CR ETX "0?6" CR ESC "PG1" CR.
                    String strSend = stx + capcode + "A14" + cr + msg + cr + etx + chkSum + cr + esc + "PG1" + cr;
                    // +999999A14(message)V7N<esc>PG1 // an example
                    spPager.Write(strSend);
                    }
                }
            catch (Exception ex)
                {
                GlobalClass.DebugData("SendPageT() - Error:" + ex.Message);
                }
            }

        /// <summary>
        /// Sums the character codes of capcode + "A14" + msg, starting from 31, then keeps the low
        /// 12 bits and writes them as three characters. Each hex digit d becomes the character with
        /// code d + 0x30, so the digits 10 to 15 come out as ':' to '?'. Any exception returns an
        /// empty string, and the frame is then sent without a checksum.
        /// </summary>
        private String PagerCheckSum(String capcode, String msg)
            {
            try
                {
                String rVal = "";
                String strTemp = "";
                Char ch;
                // The checksum covers only this text, so the message's own CRs and the STX/ETX
                // framing are left out.
                String cs = capcode + "A14" + msg;
                long cst = 31; //start with the 1 (SOH, start of header)
                int csv;
                for (int i = 0; i < cs.Length; i++)
                    {
                    ch = Convert.ToChar(cs.Substring(i, 1));
                    cst += Convert.ToInt32(ch);
                    }

                //should now be 3 byte cst
                csv = Convert.ToInt32(cst % 4096);

                // X2 gives at least two digits, and values of 256 and above give three. The
                // padding loop adds one '0' only when there are two, so strTemp always has exactly
                // three hex digits, because csv is below 4096.
                cs = csv.ToString("X2");
                for (int i = 1; i <= 3 - cs.Length; i++) //add zeros for missing digits
                    strTemp += "0";

                strTemp += csv.ToString("X2");

                // Worked example for "1A14": 49+65+49+52 = 215, plus 31 = 246, which is "F6" and
                // padded to "0F6". That maps to '0', then 15+48 = 63 = '?', then '6', giving
                // "0?6".
                for (int i = 0; i < 3; i++)
                    {
                    cs = strTemp.Substring(i, 1);
                    csv = Convert.ToInt32("0x" + cs, 16);
                    ch = Convert.ToChar(csv + 0x30);
                    cs = ch.ToString();

                    //at this point, cs is the number of the spot in the checksum
                    rVal += cs;
                    }
                return rVal;
                }
            catch (Exception ex)
                {
                GlobalClass.DebugData("PagerCheckSum() - Error:" + ex.Message);
                return "";
                }
            }

        #region ClientTimer
        /// <summary>
        /// Builds a new Timer on every call and points tmrClients at it. ClientTimer disables the
        /// current one before TestClients calls this again, so only the newest timer is live.
        /// </summary>
        private void StartClientTimer(long checkTime)
            {
            tmrClients = new Timer();
            tmrClients.Elapsed += new ElapsedEventHandler(this.ClientTimer);
            tmrClients.Interval = checkTime;
            tmrClients.Enabled = true;
            }

        private void StopClientTimer()
            {
            tmrClients.Enabled = false;
            }

        /// <summary>
        /// Stopping first keeps a slow TestClients from overlapping the next tick, because the next
        /// timer is created only when it finishes.
        /// </summary>
        private void ClientTimer(object source, System.Timers.ElapsedEventArgs e)
            {
            StopClientTimer();
            TestClients();
            }
        #endregion

        /// <summary>
        /// Pings every logged-in client and drops entries that never logged in. The first check
        /// runs 5 s after start-up, and later checks run 60 s after each check finishes, even if
        /// the check threw.
        /// </summary>
        private void TestClients()
            {
            try
                {
                List<object> removeKeys = new List<object>();
                // Keys are collected first and removed after the loop, because removing entries
                // from the dictionary while enumerating it would invalidate the enumerator.
                foreach (DictionaryEntry entry in clientsList)
                    {
                    HandleClient tc = (HandleClient)entry.Value;
                    if (tc.loggedIn)
                        {
                        tc.SendStream("PING");
                        }
                    else
                        removeKeys.Add(entry.Key);
                    }
                // An exception here or in the loop is swallowed, so some entries can stay until
                // the next check.
                foreach (object key in removeKeys)
                    clientsList.Remove(key);
                }
            catch { }
            // This line is outside the try, so the next check is always scheduled.
            StartClientTimer(60000); // check every minute
            }

        /// <summary>
        /// Runs on its own thread, started by LoadDatabase. It accepts connections until the
        /// service stops, and each new client is handed to a HandleClient that keeps a reference to
        /// this service.
        /// </summary>
        private void ListenForClients()
            {
            Int64 clientNum = 0;
            try
                {
                tcpListener.Start();
                }
            catch (Exception ex)
                {
                GlobalClass.DebugData("ListenForClients Error - " + ex.Message);
                return;
                }

            // AcceptTcpClient blocks. After OnStop sets isStopped and stops the listener, the call
            // throws, the catch swallows it, and the loop condition ends the thread.
            while (!GlobalClass.isStopped)
                {
                try
                    {
                    // The counter goes up before each accept attempt, so a failed accept skips a
                    // number and the keys in clientsList are never reused.
                    clientNum++;
                    TcpClient tcpClient = this.tcpListener.AcceptTcpClient();
                    HandleClient tClient = new HandleClient();
                    // The client is added before StartClient runs, so it is in the list while it
                    // logs in. TestClients removes entries that are still not logged in when it
                    // next runs.
                    clientsList.Add(clientNum, tClient);
                    tClient.StartClient(tcpClient, clientNum, clientsList, this);
                    }
                catch { }
                }
            }

        /// <summary>
        /// Only logged-in clients are told to close, and false is passed to each. Entries stay in
        /// clientsList, and any exception ends the loop without an error.
        /// </summary>
        void CloseAllClients()
            {
            try
                {
                foreach (DictionaryEntry entry in clientsList)
                    {
                    HandleClient tc = (HandleClient)entry.Value;
                    if (tc.loggedIn)
                        tc.CloseConnection(false);
                    }
                }
            catch { }
            }
        }
    }
