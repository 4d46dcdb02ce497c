namespace PelviRio
{
    partial class frmMain
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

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
            this.spModem = new System.IO.Ports.SerialPort(this.components);
            this.spRelay = new System.IO.Ports.SerialPort(this.components);
            this.spRelay2 = new System.IO.Ports.SerialPort(this.components);
            this.picWelcome = new System.Windows.Forms.PictureBox();
            this.picDirHeader = new System.Windows.Forms.PictureBox();
            this.tmrShowWelcome = new System.Windows.Forms.Timer(this.components);
            this.tmrCallBox = new System.Windows.Forms.Timer(this.components);
            this.pnlStatus = new PelviRio.BufferedPanel();
            this.picCallerID = new System.Windows.Forms.PictureBox();
            this.picHandset = new System.Windows.Forms.PictureBox();
            this.lblStatus = new System.Windows.Forms.Label();
            this.cmdStatusCancel = new System.Windows.Forms.Button();
            this.lblCallLen = new System.Windows.Forms.Label();
            this.pBar = new System.Windows.Forms.ProgressBar();
            this.picSTRLineActive = new System.Windows.Forms.PictureBox();
            ((System.ComponentModel.ISupportInitialize)(this.picWelcome)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.picDirHeader)).BeginInit();
            this.pnlStatus.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.picCallerID)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.picHandset)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.picSTRLineActive)).BeginInit();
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
            // 
            // spRelay2
            // 
            this.spRelay2.BaudRate = 4800;
            this.spRelay2.ReadTimeout = 2000;
            this.spRelay2.WriteTimeout = 2000;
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
            this.picWelcome.Click += new System.EventHandler(this.picWelcome_Click);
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
            this.picDirHeader.MouseDown += new System.Windows.Forms.MouseEventHandler(this.picDirHeader_MouseDown);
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
            this.pnlStatus.Controls.Add(this.picCallerID);
            this.pnlStatus.Controls.Add(this.picHandset);
            this.pnlStatus.Controls.Add(this.lblStatus);
            this.pnlStatus.Controls.Add(this.cmdStatusCancel);
            this.pnlStatus.Controls.Add(this.lblCallLen);
            this.pnlStatus.Controls.Add(this.pBar);
            this.pnlStatus.Dock = System.Windows.Forms.DockStyle.Top;
            this.pnlStatus.Location = new System.Drawing.Point(0, 0);
            this.pnlStatus.Name = "pnlStatus";
            this.pnlStatus.Size = new System.Drawing.Size(600, 700);
            this.pnlStatus.TabIndex = 32;
            this.pnlStatus.Paint += new System.Windows.Forms.PaintEventHandler(this.pnlStatus_Paint);
            // 
            // picCallerID
            // 
            this.picCallerID.Location = new System.Drawing.Point(32, 225);
            this.picCallerID.Name = "picCallerID";
            this.picCallerID.Size = new System.Drawing.Size(535, 85);
            this.picCallerID.TabIndex = 8;
            this.picCallerID.TabStop = false;
            this.picCallerID.Paint += new System.Windows.Forms.PaintEventHandler(this.picCallerID_Paint);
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
            this.picSTRLineActive.Dock = System.Windows.Forms.DockStyle.Top;
            this.picSTRLineActive.Image = ((System.Drawing.Image)(resources.GetObject("picSTRLineActive.Image")));
            this.picSTRLineActive.Location = new System.Drawing.Point(0, 0);
            this.picSTRLineActive.Name = "picSTRLineActive";
            this.picSTRLineActive.Size = new System.Drawing.Size(600, 125);
            this.picSTRLineActive.TabIndex = 7;
            this.picSTRLineActive.TabStop = false;
            this.picSTRLineActive.Click += new System.EventHandler(this.picSTRLineActive_Click);
            // 
            // frmMain
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 16F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoSize = true;
            this.ClientSize = new System.Drawing.Size(600, 700);
            this.Controls.Add(this.picSTRLineActive);
            this.Controls.Add(this.pnlStatus);
            this.Controls.Add(this.picDirHeader);
            this.Controls.Add(this.picWelcome);
            this.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.KeyPreview = true;
            this.MaximizeBox = false;
            this.Name = "frmMain";
            this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
            this.Text = "PelviRio";
            this.Load += new System.EventHandler(this.frmMain_Load);
            this.PreviewKeyDown += new System.Windows.Forms.PreviewKeyDownEventHandler(this.frmMain_PreviewKeyDown);
            ((System.ComponentModel.ISupportInitialize)(this.picWelcome)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.picDirHeader)).EndInit();
            this.pnlStatus.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.picCallerID)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.picHandset)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.picSTRLineActive)).EndInit();
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.PictureBox picWelcome;
        private System.Windows.Forms.PictureBox picDirHeader;
        private System.Windows.Forms.Timer tmrShowWelcome;
        private System.Windows.Forms.Timer tmrCallBox;
        private BufferedPanel pnlStatus;
        private System.Windows.Forms.PictureBox picHandset;
        private System.Windows.Forms.Label lblStatus;
        private System.Windows.Forms.Button cmdStatusCancel;
        private System.Windows.Forms.Label lblCallLen;
        private System.Windows.Forms.ProgressBar pBar;
        private System.IO.Ports.SerialPort spModem;
        private System.IO.Ports.SerialPort spRelay;
        private System.Windows.Forms.PictureBox picCallerID;
        private System.Windows.Forms.PictureBox picSTRLineActive;
        private System.IO.Ports.SerialPort spRelay2;
    }
}
