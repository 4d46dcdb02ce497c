/*
 * Main window of the program: it builds the form, wires up the call buttons, MJPEG decoders, DTMF
 * serial port and dial timer, then lays out its panels and turns keyboard input into directory
 * actions. The constructor runs in a fixed order. It checks login settings, creates the designer
 * controls, arranges and configures them, sets up hardware checks and timers, and finally resets
 * settings and starts a background worker to load the real ones. Every resize goes through
 * ResizeForm, which refreshes whichever full-screen panel is showing and centres the call, status,
 * caller ID, input and error panels. Keys from both the form and the directory picture reach
 * KeyLog, which either edits the search strings letterStr and letterStr2 or stores a key name in
 * cKey and calls KeyPressed.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Threading;
using System.Data.SqlClient;
using System.Net.Sockets;
using System.IO;
using System.Security.Cryptography;
using System.Timers;
using Microsoft.Win32;
using System.IO.Ports;
using PelviRio.JSON;
using System.Collections;
using System.Management;
using System.ComponentModel;
using ZXing.QrCode.Internal;
using Newtonsoft.Json;
using ZXing;
using ZXing.Common;


namespace PelviRio
{
    public partial class frmMain : Form
    {
        /// <summary>
        /// Public and created with the form; the constructor resets it to defaults before the
        /// background worker fills it in.
        /// </summary>
        public Settings settings = new Settings();
        private string locationName = "";

        private bool sharePhone = false;
        
        /// <summary>
        /// Address and expected value used by the dongle check.
        /// </summary>
        private const int dongleMemAdd = 16;
        private const int dongleValue = 11;

        private string resType = "R";
        
        /// <summary>
        /// Language state and the matching list of language button captions, both created empty
        /// with the form.
        /// </summary>
        private Language language = new Language();
        private List<string> langButtons = new List<string>();

        private System.Media.SoundPlayer sPlayer = new System.Media.SoundPlayer();
        /// <summary>
        /// Starts empty with the form; only its element type (long) is fixed here.
        /// </summary>
        List<long> packages = new List<long>();

        private List<Entry> entries = new List<Entry>();
        /// <summary>
        /// Both tables are filled in the constructor with keys 1 to 3. They map a slot number to
        /// its call button and to that button's dial-location label.
        /// </summary>
        Hashtable cmdCallHash = new Hashtable();
        Hashtable lblCallHash = new Hashtable();
        /// <summary>
        /// Created empty here; nothing in this part of the form adds entries to them.
        /// </summary>
        Hashtable vidRemoteCamHash = new Hashtable();
        Hashtable lblRemoteCamHash = new Hashtable();

        /// <summary>
        /// Both start empty and hold the current number and call as text.
        /// </summary>
        string cNumber = "";
        string cCall = "";

        //Modem
        string spModemTag = "";
        /// <summary>
        /// Declared without an initializer, so this port stays null until something assigns it,
        /// unlike spDTMF, which exists from construction.
        /// </summary>
        private SerialPort spModem;
        string mStrBuffer = "";
        bool skipDongleCheck = false;
        /// <summary>
        /// Demo-mode flags plus the start time and counter that go with them; demoStarted keeps the
        /// default DateTime until set.
        /// </summary>
        bool inDemoMode = false;
        DateTime demoStarted;
        int demoCount;
        bool demoMsgShow = false;

        private bool closeForm = false;
        bool closingForm = false;

        /// <summary>
        /// residentId and drResCall start at 0, which here stands for no resident selected yet.
        /// </summary>
        bool zoneChange = false;
        long residentId = 0;
        long drResCall = 0;

        /// <summary>
        /// modemCommPort starts at 0 and modemDialing at false until a modem is set up.
        /// </summary>
        bool modemDialing = false;
        int modemCommPort = 0;
        
        /// <summary>
        /// Board, relay and port picked for the current operation; each starts at 0.
        /// </summary>
        int cRelayBoard = 0;
        int cRelay = 0;
        int cReplayPort = 0;
        private SerialPort spRelay;
        private SerialPort spRelay2;
        /// <summary>
        /// Indexed by board (0-15) then by one of three slots; relayState and relayStateEnd add a
        /// relay index of 0-32.
        /// </summary>
        private string[,] relayType = new string[16, 3];
        /// <summary>
        /// Three dimensions of 16 boards by 33 relays by 3 slots give 1584 flags, all false when
        /// the form is created.
        /// </summary>
        private bool[, ,] relayState = new bool[16, 33, 3];
        string cCommonLine = "";
        Hashtable cmdSwitchHash = new Hashtable();
        Hashtable cmdVoIPZoneHash = new Hashtable();
        bool relayDataReceived = false;
        bool switchConsoleLedOn = false;
        /// <summary>
        /// One receive buffer for each relay port, so bytes from the two ports are never mixed.
        /// </summary>
        private List<byte> relayBuffer = new List<byte>();
        private List<byte> relay2Buffer = new List<byte>();
        bool checkToDeactivateRelays = false;
        /// <summary>
        /// Board, relay and port of a relay waiting for its end time in cRelayEnd;
        /// checkToDeactivateRelays above flags that such a wait exists.
        /// </summary>
        int cRelayEndB = 0;
        int cRelayEndR = 0;
        int cRelayEndP = 0;
        DateTime cRelayEnd;
        /// <summary>
        /// Same shape as relayState, but holds strings; every entry is null until assigned.
        /// </summary>
        private string[, ,] relayStateEnd = new string[16, 33, 3];


        /// <summary>
        /// One flag per relay port records whether its boards have been checked, and each starts
        /// false.
        /// </summary>
        bool relayBoardsChecked = false;
        bool relay2BoardsChecked = false;

        /// <summary>
        /// Created at declaration. The constructor raises DTR and attaches its DataReceived handler
        /// once, before any port settings arrive from the settings load.
        /// </summary>
        private SerialPort spDTMF = new SerialPort();

        bool entryStarted = false;

        /// <summary>
        /// Photo boxes and photo captions kept as two separate lists.
        /// </summary>
        List<PictureBox> resPhotos = new List<PictureBox>();
        List<string> lblPhotos = new List<string>();
        Bitmap bTempPhoto;

        bool notesChanged = false;
        bool notesHasFocus = false;

        /// <summary>
        /// Background bitmap and its overlay, drawn with the cTrans opacity during transitions;
        /// bgOverlayOn says whether the overlay is used.
        /// </summary>
        Bitmap bgImage;
        /// <summary>
        /// Opacity used for image transitions; 1.0 means fully shown.
        /// </summary>
        float cTrans = 1.0F;

        List<string> bgImages = new List<string>();

        int iIndex = 0;
        Bitmap bgOverlay;
        bool bgOverlayOn = false;
        /// <summary>
        /// The keyboard starts at 1000 by 205 pixels. defaultKeyboardWidth keeps the starting width
        /// so keyboardWidth can change and still be compared with it.
        /// </summary>
        int keyboardHeight = 205;
        int keyboardWidth = 1000;
        int defaultKeyboardWidth = 1000;
        /// <summary>
        /// Widest the call panel may be; ResizeForm caps pnlCall at this width and shrinks it only
        /// when the window is narrower than 721.
        /// </summary>
        int pnlCallWidth_default = 713;
        List<string> holidayImages = new List<string>();

        /// <summary>
        /// Staff id for the security code, 0 until one is set, plus flags for how the code was
        /// entered.
        /// </summary>
        long secCodeStaffId = 0;
        bool secCodeKeyboardEntry = false;
        bool keyButPressed = false;

        Image installerLogo = null;
        bool directoryLocked = false;

        /// <summary>
        /// Weather display state: the flag, last readings, last location looked up and the parsed
        /// weather result, all empty until the weather worker runs.
        /// </summary>
        bool showWeather = false;
        string weatherTmp = "";
        string weatherIcon = "";
        Bitmap weatherImage = null;
        string lastZip = "";
        string lastLatitude = "";
        string lastLongitude = "";
        Weather weatherJSON = null;
        string currentCity = "";
        string currentState = "";

        /// <summary>
        /// Resident list shown in the directory; LoadNames rebuilds it as the search strings
        /// change.
        /// </summary>
        List<Resident> names = new List<Resident>();
        /// <summary>
        /// -1 means no line is selected in the directory.
        /// </summary>
        int selectLineX = -1;
        int selectLineY = -1;

        //mouse directory scroll
        bool mouseDown = false;
        /// <summary>
        /// State for dragging the directory with the mouse: where the press started, the picture's
        /// top at that moment, and the drawing offsets that bound the scroll.
        /// </summary>
        bool mouseMove = false;
        int mouseStart = 0;
        int picTopStart = 0;
        DateTime mouseDownTime;
        int startDrawingTop = 0;
        int drawingHeight = 0;
        int maxDrawingTop = 0;
        /// <summary>
        /// -1 means no name is selected.
        /// </summary>
        int cNameIndex = -1;
        string closeButtonText = "Close";
        bool packageIconClicked = false;

        int rOffset = 0;

        /// <summary>
        /// Three slots, each null until assigned.
        /// </summary>
        string[] letters = new string[3];

        bool kbMouseDown = false;

        /// <summary>
        /// Fixed pixel spacing and offsets used when laying out drawn items.
        /// </summary>
        int hSpacing = 4;
        int vSpacing = 4;
        int xOffset = 3;
        int yOffset = 12;
        int yOffsetEdit = 5;
        int yOffsetEditC = 63;

        /// <summary>
        /// cKey names the last key passed to KeyPressed, such as "up", "down", "A" or "5".
        /// letterStr and letterStr2 are the search strings that Backspace trims and Escape
        /// inspects.
        /// </summary>
        string cKey = "";
        string letterStr = "";
        string letterStr2 = "";

        //qwikid
        List<QwikID> callers = new List<QwikID>();
        /// <summary>
        /// -1 means no QwikID caller is selected.
        /// </summary>
        int cQwikIDIndex = -1;
        int qwikIDSelX = 0;
        int qwikIDSelY = 0;
        Bitmap tQwikIDPhoto;
        Bitmap tCallBoxPhoto;
        string lQwikIDPhoto = "";
        string lCallBoxPhoto = "";

        long packageAdded = 0;

        //Video
        private MjpegDecoder m_mjpeg;
        /// <summary>
        /// Separate decoder from m_mjpeg, with its own FrameReady handler, so two MJPEG streams can
        /// be decoded at once.
        /// </summary>
        private MjpegDecoder m_mjpeg_qc;

        /// <summary>
        /// Starts with logNextImage set to false in the constructor, so it keeps no frame until
        /// that flag is set.
        /// </summary>
        MjpegDecoder_Log m_mjpeg_log;
        long logIPCamImageResId = 0;

        /// <summary>
        /// These timers are static, so a single instance of each is shared by every frmMain object
        /// rather than created per form. As System.Timers.Timer objects they raise Elapsed on
        /// thread-pool threads unless a synchronizing object is set.
        /// </summary>
        private static System.Timers.Timer tmrRelay;

        //Photo Timer
        private static System.Timers.Timer tmrPhoto;

        //Call Ringing
        private static System.Timers.Timer tmrPhoneRing;
        /// <summary>
        /// Text tags stored next to timers so their handlers can tell which case started them.
        /// </summary>
        string tmrPhoneRingTag = "";

        //STR Call
        private static System.Timers.Timer tmrSTRCallDown;

        //Max Call Len
        private static System.Timers.Timer tmrMaxCallLen;

        //Other Sounds
        private static System.Timers.Timer tmrCall;
        private int tmrCallTag = 0;

        //Hub
        private static System.Timers.Timer tmrHubReconnect;
        private static System.Timers.Timer tmrHubTest;

        //Active STR Line
        private static System.Timers.Timer tmrSTRLineActive;

        //Wave Repeat
        private static System.Timers.Timer tmrWaveRepeat;
        string tmrWaveRepeatTag = "";

        //Error Timer
        private static System.Timers.Timer tmrError;

        //Database Retry Timer
        private static System.Timers.Timer tmrDatabase;

        //AMC
        private static System.Timers.Timer tmrAMReconnect;
        private static System.Timers.Timer tmrAMTest;
        /// <summary>
        /// Created with the form; its Elapsed handler is attached near the end of the constructor.
        /// </summary>
        DialPhoneTimer tmrDialPhone = new DialPhoneTimer();

        //relay activation
        List<ActivateRelaysTimer> activateRelaysTimers = new List<ActivateRelaysTimer>();

        //STR Calls
        long strActiveCallAddr1 = -1;
        long strActiveCallAddr2 = -1;
        string transferAddr1 = "";
        string transferAddr2 = "";
        string strTranStatus = "";

        private static System.Timers.Timer tmrSTRCallTimer;
        /// <summary>
        /// Created unconnected at declaration; hubStream stays null until a connection provides a
        /// stream, and hubBuffer collects received text.
        /// </summary>
        TcpClient tcpHub = new TcpClient();
        private NetworkStream hubStream;
        StringBuilder hubBuffer = new StringBuilder();
        /// <summary>
        /// Call number, button and resident id tracked for the current multi-call, each starting at
        /// 0.
        /// </summary>
        private int strCallMultiNum = 0;
        private int strCallMultiButton = 0;
        private long strCallMultiResId = 0;
        private bool strEmergencyCall = false;
        private int strLineActive = 0;
        /// <summary>
        /// Device error count and the test and reset flags that go with it.
        /// </summary>
        private int strDeviceErrCount = 0;
        private bool noSTRTest = false;
        private bool strAllowCloseBeforeReset = false;
        /// <summary>
        /// Pending input calls are kept in two lists, one per source; cInputCallInovonics records
        /// which list the shown call came from.
        /// </summary>
        List<STRInputCall> strInputCalls = new List<STRInputCall>();
        List<InovonicsInputCall> inovonicsInputCalls = new List<InovonicsInputCall>();
        bool closedByHub = false;
        private static System.Timers.Timer tmrDeliveryButton;
        int flashError = 0;
        bool errorSounded = false;
        private static System.Timers.Timer tmrVoIPCallDown;
        private Bitmap tInputCallPhoto;
        private string lInputCallPhoto = "";
        private long cInputCallID = 0;
        private bool cInputCallInovonics = false;   // the call shown is an Inovonics one (the two tables share ids)
        /// <summary>
        /// Relay names stored as text for the active call of each source, empty when none is set.
        /// </summary>
        private string strActiveRelay = "";
        private string strActiveRelay2 = "";
        private string inovonicsActiveRelay = "";
        private string inovonicsActiveRelay2 = "";
        private string inovonicsNetStatus = "";

        //call down sound
        private static System.Timers.Timer tmrCallDownSound;
        /// <summary>
        /// Tag and id for the call-down sound timer, both 0 at start.
        /// </summary>
        private int tmrCallDownSoundTag = 0;
        private int tmrCallDownSoundId = 0;

        //weather
        private static System.Timers.Timer tmrWeather;
        private static System.Timers.Timer tmrWeatherDisplayClose;

        //Hold Button for Admin
        private static System.Timers.Timer tmrHoldButton;
        private static System.Timers.Timer tmrDirScroll;
        private static System.Timers.Timer tmrUrgent;
        private static System.Timers.Timer tmrModemData;
        private static System.Timers.Timer tmrQRCode;

        /// <summary>
        /// Same pattern as the hub connection: an unconnected client, a stream set later and a text
        /// buffer.
        /// </summary>
        TcpClient tcpAM = new TcpClient();
        private NetworkStream amStream;
        StringBuilder amBuffer = new StringBuilder();
        long instId = 0;
        bool inovonicsAllowCloseBeforeReset = false;
        int inovonicsDeviceErrCount = 0;
        /// <summary>
        /// Seconds counter used when a shunt is lifted.
        /// </summary>
        bool usingInovonics = false;
        //Unshunting verification
        int shuntSeconds = 0;
        //VoIP
        List<HolePunchC> videoFeeds = new List<HolePunchC>();
        private string sipDomain = "";
        private string sipOutboundProxy = "";
        /// <summary>
        /// -1 means no VoIP line is in use; lines are counted up to voipLines.
        /// </summary>
        private int cVoIPLineNo = -1;
        /// <summary>
        /// Upper bound for cVoIPLineNo, fixed at 20 line numbers.
        /// </summary>
        private int voipLines = 20;

        private static System.Timers.Timer tmrClean;
        private static System.Timers.Timer tmrVikingBox;

        /// <summary>
        /// Client created unconnected. golmarCancelCall and golmarPlaceCall hold a pending cancel
        /// request and a pending call as text.
        /// </summary>
        TcpClient golmarClient = new TcpClient();
        private NetworkStream golmarClientStream;
        private bool golmarCancelCall = false;
        private string golmarPlaceCall = "";
        string vikingBox = "";
        /// <summary>
        /// Assigned a BarcodeReader in the constructor and null before then.
        /// </summary>
        IBarcodeReader qrReader;
        private bool clean = false;

        string floorLabel = "FL:";

        /// <summary>
        /// Runs even when another instance is detected; the message box is shown and start-up then
        /// continues.
        /// </summary>
        public frmMain()
        {
            // The running-instance check happens before any setup, so its message box can appear
            // before the form's controls exist.
            if (AppAlreadyRunning()){
                MsgBox("PelviRio is already running!", false, true);
            }

            // The "FL:" initial value is always overwritten here, so floor labels start empty.
            floorLabel = "";
            
            // Enable double buffering
            this.SetStyle(ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint | ControlStyles.DoubleBuffer, true);
            
            // Database login settings are checked before InitializeComponent, so no form controls
            // may be touched inside it.
            CheckDBLoginSettings();
            
            // Creates every designer control; from here on, the code may use the control fields.
            InitializeComponent();
            
            // If any later step throws, the remaining steps are skipped and a single message box
            // appears. For example, an exception in CheckForDongle means SetupTimers never runs
            // and settings are never loaded.
            try{
                // Set again after InitializeComponent, repeating the style set above the designer
                // code.
                this.SetStyle(ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint | ControlStyles.DoubleBuffer, true);

                // Keys 1-3 match the three call buttons and their dial-location labels, so code
                // can look up a button and its label by the same slot number.
                cmdCallHash.Add(1, cmdCall1);
                cmdCallHash.Add(2, cmdCall2);
                cmdCallHash.Add(3, cmdCall3);

                lblCallHash.Add(1, lblDialLocation1);
                lblCallHash.Add(2, lblDialLocation2);
                lblCallHash.Add(3, lblDialLocation3);

                // The title is built from Major.Minor.Build of the running assembly's version.
                System.Version Ver = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version;
                this.Text = "PelviRio v" + Ver.Major + "." + Ver.Minor + "." + Ver.Build;
                // Called before the first log line is written.
                CheckAppFolder(GlobalClass.appDataPath);
               
                // The log line includes the revision number, which the title bar leaves out.
                GlobalClass.Log("PelviRio v" + Ver.Major + "." + Ver.Minor + "." + Ver.Build + "." + Ver.Revision + " Started");


                // All three full-screen panels fill the client area and sit on top of each other;
                // SetPanel and the visibility flags decide which one is active.
                pnlLoading.Dock = DockStyle.Fill;
                picWelcome.Dock = DockStyle.Fill;
                pnlDirectory.Dock = DockStyle.Fill;

                // The loading panel is shown and brought to the front first, so it covers the
                // other two until loading is done.
                pnlLoading.BackColor = Color.FromArgb(0, 78, 152);
                pnlLoading.Visible = true;
                pnlLoading.BringToFront();
                CenterLoading();

                picWelcome.BackColor = Color.Black;
                pnlDirectory.BackColor = Color.Black;

                //buttons overlapping
                cmdSTRAckCall.Left = cmdSTRCallRes.Left;
                cmdSTRAckCall.Top = cmdSTRCallRes.Top;

                // Both extra door monitor images move to the exact position of the Off image, so
                // all three overlap.
                picDoorMonitorOn.Left = picDoorMonitorOff.Left;
                picDoorMonitorOn.Top = picDoorMonitorOff.Top;

                picDoorMonitorShunt.Left = picDoorMonitorOff.Left;
                picDoorMonitorShunt.Top = picDoorMonitorOff.Top;

                // One ToolTip instance provides the hover text for all three door monitor images.
                ToolTip tDoorMonitor = new ToolTip();
                tDoorMonitor.SetToolTip(this.picDoorMonitorOff, "Enable Door Monitor");

                tDoorMonitor.SetToolTip(this.picDoorMonitorOn, "Door Monitor On");

                tDoorMonitor.SetToolTip(this.picDoorMonitorShunt, "Door Monitor Shunted");

                vidEntry.LicenseKey = "YOUR_VIDEOCAP_LICENSE_KEY";

                // One reader is created here and kept for the form's lifetime.
                qrReader = new BarcodeReader();

                // Each decoder gets its own handler, so frames from each stream arrive in a
                // separate method.
                m_mjpeg = new MjpegDecoder();
                m_mjpeg.FrameReady += new EventHandler<FrameReadyEventArgs>(mjpeg_FrameReady);

                m_mjpeg_qc = new MjpegDecoder();
                m_mjpeg_qc.FrameReady += new EventHandler<FrameReadyEventArgs>(mjpeg_qc_FrameReady);

                m_mjpeg_log = new MjpegDecoder_Log();
                m_mjpeg_log.FrameReady += new EventHandler<FrameReadyEventArgs>(mjpeg_log_FrameReady);
                // Logging of frames is off from the start.
                m_mjpeg_log.logNextImage = false;

                // Keyboard size is checked before the minimum size is set. SetMinimumFormSize
                // measures the frame from the form's size at this point.
                CheckKeyboardSize();
                SetMinimumFormSize();

                // TopMost is skipped in the designer so the form does not cover the IDE while
                // being edited.
                if (!InDesignMode())
                {
                    TopMost = true;
                }
               

                // Dongle and run-on-startup checks happen after the controls are laid out and
                // before the photos folder check.
                CheckForDongle();
                CheckForRunOnStartup();

                CheckPhotosFolder();

                // Panels are placed before the timers are set up.
                SetPanelLocations();

                SetupTimers();

                // DTR is raised before the port is opened; the DTMF handler is attached once here
                // for the form's lifetime.
                spDTMF.DtrEnable = true;
                spDTMF.DataReceived += new SerialDataReceivedEventHandler(spDTMF_DataReceived);

                // Defaults are reset first so the background load starts from a known state; the
                // real values arrive later on the worker thread.
                settings.ResetSettings();
                bgwLoadSettings.RunWorkerAsync();

                // The handler is attached after the settings worker has been started, so that
                // worker may already be running by this point.
                tmrDialPhone.Elapsed += new ElapsedEventHandler(tmrDialPhone_Tick);

            }
            catch (Exception error) {
                // Shows the exception message after a fixed heading and leaves the form in
                // whatever state the failed step reached.
                MsgBox("An error occured when loading PelviRio!\n\n" + error.Message, true, true);
            }
        }
        /// <summary>
        /// Sets the smallest window size so that the client area is never below 600 x 460. The
        /// frame size is worked out from the difference between the outer size and
        /// WindowWidth/WindowHeight; for example a 16 x 39 frame gives a minimum of 616 x 499.
        /// </summary>
        private void SetMinimumFormSize()
        {
            //set minimum form width
            try
            {
                int widthDiff = this.Width - WindowWidth();
                int heightDiff = this.Height - WindowHeight();
                this.MinimumSize = new System.Drawing.Size(600+widthDiff, 460 + heightDiff);

            }
            catch {
                // Any failure is ignored, and the form keeps its previous MinimumSize.
                ;
            }
        }
        
        /// <summary>
        /// Every resize goes through ResizeForm, so panel layout and keyboard size follow the
        /// window at once.
        /// </summary>
        private void frmMain_Resize(object sender, EventArgs e)
        {
            ResizeForm();
        }

        /// <summary>
        /// Fits the fixed-width panels to the window and centres them. The call panel is capped at
        /// its default width of 713 and otherwise kept 8 pixels narrower than the window. In a 600
        /// wide window it becomes 592 wide with its left edge at 300 - 296 = 4.
        /// </summary>
        private void ResizeForm()
        {
            // Refreshes the visible full-screen panel first, then measures the client area for the
            // fixed-width panels.
            SetPanel();

            int w = WindowWidth();
            int h = WindowHeight();

            // For example, a 1024 wide window gives 1016, which is above 713, so the panel stays
            // at 713. A 700 wide window gives 692.
            if (w - 8 < pnlCallWidth_default)
            {
                pnlCall.Width = w - 8;
            }
            else
            {
                pnlCall.Width = pnlCallWidth_default;
            }
            // The status, caller ID, input and error panels copy the call panel width, so set that
            // width first.
            pnlStatus.Width = pnlCall.Width;

            pnlCallerID.Width = pnlCall.Width;
            pnlSTRInput.Width = pnlCall.Width;

            pnlErrors.Width = pnlCall.Width;
            // The error panel height is fixed at 401 each time regardless of window height.
            pnlErrors.Height = 401;
            
            // Centring uses integer division. With w = 1025 and width 713 the left edge is 512 -
            // 356 = 156.
            pnlCall.Left = (w  / 2) - (pnlCall.Width / 2);
            pnlStatus.Left = (w / 2) - (pnlStatus.Width / 2);
            pnlStatus.Top = (h / 2) - (pnlStatus.Height / 2);
            
            pnlCallerID.Left = (w / 2) - (pnlCallerID.Width / 2);
            pnlCallerID.Top = (h / 2) - (pnlCallerID.Height / 2);
            
            pnlSTRInput.Left = (w / 2) - (pnlSTRInput.Width / 2);
            // The vertical position comes from half the list's Top, not from the panel height as
            // it does for the other panels.
            pnlSTRInput.Top = (h / 2) - (lstSTRInputCalls.Top / 2);
            
            pnlErrors.Left = (w / 2) - (pnlErrors.Width / 2);
            pnlErrors.Top = (h / 2) - (pnlErrors.Height / 2);

            // The photo panel is aligned to the right edge instead of being centred.
            pnlPhoto.Left = w - pnlPhoto.Width;
            
            // The instruction label is 20 pixels narrower than the call panel.
            lblCallInstr.Width = pnlCall.Width - 20;

            lblNoContacts.Left = (pnlCall.Width / 2) - (lblNoContacts.Width / 2);
            
            // The call length label is set to the status label's width, which is 3 narrower than
            // the status panel.
            lblStatus.Width = pnlStatus.Width - 3;
            lblCallLen.Width = lblStatus.Width;
            
            // The progress bar and cancel button are centred inside the status label's width, not
            // the panel's.
            pBar.Left = (lblStatus.Width / 2) - (pBar.Width / 2);
            cmdStatusCancel.Left = (lblStatus.Width / 2) - (cmdStatusCancel.Width / 2);

            // The keyboard is checked last, after the panels have their new sizes.
            CheckKeyboardSize();
        }

        /// <summary>
        /// The base OnKeyDown is not called, so every key goes through KeyLog and nothing else.
        /// </summary>
        protected override void OnKeyDown(KeyEventArgs keyEvent)
        {
            KeyLog(keyEvent.KeyCode, keyEvent.KeyValue);
        }
        /// <summary>
        /// Keys pressed while the directory picture has focus go to the same KeyLog as form keys,
        /// so both behave the same.
        /// </summary>
        private void picDirectory_PreviewKeyDown(object sender, PreviewKeyDownEventArgs keyEvent)
        {
            KeyLog(keyEvent.KeyCode, keyEvent.KeyValue);
        }
        /// <summary>
        /// Return, Escape and Space first close the welcome screen if it is open. Other keys act
        /// only while the directory panel is showing. Searches go through CloseButton and
        /// LoadNames, and navigation keys go through cKey and KeyPressed.
        /// </summary>
        private void KeyLog(Keys keyCode, int keyValue)
        {
            if (keyCode == Keys.Return)
            {
                if (picWelcome.Visible)
                {
                    CloseWelcomeScreen();
                    return;
                }
                
                // Return only acts while a search is in progress; with both search strings empty
                // it falls through to the directory key handling below.
                if (letterStr != "" || letterStr2 != "")
                {
                    CloseButton();
                    return;
                }
            }
            else if (keyCode == Keys.Escape)
            {
                if (picWelcome.Visible)
                {
                    CloseWelcomeScreen();
                    return;
                }

                // Stays empty when fewer than four characters were typed, so none of the
                // four-letter keywords can match.
                string text = "";
                // Only the last four typed characters are compared, so an admin keyword is
                // recognised however much was typed before it; shorter input can never match a
                // four-letter keyword.
                if (letterStr2.Length >= 4)
                {
                    text = letterStr2.Substring(letterStr2.Length - 4, 4);
                }
                // A recognised keyword (or a trailing "CLEAN") replaces both search strings with
                // "*" before CloseButton runs, so Escape after a keyword takes that path instead
                // of simply clearing the search.
                if (text == "EXIT" || text == "ZONE" || text == "EDIT" || text == "VIEW" || text == "LOGS" || text == "WIPE" || letterStr2.EndsWith("CLEAN"))
                {
                    letterStr = "*";
                    letterStr2 = "*";
                }
                CloseButton();
                return;
            }
            else if (keyCode == Keys.Space)
            {
                // With the welcome screen hidden, Space reaches the directory block but matches
                // none of its branches, so it does nothing.
                if (picWelcome.Visible)
                {
                    CloseWelcomeScreen();
                    return;
                }

            }
            // Directory keys are only handled while the directory panel is showing; on other
            // panels they are ignored here.
            if (pnlDirectory.Visible)
            {
                // Backspace trims one character from each non-empty search string and reloads the
                // names; with both strings already empty it acts like the close button instead.
                if (keyCode == Keys.Back)
                {
                    if (letterStr != "" || letterStr2 != "")
                    {
                        if (letterStr != "")
                        {
                            // Both strings are trimmed separately, so if one is already empty only
                            // the other loses a character.
                            letterStr = letterStr.Substring(0, letterStr.Length - 1);
                        }
                        if (letterStr2 != "")
                        {
                            letterStr2 = letterStr2.Substring(0, letterStr2.Length - 1);
                        }
                        PlaySound("tick.wav", false);
                        // After trimming, the tick sound plays and the list reloads from the
                        // shorter strings.
                        LoadNames(false, false);
                        return;

                    }
                    else
                    {
                        // With no search typed, Backspace acts like the close button.
                        CloseButton();    
                    }

                }
                else if (keyCode == Keys.Up)
                {
                    // The arrow keys pass "up" or "down" through cKey rather than as a key code.
                    cKey = "up";
                    KeyPressed(true);
                }
                else if (keyCode == Keys.Down)
                {
                    cKey = "down";
                    KeyPressed(true);
                }
                else if (keyValue >= 65 && keyValue <= 90)
                {
                    cKey = keyCode.ToString();
                    KeyPressed(true);
                }
                else if (keyValue >= 48 && keyValue <= 57)
                {
                    // Values 48 to 57 are the top-row digits; for example, 53 - 48 gives "5".
                    cKey = (keyValue - 48).ToString();
                    KeyPressed(true);
                }
                else if (keyValue >= 96 && keyValue <= 105)
                {
                    // Values 96 to 105 are the keypad digits; 101 - 96 gives "5", the same cKey as
                    // the top-row key.
                    cKey = (keyValue - 96).ToString();
                    KeyPressed(true);
                }
            }


        }
        /// <summary>
        /// Only the panel that is showing gets re-laid out, checked in the order loading, welcome,
        /// directory.
        /// </summary>
        private void SetPanel()
        {
            if (pnlLoading.Visible)
            {
                // The loading animation is re-centred only while the loading panel is showing.
                CenterLoading();
            }
            else if (picWelcome.Visible)
            {
                picWelcome.Invalidate();
            }
            else if (pnlDirectory.Visible)
            {
                picDirectory.Invalidate();
            }
        }

        /// <summary>
        /// Centres the animation panel inside the loading panel. For example, a 1024 by 768 panel
        /// with a 200 by 100 animation gives left 412 and top 334.
        /// </summary>
        private void CenterLoading()
        {
            pnlLoadingAnim.Left = (pnlLoading.Width / 2) - (pnlLoadingAnim.Width / 2);
            pnlLoadingAnim.Top = (pnlLoading.Height / 2) - (pnlLoadingAnim.Height / 2);
        }

        //Controls
        private System.ComponentModel.IContainer components;
        /// <summary>
        /// Controls created by the designer code. The panels use BufferedPanel.
        /// </summary>
        private BufferedPanel pnlLoading;
        private BufferedPanel pnlLoadingAnim;
        private System.Windows.Forms.PictureBox picLoadingLogo;
        private System.Windows.Forms.PictureBox picLoadingAnim;
        /// <summary>
        /// These System.Windows.Forms timers raise Tick on the UI thread, unlike the
        /// System.Timers.Timer fields above.
        /// </summary>
        private System.Windows.Forms.Timer tmrClock;
        private System.IO.FileSystemWatcher fswSlideShowPics;
        private System.ComponentModel.BackgroundWorker bgwSlideShowPic;
        /// <summary>
        /// Started at the end of the constructor to load settings off the UI thread.
        /// </summary>
        private System.ComponentModel.BackgroundWorker bgwLoadSettings;
        private System.Windows.Forms.Timer tmrSlide;
        private System.Windows.Forms.PictureBox picWelcome;
        private System.Windows.Forms.PictureBox picDirectory;
        private System.Windows.Forms.Timer tmrImageTrans;
        private System.ComponentModel.BackgroundWorker bgwWeather;
        private BufferedPanel pnlDirectory;
        private System.Windows.Forms.Timer tmrDirMoveReset;
        private System.Windows.Forms.Timer tmrDirMove;
        private System.Windows.Forms.PictureBox picKeyboard;
        private System.Windows.Forms.Timer tmrKeyboard;
        private System.Windows.Forms.PictureBox picDirHeader;
        private System.Windows.Forms.PictureBox picKeyboardBG;
        private System.Windows.Forms.Label lblInstructions;
        private System.Windows.Forms.Timer tmrPlayWelcome;
        private System.Windows.Forms.Timer tmrShowWelcome;
        private System.Windows.Forms.Timer tmrPlayContact;
        private System.Windows.Forms.Timer tmrLanguageReset;
        private System.Windows.Forms.Label lblLoading;
        /// <summary>
        /// ActiveX video capture control; its license key is set in the constructor right after
        /// InitializeComponent.
        /// </summary>
        private AxVIDEOCAPLib.AxVideoCap vidEntry;
        private System.Windows.Forms.Timer tmrDongle;
        private BufferedPanel pnlSecCode;
        private System.Windows.Forms.Button cmdSecCode0;
        private System.Windows.Forms.Button cmdSecCode9;
        private System.Windows.Forms.Button cmdSecCode8;
        private System.Windows.Forms.Button cmdSecCode7;
        private System.Windows.Forms.Button cmdSecCode6;
        private System.Windows.Forms.Button cmdSecCode5;
        private System.Windows.Forms.Button cmdSecCode4;
        private System.Windows.Forms.Button cmdSecCode3;
        private System.Windows.Forms.Button cmdSecCode2;
        private System.Windows.Forms.Label lblSecCode;
        private System.Windows.Forms.Button cmdSecCode1;
        private System.Windows.Forms.TextBox txtSecCode;
        private System.Windows.Forms.Button cmdSecCodeOK;
        private System.Windows.Forms.Button cmdSecCodeCancel;
        private System.Windows.Forms.Timer tmrShowKeyboardAnim;
        private System.Windows.Forms.Timer tmrLoadSettings;
        private BufferedPanel pnlCall;
        private System.Windows.Forms.Button cmdCall2;
        private System.Windows.Forms.Label lblName3;
        private System.Windows.Forms.Label lblCallInstr;
        private System.Windows.Forms.Button cmdCancelCall;
        private System.Windows.Forms.Button cmdCall3;
        private System.Windows.Forms.Button cmdCall1;
        private System.Windows.Forms.PictureBox picPackage;
        private System.Windows.Forms.Label lblDialLocation3;
        private System.Windows.Forms.Label lblDialLocation2;
        private System.Windows.Forms.Label lblDialLocation1;
        private System.Windows.Forms.Label lblCallSuite;
        private System.Windows.Forms.Label lblSuite;
        private System.Windows.Forms.Label lblCallName;
        private System.Windows.Forms.PictureBox picNotes;
        private System.Windows.Forms.PictureBox picMessage;
        private System.Windows.Forms.PictureBox picPhotoId;
        private System.Windows.Forms.Label lblNoContacts;
        private System.Windows.Forms.PictureBox picPackageDis;
        private System.Windows.Forms.Timer tmrCallBox;
        private System.Windows.Forms.Label lblTenantAccess;
        private System.Windows.Forms.Timer tmrTenantAccess;
        private BufferedPanel pnlStatus;
        private System.Windows.Forms.PictureBox picHandset;
        private System.Windows.Forms.Label lblStatus;
        private System.Windows.Forms.Button cmdStatusCancel;
        private System.Windows.Forms.Label lblCallLen;
        private System.Windows.Forms.ProgressBar pBar;
        private BufferedPanel pnlSwitches;
        private BufferedPanel pnlCallerID;
        private System.Windows.Forms.PictureBox picCallerID;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Button cmdHideCallerID;
        private System.Windows.Forms.Label lblReceive;
        private BufferedPanel pnlPicCallerIDBG;
        private BufferedPanel pnlPhoto;
        private System.Windows.Forms.PictureBox picPhoto;
        private System.Windows.Forms.Label lblPhoto;
        private BufferedPanel pnlContactPhoto;
        private BufferedPanel pnlNotes;
        private System.Windows.Forms.TextBox txtNotes1;
        private BufferedPanel pnlPackages;
        private BufferedPanel pnlMessage;
        private System.Windows.Forms.PictureBox picCallBoxTab;
        private System.Windows.Forms.PictureBox picBoxDropShadow;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Label lblMessage;
        private System.Windows.Forms.TextBox txtMessage;
        private System.Windows.Forms.CheckBox chkEmail;
        private System.Windows.Forms.CheckBox chkPager;
        private System.Windows.Forms.Button cmdSendMessage;
        private System.Windows.Forms.Button cmdAddPackage;
        private System.Windows.Forms.ComboBox cboPackageTypes;
        private System.Windows.Forms.Button cmdAllPickedUp;
        private System.Windows.Forms.Button cmdDeletePackage;
        private System.Windows.Forms.Button cmdSelPickUp;
        private System.Windows.Forms.ListView lstPackages;
        private System.Windows.Forms.ColumnHeader columnHeader1;
        private System.Windows.Forms.ColumnHeader columnHeader2;
        private System.Windows.Forms.ColumnHeader columnHeader3;
        private System.Windows.Forms.ColumnHeader columnHeader4;
        private System.ComponentModel.BackgroundWorker bgwLogin;
        private System.ComponentModel.BackgroundWorker bgwHub;
        private System.Windows.Forms.PictureBox picSTRLineActive;
        private BufferedPanel pnlSTRInput;
        private System.Windows.Forms.Label lblSTRInputDescr;
        private System.Windows.Forms.Label lblSTRInputDateTime;
        private System.Windows.Forms.Label lblSTRInputName;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.Label lblSTRNumCalls;
        private System.Windows.Forms.Label lblSTRInputBld;
        private System.Windows.Forms.Label lblSTRInputSuite;
        private System.Windows.Forms.Label lblSTRInputBldL;
        private System.Windows.Forms.Label lblSTRInputSuiteL;
        private System.Windows.Forms.Label lblSTRCallResetMsg;
        private System.Windows.Forms.Button cmdSTRClose;
        private System.Windows.Forms.PictureBox picSTRPhoto;
        private System.Windows.Forms.TextBox txtSTRInputNotes;
        private System.Windows.Forms.Button cmdSTRCallRes;
        private System.Windows.Forms.Button cmdSTRAckCall;
        private System.Windows.Forms.ListView lstSTRInputCalls;
        private System.Windows.Forms.ColumnHeader columnHeader5;
        private System.Windows.Forms.ColumnHeader columnHeader6;
        private System.Windows.Forms.ColumnHeader columnHeader7;
        private System.Windows.Forms.ColumnHeader columnHeader8;
        private System.Windows.Forms.PictureBox picDoorMonitorOff;
        private System.Windows.Forms.PictureBox picDoorMonitorShunt;
        private System.Windows.Forms.PictureBox picDoorMonitorOn;
        private BufferedPanel pnlShunt;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.Button cmdShunt0;
        private System.Windows.Forms.Button cmdShunt4;
        private System.Windows.Forms.Button cmdShunt3;
        private System.Windows.Forms.Button cmdShunt2;
        private System.Windows.Forms.Button cmdShunt1;
        private System.Windows.Forms.PictureBox picErrors;
        private BufferedPanel pnlErrors;
        private BufferedPanel pnlQwikCams;
        private System.Windows.Forms.Label lblQwikCam;
        private System.ComponentModel.BackgroundWorker bgwLoginAM;
        private System.ComponentModel.BackgroundWorker bgwAM;
        /// <summary>
        /// ActiveX SIP user agent control created by the designer code.
        /// </summary>
        private AxVAXSIPUSERAGENTOCXLib.AxVaxSIPUserAgentOCX vaxVoip;
        private BufferedPanel pnlVoIPZones;
        private System.Windows.Forms.Label lblCallBuilding;
        private System.Windows.Forms.Label lblBuilding;
        private System.Windows.Forms.PictureBox picContactPhoto;
        private System.Windows.Forms.Label lblContactPhoto;
        private BufferedPanel pnlTakePhotos;
        private System.Windows.Forms.Button cmdTakePhoto;
        private System.Windows.Forms.PictureBox picCloseTakePhotos;
        private System.Windows.Forms.Label lblTakePhoto;
        private System.Windows.Forms.Label label6;
        private System.Windows.Forms.PictureBox picPhotoVerify;
        private BufferedPanel pnlContactPhotoTbl;
        private System.Windows.Forms.TableLayoutPanel tblContactPhoto;
        private System.Windows.Forms.PictureBox picTakeAddPhoto;
        private System.Windows.Forms.ComboBox cboTakePhotos;
        private BufferedPanel pnlPhotoVerify;
        private BufferedPanel pnlPhotoDescr;
        private System.Windows.Forms.Button cmdSavePhoto;
        private System.Windows.Forms.TextBox txtPhotoDescr;
        private System.Windows.Forms.Label label7;
        private System.Windows.Forms.Label lblPhotoVerify;
        private System.Windows.Forms.Button cmdPhotoVerifyNo;
        private System.Windows.Forms.Button cmdPhotoVerifyYes;
        private System.Windows.Forms.Label label8;
        private System.Windows.Forms.ContextMenuStrip contextMenuStrip1;
        private System.Windows.Forms.PictureBox picQwikCam;
        private BufferedPanel pnlAnsweredByApp;
        private System.Windows.Forms.Label label9;
        private System.Windows.Forms.PictureBox pictureBox1;
        private System.Windows.Forms.Label lblAnsweredByApp_Close;
        private System.Windows.Forms.Timer tmrAnsweredByApp;
        private System.Windows.Forms.CheckBox chkMobileApp;
        private BufferedPanel pnlMessage_Group;
        private System.Windows.Forms.CheckBox chkMobileApp_Group;
        private System.Windows.Forms.Button cmdSendMessage_Group;
        private System.Windows.Forms.CheckBox chkEmail_Group;
        private System.Windows.Forms.CheckBox chkPager_Group;
        private System.Windows.Forms.Label lblMessage_Group;
        private System.Windows.Forms.TextBox txtMessage_Group;
        private System.Windows.Forms.Label label11;
        private System.ComponentModel.BackgroundWorker bgwGolmar;
        private System.ComponentModel.BackgroundWorker bgwGolmarClient;
        private System.Windows.Forms.PictureBox picScanner;
    }
}
