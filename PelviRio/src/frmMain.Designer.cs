namespace PelviRio
{
    partial class frmMain
    {
        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmMain));
            this.spModem = new SerialPort(this.components);
            this.spRelay = new SerialPort(this.components);
            this.spRelay2 = new SerialPort(this.components);
            this.pnlLoading = new PelviRio.BufferedPanel();
            this.pnlLoadingAnim = new PelviRio.BufferedPanel();
            this.picLoadingLogo = new System.Windows.Forms.PictureBox();
            this.picLoadingAnim = new System.Windows.Forms.PictureBox();
            this.tmrClock = new System.Windows.Forms.Timer(this.components);
            this.fswSlideShowPics = new System.IO.FileSystemWatcher();
            this.bgwSlideShowPic = new System.ComponentModel.BackgroundWorker();
            this.bgwLoadSettings = new System.ComponentModel.BackgroundWorker();
            this.tmrSlide = new System.Windows.Forms.Timer(this.components);
            this.picWelcome = new System.Windows.Forms.PictureBox();
            this.picDirectory = new System.Windows.Forms.PictureBox();
            this.tmrImageTrans = new System.Windows.Forms.Timer(this.components);
            this.bgwWeather = new System.ComponentModel.BackgroundWorker();
            this.pnlDirectory = new PelviRio.BufferedPanel();
            this.tmrDirMoveReset = new System.Windows.Forms.Timer(this.components);
            this.tmrDirMove = new System.Windows.Forms.Timer(this.components);
            this.picKeyboard = new System.Windows.Forms.PictureBox();
            this.tmrKeyboard = new System.Windows.Forms.Timer(this.components);
            this.picDirHeader = new System.Windows.Forms.PictureBox();
            this.picKeyboardBG = new System.Windows.Forms.PictureBox();
            this.lblInstructions = new System.Windows.Forms.Label();
            this.tmrPlayWelcome = new System.Windows.Forms.Timer(this.components);
            this.tmrShowWelcome = new System.Windows.Forms.Timer(this.components);
            this.tmrPlayContact = new System.Windows.Forms.Timer(this.components);
            this.tmrLanguageReset = new System.Windows.Forms.Timer(this.components);
            this.lblLoading = new System.Windows.Forms.Label();
            this.vidEntry = new AxVIDEOCAPLib.AxVideoCap();
            this.tmrDongle = new System.Windows.Forms.Timer(this.components);
            this.pnlSecCode = new PelviRio.BufferedPanel();
            this.cmdSecCode0 = new System.Windows.Forms.Button();
            this.cmdSecCode9 = new System.Windows.Forms.Button();
            this.cmdSecCode8 = new System.Windows.Forms.Button();
            this.cmdSecCode7 = new System.Windows.Forms.Button();
            this.cmdSecCode6 = new System.Windows.Forms.Button();
            this.cmdSecCode5 = new System.Windows.Forms.Button();
            this.cmdSecCode4 = new System.Windows.Forms.Button();
            this.cmdSecCode3 = new System.Windows.Forms.Button();
            this.cmdSecCode2 = new System.Windows.Forms.Button();
            this.lblSecCode = new System.Windows.Forms.Label();
            this.cmdSecCode1 = new System.Windows.Forms.Button();
            this.txtSecCode = new System.Windows.Forms.TextBox();
            this.cmdSecCodeOK = new System.Windows.Forms.Button();
            this.cmdSecCodeCancel = new System.Windows.Forms.Button();
            this.tmrShowKeyboardAnim = new System.Windows.Forms.Timer(this.components);
            this.tmrLoadSettings = new System.Windows.Forms.Timer(this.components);
            this.pnlCall = new PelviRio.BufferedPanel();
            this.cmdCall2 = new System.Windows.Forms.Button();
            this.lblName3 = new System.Windows.Forms.Label();
            this.lblCallInstr = new System.Windows.Forms.Label();
            this.cmdCancelCall = new System.Windows.Forms.Button();
            this.cmdCall3 = new System.Windows.Forms.Button();
            this.cmdCall1 = new System.Windows.Forms.Button();
            this.picPackage = new System.Windows.Forms.PictureBox();
            this.lblDialLocation3 = new System.Windows.Forms.Label();
            this.lblDialLocation2 = new System.Windows.Forms.Label();
            this.lblDialLocation1 = new System.Windows.Forms.Label();
            this.lblCallSuite = new System.Windows.Forms.Label();
            this.lblSuite = new System.Windows.Forms.Label();
            this.lblCallName = new System.Windows.Forms.Label();
            this.picNotes = new System.Windows.Forms.PictureBox();
            this.picMessage = new System.Windows.Forms.PictureBox();
            this.picPhotoId = new System.Windows.Forms.PictureBox();
            this.lblNoContacts = new System.Windows.Forms.Label();
            this.picPackageDis = new System.Windows.Forms.PictureBox();
            this.tmrCallBox = new System.Windows.Forms.Timer(this.components);
            this.lblTenantAccess = new System.Windows.Forms.Label();
            this.tmrTenantAccess = new System.Windows.Forms.Timer(this.components);
            this.pnlStatus = new PelviRio.BufferedPanel();
            this.picHandset = new System.Windows.Forms.PictureBox();
            this.lblStatus = new System.Windows.Forms.Label();
            this.cmdStatusCancel = new System.Windows.Forms.Button();
            this.lblCallLen = new System.Windows.Forms.Label();
            this.pBar = new System.Windows.Forms.ProgressBar();
            this.pnlSwitches = new PelviRio.BufferedPanel();
            this.pnlCallerID = new PelviRio.BufferedPanel();
            this.picCallerID = new System.Windows.Forms.PictureBox();
            this.label1 = new System.Windows.Forms.Label();
            this.cmdHideCallerID = new System.Windows.Forms.Button();
            this.lblReceive = new System.Windows.Forms.Label();
            this.pnlPicCallerIDBG = new PelviRio.BufferedPanel();
            this.pnlPhoto = new PelviRio.BufferedPanel();
            this.picPhoto = new System.Windows.Forms.PictureBox();
            this.lblPhoto = new System.Windows.Forms.Label();
            this.pnlContactPhoto = new PelviRio.BufferedPanel();
            this.pnlNotes = new PelviRio.BufferedPanel();
            this.txtNotes1 = new System.Windows.Forms.TextBox();
            this.pnlPackages = new PelviRio.BufferedPanel();
            this.pnlMessage = new PelviRio.BufferedPanel();
            this.picCallBoxTab = new System.Windows.Forms.PictureBox();
            this.picBoxDropShadow = new System.Windows.Forms.PictureBox();
            this.label2 = new System.Windows.Forms.Label();
            this.lblMessage = new System.Windows.Forms.Label();
            this.txtMessage = new System.Windows.Forms.TextBox();
            this.chkEmail = new System.Windows.Forms.CheckBox();
            this.chkPager = new System.Windows.Forms.CheckBox();
            this.cmdSendMessage = new System.Windows.Forms.Button();
            this.cmdAddPackage = new System.Windows.Forms.Button();
            this.cboPackageTypes = new System.Windows.Forms.ComboBox();
            this.cmdAllPickedUp = new System.Windows.Forms.Button();
            this.cmdDeletePackage = new System.Windows.Forms.Button();
            this.cmdSelPickUp = new System.Windows.Forms.Button();
            this.lstPackages = new System.Windows.Forms.ListView();
            this.columnHeader1 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader2 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader3 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader4 = new System.Windows.Forms.ColumnHeader();
            this.bgwLogin = new System.ComponentModel.BackgroundWorker();
            this.bgwHub = new System.ComponentModel.BackgroundWorker();
            this.picSTRLineActive = new System.Windows.Forms.PictureBox();
            this.pnlSTRInput = new PelviRio.BufferedPanel();
            this.lblSTRInputDescr = new System.Windows.Forms.Label();
            this.lblSTRInputDateTime = new System.Windows.Forms.Label();
            this.lblSTRInputName = new System.Windows.Forms.Label();
            this.label4 = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.lblSTRNumCalls = new System.Windows.Forms.Label();
            this.lblSTRInputBld = new System.Windows.Forms.Label();
            this.lblSTRInputSuite = new System.Windows.Forms.Label();
            this.lblSTRInputBldL = new System.Windows.Forms.Label();
            this.lblSTRInputSuiteL = new System.Windows.Forms.Label();
            this.lblSTRCallResetMsg = new System.Windows.Forms.Label();
            this.cmdSTRClose = new System.Windows.Forms.Button();
            this.picSTRPhoto = new System.Windows.Forms.PictureBox();
            this.txtSTRInputNotes = new System.Windows.Forms.TextBox();
            this.cmdSTRCallRes = new System.Windows.Forms.Button();
            this.cmdSTRAckCall = new System.Windows.Forms.Button();
            this.lstSTRInputCalls = new System.Windows.Forms.ListView();
            this.columnHeader5 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader6 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader7 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader8 = new System.Windows.Forms.ColumnHeader();
            this.picDoorMonitorOff = new System.Windows.Forms.PictureBox();
            this.picDoorMonitorShunt = new System.Windows.Forms.PictureBox();
            this.picDoorMonitorOn = new System.Windows.Forms.PictureBox();
            this.pnlShunt = new PelviRio.BufferedPanel();
            this.label5 = new System.Windows.Forms.Label();
            this.cmdShunt0 = new System.Windows.Forms.Button();
            this.cmdShunt4 = new System.Windows.Forms.Button();
            this.cmdShunt3 = new System.Windows.Forms.Button();
            this.cmdShunt2 = new System.Windows.Forms.Button();
            this.cmdShunt1 = new System.Windows.Forms.Button();
            this.picErrors = new System.Windows.Forms.PictureBox();
            this.pnlErrors = new PelviRio.BufferedPanel();
            this.pnlQwikCams = new PelviRio.BufferedPanel();
            this.lblQwikCam = new System.Windows.Forms.Label();
            this.bgwLoginAM = new System.ComponentModel.BackgroundWorker();
            this.bgwAM = new System.ComponentModel.BackgroundWorker();
            this.vaxVoip = new AxVAXSIPUSERAGENTOCXLib.AxVaxSIPUserAgentOCX();
            this.pnlVoIPZones = new PelviRio.BufferedPanel();
            this.lblCallBuilding = new System.Windows.Forms.Label();
            this.lblBuilding = new System.Windows.Forms.Label();
            this.picContactPhoto = new System.Windows.Forms.PictureBox();
            this.lblContactPhoto = new System.Windows.Forms.Label();
            this.pnlTakePhotos = new PelviRio.BufferedPanel();
            this.cmdTakePhoto = new System.Windows.Forms.Button();
            this.picCloseTakePhotos = new System.Windows.Forms.PictureBox();
            this.lblTakePhoto = new System.Windows.Forms.Label();
            this.label6 = new System.Windows.Forms.Label();
            this.picPhotoVerify = new System.Windows.Forms.PictureBox();
            this.pnlContactPhotoTbl = new PelviRio.BufferedPanel();
            this.tblContactPhoto = new System.Windows.Forms.TableLayoutPanel();
            this.picTakeAddPhoto = new System.Windows.Forms.PictureBox();
            this.cboTakePhotos = new System.Windows.Forms.ComboBox();
            this.pnlPhotoVerify = new PelviRio.BufferedPanel();
            this.pnlPhotoDescr = new PelviRio.BufferedPanel();
            this.cmdSavePhoto = new System.Windows.Forms.Button();
            this.txtPhotoDescr = new System.Windows.Forms.TextBox();
            this.label7 = new System.Windows.Forms.Label();
            this.lblPhotoVerify = new System.Windows.Forms.Label();
            this.cmdPhotoVerifyNo = new System.Windows.Forms.Button();
            this.cmdPhotoVerifyYes = new System.Windows.Forms.Button();
            this.label8 = new System.Windows.Forms.Label();
            this.contextMenuStrip1 = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.picQwikCam = new System.Windows.Forms.PictureBox();
            this.pnlAnsweredByApp = new PelviRio.BufferedPanel();
            this.label9 = new System.Windows.Forms.Label();
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.lblAnsweredByApp_Close = new System.Windows.Forms.Label();
            this.tmrAnsweredByApp = new System.Windows.Forms.Timer(this.components);
            this.chkMobileApp = new System.Windows.Forms.CheckBox();
            this.pnlMessage_Group = new PelviRio.BufferedPanel();
            this.chkMobileApp_Group = new System.Windows.Forms.CheckBox();
            this.cmdSendMessage_Group = new System.Windows.Forms.Button();
            this.chkEmail_Group = new System.Windows.Forms.CheckBox();
            this.chkPager_Group = new System.Windows.Forms.CheckBox();
            this.lblMessage_Group = new System.Windows.Forms.Label();
            this.txtMessage_Group = new System.Windows.Forms.TextBox();
            this.label11 = new System.Windows.Forms.Label();
            this.bgwGolmar = new System.ComponentModel.BackgroundWorker();
            this.bgwGolmarClient = new System.ComponentModel.BackgroundWorker();
            this.picScanner = new System.Windows.Forms.PictureBox();
            this.pnlLoading.SuspendLayout();
            this.pnlLoadingAnim.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.picLoadingLogo)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.picLoadingAnim)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.fswSlideShowPics)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.picWelcome)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.picDirectory)).BeginInit();
            this.pnlDirectory.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.picKeyboard)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.picDirHeader)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.picKeyboardBG)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.vidEntry)).BeginInit();
            this.pnlSecCode.SuspendLayout();
            this.pnlCall.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.picPackage)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.picNotes)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.picMessage)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.picPhotoId)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.picPackageDis)).BeginInit();
            this.pnlStatus.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.picHandset)).BeginInit();
            this.pnlSwitches.SuspendLayout();
            this.pnlCallerID.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.picCallerID)).BeginInit();
            this.pnlPicCallerIDBG.SuspendLayout();
            this.pnlPhoto.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.picPhoto)).BeginInit();
            this.pnlContactPhoto.SuspendLayout();
            this.pnlNotes.SuspendLayout();
            this.pnlPackages.SuspendLayout();
            this.pnlMessage.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.picCallBoxTab)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.picBoxDropShadow)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.picSTRLineActive)).BeginInit();
            this.pnlSTRInput.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.picSTRPhoto)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.picDoorMonitorOff)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.picDoorMonitorShunt)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.picDoorMonitorOn)).BeginInit();
            this.pnlShunt.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.picErrors)).BeginInit();
            this.pnlErrors.SuspendLayout();
            this.pnlQwikCams.SuspendLayout();
            this.pnlVoIPZones.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.picContactPhoto)).BeginInit();
            this.pnlTakePhotos.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.picCloseTakePhotos)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.picPhotoVerify)).BeginInit();
            this.pnlContactPhotoTbl.SuspendLayout();
            this.tblContactPhoto.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.picTakeAddPhoto)).BeginInit();
            this.pnlPhotoVerify.SuspendLayout();
            this.pnlPhotoDescr.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.picQwikCam)).BeginInit();
            this.pnlAnsweredByApp.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            this.pnlMessage_Group.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.picScanner)).BeginInit();
            this.SuspendLayout();
            // 
            // spModem
            // 
            this.spModem.ReadTimeout = 2000;
            this.spModem.WriteTimeout = 2000;
            this.spModem.DataReceived += new System.IO.Ports.SerialDataReceivedEventHandler(this.spModem_DataReceived);
            // 
            // spRelay
            // 
            this.spRelay.BaudRate = 4800;
            this.spRelay.ReadTimeout = 2000;
            this.spRelay.WriteTimeout = 2000;
            this.spRelay.DataReceived += new System.IO.Ports.SerialDataReceivedEventHandler(this.spRelay_DataReceived);
            // 
            // spRelay2
            // 
            this.spRelay2.BaudRate = 4800;
            this.spRelay2.ReadTimeout = 2000;
            this.spRelay2.WriteTimeout = 2000;
            this.spRelay2.DataReceived += new System.IO.Ports.SerialDataReceivedEventHandler(this.spRelay2_DataReceived);
            // 
            // picWelcome
            // 
            this.picWelcome.Dock = System.Windows.Forms.DockStyle.Top;
            this.picWelcome.Location = new System.Drawing.Point(0, 0);
            this.picWelcome.Name = "picWelcome";
            this.picWelcome.Size = new System.Drawing.Size(600, 700);
            this.picWelcome.TabIndex = 0;
            this.picWelcome.TabStop = false;
            this.picWelcome.Paint += new System.Windows.Forms.PaintEventHandler(this.picWelcome_Paint);
            this.picWelcome.MouseDown += new System.Windows.Forms.MouseEventHandler(this.picWelcome_MouseDown);
            // 
            // picDirHeader
            // 
            this.picDirHeader.Dock = System.Windows.Forms.DockStyle.Top;
            this.picDirHeader.Location = new System.Drawing.Point(0, 0);
            this.picDirHeader.Name = "picDirHeader";
            this.picDirHeader.Size = new System.Drawing.Size(600, 100);
            this.picDirHeader.TabIndex = 0;
            this.picDirHeader.TabStop = false;
            this.picDirHeader.Paint += new System.Windows.Forms.PaintEventHandler(this.picDirHeader_Paint);
            this.picDirHeader.MouseUp += new System.Windows.Forms.MouseEventHandler(this.picDirHeader_MouseUp);
            // 
            // tmrShowWelcome
            // 
            this.tmrShowWelcome.Enabled = true;
            this.tmrShowWelcome.Interval = 5000;
            this.tmrShowWelcome.Tick += new System.EventHandler(this.tmrShowWelcome_Tick);
            // 
            // tmrCallBox
            // 
            this.tmrCallBox.Interval = 1000;
            this.tmrCallBox.Tick += new System.EventHandler(this.tmrCallBox_Tick);
            // 
            // pnlStatus
            // 
            this.pnlStatus.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(69)))), ((int)(((byte)(155)))), ((int)(((byte)(227)))));
            this.pnlStatus.Controls.Add(this.picHandset);
            this.pnlStatus.Controls.Add(this.lblStatus);
            this.pnlStatus.Controls.Add(this.cmdStatusCancel);
            this.pnlStatus.Controls.Add(this.lblCallLen);
            this.pnlStatus.Controls.Add(this.pBar);
            this.pnlStatus.Location = new System.Drawing.Point(0, 0);
            this.pnlStatus.Name = "pnlStatus";
            this.pnlStatus.Size = new System.Drawing.Size(600, 700);
            this.pnlStatus.TabIndex = 32;
            this.pnlStatus.Visible = false;
            // 
            // picCallerID
            // 
            this.picCallerID.BackColor = System.Drawing.Color.Black;
            this.picCallerID.Location = new System.Drawing.Point(0, 0);
            this.picCallerID.Name = "picCallerID";
            this.picCallerID.Size = new System.Drawing.Size(693, 85);
            this.picCallerID.TabIndex = 8;
            this.picCallerID.TabStop = false;
            this.picCallerID.Paint += new System.Windows.Forms.PaintEventHandler(this.picCallerID_Paint);
            this.picCallerID.MouseUp += new System.Windows.Forms.MouseEventHandler(this.picCallerID_MouseUp);
            this.picCallerID.MouseDown += new System.Windows.Forms.MouseEventHandler(this.picCallerID_MouseDown);
            // 
            // picHandset
            // 
            this.picHandset.Image = ((System.Drawing.Image)(resources.GetObject("picHandset.Image")));
            this.picHandset.Location = new System.Drawing.Point(242, 74);
            this.picHandset.Name = "picHandset";
            this.picHandset.Size = new System.Drawing.Size(115, 110);
            this.picHandset.TabIndex = 6;
            this.picHandset.TabStop = false;
            // 
            // lblStatus
            // 
            this.lblStatus.BackColor = System.Drawing.Color.LightGray;
            this.lblStatus.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.lblStatus.Font = new System.Drawing.Font("Microsoft Sans Serif", 20.25F);
            this.lblStatus.ForeColor = System.Drawing.Color.Black;
            this.lblStatus.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.lblStatus.Location = new System.Drawing.Point(34, 350);
            this.lblStatus.Name = "lblStatus";
            this.lblStatus.Size = new System.Drawing.Size(535, 250);
            this.lblStatus.TabIndex = 5;
            this.lblStatus.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // cmdStatusCancel
            // 
            this.cmdStatusCancel.Font = new System.Drawing.Font("Microsoft Sans Serif", 13.5F);
            this.cmdStatusCancel.ForeColor = System.Drawing.Color.Black;
            this.cmdStatusCancel.Location = new System.Drawing.Point(217, 615);
            this.cmdStatusCancel.Name = "cmdStatusCancel";
            this.cmdStatusCancel.Size = new System.Drawing.Size(167, 43);
            this.cmdStatusCancel.TabIndex = 14;
            this.cmdStatusCancel.Text = "5";
            this.cmdStatusCancel.UseVisualStyleBackColor = true;
            this.cmdStatusCancel.Click += new System.EventHandler(this.cmdStatusCancel_Click);
            // 
            // lblCallLen
            // 
            this.lblCallLen.AutoSize = true;
            this.lblCallLen.BackColor = System.Drawing.Color.Transparent;
            this.lblCallLen.Font = new System.Drawing.Font("Microsoft Sans Serif", 13.5F);
            this.lblCallLen.ForeColor = System.Drawing.Color.Black;
            this.lblCallLen.Location = new System.Drawing.Point(31, 183);
            this.lblCallLen.Name = "lblCallLen";
            this.lblCallLen.Size = new System.Drawing.Size(51, 22);
            this.lblCallLen.TabIndex = 7;
            this.lblCallLen.Text = "60 s";
            // 
            // pBar
            // 
            this.pBar.Location = new System.Drawing.Point(34, 163);
            this.pBar.Name = "pBar";
            this.pBar.Size = new System.Drawing.Size(535, 17);
            this.pBar.TabIndex = 15;
            // 
            // picSTRLineActive
            // 
            this.picSTRLineActive.Image = ((System.Drawing.Image)(resources.GetObject("picSTRLineActive.Image")));
            this.picSTRLineActive.Location = new System.Drawing.Point(5, 5);
            this.picSTRLineActive.Name = "picSTRLineActive";
            this.picSTRLineActive.Size = new System.Drawing.Size(35, 35);
            this.picSTRLineActive.TabIndex = 7;
            this.picSTRLineActive.TabStop = false;
            this.picSTRLineActive.Visible = false;
            this.picSTRLineActive.Paint += new System.Windows.Forms.PaintEventHandler(this.picSTRLineActive_Paint);
            // 
            // pnlLoading
            // 
            this.pnlLoading.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(78)))), ((int)(((byte)(152)))));
            this.pnlLoading.Controls.Add(this.pnlLoadingAnim);
            this.pnlLoading.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pnlLoading.Location = new System.Drawing.Point(0, 0);
            this.pnlLoading.Name = "pnlLoading";
            this.pnlLoading.Size = new System.Drawing.Size(600, 700);
            this.pnlLoading.TabIndex = 0;
            // 
            // pnlLoadingAnim
            // 
            this.pnlLoadingAnim.BackColor = System.Drawing.Color.Transparent;
            this.pnlLoadingAnim.Controls.Add(this.lblLoading);
            this.pnlLoadingAnim.Controls.Add(this.picLoadingAnim);
            this.pnlLoadingAnim.Controls.Add(this.picLoadingLogo);
            this.pnlLoadingAnim.Location = new System.Drawing.Point(20, 185);
            this.pnlLoadingAnim.Name = "pnlLoadingAnim";
            this.pnlLoadingAnim.Size = new System.Drawing.Size(560, 330);
            this.pnlLoadingAnim.TabIndex = 0;
            // 
            // picLoadingLogo
            // 
            this.picLoadingLogo.Image = global::PelviRio.Properties.Resources.logo_364x143;
            this.picLoadingLogo.Location = new System.Drawing.Point(98, 10);
            this.picLoadingLogo.Name = "picLoadingLogo";
            this.picLoadingLogo.Size = new System.Drawing.Size(364, 143);
            this.picLoadingLogo.TabIndex = 0;
            this.picLoadingLogo.TabStop = false;
            // 
            // picLoadingAnim
            // 
            this.picLoadingAnim.Image = global::PelviRio.Properties.Resources.loading_70x64;
            this.picLoadingAnim.Location = new System.Drawing.Point(110, 175);
            this.picLoadingAnim.Name = "picLoadingAnim";
            this.picLoadingAnim.Size = new System.Drawing.Size(70, 64);
            this.picLoadingAnim.TabIndex = 1;
            this.picLoadingAnim.TabStop = false;
            // 
            // tmrClock
            // 
            this.tmrClock.Interval = 1000;
            this.tmrClock.Tick += new System.EventHandler(this.tmrClock_Tick);
            // 
            // fswSlideShowPics
            // 
            this.fswSlideShowPics.EnableRaisingEvents = false;
            this.fswSlideShowPics.SynchronizingObject = this;
            this.fswSlideShowPics.Changed += new System.IO.FileSystemEventHandler(this.fswSlideShowPics_Changed);
            this.fswSlideShowPics.Created += new System.IO.FileSystemEventHandler(this.fswSlideShowPics_Created);
            this.fswSlideShowPics.Deleted += new System.IO.FileSystemEventHandler(this.fswSlideShowPics_Deleted);
            this.fswSlideShowPics.Renamed += new System.IO.RenamedEventHandler(this.fswSlideShowPics_Renamed);
            // 
            // bgwSlideShowPic
            // 
            this.bgwSlideShowPic.DoWork += new System.ComponentModel.DoWorkEventHandler(this.bgwSlideShowPic_DoWork);
            this.bgwSlideShowPic.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(this.bgwSlideShowPic_RunWorkerCompleted);
            // 
            // bgwLoadSettings
            // 
            this.bgwLoadSettings.DoWork += new System.ComponentModel.DoWorkEventHandler(this.bgwLoadSettings_DoWork);
            this.bgwLoadSettings.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(this.bgwLoadSettings_RunWorkerCompleted);
            // 
            // tmrSlide
            // 
            this.tmrSlide.Interval = 10000;
            this.tmrSlide.Tick += new System.EventHandler(this.tmrSlide_Tick);
            // 
            // picDirectory
            // 
            this.picDirectory.Location = new System.Drawing.Point(0, 100);
            this.picDirectory.Name = "picDirectory";
            this.picDirectory.Size = new System.Drawing.Size(600, 365);
            this.picDirectory.TabIndex = 0;
            this.picDirectory.TabStop = false;
            this.picDirectory.Paint += new System.Windows.Forms.PaintEventHandler(this.picDirectory_Paint);
            this.picDirectory.MouseDown += new System.Windows.Forms.MouseEventHandler(this.picDirectory_MouseDown);
            this.picDirectory.MouseMove += new System.Windows.Forms.MouseEventHandler(this.picDirectory_MouseMove);
            this.picDirectory.MouseUp += new System.Windows.Forms.MouseEventHandler(this.picDirectory_MouseUp);
            this.picDirectory.MouseWheel += new System.Windows.Forms.MouseEventHandler(this.picDirectory_MouseWheel);
            this.picDirectory.MouseEnter += new System.EventHandler(this.picDirectory_MouseEnter);
            // 
            // tmrImageTrans
            // 
            this.tmrImageTrans.Interval = 100;
            this.tmrImageTrans.Tick += new System.EventHandler(this.tmrImageTrans_Tick);
            // 
            // bgwWeather
            // 
            this.bgwWeather.DoWork += new System.ComponentModel.DoWorkEventHandler(this.bgwWeather_DoWork);
            this.bgwWeather.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(this.bgwWeather_RunWorkerCompleted);
            // 
            // pnlDirectory
            // 
            this.pnlDirectory.Controls.Add(this.picKeyboard);
            this.pnlDirectory.Controls.Add(this.picKeyboardBG);
            this.pnlDirectory.Controls.Add(this.lblInstructions);
            this.pnlDirectory.Controls.Add(this.picDirectory);
            this.pnlDirectory.Controls.Add(this.picDirHeader);
            this.pnlDirectory.Location = new System.Drawing.Point(0, 0);
            this.pnlDirectory.Name = "pnlDirectory";
            this.pnlDirectory.Size = new System.Drawing.Size(600, 700);
            this.pnlDirectory.TabIndex = 1;
            this.pnlDirectory.Visible = false;
            // 
            // tmrDirMoveReset
            // 
            this.tmrDirMoveReset.Interval = 200;
            this.tmrDirMoveReset.Tick += new System.EventHandler(this.tmrDirMoveReset_Tick);
            // 
            // tmrDirMove
            // 
            this.tmrDirMove.Interval = 10;
            this.tmrDirMove.Tick += new System.EventHandler(this.tmrDirMove_Tick);
            // 
            // picKeyboard
            // 
            this.picKeyboard.BackColor = System.Drawing.Color.Transparent;
            this.picKeyboard.Location = new System.Drawing.Point(0, 495);
            this.picKeyboard.Name = "picKeyboard";
            this.picKeyboard.Size = new System.Drawing.Size(600, 205);
            this.picKeyboard.TabIndex = 1;
            this.picKeyboard.TabStop = false;
            this.picKeyboard.Paint += new System.Windows.Forms.PaintEventHandler(this.picKeyboard_Paint);
            this.picKeyboard.MouseDown += new System.Windows.Forms.MouseEventHandler(this.picKeyboard_MouseDown);
            this.picKeyboard.MouseUp += new System.Windows.Forms.MouseEventHandler(this.picKeyboard_MouseUp);
            this.picKeyboard.MouseMove += new System.Windows.Forms.MouseEventHandler(this.picKeyboard_MouseMove);
            // 
            // tmrKeyboard
            // 
            this.tmrKeyboard.Interval = 100;
            this.tmrKeyboard.Tick += new System.EventHandler(this.tmrKeyboard_Tick);
            // 
            // picKeyboardBG
            // 
            this.picKeyboardBG.Location = new System.Drawing.Point(0, 495);
            this.picKeyboardBG.Name = "picKeyboardBG";
            this.picKeyboardBG.Size = new System.Drawing.Size(600, 205);
            this.picKeyboardBG.TabIndex = 2;
            this.picKeyboardBG.TabStop = false;
            this.picKeyboardBG.Paint += new System.Windows.Forms.PaintEventHandler(this.picKeyboardBG_Paint);
            this.picKeyboardBG.MouseUp += new System.Windows.Forms.MouseEventHandler(this.picKeyboardBG_MouseUp);
            // 
            // lblInstructions
            // 
            this.lblInstructions.BackColor = System.Drawing.Color.Transparent;
            this.lblInstructions.Font = new System.Drawing.Font("Tahoma", 14F, System.Drawing.FontStyle.Bold);
            this.lblInstructions.ForeColor = System.Drawing.Color.White;
            this.lblInstructions.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.lblInstructions.Location = new System.Drawing.Point(0, 465);
            this.lblInstructions.Name = "lblInstructions";
            this.lblInstructions.Size = new System.Drawing.Size(600, 30);
            this.lblInstructions.TabIndex = 3;
            // 
            // tmrPlayWelcome
            // 
            this.tmrPlayWelcome.Interval = 1000;
            this.tmrPlayWelcome.Tick += new System.EventHandler(this.tmrPlayWelcome_Tick);
            // 
            // tmrPlayContact
            // 
            this.tmrPlayContact.Interval = 3000;
            this.tmrPlayContact.Tick += new System.EventHandler(this.tmrPlayContact_Tick);
            // 
            // tmrLanguageReset
            // 
            this.tmrLanguageReset.Interval = 60000;
            this.tmrLanguageReset.Tick += new System.EventHandler(this.tmrLanguageReset_Tick);
            // 
            // lblLoading
            // 
            this.lblLoading.AutoSize = true;
            this.lblLoading.Font = new System.Drawing.Font("Tahoma", 20F);
            this.lblLoading.ForeColor = System.Drawing.Color.White;
            this.lblLoading.Text = "Loading...";
            this.lblLoading.Location = new System.Drawing.Point(192, 184);
            this.lblLoading.Name = "lblLoading";
            this.lblLoading.TabIndex = 2;
            // 
            // vidEntry
            // 
            this.vidEntry.Location = new System.Drawing.Point(0, 14);
            this.vidEntry.Name = "vidEntry";
            this.vidEntry.Size = new System.Drawing.Size(320, 240);
            this.vidEntry.TabIndex = 0;
            this.vidEntry.Visible = false;
            // 
            // tmrDongle
            // 
            this.tmrDongle.Interval = 60000;
            this.tmrDongle.Tick += new System.EventHandler(this.tmrDongle_Tick);
            // 
            // pnlSecCode
            // 
            this.pnlSecCode.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(78)))), ((int)(((byte)(152)))));
            this.pnlSecCode.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.pnlSecCode.Controls.Add(this.lblSecCode);
            this.pnlSecCode.Controls.Add(this.txtSecCode);
            this.pnlSecCode.Controls.Add(this.cmdSecCode0);
            this.pnlSecCode.Controls.Add(this.cmdSecCode1);
            this.pnlSecCode.Controls.Add(this.cmdSecCode2);
            this.pnlSecCode.Controls.Add(this.cmdSecCode3);
            this.pnlSecCode.Controls.Add(this.cmdSecCode4);
            this.pnlSecCode.Controls.Add(this.cmdSecCode5);
            this.pnlSecCode.Controls.Add(this.cmdSecCode6);
            this.pnlSecCode.Controls.Add(this.cmdSecCode7);
            this.pnlSecCode.Controls.Add(this.cmdSecCode8);
            this.pnlSecCode.Controls.Add(this.cmdSecCode9);
            this.pnlSecCode.Controls.Add(this.cmdSecCodeOK);
            this.pnlSecCode.Controls.Add(this.cmdSecCodeCancel);
            this.pnlSecCode.Location = new System.Drawing.Point(135, 135);
            this.pnlSecCode.Name = "pnlSecCode";
            this.pnlSecCode.Size = new System.Drawing.Size(330, 430);
            this.pnlSecCode.TabIndex = 2;
            this.pnlSecCode.Visible = false;
            // 
            // cmdSecCode0
            // 
            this.cmdSecCode0.BackColor = System.Drawing.Color.White;
            this.cmdSecCode0.FlatAppearance.BorderSize = 0;
            this.cmdSecCode0.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.cmdSecCode0.Font = new System.Drawing.Font("Tahoma", 18F, System.Drawing.FontStyle.Bold);
            this.cmdSecCode0.Text = "0";
            this.cmdSecCode0.Location = new System.Drawing.Point(125, 302);
            this.cmdSecCode0.Name = "cmdSecCode0";
            this.cmdSecCode0.Size = new System.Drawing.Size(75, 60);
            this.cmdSecCode0.TabIndex = 0;
            this.cmdSecCode0.MouseDown += new System.Windows.Forms.MouseEventHandler(this.cmdSecCode0_MouseDown);
            this.cmdSecCode0.MouseUp += new System.Windows.Forms.MouseEventHandler(this.cmdSecCode0_MouseUp);
            // 
            // cmdSecCode9
            // 
            this.cmdSecCode9.BackColor = System.Drawing.Color.White;
            this.cmdSecCode9.FlatAppearance.BorderSize = 0;
            this.cmdSecCode9.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.cmdSecCode9.Font = new System.Drawing.Font("Tahoma", 18F, System.Drawing.FontStyle.Bold);
            this.cmdSecCode9.Text = "9";
            this.cmdSecCode9.Location = new System.Drawing.Point(210, 232);
            this.cmdSecCode9.Name = "cmdSecCode9";
            this.cmdSecCode9.Size = new System.Drawing.Size(75, 60);
            this.cmdSecCode9.TabIndex = 1;
            this.cmdSecCode9.MouseDown += new System.Windows.Forms.MouseEventHandler(this.cmdSecCode9_MouseDown);
            this.cmdSecCode9.MouseUp += new System.Windows.Forms.MouseEventHandler(this.cmdSecCode9_MouseUp);
            // 
            // cmdSecCode8
            // 
            this.cmdSecCode8.BackColor = System.Drawing.Color.White;
            this.cmdSecCode8.FlatAppearance.BorderSize = 0;
            this.cmdSecCode8.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.cmdSecCode8.Font = new System.Drawing.Font("Tahoma", 18F, System.Drawing.FontStyle.Bold);
            this.cmdSecCode8.Text = "8";
            this.cmdSecCode8.Location = new System.Drawing.Point(125, 232);
            this.cmdSecCode8.Name = "cmdSecCode8";
            this.cmdSecCode8.Size = new System.Drawing.Size(75, 60);
            this.cmdSecCode8.TabIndex = 2;
            this.cmdSecCode8.MouseDown += new System.Windows.Forms.MouseEventHandler(this.cmdSecCode8_MouseDown);
            this.cmdSecCode8.MouseUp += new System.Windows.Forms.MouseEventHandler(this.cmdSecCode8_MouseUp);
            // 
            // cmdSecCode7
            // 
            this.cmdSecCode7.BackColor = System.Drawing.Color.White;
            this.cmdSecCode7.FlatAppearance.BorderSize = 0;
            this.cmdSecCode7.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.cmdSecCode7.Font = new System.Drawing.Font("Tahoma", 18F, System.Drawing.FontStyle.Bold);
            this.cmdSecCode7.Text = "7";
            this.cmdSecCode7.Location = new System.Drawing.Point(40, 232);
            this.cmdSecCode7.Name = "cmdSecCode7";
            this.cmdSecCode7.Size = new System.Drawing.Size(75, 60);
            this.cmdSecCode7.TabIndex = 3;
            this.cmdSecCode7.MouseDown += new System.Windows.Forms.MouseEventHandler(this.cmdSecCode7_MouseDown);
            this.cmdSecCode7.MouseUp += new System.Windows.Forms.MouseEventHandler(this.cmdSecCode7_MouseUp);
            // 
            // cmdSecCode6
            // 
            this.cmdSecCode6.BackColor = System.Drawing.Color.White;
            this.cmdSecCode6.FlatAppearance.BorderSize = 0;
            this.cmdSecCode6.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.cmdSecCode6.Font = new System.Drawing.Font("Tahoma", 18F, System.Drawing.FontStyle.Bold);
            this.cmdSecCode6.Text = "6";
            this.cmdSecCode6.Location = new System.Drawing.Point(210, 162);
            this.cmdSecCode6.Name = "cmdSecCode6";
            this.cmdSecCode6.Size = new System.Drawing.Size(75, 60);
            this.cmdSecCode6.TabIndex = 4;
            this.cmdSecCode6.MouseDown += new System.Windows.Forms.MouseEventHandler(this.cmdSecCode6_MouseDown);
            this.cmdSecCode6.MouseUp += new System.Windows.Forms.MouseEventHandler(this.cmdSecCode6_MouseUp);
            // 
            // cmdSecCode5
            // 
            this.cmdSecCode5.BackColor = System.Drawing.Color.White;
            this.cmdSecCode5.FlatAppearance.BorderSize = 0;
            this.cmdSecCode5.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.cmdSecCode5.Font = new System.Drawing.Font("Tahoma", 18F, System.Drawing.FontStyle.Bold);
            this.cmdSecCode5.Text = "5";
            this.cmdSecCode5.Location = new System.Drawing.Point(125, 162);
            this.cmdSecCode5.Name = "cmdSecCode5";
            this.cmdSecCode5.Size = new System.Drawing.Size(75, 60);
            this.cmdSecCode5.TabIndex = 5;
            this.cmdSecCode5.MouseDown += new System.Windows.Forms.MouseEventHandler(this.cmdSecCode5_MouseDown);
            this.cmdSecCode5.MouseUp += new System.Windows.Forms.MouseEventHandler(this.cmdSecCode5_MouseUp);
            // 
            // cmdSecCode4
            // 
            this.cmdSecCode4.BackColor = System.Drawing.Color.White;
            this.cmdSecCode4.FlatAppearance.BorderSize = 0;
            this.cmdSecCode4.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.cmdSecCode4.Font = new System.Drawing.Font("Tahoma", 18F, System.Drawing.FontStyle.Bold);
            this.cmdSecCode4.Text = "4";
            this.cmdSecCode4.Location = new System.Drawing.Point(40, 162);
            this.cmdSecCode4.Name = "cmdSecCode4";
            this.cmdSecCode4.Size = new System.Drawing.Size(75, 60);
            this.cmdSecCode4.TabIndex = 6;
            this.cmdSecCode4.MouseDown += new System.Windows.Forms.MouseEventHandler(this.cmdSecCode4_MouseDown);
            this.cmdSecCode4.MouseUp += new System.Windows.Forms.MouseEventHandler(this.cmdSecCode4_MouseUp);
            // 
            // cmdSecCode3
            // 
            this.cmdSecCode3.BackColor = System.Drawing.Color.White;
            this.cmdSecCode3.FlatAppearance.BorderSize = 0;
            this.cmdSecCode3.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.cmdSecCode3.Font = new System.Drawing.Font("Tahoma", 18F, System.Drawing.FontStyle.Bold);
            this.cmdSecCode3.Text = "3";
            this.cmdSecCode3.Location = new System.Drawing.Point(210, 92);
            this.cmdSecCode3.Name = "cmdSecCode3";
            this.cmdSecCode3.Size = new System.Drawing.Size(75, 60);
            this.cmdSecCode3.TabIndex = 7;
            this.cmdSecCode3.MouseDown += new System.Windows.Forms.MouseEventHandler(this.cmdSecCode3_MouseDown);
            this.cmdSecCode3.MouseUp += new System.Windows.Forms.MouseEventHandler(this.cmdSecCode3_MouseUp);
            // 
            // cmdSecCode2
            // 
            this.cmdSecCode2.BackColor = System.Drawing.Color.White;
            this.cmdSecCode2.FlatAppearance.BorderSize = 0;
            this.cmdSecCode2.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.cmdSecCode2.Font = new System.Drawing.Font("Tahoma", 18F, System.Drawing.FontStyle.Bold);
            this.cmdSecCode2.Text = "2";
            this.cmdSecCode2.Location = new System.Drawing.Point(125, 92);
            this.cmdSecCode2.Name = "cmdSecCode2";
            this.cmdSecCode2.Size = new System.Drawing.Size(75, 60);
            this.cmdSecCode2.TabIndex = 8;
            this.cmdSecCode2.MouseDown += new System.Windows.Forms.MouseEventHandler(this.cmdSecCode2_MouseDown);
            this.cmdSecCode2.MouseUp += new System.Windows.Forms.MouseEventHandler(this.cmdSecCode2_MouseUp);
            // 
            // lblSecCode
            // 
            this.lblSecCode.Font = new System.Drawing.Font("Tahoma", 14F, System.Drawing.FontStyle.Bold);
            this.lblSecCode.ForeColor = System.Drawing.Color.White;
            this.lblSecCode.Text = "Enter Code";
            this.lblSecCode.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.lblSecCode.Location = new System.Drawing.Point(10, 10);
            this.lblSecCode.Name = "lblSecCode";
            this.lblSecCode.Size = new System.Drawing.Size(308, 30);
            this.lblSecCode.TabIndex = 9;
            // 
            // cmdSecCode1
            // 
            this.cmdSecCode1.BackColor = System.Drawing.Color.White;
            this.cmdSecCode1.FlatAppearance.BorderSize = 0;
            this.cmdSecCode1.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.cmdSecCode1.Font = new System.Drawing.Font("Tahoma", 18F, System.Drawing.FontStyle.Bold);
            this.cmdSecCode1.Text = "1";
            this.cmdSecCode1.Location = new System.Drawing.Point(40, 92);
            this.cmdSecCode1.Name = "cmdSecCode1";
            this.cmdSecCode1.Size = new System.Drawing.Size(75, 60);
            this.cmdSecCode1.TabIndex = 10;
            this.cmdSecCode1.MouseDown += new System.Windows.Forms.MouseEventHandler(this.cmdSecCode1_MouseDown);
            this.cmdSecCode1.MouseUp += new System.Windows.Forms.MouseEventHandler(this.cmdSecCode1_MouseUp);
            // 
            // txtSecCode
            // 
            this.txtSecCode.Font = new System.Drawing.Font("Tahoma", 16F);
            this.txtSecCode.PasswordChar = '*';
            this.txtSecCode.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            this.txtSecCode.Location = new System.Drawing.Point(65, 48);
            this.txtSecCode.Name = "txtSecCode";
            this.txtSecCode.Size = new System.Drawing.Size(200, 33);
            this.txtSecCode.TabIndex = 11;
            this.txtSecCode.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.txtSecCode_KeyPress);
            // 
            // cmdSecCodeOK
            // 
            this.cmdSecCodeOK.Font = new System.Drawing.Font("Tahoma", 12F, System.Drawing.FontStyle.Bold);
            this.cmdSecCodeOK.Text = "OK";
            this.cmdSecCodeOK.UseVisualStyleBackColor = true;
            this.cmdSecCodeOK.Location = new System.Drawing.Point(175, 372);
            this.cmdSecCodeOK.Name = "cmdSecCodeOK";
            this.cmdSecCodeOK.Size = new System.Drawing.Size(115, 45);
            this.cmdSecCodeOK.TabIndex = 12;
            this.cmdSecCodeOK.Click += new System.EventHandler(this.cmdSecCodeOK_Click);
            // 
            // cmdSecCodeCancel
            // 
            this.cmdSecCodeCancel.Font = new System.Drawing.Font("Tahoma", 12F, System.Drawing.FontStyle.Bold);
            this.cmdSecCodeCancel.Text = "Cancel";
            this.cmdSecCodeCancel.UseVisualStyleBackColor = true;
            this.cmdSecCodeCancel.Location = new System.Drawing.Point(40, 372);
            this.cmdSecCodeCancel.Name = "cmdSecCodeCancel";
            this.cmdSecCodeCancel.Size = new System.Drawing.Size(115, 45);
            this.cmdSecCodeCancel.TabIndex = 13;
            this.cmdSecCodeCancel.Click += new System.EventHandler(this.cmdSecCodeCancel_Click);
            // 
            // tmrShowKeyboardAnim
            // 
            this.tmrShowKeyboardAnim.Interval = 20;
            this.tmrShowKeyboardAnim.Tick += new System.EventHandler(this.tmrShowKeyboardAnim_Tick);
            // 
            // tmrLoadSettings
            // 
            this.tmrLoadSettings.Interval = 60000;
            this.tmrLoadSettings.Tick += new System.EventHandler(this.tmrLoadSettings_Tick);
            // 
            // pnlCall
            // 
            this.pnlCall.BackgroundImage = global::PelviRio.Properties.Resources.callFrameGray_713x401;
            this.pnlCall.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.pnlCall.Controls.Add(this.picCallBoxTab);
            this.pnlCall.Controls.Add(this.pnlContactPhoto);
            this.pnlCall.Controls.Add(this.pnlContactPhotoTbl);
            this.pnlCall.Controls.Add(this.pnlNotes);
            this.pnlCall.Controls.Add(this.pnlPackages);
            this.pnlCall.Controls.Add(this.pnlMessage);
            this.pnlCall.Controls.Add(this.pnlShunt);
            this.pnlCall.Controls.Add(this.picBoxDropShadow);
            this.pnlCall.Controls.Add(this.lblName3);
            this.pnlCall.Controls.Add(this.lblCallName);
            this.pnlCall.Controls.Add(this.lblSuite);
            this.pnlCall.Controls.Add(this.lblCallSuite);
            this.pnlCall.Controls.Add(this.lblBuilding);
            this.pnlCall.Controls.Add(this.lblCallBuilding);
            this.pnlCall.Controls.Add(this.lblCallInstr);
            this.pnlCall.Controls.Add(this.cmdCall1);
            this.pnlCall.Controls.Add(this.lblDialLocation1);
            this.pnlCall.Controls.Add(this.cmdCall2);
            this.pnlCall.Controls.Add(this.lblDialLocation2);
            this.pnlCall.Controls.Add(this.cmdCall3);
            this.pnlCall.Controls.Add(this.lblDialLocation3);
            this.pnlCall.Controls.Add(this.cmdCancelCall);
            this.pnlCall.Controls.Add(this.lblNoContacts);
            this.pnlCall.Controls.Add(this.picDoorMonitorOn);
            this.pnlCall.Controls.Add(this.picDoorMonitorShunt);
            this.pnlCall.Controls.Add(this.picDoorMonitorOff);
            this.pnlCall.Controls.Add(this.lblTenantAccess);
            this.pnlCall.Controls.Add(this.picPackage);
            this.pnlCall.Controls.Add(this.picPackageDis);
            this.pnlCall.Controls.Add(this.picPhotoId);
            this.pnlCall.Controls.Add(this.picMessage);
            this.pnlCall.Controls.Add(this.picNotes);
            this.pnlCall.Location = new System.Drawing.Point(0, 150);
            this.pnlCall.Name = "pnlCall";
            this.pnlCall.Size = new System.Drawing.Size(713, 401);
            this.pnlCall.TabIndex = 3;
            this.pnlCall.Visible = false;
            this.pnlCall.Click += new System.EventHandler(this.pnlCall_Click);
            // 
            // cmdCall2
            // 
            this.cmdCall2.Font = new System.Drawing.Font("Tahoma", 16F, System.Drawing.FontStyle.Bold);
            this.cmdCall2.Text = "CALL";
            this.cmdCall2.UseVisualStyleBackColor = true;
            this.cmdCall2.Location = new System.Drawing.Point(30, 167);
            this.cmdCall2.Name = "cmdCall2";
            this.cmdCall2.Size = new System.Drawing.Size(400, 52);
            this.cmdCall2.TabIndex = 0;
            this.cmdCall2.Visible = false;
            this.cmdCall2.Click += new System.EventHandler(this.cmdCall2_Click);
            // 
            // lblName3
            // 
            this.lblName3.AutoSize = true;
            this.lblName3.BackColor = System.Drawing.Color.Transparent;
            this.lblName3.Font = new System.Drawing.Font("Tahoma", 12F, System.Drawing.FontStyle.Bold);
            this.lblName3.Text = "Name:";
            this.lblName3.Location = new System.Drawing.Point(20, 22);
            this.lblName3.Name = "lblName3";
            this.lblName3.TabIndex = 1;
            // 
            // lblCallInstr
            // 
            this.lblCallInstr.BackColor = System.Drawing.Color.Transparent;
            this.lblCallInstr.Font = new System.Drawing.Font("Tahoma", 14F, System.Drawing.FontStyle.Bold);
            this.lblCallInstr.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.lblCallInstr.Location = new System.Drawing.Point(10, 58);
            this.lblCallInstr.Name = "lblCallInstr";
            this.lblCallInstr.Size = new System.Drawing.Size(693, 24);
            this.lblCallInstr.TabIndex = 2;
            // 
            // cmdCancelCall
            // 
            this.cmdCancelCall.BackgroundImage = global::PelviRio.Properties.Resources.button_bg_cancel_147x66;
            this.cmdCancelCall.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.cmdCancelCall.Font = new System.Drawing.Font("Tahoma", 14F, System.Drawing.FontStyle.Bold);
            this.cmdCancelCall.Text = "Close";
            this.cmdCancelCall.UseVisualStyleBackColor = true;
            this.cmdCancelCall.Location = new System.Drawing.Point(30, 322);
            this.cmdCancelCall.Name = "cmdCancelCall";
            this.cmdCancelCall.Size = new System.Drawing.Size(147, 66);
            this.cmdCancelCall.TabIndex = 3;
            this.cmdCancelCall.Click += new System.EventHandler(this.cmdCancelCall_Click);
            // 
            // cmdCall3
            // 
            this.cmdCall3.Font = new System.Drawing.Font("Tahoma", 16F, System.Drawing.FontStyle.Bold);
            this.cmdCall3.Text = "CALL";
            this.cmdCall3.UseVisualStyleBackColor = true;
            this.cmdCall3.Location = new System.Drawing.Point(30, 242);
            this.cmdCall3.Name = "cmdCall3";
            this.cmdCall3.Size = new System.Drawing.Size(400, 52);
            this.cmdCall3.TabIndex = 4;
            this.cmdCall3.Visible = false;
            this.cmdCall3.Click += new System.EventHandler(this.cmdCall3_Click);
            // 
            // cmdCall1
            // 
            this.cmdCall1.Font = new System.Drawing.Font("Tahoma", 16F, System.Drawing.FontStyle.Bold);
            this.cmdCall1.Text = "CALL";
            this.cmdCall1.UseVisualStyleBackColor = true;
            this.cmdCall1.Location = new System.Drawing.Point(30, 92);
            this.cmdCall1.Name = "cmdCall1";
            this.cmdCall1.Size = new System.Drawing.Size(400, 52);
            this.cmdCall1.TabIndex = 5;
            this.cmdCall1.Visible = false;
            this.cmdCall1.Click += new System.EventHandler(this.cmdCall1_Click);
            // 
            // picPackage
            // 
            this.picPackage.BackColor = System.Drawing.Color.Transparent;
            this.picPackage.Image = global::PelviRio.Properties.Resources.package_50x43;
            this.picPackage.SizeMode = System.Windows.Forms.PictureBoxSizeMode.CenterImage;
            this.picPackage.Tag = "";
            this.picPackage.Location = new System.Drawing.Point(643, 104);
            this.picPackage.Name = "picPackage";
            this.picPackage.Size = new System.Drawing.Size(60, 47);
            this.picPackage.TabIndex = 6;
            this.picPackage.TabStop = false;
            this.picPackage.Visible = false;
            this.picPackage.Click += new System.EventHandler(this.picPackage_Click);
            this.picPackage.Paint += new System.Windows.Forms.PaintEventHandler(this.picPackage_Paint);
            // 
            // lblDialLocation3
            // 
            this.lblDialLocation3.BackColor = System.Drawing.Color.Transparent;
            this.lblDialLocation3.Font = new System.Drawing.Font("Tahoma", 10F);
            this.lblDialLocation3.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.lblDialLocation3.Location = new System.Drawing.Point(30, 295);
            this.lblDialLocation3.Name = "lblDialLocation3";
            this.lblDialLocation3.Size = new System.Drawing.Size(400, 18);
            this.lblDialLocation3.TabIndex = 7;
            // 
            // lblDialLocation2
            // 
            this.lblDialLocation2.BackColor = System.Drawing.Color.Transparent;
            this.lblDialLocation2.Font = new System.Drawing.Font("Tahoma", 10F);
            this.lblDialLocation2.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.lblDialLocation2.Location = new System.Drawing.Point(30, 220);
            this.lblDialLocation2.Name = "lblDialLocation2";
            this.lblDialLocation2.Size = new System.Drawing.Size(400, 18);
            this.lblDialLocation2.TabIndex = 8;
            // 
            // lblDialLocation1
            // 
            this.lblDialLocation1.BackColor = System.Drawing.Color.Transparent;
            this.lblDialLocation1.Font = new System.Drawing.Font("Tahoma", 10F);
            this.lblDialLocation1.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.lblDialLocation1.Location = new System.Drawing.Point(30, 145);
            this.lblDialLocation1.Name = "lblDialLocation1";
            this.lblDialLocation1.Size = new System.Drawing.Size(400, 18);
            this.lblDialLocation1.TabIndex = 9;
            // 
            // lblCallSuite
            // 
            this.lblCallSuite.AutoSize = true;
            this.lblCallSuite.BackColor = System.Drawing.Color.Transparent;
            this.lblCallSuite.Font = new System.Drawing.Font("Tahoma", 18F, System.Drawing.FontStyle.Bold);
            this.lblCallSuite.Location = new System.Drawing.Point(560, 18);
            this.lblCallSuite.Name = "lblCallSuite";
            this.lblCallSuite.TabIndex = 10;
            // 
            // lblSuite
            // 
            this.lblSuite.AutoSize = true;
            this.lblSuite.BackColor = System.Drawing.Color.Transparent;
            this.lblSuite.Font = new System.Drawing.Font("Tahoma", 12F, System.Drawing.FontStyle.Bold);
            this.lblSuite.Text = "Suite:";
            this.lblSuite.Location = new System.Drawing.Point(490, 22);
            this.lblSuite.Name = "lblSuite";
            this.lblSuite.TabIndex = 11;
            // 
            // lblCallName
            // 
            this.lblCallName.BackColor = System.Drawing.Color.Transparent;
            this.lblCallName.Font = new System.Drawing.Font("Tahoma", 18F, System.Drawing.FontStyle.Bold);
            this.lblCallName.Location = new System.Drawing.Point(100, 18);
            this.lblCallName.Name = "lblCallName";
            this.lblCallName.Size = new System.Drawing.Size(380, 32);
            this.lblCallName.TabIndex = 12;
            // 
            // picNotes
            // 
            this.picNotes.BackColor = System.Drawing.Color.Transparent;
            this.picNotes.Location = new System.Drawing.Point(643, 321);
            this.picNotes.Name = "picNotes";
            this.picNotes.Size = new System.Drawing.Size(60, 47);
            this.picNotes.TabIndex = 13;
            this.picNotes.TabStop = false;
            this.picNotes.Visible = false;
            this.picNotes.Click += new System.EventHandler(this.picNotes_Click);
            // 
            // picMessage
            // 
            this.picMessage.BackColor = System.Drawing.Color.Transparent;
            this.picMessage.Image = global::PelviRio.Properties.Resources.textIcon_35x26;
            this.picMessage.SizeMode = System.Windows.Forms.PictureBoxSizeMode.CenterImage;
            this.picMessage.Location = new System.Drawing.Point(643, 249);
            this.picMessage.Name = "picMessage";
            this.picMessage.Size = new System.Drawing.Size(60, 47);
            this.picMessage.TabIndex = 14;
            this.picMessage.TabStop = false;
            this.picMessage.Visible = false;
            this.picMessage.Click += new System.EventHandler(this.picMessage_Click);
            // 
            // picPhotoId
            // 
            this.picPhotoId.BackColor = System.Drawing.Color.Transparent;
            this.picPhotoId.Tag = "";
            this.picPhotoId.Location = new System.Drawing.Point(643, 175);
            this.picPhotoId.Name = "picPhotoId";
            this.picPhotoId.Size = new System.Drawing.Size(60, 47);
            this.picPhotoId.TabIndex = 15;
            this.picPhotoId.TabStop = false;
            this.picPhotoId.Visible = false;
            this.picPhotoId.Click += new System.EventHandler(this.picPhotoId_Click);
            // 
            // lblNoContacts
            // 
            this.lblNoContacts.AutoSize = true;
            this.lblNoContacts.BackColor = System.Drawing.Color.Transparent;
            this.lblNoContacts.Font = new System.Drawing.Font("Tahoma", 12F, System.Drawing.FontStyle.Bold);
            this.lblNoContacts.Text = "No contacts available";
            this.lblNoContacts.Location = new System.Drawing.Point(240, 180);
            this.lblNoContacts.Name = "lblNoContacts";
            this.lblNoContacts.TabIndex = 16;
            // 
            // picPackageDis
            // 
            this.picPackageDis.BackColor = System.Drawing.Color.Transparent;
            this.picPackageDis.Image = global::PelviRio.Properties.Resources.package_36x30;
            this.picPackageDis.SizeMode = System.Windows.Forms.PictureBoxSizeMode.CenterImage;
            this.picPackageDis.Location = new System.Drawing.Point(580, 104);
            this.picPackageDis.Name = "picPackageDis";
            this.picPackageDis.Size = new System.Drawing.Size(60, 47);
            this.picPackageDis.TabIndex = 17;
            this.picPackageDis.TabStop = false;
            this.picPackageDis.Visible = false;
            this.picPackageDis.Click += new System.EventHandler(this.picPackageDis_Click);
            // 
            // lblTenantAccess
            // 
            this.lblTenantAccess.BackColor = System.Drawing.Color.Transparent;
            this.lblTenantAccess.Font = new System.Drawing.Font("Tahoma", 12F, System.Drawing.FontStyle.Bold);
            this.lblTenantAccess.Tag = "";
            this.lblTenantAccess.Text = "Tenant Access";
            this.lblTenantAccess.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.lblTenantAccess.Location = new System.Drawing.Point(250, 345);
            this.lblTenantAccess.Name = "lblTenantAccess";
            this.lblTenantAccess.Size = new System.Drawing.Size(170, 34);
            this.lblTenantAccess.TabIndex = 18;
            this.lblTenantAccess.Visible = false;
            this.lblTenantAccess.Click += new System.EventHandler(this.lblTenantAccess_Click);
            // 
            // tmrTenantAccess
            // 
            this.tmrTenantAccess.Interval = 15000;
            this.tmrTenantAccess.Tick += new System.EventHandler(this.tmrTenantAccess_Tick);
            // 
            // pnlSwitches
            // 
            this.pnlSwitches.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(64)))), ((int)(((byte)(64)))), ((int)(((byte)(64)))));
            this.pnlSwitches.Location = new System.Drawing.Point(300, 100);
            this.pnlSwitches.Name = "pnlSwitches";
            this.pnlSwitches.Size = new System.Drawing.Size(300, 200);
            this.pnlSwitches.TabIndex = 4;
            this.pnlSwitches.Visible = false;
            // 
            // pnlCallerID
            // 
            this.pnlCallerID.BackColor = System.Drawing.Color.White;
            this.pnlCallerID.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.pnlCallerID.Controls.Add(this.cmdHideCallerID);
            this.pnlCallerID.Controls.Add(this.lblReceive);
            this.pnlCallerID.Controls.Add(this.pnlPicCallerIDBG);
            this.pnlCallerID.Controls.Add(this.label1);
            this.pnlCallerID.Location = new System.Drawing.Point(0, 150);
            this.pnlCallerID.Name = "pnlCallerID";
            this.pnlCallerID.Size = new System.Drawing.Size(713, 401);
            this.pnlCallerID.TabIndex = 5;
            this.pnlCallerID.Visible = false;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Text = "Touch a caller to call back";
            this.label1.Location = new System.Drawing.Point(10, 368);
            this.label1.Name = "label1";
            this.label1.TabIndex = 0;
            // 
            // cmdHideCallerID
            // 
            this.cmdHideCallerID.Text = "Hide QwikID Box";
            this.cmdHideCallerID.UseVisualStyleBackColor = true;
            this.cmdHideCallerID.Location = new System.Drawing.Point(576, 5);
            this.cmdHideCallerID.Name = "cmdHideCallerID";
            this.cmdHideCallerID.Size = new System.Drawing.Size(125, 40);
            this.cmdHideCallerID.TabIndex = 1;
            this.cmdHideCallerID.Click += new System.EventHandler(this.cmdHideCallerID_Click);
            // 
            // lblReceive
            // 
            this.lblReceive.Font = new System.Drawing.Font("Tahoma", 14F, System.Drawing.FontStyle.Bold);
            this.lblReceive.Tag = "";
            this.lblReceive.Text = "QwikID - Recent calls received";
            this.lblReceive.Location = new System.Drawing.Point(10, 10);
            this.lblReceive.Name = "lblReceive";
            this.lblReceive.Size = new System.Drawing.Size(560, 30);
            this.lblReceive.TabIndex = 2;
            // 
            // pnlPicCallerIDBG
            // 
            this.pnlPicCallerIDBG.AutoScroll = true;
            this.pnlPicCallerIDBG.BackColor = System.Drawing.Color.White;
            this.pnlPicCallerIDBG.Controls.Add(this.picCallerID);
            this.pnlPicCallerIDBG.Location = new System.Drawing.Point(10, 50);
            this.pnlPicCallerIDBG.Name = "pnlPicCallerIDBG";
            this.pnlPicCallerIDBG.Size = new System.Drawing.Size(693, 310);
            this.pnlPicCallerIDBG.TabIndex = 3;
            this.pnlPicCallerIDBG.MouseDown += new System.Windows.Forms.MouseEventHandler(this.pnlPicCallerIDBG_MouseDown);
            // 
            // pnlPhoto
            // 
            this.pnlPhoto.BackColor = System.Drawing.Color.Black;
            this.pnlPhoto.Controls.Add(this.lblPhoto);
            this.pnlPhoto.Controls.Add(this.picPhoto);
            this.pnlPhoto.Location = new System.Drawing.Point(280, 85);
            this.pnlPhoto.Name = "pnlPhoto";
            this.pnlPhoto.Size = new System.Drawing.Size(320, 253);
            this.pnlPhoto.TabIndex = 6;
            this.pnlPhoto.Visible = false;
            this.pnlPhoto.Click += new System.EventHandler(this.pnlPhoto_Click);
            // 
            // picPhoto
            // 
            this.picPhoto.Location = new System.Drawing.Point(0, 13);
            this.picPhoto.Name = "picPhoto";
            this.picPhoto.Size = new System.Drawing.Size(320, 240);
            this.picPhoto.TabIndex = 0;
            this.picPhoto.TabStop = false;
            this.picPhoto.Click += new System.EventHandler(this.picPhoto_Click);
            this.picPhoto.Paint += new System.Windows.Forms.PaintEventHandler(this.picPhoto_Paint);
            // 
            // lblPhoto
            // 
            this.lblPhoto.AutoSize = true;
            this.lblPhoto.Font = new System.Drawing.Font("Tahoma", 7F);
            this.lblPhoto.ForeColor = System.Drawing.Color.White;
            this.lblPhoto.Text = "Click photo to close";
            this.lblPhoto.Location = new System.Drawing.Point(200, 0);
            this.lblPhoto.Name = "lblPhoto";
            this.lblPhoto.TabIndex = 1;
            this.lblPhoto.Click += new System.EventHandler(this.lblPhoto_Click);
            // 
            // pnlContactPhoto
            // 
            this.pnlContactPhoto.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(248)))), ((int)(((byte)(248)))), ((int)(((byte)(248)))));
            this.pnlContactPhoto.Controls.Add(this.lblContactPhoto);
            this.pnlContactPhoto.Controls.Add(this.picContactPhoto);
            this.pnlContactPhoto.Location = new System.Drawing.Point(206, 86);
            this.pnlContactPhoto.Name = "pnlContactPhoto";
            this.pnlContactPhoto.Size = new System.Drawing.Size(427, 293);
            this.pnlContactPhoto.TabIndex = 19;
            this.pnlContactPhoto.Visible = false;
            this.pnlContactPhoto.Click += new System.EventHandler(this.pnlContactPhoto_Click);
            // 
            // pnlNotes
            // 
            this.pnlNotes.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(248)))), ((int)(((byte)(248)))), ((int)(((byte)(248)))));
            this.pnlNotes.Controls.Add(this.txtNotes1);
            this.pnlNotes.Location = new System.Drawing.Point(206, 86);
            this.pnlNotes.Name = "pnlNotes";
            this.pnlNotes.Size = new System.Drawing.Size(427, 293);
            this.pnlNotes.TabIndex = 20;
            this.pnlNotes.Visible = false;
            // 
            // txtNotes1
            // 
            this.txtNotes1.Font = new System.Drawing.Font("Tahoma", 12F);
            this.txtNotes1.Multiline = true;
            this.txtNotes1.ReadOnly = true;
            this.txtNotes1.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.txtNotes1.Location = new System.Drawing.Point(8, 8);
            this.txtNotes1.Name = "txtNotes1";
            this.txtNotes1.Size = new System.Drawing.Size(411, 277);
            this.txtNotes1.TabIndex = 0;
            this.txtNotes1.Leave += new System.EventHandler(this.txtNotes1_Leave);
            this.txtNotes1.Enter += new System.EventHandler(this.txtNotes1_Enter);
            this.txtNotes1.TextChanged += new System.EventHandler(this.txtNotes1_TextChanged);
            // 
            // pnlPackages
            // 
            this.pnlPackages.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(248)))), ((int)(((byte)(248)))), ((int)(((byte)(248)))));
            this.pnlPackages.Controls.Add(this.label2);
            this.pnlPackages.Controls.Add(this.lstPackages);
            this.pnlPackages.Controls.Add(this.cboPackageTypes);
            this.pnlPackages.Controls.Add(this.cmdAddPackage);
            this.pnlPackages.Controls.Add(this.picScanner);
            this.pnlPackages.Controls.Add(this.cmdAllPickedUp);
            this.pnlPackages.Controls.Add(this.cmdSelPickUp);
            this.pnlPackages.Controls.Add(this.cmdDeletePackage);
            this.pnlPackages.Location = new System.Drawing.Point(206, 86);
            this.pnlPackages.Name = "pnlPackages";
            this.pnlPackages.Size = new System.Drawing.Size(427, 293);
            this.pnlPackages.TabIndex = 21;
            this.pnlPackages.Visible = false;
            // 
            // pnlMessage
            // 
            this.pnlMessage.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(248)))), ((int)(((byte)(248)))), ((int)(((byte)(248)))));
            this.pnlMessage.Controls.Add(this.lblMessage);
            this.pnlMessage.Controls.Add(this.chkPager);
            this.pnlMessage.Controls.Add(this.chkEmail);
            this.pnlMessage.Controls.Add(this.chkMobileApp);
            this.pnlMessage.Controls.Add(this.txtMessage);
            this.pnlMessage.Controls.Add(this.cmdSendMessage);
            this.pnlMessage.Location = new System.Drawing.Point(206, 86);
            this.pnlMessage.Name = "pnlMessage";
            this.pnlMessage.Size = new System.Drawing.Size(427, 293);
            this.pnlMessage.TabIndex = 22;
            this.pnlMessage.Visible = false;
            // 
            // picCallBoxTab
            // 
            this.picCallBoxTab.Image = global::PelviRio.Properties.Resources.callBoxTabMiddle_79x84;
            this.picCallBoxTab.Location = new System.Drawing.Point(626, 157);
            this.picCallBoxTab.Name = "picCallBoxTab";
            this.picCallBoxTab.Size = new System.Drawing.Size(79, 84);
            this.picCallBoxTab.TabIndex = 23;
            this.picCallBoxTab.TabStop = false;
            this.picCallBoxTab.Visible = false;
            this.picCallBoxTab.Click += new System.EventHandler(this.picCallBoxTab_Click);
            // 
            // picBoxDropShadow
            // 
            this.picBoxDropShadow.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(160)))), ((int)(((byte)(160)))), ((int)(((byte)(160)))));
            this.picBoxDropShadow.Location = new System.Drawing.Point(206, 86);
            this.picBoxDropShadow.Name = "picBoxDropShadow";
            this.picBoxDropShadow.Size = new System.Drawing.Size(435, 301);
            this.picBoxDropShadow.TabIndex = 24;
            this.picBoxDropShadow.TabStop = false;
            this.picBoxDropShadow.Visible = false;
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Font = new System.Drawing.Font("Tahoma", 12F, System.Drawing.FontStyle.Bold);
            this.label2.Text = "Packages waiting:";
            this.label2.Location = new System.Drawing.Point(8, 6);
            this.label2.Name = "label2";
            this.label2.TabIndex = 0;
            // 
            // lblMessage
            // 
            this.lblMessage.AutoSize = true;
            this.lblMessage.Font = new System.Drawing.Font("Tahoma", 12F, System.Drawing.FontStyle.Bold);
            this.lblMessage.Text = "Send Message to:";
            this.lblMessage.Location = new System.Drawing.Point(8, 8);
            this.lblMessage.Name = "lblMessage";
            this.lblMessage.TabIndex = 0;
            // 
            // txtMessage
            // 
            this.txtMessage.Font = new System.Drawing.Font("Tahoma", 12F);
            this.txtMessage.Multiline = true;
            this.txtMessage.Location = new System.Drawing.Point(8, 64);
            this.txtMessage.Name = "txtMessage";
            this.txtMessage.Size = new System.Drawing.Size(411, 170);
            this.txtMessage.TabIndex = 1;
            // 
            // chkEmail
            // 
            this.chkEmail.Text = "Email";
            this.chkEmail.UseVisualStyleBackColor = true;
            this.chkEmail.Location = new System.Drawing.Point(110, 34);
            this.chkEmail.Name = "chkEmail";
            this.chkEmail.Size = new System.Drawing.Size(100, 24);
            this.chkEmail.TabIndex = 2;
            // 
            // chkPager
            // 
            this.chkPager.Text = "Pager";
            this.chkPager.UseVisualStyleBackColor = true;
            this.chkPager.Location = new System.Drawing.Point(8, 34);
            this.chkPager.Name = "chkPager";
            this.chkPager.Size = new System.Drawing.Size(100, 24);
            this.chkPager.TabIndex = 3;
            // 
            // cmdSendMessage
            // 
            this.cmdSendMessage.Text = "Send";
            this.cmdSendMessage.UseVisualStyleBackColor = true;
            this.cmdSendMessage.Location = new System.Drawing.Point(300, 244);
            this.cmdSendMessage.Name = "cmdSendMessage";
            this.cmdSendMessage.Size = new System.Drawing.Size(119, 40);
            this.cmdSendMessage.TabIndex = 4;
            this.cmdSendMessage.Click += new System.EventHandler(this.cmdSendMessage_Click);
            // 
            // cmdAddPackage
            // 
            this.cmdAddPackage.Text = "Add";
            this.cmdAddPackage.UseVisualStyleBackColor = true;
            this.cmdAddPackage.Location = new System.Drawing.Point(228, 214);
            this.cmdAddPackage.Name = "cmdAddPackage";
            this.cmdAddPackage.Size = new System.Drawing.Size(100, 28);
            this.cmdAddPackage.TabIndex = 1;
            this.cmdAddPackage.Click += new System.EventHandler(this.cmdAddPackage_Click);
            // 
            // cboPackageTypes
            // 
            this.cboPackageTypes.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cboPackageTypes.Location = new System.Drawing.Point(8, 216);
            this.cboPackageTypes.Name = "cboPackageTypes";
            this.cboPackageTypes.Size = new System.Drawing.Size(215, 24);
            this.cboPackageTypes.TabIndex = 2;
            // 
            // cmdAllPickedUp
            // 
            this.cmdAllPickedUp.Text = "All Packages Picked Up";
            this.cmdAllPickedUp.UseVisualStyleBackColor = true;
            this.cmdAllPickedUp.Location = new System.Drawing.Point(8, 250);
            this.cmdAllPickedUp.Name = "cmdAllPickedUp";
            this.cmdAllPickedUp.Size = new System.Drawing.Size(200, 35);
            this.cmdAllPickedUp.TabIndex = 3;
            this.cmdAllPickedUp.Visible = false;
            this.cmdAllPickedUp.Click += new System.EventHandler(this.cmdAllPickedUp_Click);
            // 
            // cmdDeletePackage
            // 
            this.cmdDeletePackage.Text = "Delete";
            this.cmdDeletePackage.UseVisualStyleBackColor = true;
            this.cmdDeletePackage.Location = new System.Drawing.Point(319, 250);
            this.cmdDeletePackage.Name = "cmdDeletePackage";
            this.cmdDeletePackage.Size = new System.Drawing.Size(100, 35);
            this.cmdDeletePackage.TabIndex = 4;
            this.cmdDeletePackage.Visible = false;
            this.cmdDeletePackage.Click += new System.EventHandler(this.cmdDeletePackage_Click);
            // 
            // cmdSelPickUp
            // 
            this.cmdSelPickUp.Text = "Picked Up";
            this.cmdSelPickUp.UseVisualStyleBackColor = true;
            this.cmdSelPickUp.Location = new System.Drawing.Point(214, 250);
            this.cmdSelPickUp.Name = "cmdSelPickUp";
            this.cmdSelPickUp.Size = new System.Drawing.Size(100, 35);
            this.cmdSelPickUp.TabIndex = 5;
            this.cmdSelPickUp.Visible = false;
            this.cmdSelPickUp.Click += new System.EventHandler(this.cmdSelPickUp_Click);
            // 
            // lstPackages
            // 
            this.lstPackages.FullRowSelect = true;
            this.lstPackages.HideSelection = false;
            this.lstPackages.MultiSelect = false;
            this.lstPackages.View = System.Windows.Forms.View.Details;
            this.lstPackages.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeader1,
            this.columnHeader2,
            this.columnHeader3,
            this.columnHeader4});
            this.lstPackages.Location = new System.Drawing.Point(8, 28);
            this.lstPackages.Name = "lstPackages";
            this.lstPackages.Size = new System.Drawing.Size(411, 180);
            this.lstPackages.TabIndex = 6;
            this.lstPackages.SelectedIndexChanged += new System.EventHandler(this.lstPackages_SelectedIndexChanged);
            // 
            // columnHeader1
            // 
            this.columnHeader1.Text = "Type";
            this.columnHeader1.Width = 180;
            // 
            // columnHeader2
            // 
            this.columnHeader2.Text = "Date";
            this.columnHeader2.Width = 150;
            // 
            // columnHeader3
            // 
            this.columnHeader3.Text = "";
            this.columnHeader3.Width = 60;
            // 
            // columnHeader4
            // 
            this.columnHeader4.Text = "Id";
            this.columnHeader4.Width = 0;
            // 
            // bgwLogin
            // 
            this.bgwLogin.DoWork += new System.ComponentModel.DoWorkEventHandler(this.bgwLogin_DoWork);
            this.bgwLogin.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(this.bgwLogin_RunWorkerCompleted);
            // 
            // bgwHub
            // 
            this.bgwHub.WorkerReportsProgress = true;
            this.bgwHub.DoWork += new System.ComponentModel.DoWorkEventHandler(this.bgwHub_DoWork);
            this.bgwHub.ProgressChanged += new System.ComponentModel.ProgressChangedEventHandler(this.bgwHub_ProgressChanged);
            this.bgwHub.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(this.bgwHub_RunWorkerCompleted);
            // 
            // pnlSTRInput
            // 
            this.pnlSTRInput.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.pnlSTRInput.Controls.Add(this.lblSTRInputName);
            this.pnlSTRInput.Controls.Add(this.lblSTRInputDescr);
            this.pnlSTRInput.Controls.Add(this.lblSTRInputDateTime);
            this.pnlSTRInput.Controls.Add(this.label3);
            this.pnlSTRInput.Controls.Add(this.label4);
            this.pnlSTRInput.Controls.Add(this.lblSTRInputSuiteL);
            this.pnlSTRInput.Controls.Add(this.lblSTRInputSuite);
            this.pnlSTRInput.Controls.Add(this.lblSTRInputBldL);
            this.pnlSTRInput.Controls.Add(this.lblSTRInputBld);
            this.pnlSTRInput.Controls.Add(this.picSTRPhoto);
            this.pnlSTRInput.Controls.Add(this.txtSTRInputNotes);
            this.pnlSTRInput.Controls.Add(this.cmdSTRAckCall);
            this.pnlSTRInput.Controls.Add(this.cmdSTRCallRes);
            this.pnlSTRInput.Controls.Add(this.cmdSTRClose);
            this.pnlSTRInput.Controls.Add(this.lblSTRCallResetMsg);
            this.pnlSTRInput.Controls.Add(this.lblSTRNumCalls);
            this.pnlSTRInput.Controls.Add(this.lstSTRInputCalls);
            this.pnlSTRInput.Location = new System.Drawing.Point(0, 150);
            this.pnlSTRInput.Name = "pnlSTRInput";
            this.pnlSTRInput.Size = new System.Drawing.Size(713, 401);
            this.pnlSTRInput.TabIndex = 7;
            this.pnlSTRInput.Visible = false;
            // 
            // lblSTRInputDescr
            // 
            this.lblSTRInputDescr.BackColor = System.Drawing.Color.Transparent;
            this.lblSTRInputDescr.Font = new System.Drawing.Font("Tahoma", 14F);
            this.lblSTRInputDescr.Location = new System.Drawing.Point(20, 56);
            this.lblSTRInputDescr.Name = "lblSTRInputDescr";
            this.lblSTRInputDescr.Size = new System.Drawing.Size(440, 28);
            this.lblSTRInputDescr.TabIndex = 0;
            // 
            // lblSTRInputDateTime
            // 
            this.lblSTRInputDateTime.BackColor = System.Drawing.Color.Transparent;
            this.lblSTRInputDateTime.Font = new System.Drawing.Font("Tahoma", 12F, System.Drawing.FontStyle.Bold);
            this.lblSTRInputDateTime.Location = new System.Drawing.Point(20, 88);
            this.lblSTRInputDateTime.Name = "lblSTRInputDateTime";
            this.lblSTRInputDateTime.Size = new System.Drawing.Size(300, 24);
            this.lblSTRInputDateTime.TabIndex = 1;
            // 
            // lblSTRInputName
            // 
            this.lblSTRInputName.BackColor = System.Drawing.Color.Transparent;
            this.lblSTRInputName.Font = new System.Drawing.Font("Tahoma", 18F, System.Drawing.FontStyle.Bold);
            this.lblSTRInputName.Location = new System.Drawing.Point(20, 18);
            this.lblSTRInputName.Name = "lblSTRInputName";
            this.lblSTRInputName.Size = new System.Drawing.Size(440, 34);
            this.lblSTRInputName.TabIndex = 2;
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.BackColor = System.Drawing.Color.Transparent;
            this.label4.Text = "Notes";
            this.label4.Location = new System.Drawing.Point(240, 116);
            this.label4.Name = "label4";
            this.label4.TabIndex = 3;
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.BackColor = System.Drawing.Color.Transparent;
            this.label3.Text = "Photo";
            this.label3.Location = new System.Drawing.Point(20, 116);
            this.label3.Name = "label3";
            this.label3.TabIndex = 4;
            // 
            // lblSTRNumCalls
            // 
            this.lblSTRNumCalls.AutoSize = true;
            this.lblSTRNumCalls.BackColor = System.Drawing.Color.Transparent;
            this.lblSTRNumCalls.Location = new System.Drawing.Point(600, 372);
            this.lblSTRNumCalls.Name = "lblSTRNumCalls";
            this.lblSTRNumCalls.TabIndex = 5;
            // 
            // lblSTRInputBld
            // 
            this.lblSTRInputBld.AutoSize = true;
            this.lblSTRInputBld.BackColor = System.Drawing.Color.Transparent;
            this.lblSTRInputBld.Font = new System.Drawing.Font("Tahoma", 12F, System.Drawing.FontStyle.Bold);
            this.lblSTRInputBld.Location = new System.Drawing.Point(624, 52);
            this.lblSTRInputBld.Name = "lblSTRInputBld";
            this.lblSTRInputBld.TabIndex = 6;
            // 
            // lblSTRInputSuite
            // 
            this.lblSTRInputSuite.AutoSize = true;
            this.lblSTRInputSuite.BackColor = System.Drawing.Color.Transparent;
            this.lblSTRInputSuite.Font = new System.Drawing.Font("Tahoma", 18F, System.Drawing.FontStyle.Bold);
            this.lblSTRInputSuite.Location = new System.Drawing.Point(624, 18);
            this.lblSTRInputSuite.Name = "lblSTRInputSuite";
            this.lblSTRInputSuite.TabIndex = 7;
            // 
            // lblSTRInputBldL
            // 
            this.lblSTRInputBldL.AutoSize = true;
            this.lblSTRInputBldL.BackColor = System.Drawing.Color.Transparent;
            this.lblSTRInputBldL.Font = new System.Drawing.Font("Tahoma", 12F, System.Drawing.FontStyle.Bold);
            this.lblSTRInputBldL.Text = "Bld:";
            this.lblSTRInputBldL.Location = new System.Drawing.Point(560, 56);
            this.lblSTRInputBldL.Name = "lblSTRInputBldL";
            this.lblSTRInputBldL.TabIndex = 8;
            this.lblSTRInputBldL.Visible = false;
            // 
            // lblSTRInputSuiteL
            // 
            this.lblSTRInputSuiteL.AutoSize = true;
            this.lblSTRInputSuiteL.BackColor = System.Drawing.Color.Transparent;
            this.lblSTRInputSuiteL.Font = new System.Drawing.Font("Tahoma", 12F, System.Drawing.FontStyle.Bold);
            this.lblSTRInputSuiteL.Text = "Suite:";
            this.lblSTRInputSuiteL.Location = new System.Drawing.Point(560, 22);
            this.lblSTRInputSuiteL.Name = "lblSTRInputSuiteL";
            this.lblSTRInputSuiteL.TabIndex = 9;
            this.lblSTRInputSuiteL.Visible = false;
            // 
            // lblSTRCallResetMsg
            // 
            this.lblSTRCallResetMsg.BackColor = System.Drawing.Color.Transparent;
            this.lblSTRCallResetMsg.Text = "The call must be reset at the device before it can be closed.";
            this.lblSTRCallResetMsg.Location = new System.Drawing.Point(20, 370);
            this.lblSTRCallResetMsg.Name = "lblSTRCallResetMsg";
            this.lblSTRCallResetMsg.Size = new System.Drawing.Size(560, 24);
            this.lblSTRCallResetMsg.TabIndex = 10;
            this.lblSTRCallResetMsg.Visible = false;
            // 
            // cmdSTRClose
            // 
            this.cmdSTRClose.Font = new System.Drawing.Font("Tahoma", 16F, System.Drawing.FontStyle.Bold);
            this.cmdSTRClose.Text = "Close Call";
            this.cmdSTRClose.UseVisualStyleBackColor = true;
            this.cmdSTRClose.Location = new System.Drawing.Point(490, 296);
            this.cmdSTRClose.Name = "cmdSTRClose";
            this.cmdSTRClose.Size = new System.Drawing.Size(200, 68);
            this.cmdSTRClose.TabIndex = 11;
            this.cmdSTRClose.Visible = false;
            this.cmdSTRClose.Click += new System.EventHandler(this.cmdSTRClose_Click);
            // 
            // picSTRPhoto
            // 
            this.picSTRPhoto.Location = new System.Drawing.Point(20, 134);
            this.picSTRPhoto.Name = "picSTRPhoto";
            this.picSTRPhoto.Size = new System.Drawing.Size(200, 150);
            this.picSTRPhoto.TabIndex = 12;
            this.picSTRPhoto.TabStop = false;
            this.picSTRPhoto.Paint += new System.Windows.Forms.PaintEventHandler(this.picSTRPhoto_Paint);
            // 
            // txtSTRInputNotes
            // 
            this.txtSTRInputNotes.Multiline = true;
            this.txtSTRInputNotes.ReadOnly = true;
            this.txtSTRInputNotes.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.txtSTRInputNotes.Location = new System.Drawing.Point(240, 134);
            this.txtSTRInputNotes.Name = "txtSTRInputNotes";
            this.txtSTRInputNotes.Size = new System.Drawing.Size(450, 150);
            this.txtSTRInputNotes.TabIndex = 13;
            // 
            // cmdSTRCallRes
            // 
            this.cmdSTRCallRes.BackgroundImage = global::PelviRio.Properties.Resources.button_bg_str1_450x68;
            this.cmdSTRCallRes.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.cmdSTRCallRes.Font = new System.Drawing.Font("Tahoma", 16F, System.Drawing.FontStyle.Bold);
            this.cmdSTRCallRes.Text = "Call Resident";
            this.cmdSTRCallRes.UseVisualStyleBackColor = true;
            this.cmdSTRCallRes.Location = new System.Drawing.Point(20, 296);
            this.cmdSTRCallRes.Name = "cmdSTRCallRes";
            this.cmdSTRCallRes.Size = new System.Drawing.Size(450, 68);
            this.cmdSTRCallRes.TabIndex = 14;
            this.cmdSTRCallRes.Click += new System.EventHandler(this.cmdSTRCallRes_Click);
            // 
            // cmdSTRAckCall
            // 
            this.cmdSTRAckCall.BackgroundImage = global::PelviRio.Properties.Resources.button_bg_str2_450x68;
            this.cmdSTRAckCall.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.cmdSTRAckCall.Font = new System.Drawing.Font("Tahoma", 16F, System.Drawing.FontStyle.Bold);
            this.cmdSTRAckCall.Text = "Acknowledge Call";
            this.cmdSTRAckCall.UseVisualStyleBackColor = true;
            this.cmdSTRAckCall.Location = new System.Drawing.Point(20, 296);
            this.cmdSTRAckCall.Name = "cmdSTRAckCall";
            this.cmdSTRAckCall.Size = new System.Drawing.Size(450, 68);
            this.cmdSTRAckCall.TabIndex = 15;
            this.cmdSTRAckCall.Click += new System.EventHandler(this.cmdSTRAckCall_Click);
            // 
            // lstSTRInputCalls
            // 
            this.lstSTRInputCalls.FullRowSelect = true;
            this.lstSTRInputCalls.HideSelection = false;
            this.lstSTRInputCalls.MultiSelect = false;
            this.lstSTRInputCalls.View = System.Windows.Forms.View.Details;
            this.lstSTRInputCalls.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeader5,
            this.columnHeader6,
            this.columnHeader7,
            this.columnHeader8});
            this.lstSTRInputCalls.Location = new System.Drawing.Point(0, 401);
            this.lstSTRInputCalls.Name = "lstSTRInputCalls";
            this.lstSTRInputCalls.Size = new System.Drawing.Size(713, 150);
            this.lstSTRInputCalls.TabIndex = 16;
            this.lstSTRInputCalls.SelectedIndexChanged += new System.EventHandler(this.lstSTRInputCalls_SelectedIndexChanged);
            this.lstSTRInputCalls.MouseUp += new System.Windows.Forms.MouseEventHandler(this.lstSTRInputCalls_MouseUp);
            // 
            // columnHeader5
            // 
            this.columnHeader5.Text = "Name";
            this.columnHeader5.Width = 300;
            // 
            // columnHeader6
            // 
            this.columnHeader6.Text = "Time";
            this.columnHeader6.Width = 150;
            // 
            // columnHeader7
            // 
            this.columnHeader7.Text = "Location";
            this.columnHeader7.Width = 240;
            // 
            // columnHeader8
            // 
            this.columnHeader8.Text = "Id";
            this.columnHeader8.Width = 0;
            // 
            // picDoorMonitorOff
            // 
            this.picDoorMonitorOff.BackColor = System.Drawing.Color.Transparent;
            this.picDoorMonitorOff.Tag = "";
            this.picDoorMonitorOff.Image = ((System.Drawing.Image)(resources.GetObject("picDoorMonitorOff.Image")));
            this.picDoorMonitorOff.Location = new System.Drawing.Point(190, 335);
            this.picDoorMonitorOff.Name = "picDoorMonitorOff";
            this.picDoorMonitorOff.Size = new System.Drawing.Size(48, 48);
            this.picDoorMonitorOff.TabIndex = 25;
            this.picDoorMonitorOff.TabStop = false;
            this.picDoorMonitorOff.Visible = false;
            this.picDoorMonitorOff.Click += new System.EventHandler(this.picDoorMonitorOff_Click);
            // 
            // picDoorMonitorShunt
            // 
            this.picDoorMonitorShunt.BackColor = System.Drawing.Color.Transparent;
            this.picDoorMonitorShunt.Image = ((System.Drawing.Image)(resources.GetObject("picDoorMonitorShunt.Image")));
            this.picDoorMonitorShunt.Location = new System.Drawing.Point(190, 335);
            this.picDoorMonitorShunt.Name = "picDoorMonitorShunt";
            this.picDoorMonitorShunt.Size = new System.Drawing.Size(48, 48);
            this.picDoorMonitorShunt.TabIndex = 26;
            this.picDoorMonitorShunt.TabStop = false;
            this.picDoorMonitorShunt.Visible = false;
            this.picDoorMonitorShunt.Click += new System.EventHandler(this.picDoorMonitorShunt_Click);
            // 
            // picDoorMonitorOn
            // 
            this.picDoorMonitorOn.BackColor = System.Drawing.Color.Transparent;
            this.picDoorMonitorOn.Image = ((System.Drawing.Image)(resources.GetObject("picDoorMonitorOn.Image")));
            this.picDoorMonitorOn.Location = new System.Drawing.Point(190, 335);
            this.picDoorMonitorOn.Name = "picDoorMonitorOn";
            this.picDoorMonitorOn.Size = new System.Drawing.Size(48, 48);
            this.picDoorMonitorOn.TabIndex = 27;
            this.picDoorMonitorOn.TabStop = false;
            this.picDoorMonitorOn.Visible = false;
            this.picDoorMonitorOn.Click += new System.EventHandler(this.picDoorMonitorOn_Click);
            // 
            // pnlShunt
            // 
            this.pnlShunt.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(248)))), ((int)(((byte)(248)))), ((int)(((byte)(248)))));
            this.pnlShunt.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.pnlShunt.Controls.Add(this.label5);
            this.pnlShunt.Controls.Add(this.cmdShunt0);
            this.pnlShunt.Controls.Add(this.cmdShunt1);
            this.pnlShunt.Controls.Add(this.cmdShunt2);
            this.pnlShunt.Controls.Add(this.cmdShunt3);
            this.pnlShunt.Controls.Add(this.cmdShunt4);
            this.pnlShunt.Location = new System.Drawing.Point(250, 200);
            this.pnlShunt.Name = "pnlShunt";
            this.pnlShunt.Size = new System.Drawing.Size(300, 130);
            this.pnlShunt.TabIndex = 28;
            this.pnlShunt.Visible = false;
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.Font = new System.Drawing.Font("Tahoma", 12F, System.Drawing.FontStyle.Bold);
            this.label5.Text = "Shunt Door Monitor";
            this.label5.Location = new System.Drawing.Point(8, 8);
            this.label5.Name = "label5";
            this.label5.TabIndex = 0;
            // 
            // cmdShunt0
            // 
            this.cmdShunt0.Text = "30 min";
            this.cmdShunt0.UseVisualStyleBackColor = true;
            this.cmdShunt0.Location = new System.Drawing.Point(8, 40);
            this.cmdShunt0.Name = "cmdShunt0";
            this.cmdShunt0.Size = new System.Drawing.Size(90, 38);
            this.cmdShunt0.TabIndex = 1;
            this.cmdShunt0.Click += new System.EventHandler(this.cmdShunt0_Click);
            // 
            // cmdShunt4
            // 
            this.cmdShunt4.Text = "8 hours";
            this.cmdShunt4.UseVisualStyleBackColor = true;
            this.cmdShunt4.Location = new System.Drawing.Point(104, 84);
            this.cmdShunt4.Name = "cmdShunt4";
            this.cmdShunt4.Size = new System.Drawing.Size(90, 38);
            this.cmdShunt4.TabIndex = 2;
            this.cmdShunt4.Click += new System.EventHandler(this.cmdShunt4_Click);
            // 
            // cmdShunt3
            // 
            this.cmdShunt3.Text = "4 hours";
            this.cmdShunt3.UseVisualStyleBackColor = true;
            this.cmdShunt3.Location = new System.Drawing.Point(8, 84);
            this.cmdShunt3.Name = "cmdShunt3";
            this.cmdShunt3.Size = new System.Drawing.Size(90, 38);
            this.cmdShunt3.TabIndex = 3;
            this.cmdShunt3.Click += new System.EventHandler(this.cmdShunt3_Click);
            // 
            // cmdShunt2
            // 
            this.cmdShunt2.Text = "2 hours";
            this.cmdShunt2.UseVisualStyleBackColor = true;
            this.cmdShunt2.Location = new System.Drawing.Point(200, 40);
            this.cmdShunt2.Name = "cmdShunt2";
            this.cmdShunt2.Size = new System.Drawing.Size(90, 38);
            this.cmdShunt2.TabIndex = 4;
            this.cmdShunt2.Click += new System.EventHandler(this.cmdShunt2_Click);
            // 
            // cmdShunt1
            // 
            this.cmdShunt1.Text = "1 hour";
            this.cmdShunt1.UseVisualStyleBackColor = true;
            this.cmdShunt1.Location = new System.Drawing.Point(104, 40);
            this.cmdShunt1.Name = "cmdShunt1";
            this.cmdShunt1.Size = new System.Drawing.Size(90, 38);
            this.cmdShunt1.TabIndex = 5;
            this.cmdShunt1.Click += new System.EventHandler(this.cmdShunt1_Click);
            // 
            // picErrors
            // 
            this.picErrors.Location = new System.Drawing.Point(1, 1);
            this.picErrors.Name = "picErrors";
            this.picErrors.Size = new System.Drawing.Size(709, 397);
            this.picErrors.TabIndex = 0;
            this.picErrors.TabStop = false;
            this.picErrors.Paint += new System.Windows.Forms.PaintEventHandler(this.picErrors_Paint);
            this.picErrors.MouseDown += new System.Windows.Forms.MouseEventHandler(this.picErrors_MouseDown);
            // 
            // pnlErrors
            // 
            this.pnlErrors.AutoScroll = true;
            this.pnlErrors.BackColor = System.Drawing.Color.White;
            this.pnlErrors.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.pnlErrors.Controls.Add(this.picErrors);
            this.pnlErrors.Location = new System.Drawing.Point(0, 150);
            this.pnlErrors.Name = "pnlErrors";
            this.pnlErrors.Size = new System.Drawing.Size(713, 401);
            this.pnlErrors.TabIndex = 8;
            this.pnlErrors.Visible = false;
            // 
            // pnlQwikCams
            // 
            this.pnlQwikCams.AutoScroll = true;
            this.pnlQwikCams.BackColor = System.Drawing.Color.Black;
            this.pnlQwikCams.Controls.Add(this.lblQwikCam);
            this.pnlQwikCams.Controls.Add(this.picQwikCam);
            this.pnlQwikCams.Controls.Add(this.vidEntry);
            this.pnlQwikCams.Location = new System.Drawing.Point(280, 100);
            this.pnlQwikCams.Name = "pnlQwikCams";
            this.pnlQwikCams.Size = new System.Drawing.Size(337, 260);
            this.pnlQwikCams.TabIndex = 9;
            this.pnlQwikCams.Visible = false;
            // 
            // lblQwikCam
            // 
            this.lblQwikCam.AutoSize = true;
            this.lblQwikCam.ForeColor = System.Drawing.Color.White;
            this.lblQwikCam.Location = new System.Drawing.Point(0, 0);
            this.lblQwikCam.Name = "lblQwikCam";
            this.lblQwikCam.TabIndex = 1;
            // 
            // bgwLoginAM
            // 
            this.bgwLoginAM.DoWork += new System.ComponentModel.DoWorkEventHandler(this.bgwLoginAM_DoWork);
            this.bgwLoginAM.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(this.bgwLoginAM_RunWorkerCompleted);
            // 
            // bgwAM
            // 
            this.bgwAM.WorkerReportsProgress = true;
            this.bgwAM.DoWork += new System.ComponentModel.DoWorkEventHandler(this.bgwAM_DoWork);
            this.bgwAM.ProgressChanged += new System.ComponentModel.ProgressChangedEventHandler(this.bgwAM_ProgressChanged);
            this.bgwAM.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(this.bgwAM_RunWorkerCompleted);
            // 
            // vaxVoip
            // 
            this.vaxVoip.Enabled = true;
            this.vaxVoip.Location = new System.Drawing.Point(0, 0);
            this.vaxVoip.Name = "vaxVoip";
            this.vaxVoip.Size = new System.Drawing.Size(10, 10);
            this.vaxVoip.TabIndex = 10;
            this.vaxVoip.Visible = false;
            this.vaxVoip.OnSuccessToConnect += new AxVAXSIPUSERAGENTOCXLib._DVaxSIPUserAgentOCXEvents_OnSuccessToConnectEventHandler(this.vaxVoip_OnSuccessToConnect);
            this.vaxVoip.OnDisconnectCall += new AxVAXSIPUSERAGENTOCXLib._DVaxSIPUserAgentOCXEvents_OnDisconnectCallEventHandler(this.vaxVoip_OnDisconnectCall);
            this.vaxVoip.OnProvisionalResponse += new AxVAXSIPUSERAGENTOCXLib._DVaxSIPUserAgentOCXEvents_OnProvisionalResponseEventHandler(this.vaxVoip_OnProvisionalResponse);
            this.vaxVoip.OnServerFailureResponse += new AxVAXSIPUSERAGENTOCXLib._DVaxSIPUserAgentOCXEvents_OnServerFailureResponseEventHandler(this.vaxVoip_OnServerFailureResponse);
            this.vaxVoip.OnGeneralFailureResponse += new AxVAXSIPUSERAGENTOCXLib._DVaxSIPUserAgentOCXEvents_OnGeneralFailureResponseEventHandler(this.vaxVoip_OnGeneralFailureResponse);
            this.vaxVoip.OnRedirectionResponse += new AxVAXSIPUSERAGENTOCXLib._DVaxSIPUserAgentOCXEvents_OnRedirectionResponseEventHandler(this.vaxVoip_OnRedirectionResponse);
            this.vaxVoip.OnRequestFailureResponse += new AxVAXSIPUSERAGENTOCXLib._DVaxSIPUserAgentOCXEvents_OnRequestFailureResponseEventHandler(this.vaxVoip_OnRequestFailureResponse);
            this.vaxVoip.OnFailToConnect += new AxVAXSIPUSERAGENTOCXLib._DVaxSIPUserAgentOCXEvents_OnFailToConnectEventHandler(this.vaxVoip_OnFailToConnect);
            this.vaxVoip.OnDTMFDigit += new AxVAXSIPUSERAGENTOCXLib._DVaxSIPUserAgentOCXEvents_OnDTMFDigitEventHandler(this.vaxVoip_OnDTMFDigit);
            this.vaxVoip.OnIncomingCall += new AxVAXSIPUSERAGENTOCXLib._DVaxSIPUserAgentOCXEvents_OnIncomingCallEventHandler(this.vaxVoip_OnIncomingCall);
            this.vaxVoip.OnSessionLostEvent += new AxVAXSIPUSERAGENTOCXLib._DVaxSIPUserAgentOCXEvents_OnSessionLostEventEventHandler(this.vaxVoip_OnSessionLostEvent);
            this.vaxVoip.OnIncomingCallRingingStop += new AxVAXSIPUSERAGENTOCXLib._DVaxSIPUserAgentOCXEvents_OnIncomingCallRingingStopEventHandler(this.vaxVoip_OnIncomingCallRingingStop);
            // 
            // pnlVoIPZones
            // 
            this.pnlVoIPZones.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(64)))), ((int)(((byte)(64)))), ((int)(((byte)(64)))));
            this.pnlVoIPZones.Location = new System.Drawing.Point(300, 100);
            this.pnlVoIPZones.Name = "pnlVoIPZones";
            this.pnlVoIPZones.Size = new System.Drawing.Size(300, 200);
            this.pnlVoIPZones.TabIndex = 11;
            this.pnlVoIPZones.Visible = false;
            // 
            // lblCallBuilding
            // 
            this.lblCallBuilding.AutoSize = true;
            this.lblCallBuilding.BackColor = System.Drawing.Color.Transparent;
            this.lblCallBuilding.Font = new System.Drawing.Font("Tahoma", 12F, System.Drawing.FontStyle.Bold);
            this.lblCallBuilding.Location = new System.Drawing.Point(560, 52);
            this.lblCallBuilding.Name = "lblCallBuilding";
            this.lblCallBuilding.TabIndex = 29;
            // 
            // lblBuilding
            // 
            this.lblBuilding.AutoSize = true;
            this.lblBuilding.BackColor = System.Drawing.Color.Transparent;
            this.lblBuilding.Font = new System.Drawing.Font("Tahoma", 12F, System.Drawing.FontStyle.Bold);
            this.lblBuilding.Text = "Building:";
            this.lblBuilding.Location = new System.Drawing.Point(490, 56);
            this.lblBuilding.Name = "lblBuilding";
            this.lblBuilding.TabIndex = 30;
            // 
            // picContactPhoto
            // 
            this.picContactPhoto.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
            this.picContactPhoto.Location = new System.Drawing.Point(5, 5);
            this.picContactPhoto.Name = "picContactPhoto";
            this.picContactPhoto.Size = new System.Drawing.Size(417, 243);
            this.picContactPhoto.TabIndex = 0;
            this.picContactPhoto.TabStop = false;
            this.picContactPhoto.Click += new System.EventHandler(this.picContactPhoto_Click);
            // 
            // lblContactPhoto
            // 
            this.lblContactPhoto.Font = new System.Drawing.Font("Tahoma", 12F, System.Drawing.FontStyle.Bold);
            this.lblContactPhoto.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.lblContactPhoto.Location = new System.Drawing.Point(5, 248);
            this.lblContactPhoto.Name = "lblContactPhoto";
            this.lblContactPhoto.Size = new System.Drawing.Size(417, 40);
            this.lblContactPhoto.TabIndex = 1;
            this.lblContactPhoto.Click += new System.EventHandler(this.lblContactPhoto_Click);
            // 
            // pnlTakePhotos
            // 
            this.pnlTakePhotos.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(78)))), ((int)(((byte)(152)))));
            this.pnlTakePhotos.Controls.Add(this.picCloseTakePhotos);
            this.pnlTakePhotos.Controls.Add(this.lblTakePhoto);
            this.pnlTakePhotos.Controls.Add(this.label6);
            this.pnlTakePhotos.Controls.Add(this.cboTakePhotos);
            this.pnlTakePhotos.Controls.Add(this.picPhotoVerify);
            this.pnlTakePhotos.Controls.Add(this.cmdTakePhoto);
            this.pnlTakePhotos.Controls.Add(this.pnlPhotoVerify);
            this.pnlTakePhotos.Controls.Add(this.pnlPhotoDescr);
            this.pnlTakePhotos.Location = new System.Drawing.Point(0, 300);
            this.pnlTakePhotos.Name = "pnlTakePhotos";
            this.pnlTakePhotos.Size = new System.Drawing.Size(600, 400);
            this.pnlTakePhotos.TabIndex = 12;
            this.pnlTakePhotos.Visible = false;
            // 
            // cmdTakePhoto
            // 
            this.cmdTakePhoto.Font = new System.Drawing.Font("Tahoma", 12F, System.Drawing.FontStyle.Bold);
            this.cmdTakePhoto.Text = "Take Photo";
            this.cmdTakePhoto.UseVisualStyleBackColor = true;
            this.cmdTakePhoto.Location = new System.Drawing.Point(225, 323);
            this.cmdTakePhoto.Name = "cmdTakePhoto";
            this.cmdTakePhoto.Size = new System.Drawing.Size(150, 50);
            this.cmdTakePhoto.TabIndex = 0;
            this.cmdTakePhoto.Click += new System.EventHandler(this.cmdTakePhoto_Click);
            // 
            // picCloseTakePhotos
            // 
            this.picCloseTakePhotos.Image = global::PelviRio.Properties.Resources.close_32x32;
            this.picCloseTakePhotos.Location = new System.Drawing.Point(562, 6);
            this.picCloseTakePhotos.Name = "picCloseTakePhotos";
            this.picCloseTakePhotos.Size = new System.Drawing.Size(32, 32);
            this.picCloseTakePhotos.TabIndex = 1;
            this.picCloseTakePhotos.TabStop = false;
            this.picCloseTakePhotos.Click += new System.EventHandler(this.picCloseTakePhotos_Click);
            // 
            // lblTakePhoto
            // 
            this.lblTakePhoto.Font = new System.Drawing.Font("Tahoma", 18F, System.Drawing.FontStyle.Bold);
            this.lblTakePhoto.ForeColor = System.Drawing.Color.White;
            this.lblTakePhoto.Location = new System.Drawing.Point(10, 8);
            this.lblTakePhoto.Name = "lblTakePhoto";
            this.lblTakePhoto.Size = new System.Drawing.Size(540, 30);
            this.lblTakePhoto.TabIndex = 2;
            // 
            // label6
            // 
            this.label6.AutoSize = true;
            this.label6.ForeColor = System.Drawing.Color.White;
            this.label6.Text = "Take a photo for this contact";
            this.label6.Location = new System.Drawing.Point(10, 46);
            this.label6.Name = "label6";
            this.label6.TabIndex = 3;
            // 
            // picPhotoVerify
            // 
            this.picPhotoVerify.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            this.picPhotoVerify.Location = new System.Drawing.Point(140, 76);
            this.picPhotoVerify.Name = "picPhotoVerify";
            this.picPhotoVerify.Size = new System.Drawing.Size(320, 240);
            this.picPhotoVerify.TabIndex = 4;
            this.picPhotoVerify.TabStop = false;
            this.picPhotoVerify.Visible = false;
            // 
            // pnlContactPhotoTbl
            // 
            this.pnlContactPhotoTbl.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(248)))), ((int)(((byte)(248)))), ((int)(((byte)(248)))));
            this.pnlContactPhotoTbl.Controls.Add(this.picTakeAddPhoto);
            this.pnlContactPhotoTbl.Controls.Add(this.tblContactPhoto);
            this.pnlContactPhotoTbl.Location = new System.Drawing.Point(206, 86);
            this.pnlContactPhotoTbl.Name = "pnlContactPhotoTbl";
            this.pnlContactPhotoTbl.Size = new System.Drawing.Size(427, 293);
            this.pnlContactPhotoTbl.TabIndex = 31;
            this.pnlContactPhotoTbl.Visible = false;
            // 
            // tblContactPhoto
            // 
            this.tblContactPhoto.ColumnCount = 1;
            this.tblContactPhoto.RowCount = 1;
            this.tblContactPhoto.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tblContactPhoto.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tblContactPhoto.Location = new System.Drawing.Point(0, 0);
            this.tblContactPhoto.Name = "tblContactPhoto";
            this.tblContactPhoto.Size = new System.Drawing.Size(427, 293);
            this.tblContactPhoto.TabIndex = 0;
            // 
            // picTakeAddPhoto
            // 
            this.picTakeAddPhoto.Image = global::PelviRio.Properties.Resources.camera_30x23;
            this.picTakeAddPhoto.Location = new System.Drawing.Point(392, 5);
            this.picTakeAddPhoto.Name = "picTakeAddPhoto";
            this.picTakeAddPhoto.Size = new System.Drawing.Size(30, 23);
            this.picTakeAddPhoto.TabIndex = 1;
            this.picTakeAddPhoto.TabStop = false;
            this.picTakeAddPhoto.Visible = false;
            this.picTakeAddPhoto.Click += new System.EventHandler(this.picTakeAddPhoto_Click);
            // 
            // cboTakePhotos
            // 
            this.cboTakePhotos.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cboTakePhotos.Location = new System.Drawing.Point(390, 44);
            this.cboTakePhotos.Name = "cboTakePhotos";
            this.cboTakePhotos.Size = new System.Drawing.Size(200, 24);
            this.cboTakePhotos.TabIndex = 5;
            this.cboTakePhotos.Visible = false;
            this.cboTakePhotos.SelectedIndexChanged += new System.EventHandler(this.cboTakePhotos_SelectedIndexChanged);
            // 
            // pnlPhotoVerify
            // 
            this.pnlPhotoVerify.Controls.Add(this.lblPhotoVerify);
            this.pnlPhotoVerify.Controls.Add(this.cmdPhotoVerifyYes);
            this.pnlPhotoVerify.Controls.Add(this.cmdPhotoVerifyNo);
            this.pnlPhotoVerify.Controls.Add(this.label8);
            this.pnlPhotoVerify.Location = new System.Drawing.Point(0, 323);
            this.pnlPhotoVerify.Name = "pnlPhotoVerify";
            this.pnlPhotoVerify.Size = new System.Drawing.Size(600, 70);
            this.pnlPhotoVerify.TabIndex = 6;
            this.pnlPhotoVerify.Visible = false;
            // 
            // pnlPhotoDescr
            // 
            this.pnlPhotoDescr.Controls.Add(this.label7);
            this.pnlPhotoDescr.Controls.Add(this.txtPhotoDescr);
            this.pnlPhotoDescr.Controls.Add(this.cmdSavePhoto);
            this.pnlPhotoDescr.Location = new System.Drawing.Point(0, 323);
            this.pnlPhotoDescr.Name = "pnlPhotoDescr";
            this.pnlPhotoDescr.Size = new System.Drawing.Size(600, 70);
            this.pnlPhotoDescr.TabIndex = 7;
            this.pnlPhotoDescr.Visible = false;
            // 
            // cmdSavePhoto
            // 
            this.cmdSavePhoto.Text = "Save Photo";
            this.cmdSavePhoto.UseVisualStyleBackColor = true;
            this.cmdSavePhoto.Location = new System.Drawing.Point(430, 14);
            this.cmdSavePhoto.Name = "cmdSavePhoto";
            this.cmdSavePhoto.Size = new System.Drawing.Size(150, 45);
            this.cmdSavePhoto.TabIndex = 0;
            this.cmdSavePhoto.Click += new System.EventHandler(this.cmdSavePhoto_Click);
            // 
            // txtPhotoDescr
            // 
            this.txtPhotoDescr.Font = new System.Drawing.Font("Tahoma", 12F);
            this.txtPhotoDescr.Location = new System.Drawing.Point(10, 28);
            this.txtPhotoDescr.Name = "txtPhotoDescr";
            this.txtPhotoDescr.Size = new System.Drawing.Size(400, 26);
            this.txtPhotoDescr.TabIndex = 1;
            // 
            // label7
            // 
            this.label7.AutoSize = true;
            this.label7.ForeColor = System.Drawing.Color.White;
            this.label7.Text = "Photo description:";
            this.label7.Location = new System.Drawing.Point(10, 6);
            this.label7.Name = "label7";
            this.label7.TabIndex = 2;
            // 
            // lblPhotoVerify
            // 
            this.lblPhotoVerify.AutoSize = true;
            this.lblPhotoVerify.Font = new System.Drawing.Font("Tahoma", 12F, System.Drawing.FontStyle.Bold);
            this.lblPhotoVerify.ForeColor = System.Drawing.Color.White;
            this.lblPhotoVerify.Text = "Keep this photo?";
            this.lblPhotoVerify.Location = new System.Drawing.Point(10, 6);
            this.lblPhotoVerify.Name = "lblPhotoVerify";
            this.lblPhotoVerify.TabIndex = 0;
            // 
            // cmdPhotoVerifyNo
            // 
            this.cmdPhotoVerifyNo.Text = "No";
            this.cmdPhotoVerifyNo.UseVisualStyleBackColor = true;
            this.cmdPhotoVerifyNo.Location = new System.Drawing.Point(440, 10);
            this.cmdPhotoVerifyNo.Name = "cmdPhotoVerifyNo";
            this.cmdPhotoVerifyNo.Size = new System.Drawing.Size(130, 45);
            this.cmdPhotoVerifyNo.TabIndex = 1;
            this.cmdPhotoVerifyNo.Click += new System.EventHandler(this.cmdPhotoVerifyNo_Click);
            // 
            // cmdPhotoVerifyYes
            // 
            this.cmdPhotoVerifyYes.Text = "Yes";
            this.cmdPhotoVerifyYes.UseVisualStyleBackColor = true;
            this.cmdPhotoVerifyYes.Location = new System.Drawing.Point(300, 10);
            this.cmdPhotoVerifyYes.Name = "cmdPhotoVerifyYes";
            this.cmdPhotoVerifyYes.Size = new System.Drawing.Size(130, 45);
            this.cmdPhotoVerifyYes.TabIndex = 2;
            this.cmdPhotoVerifyYes.Click += new System.EventHandler(this.cmdPhotoVerifyYes_Click);
            // 
            // label8
            // 
            this.label8.AutoSize = true;
            this.label8.ForeColor = System.Drawing.Color.White;
            this.label8.Text = "No takes another photo";
            this.label8.Location = new System.Drawing.Point(10, 34);
            this.label8.Name = "label8";
            this.label8.TabIndex = 3;
            // 
            // contextMenuStrip1
            // 
            this.contextMenuStrip1.Name = "contextMenuStrip1";
            this.contextMenuStrip1.Size = new System.Drawing.Size(61, 4);
            // 
            // picQwikCam
            // 
            this.picQwikCam.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            this.picQwikCam.Location = new System.Drawing.Point(0, 14);
            this.picQwikCam.Name = "picQwikCam";
            this.picQwikCam.Size = new System.Drawing.Size(320, 240);
            this.picQwikCam.TabIndex = 2;
            this.picQwikCam.TabStop = false;
            this.picQwikCam.Visible = false;
            // 
            // pnlAnsweredByApp
            // 
            this.pnlAnsweredByApp.BackColor = System.Drawing.Color.White;
            this.pnlAnsweredByApp.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.pnlAnsweredByApp.Controls.Add(this.lblAnsweredByApp_Close);
            this.pnlAnsweredByApp.Controls.Add(this.pictureBox1);
            this.pnlAnsweredByApp.Controls.Add(this.label9);
            this.pnlAnsweredByApp.Location = new System.Drawing.Point(300, 80);
            this.pnlAnsweredByApp.Name = "pnlAnsweredByApp";
            this.pnlAnsweredByApp.Size = new System.Drawing.Size(300, 100);
            this.pnlAnsweredByApp.TabIndex = 13;
            this.pnlAnsweredByApp.Visible = false;
            // 
            // label9
            // 
            this.label9.Font = new System.Drawing.Font("Tahoma", 12F, System.Drawing.FontStyle.Bold);
            this.label9.Text = "Call answered by mobile app";
            this.label9.Location = new System.Drawing.Point(64, 30);
            this.label9.Name = "label9";
            this.label9.Size = new System.Drawing.Size(220, 40);
            this.label9.TabIndex = 0;
            // 
            // pictureBox1
            // 
            this.pictureBox1.Image = global::PelviRio.Properties.Resources.qwikIDCall_45x46;
            this.pictureBox1.Location = new System.Drawing.Point(10, 26);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new System.Drawing.Size(45, 46);
            this.pictureBox1.TabIndex = 1;
            this.pictureBox1.TabStop = false;
            // 
            // lblAnsweredByApp_Close
            // 
            this.lblAnsweredByApp_Close.AutoSize = true;
            this.lblAnsweredByApp_Close.Font = new System.Drawing.Font("Tahoma", 12F, System.Drawing.FontStyle.Bold);
            this.lblAnsweredByApp_Close.Text = "X";
            this.lblAnsweredByApp_Close.Location = new System.Drawing.Point(276, 2);
            this.lblAnsweredByApp_Close.Name = "lblAnsweredByApp_Close";
            this.lblAnsweredByApp_Close.TabIndex = 2;
            this.lblAnsweredByApp_Close.Click += new System.EventHandler(this.lblAnsweredByApp_Close_Click);
            // 
            // tmrAnsweredByApp
            // 
            this.tmrAnsweredByApp.Interval = 10000;
            this.tmrAnsweredByApp.Tick += new System.EventHandler(this.tmrAnsweredByApp_Tick);
            // 
            // chkMobileApp
            // 
            this.chkMobileApp.Text = "Mobile App";
            this.chkMobileApp.UseVisualStyleBackColor = true;
            this.chkMobileApp.Location = new System.Drawing.Point(212, 34);
            this.chkMobileApp.Name = "chkMobileApp";
            this.chkMobileApp.Size = new System.Drawing.Size(120, 24);
            this.chkMobileApp.TabIndex = 5;
            // 
            // pnlMessage_Group
            // 
            this.pnlMessage_Group.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(248)))), ((int)(((byte)(248)))), ((int)(((byte)(248)))));
            this.pnlMessage_Group.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.pnlMessage_Group.Controls.Add(this.lblMessage_Group);
            this.pnlMessage_Group.Controls.Add(this.chkPager_Group);
            this.pnlMessage_Group.Controls.Add(this.chkEmail_Group);
            this.pnlMessage_Group.Controls.Add(this.chkMobileApp_Group);
            this.pnlMessage_Group.Controls.Add(this.txtMessage_Group);
            this.pnlMessage_Group.Controls.Add(this.cmdSendMessage_Group);
            this.pnlMessage_Group.Controls.Add(this.label11);
            this.pnlMessage_Group.Location = new System.Drawing.Point(200, 100);
            this.pnlMessage_Group.Name = "pnlMessage_Group";
            this.pnlMessage_Group.Size = new System.Drawing.Size(400, 300);
            this.pnlMessage_Group.TabIndex = 14;
            this.pnlMessage_Group.Visible = false;
            // 
            // chkMobileApp_Group
            // 
            this.chkMobileApp_Group.Text = "Mobile App";
            this.chkMobileApp_Group.UseVisualStyleBackColor = true;
            this.chkMobileApp_Group.Location = new System.Drawing.Point(212, 34);
            this.chkMobileApp_Group.Name = "chkMobileApp_Group";
            this.chkMobileApp_Group.Size = new System.Drawing.Size(120, 24);
            this.chkMobileApp_Group.TabIndex = 0;
            // 
            // cmdSendMessage_Group
            // 
            this.cmdSendMessage_Group.Text = "Send";
            this.cmdSendMessage_Group.UseVisualStyleBackColor = true;
            this.cmdSendMessage_Group.Location = new System.Drawing.Point(273, 244);
            this.cmdSendMessage_Group.Name = "cmdSendMessage_Group";
            this.cmdSendMessage_Group.Size = new System.Drawing.Size(119, 40);
            this.cmdSendMessage_Group.TabIndex = 1;
            this.cmdSendMessage_Group.Click += new System.EventHandler(this.cmdSendMessage_Group_Click);
            // 
            // chkEmail_Group
            // 
            this.chkEmail_Group.Text = "Email";
            this.chkEmail_Group.UseVisualStyleBackColor = true;
            this.chkEmail_Group.Location = new System.Drawing.Point(110, 34);
            this.chkEmail_Group.Name = "chkEmail_Group";
            this.chkEmail_Group.Size = new System.Drawing.Size(100, 24);
            this.chkEmail_Group.TabIndex = 2;
            // 
            // chkPager_Group
            // 
            this.chkPager_Group.Text = "Pager";
            this.chkPager_Group.UseVisualStyleBackColor = true;
            this.chkPager_Group.Location = new System.Drawing.Point(8, 34);
            this.chkPager_Group.Name = "chkPager_Group";
            this.chkPager_Group.Size = new System.Drawing.Size(100, 24);
            this.chkPager_Group.TabIndex = 3;
            // 
            // lblMessage_Group
            // 
            this.lblMessage_Group.AutoSize = true;
            this.lblMessage_Group.Font = new System.Drawing.Font("Tahoma", 12F, System.Drawing.FontStyle.Bold);
            this.lblMessage_Group.Text = "Send Message to:";
            this.lblMessage_Group.Location = new System.Drawing.Point(8, 8);
            this.lblMessage_Group.Name = "lblMessage_Group";
            this.lblMessage_Group.TabIndex = 4;
            // 
            // txtMessage_Group
            // 
            this.txtMessage_Group.Font = new System.Drawing.Font("Tahoma", 12F);
            this.txtMessage_Group.Multiline = true;
            this.txtMessage_Group.Location = new System.Drawing.Point(8, 64);
            this.txtMessage_Group.Name = "txtMessage_Group";
            this.txtMessage_Group.Size = new System.Drawing.Size(384, 170);
            this.txtMessage_Group.TabIndex = 5;
            // 
            // label11
            // 
            this.label11.AutoSize = true;
            this.label11.Text = "Sent to every resident";
            this.label11.Location = new System.Drawing.Point(8, 252);
            this.label11.Name = "label11";
            this.label11.TabIndex = 6;
            // 
            // bgwGolmar
            // 
            this.bgwGolmar.DoWork += new System.ComponentModel.DoWorkEventHandler(this.bgwGolmar_DoWork);
            this.bgwGolmar.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(this.bgwGolmar_RunWorkerCompleted);
            // 
            // bgwGolmarClient
            // 
            this.bgwGolmarClient.DoWork += new System.ComponentModel.DoWorkEventHandler(this.bgwGolmarClient_DoWork);
            this.bgwGolmarClient.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(this.bgwGolmarClient_RunWorkerCompleted);
            // 
            // picScanner
            // 
            this.picScanner.Image = global::PelviRio.Properties.Resources.scanner_36x28;
            this.picScanner.Location = new System.Drawing.Point(331, 214);
            this.picScanner.Name = "picScanner";
            this.picScanner.Size = new System.Drawing.Size(36, 28);
            this.picScanner.TabIndex = 7;
            this.picScanner.TabStop = false;
            // 
            // frmMain
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 16F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.AutoSize = true;
            this.ClientSize = new System.Drawing.Size(600, 700);
            this.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.Controls.Add(this.picSTRLineActive);
            this.Controls.Add(this.vaxVoip);
            this.Controls.Add(this.pnlAnsweredByApp);
            this.Controls.Add(this.pnlTakePhotos);
            this.Controls.Add(this.pnlMessage_Group);
            this.Controls.Add(this.pnlVoIPZones);
            this.Controls.Add(this.pnlQwikCams);
            this.Controls.Add(this.pnlSwitches);
            this.Controls.Add(this.pnlErrors);
            this.Controls.Add(this.pnlSTRInput);
            this.Controls.Add(this.pnlPhoto);
            this.Controls.Add(this.pnlCallerID);
            this.Controls.Add(this.pnlStatus);
            this.Controls.Add(this.pnlSecCode);
            this.Controls.Add(this.pnlCall);
            this.Controls.Add(this.pnlLoading);
            this.Controls.Add(this.pnlDirectory);
            this.Controls.Add(this.picWelcome);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.KeyPreview = true;
            this.MaximizeBox = false;
            this.Name = "frmMain";
            this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
            this.Text = "PelviRio";
            this.Load += new System.EventHandler(this.frmMain_Load);
            this.PreviewKeyDown += new System.Windows.Forms.PreviewKeyDownEventHandler(this.picDirectory_PreviewKeyDown);
            this.ResizeEnd += new System.EventHandler(this.frmMain_ResizeEnd);
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.frmMain_FormClosing);
            this.Deactivate += new System.EventHandler(this.frmMain_Deactivate);
            this.Resize += new System.EventHandler(this.frmMain_Resize);
            this.pnlLoading.ResumeLayout(false);
            this.pnlLoading.PerformLayout();
            this.pnlLoadingAnim.ResumeLayout(false);
            this.pnlLoadingAnim.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.picLoadingLogo)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.picLoadingAnim)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.fswSlideShowPics)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.picWelcome)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.picDirectory)).EndInit();
            this.pnlDirectory.ResumeLayout(false);
            this.pnlDirectory.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.picKeyboard)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.picDirHeader)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.picKeyboardBG)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.vidEntry)).EndInit();
            this.pnlSecCode.ResumeLayout(false);
            this.pnlSecCode.PerformLayout();
            this.pnlCall.ResumeLayout(false);
            this.pnlCall.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.picPackage)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.picNotes)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.picMessage)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.picPhotoId)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.picPackageDis)).EndInit();
            this.pnlStatus.ResumeLayout(false);
            this.pnlStatus.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.picHandset)).EndInit();
            this.pnlSwitches.ResumeLayout(false);
            this.pnlSwitches.PerformLayout();
            this.pnlCallerID.ResumeLayout(false);
            this.pnlCallerID.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.picCallerID)).EndInit();
            this.pnlPicCallerIDBG.ResumeLayout(false);
            this.pnlPicCallerIDBG.PerformLayout();
            this.pnlPhoto.ResumeLayout(false);
            this.pnlPhoto.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.picPhoto)).EndInit();
            this.pnlContactPhoto.ResumeLayout(false);
            this.pnlContactPhoto.PerformLayout();
            this.pnlNotes.ResumeLayout(false);
            this.pnlNotes.PerformLayout();
            this.pnlPackages.ResumeLayout(false);
            this.pnlPackages.PerformLayout();
            this.pnlMessage.ResumeLayout(false);
            this.pnlMessage.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.picCallBoxTab)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.picBoxDropShadow)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.picSTRLineActive)).EndInit();
            this.pnlSTRInput.ResumeLayout(false);
            this.pnlSTRInput.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.picSTRPhoto)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.picDoorMonitorOff)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.picDoorMonitorShunt)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.picDoorMonitorOn)).EndInit();
            this.pnlShunt.ResumeLayout(false);
            this.pnlShunt.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.picErrors)).EndInit();
            this.pnlErrors.ResumeLayout(false);
            this.pnlErrors.PerformLayout();
            this.pnlQwikCams.ResumeLayout(false);
            this.pnlQwikCams.PerformLayout();
            this.pnlVoIPZones.ResumeLayout(false);
            this.pnlVoIPZones.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.picContactPhoto)).EndInit();
            this.pnlTakePhotos.ResumeLayout(false);
            this.pnlTakePhotos.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.picCloseTakePhotos)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.picPhotoVerify)).EndInit();
            this.pnlContactPhotoTbl.ResumeLayout(false);
            this.pnlContactPhotoTbl.PerformLayout();
            this.tblContactPhoto.ResumeLayout(false);
            this.tblContactPhoto.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.picTakeAddPhoto)).EndInit();
            this.pnlPhotoVerify.ResumeLayout(false);
            this.pnlPhotoVerify.PerformLayout();
            this.pnlPhotoDescr.ResumeLayout(false);
            this.pnlPhotoDescr.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.picQwikCam)).EndInit();
            this.pnlAnsweredByApp.ResumeLayout(false);
            this.pnlAnsweredByApp.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            this.pnlMessage_Group.ResumeLayout(false);
            this.pnlMessage_Group.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.picScanner)).EndInit();
            this.ResumeLayout(false);

        }

        #endregion
    }
}
