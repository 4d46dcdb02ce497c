using System;
using System.Collections;
using System.ComponentModel;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.IO.Ports;
using System.Management;
using System.Net.NetworkInformation;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Timers;
using System.Windows.Forms;
using PelviRio.Properties;
using AxVAXSIPUSERAGENTOCXLib;
using AxVIDEOCAPLib;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using WebClient = System.Net.WebClient;
using WebProxy = System.Net.WebProxy;
using ZXing;
using ZXing.Common;
using ZXing.QrCode;

namespace PelviRio
{
	public partial class frmMain : Form
	{
		// Draws the entire Welcome panel
		private void DrawWelcomePanel(PaintEventArgs e)
		{
			int pW = picWelcome.Width;
			int pH = picWelcome.Height;
			Rectangle r = new Rectangle(0, 0, pW, pH);

			ImageAttributes imageAttributes = new ImageAttributes();
			ColorMatrix colorMatrix = new ColorMatrix();
			// Matrix33 is the alpha multiplier applied while the background is drawn. cTrans is
			// brought down by tmrImageTrans_Tick to fade the slide and is 1 when no fade is
			// running.
			colorMatrix.Matrix33 = cTrans;
			imageAttributes.SetColorMatrix(colorMatrix, ColorMatrixFlag.Default, ColorAdjustType.Bitmap);

			try
			{
				e.Graphics.DrawImage(bgImage, r, 0, 0, bgImage.Width, bgImage.Height, GraphicsUnit.Pixel, imageAttributes);
			}
			catch { }
			
			bool drawErrors = CheckToDrawErrors();

			// draws top bar
			try
			{
				e.Graphics.DrawImage(Resources.bg50, 0, 0, pW + 10, 85);

				// draws bottom bar
				e.Graphics.DrawImage(Resources.bg50, 0, pH - 69, pW + 10, 85);

				// draw logo at bottom of screen
				e.Graphics.DrawImage(Resources.logo_169x65, pW - 171, pH - 67);

				// defines rectangle area that the name of the location will print in
				if (locationName != "")
				{
					e.Graphics.DrawString(language.GetText(1), new Font("Arial", 16), Brushes.White, new PointF(9, 9));

					RectangleF rectText = new RectangleF(2, 34, pW - 110, 50);
					// The location name box gives up 90px for the alert icon and 120px for the
					// weather. The name is trimmed with an ellipsis instead of wrapping under
					// them.
					if (drawErrors) rectText.Width -= 90;
					if (weatherTmp != "") rectText.Width -= 120;
					StringFormat sf = new StringFormat();
					sf.Trimming = StringTrimming.EllipsisCharacter;
					sf.FormatFlags = StringFormatFlags.NoWrap;

					float fontSize = 30f;
					if (pW < 800) fontSize = 24;
					e.Graphics.DrawString(locationName, new Font("Arial", fontSize), Brushes.White, rectText, sf);
				}

				// draws current time on top-right of screen
				StringFormat stf = new StringFormat();
				stf.Alignment = StringAlignment.Far;
				stf.LineAlignment = StringAlignment.Center;
				RectangleF trectText = new RectangleF(pW - 125 - 15, 0, 125, 85);
				e.Graphics.DrawString(DateTime.Now.ToString("h:mm tt"), new Font("Arial", 18), Brushes.White, trectText, stf);

				// draws current date (ddd, MMM d)
				stf.LineAlignment = StringAlignment.Far;
				trectText = new RectangleF(pW - 125 - 15, 0, 125, 31);
				e.Graphics.DrawString(DateTime.Now.ToString("ddd, MMM d"), new Font("Arial", 10), Brushes.White, trectText, stf);
			}
			catch { }

			// defines rectangle area that the message lines at the bottom of the screen
			// if user has a logo loaded, it will print the mes lines to the right of the logo
			try
			{
				// The lines start at the left edge when there is no logo file, when logoLocation
				// is false, or when the logo failed to load. The else branch is reached only with
				// a loaded logo and logoLocation set, so installerLogo is not null there.
				if (settings.logoFilename == "" || (settings.logoFilename != "" && !settings.logoLocation || installerLogo == null))
				{
					e.Graphics.DrawString(settings.mesLine1, new Font("Tahoma", 10), Brushes.White, new PointF(5, pH - 62));
					e.Graphics.DrawString(settings.mesLine2, new Font("Tahoma", 10), Brushes.White, new PointF(5, pH - 43));
					e.Graphics.DrawString(settings.mesLine3, new Font("Tahoma", 10), Brushes.White, new PointF(5, pH - 24));

					// Here the logo goes to the right of the widest of the three message lines.
					// Each line is measured in the same Tahoma 10 font it is drawn in.
					if (settings.logoFilename != "" && installerLogo != null)
					{
						float tW = 0;

						Graphics graphics = this.CreateGraphics();
						SizeF length1 = graphics.MeasureString(settings.mesLine1, new Font("Tahoma", 10));
						tW = length1.Width;
						SizeF length2 = graphics.MeasureString(settings.mesLine2, new Font("Tahoma", 10));
						if (length2.Width > tW) tW = length2.Width;
						SizeF length3 = graphics.MeasureString(settings.mesLine3, new Font("Tahoma", 10));
						if (length3.Width > tW) tW = length3.Width;
						graphics.Dispose();

						e.Graphics.DrawImage(installerLogo, tW + 5, pH - 60);
					}
				}
				else if (settings.logoFilename != "")
				{
					e.Graphics.DrawImage(installerLogo, 5, pH - 60);
					e.Graphics.DrawString(settings.mesLine1, new Font("Tahoma", 10), Brushes.White, new PointF(installerLogo.Width + 10, pH - 62));
					e.Graphics.DrawString(settings.mesLine2, new Font("Tahoma", 10), Brushes.White, new PointF(installerLogo.Width + 10, pH - 43));
					e.Graphics.DrawString(settings.mesLine3, new Font("Tahoma", 10), Brushes.White, new PointF(installerLogo.Width + 10, pH - 24));
				}
			}
			catch { }

			// defines rectangle area that the text in the middle of the screen will print in
			try
			{
				// The welcome text is hidden only when holiday images are active and
				// hideHolidayText is 1. Otherwise hideSlideText alone decides.
				if (holidayImages.Count <= 0 || settings.hideHolidayText != 1)
				{
					if (settings.hideSlideText != 1)
					{
						int x = 40;
						int y = pH / 2 - 50;

						float fontSize = 26;
						// Narrow screens (under 800px) move the text 20px left and shrink the font
						// for longer languages. Wide screens shrink only German.
						if (pW < 800)
						{
							x -= 20;
							switch (language.currentLang.ToUpper())
							{
								case "SPANISH":
									fontSize = 24;
									break;
								case "FRENCH":
									fontSize = 24;
									break;
								case "GERMAN":
									fontSize = 14;
									break;
								case "RUSSIAN":
									fontSize = 18;
									break;
							}
						}
						else
						{
							switch (language.currentLang.ToUpper())
							{
								case "GERMAN":
									fontSize = 20;
									break;
							}
						}


						Font welcomeText = new Font("Arial", fontSize, FontStyle.Bold);
						Brush backText = Brushes.DimGray;
						Brush frontText = new SolidBrush(Color.FromArgb(70, 70, 70));
						Brush frontText2 = Brushes.White;
						// The text is drawn six times: a gray shadow 2px down-right, four dark
						// copies offset ±1px for an outline, then white on top. The second line
						// uses the same pattern 40px lower.
						e.Graphics.DrawString(language.GetText(2), welcomeText, backText, new PointF(x + 2, y + 2));
						e.Graphics.DrawString(language.GetText(2), welcomeText, frontText, new PointF(x + 1, y + 1));
						e.Graphics.DrawString(language.GetText(2), welcomeText, frontText, new PointF(x - 1, y - 1));
						e.Graphics.DrawString(language.GetText(2), welcomeText, frontText, new PointF(x + 1, y - 1));
						e.Graphics.DrawString(language.GetText(2), welcomeText, frontText, new PointF(x - 1, y + 1));
						e.Graphics.DrawString(language.GetText(2), welcomeText, frontText2, new PointF(x, y));
						e.Graphics.DrawString(language.GetText(55), welcomeText, backText, new PointF(x + 2, y + 42));
						e.Graphics.DrawString(language.GetText(55), welcomeText, frontText, new PointF(x + 1, y + 41));
						e.Graphics.DrawString(language.GetText(55), welcomeText, frontText, new PointF(x - 1, y + 39));
						e.Graphics.DrawString(language.GetText(55), welcomeText, frontText, new PointF(x + 1, y + 39));
						e.Graphics.DrawString(language.GetText(55), welcomeText, frontText, new PointF(x - 1, y + 41));
						e.Graphics.DrawString(language.GetText(55), welcomeText, frontText2, new PointF(x, y + 40));
					}
				}

				// draws the language buttons on the left side of the screen
				DrawLanguageButtons(e);

				// draws the delivery button
				DrawDeliveryButton(e);

				if (drawErrors)
				{
					// With width 1024 the alert goes at x = 1024 − 192 = 832. It moves another
					// 142px left when a temperature is shown, so it clears the weather area.
					int alertX = pW - 64 * 2 - 64;
					if (weatherTmp != "") alertX -= 142;
					e.Graphics.DrawImage(Resources.alert_64x64, alertX, 42 - 32);
				}

				// Each paint re-arms the clock timer so the next tick lands on the next full
				// minute.
				SetClockTimer();
			}
			catch { }
			
			try
			{
				if (weatherTmp != "")
				{
					// draws the weather temperature
					StringFormat stf = new StringFormat();
					stf.Alignment = StringAlignment.Near;
					stf.LineAlignment = StringAlignment.Center;
					RectangleF trectText = new RectangleF(pW - 128 - 60, 0, 60, 85);
					e.Graphics.DrawString(weatherTmp + "°", new Font("Arial", 18), Brushes.White, trectText, stf);

					if (weatherIcon != "")
					{
						e.Graphics.DrawImage(weatherImage, pW - 186 - 45, 20, 45, 45);
					}
				}
			}
			catch { }

			if (bgOverlayOn)
			{
				try
				{
					// The same ColorMatrix is reused for the overlay at a fixed 0.6 alpha, so this
					// must come after the background has been drawn with cTrans.
					colorMatrix.Matrix33 = 0.6f;
					imageAttributes.SetColorMatrix(colorMatrix, ColorMatrixFlag.Default, ColorAdjustType.Bitmap);
					e.Graphics.DrawImage(bgOverlay, r, 0, 0, bgOverlay.Width, bgOverlay.Height, GraphicsUnit.Pixel, imageAttributes);
				}
				catch { }
			}

			// in screen cleaning mode, prints a message across the screen
			if (clean)
			{
				StringFormat stf = new StringFormat();
				stf.Alignment = StringAlignment.Center;
				stf.LineAlignment = StringAlignment.Center;
				RectangleF trectText = new RectangleF(0, 0, pW, pH);
				e.Graphics.DrawString("In screen cleaning mode for 30 seconds.\n\nTouchscreen has been deactivated.", new Font("Arial", 30), Brushes.White, trectText, stf);
			}

			if (showWeather)
				DrawWeatherForecast(e);
		}

		private void CheckAppFolder(string path)
		{
			try
			{
				if (!Directory.Exists(path))
				{
					Directory.CreateDirectory(path);
				}

				WinRegistry.SetRegistryKey("appFolder", path, null, null);
			}
			catch { }
		}

		private void CheckPhotosFolder()
		{
			try
			{
				if (!Directory.Exists(GlobalClass.appDataPath + "photos"))
					Directory.CreateDirectory(GlobalClass.appDataPath + "photos");
			}
			catch (Exception ex)
			{
				GlobalClass.Log("CheckPhotosFolder Error - " + ex.Message);
			}
		}

		// determines if the application is already running.
		// if so, it does not allow another instance to be started and loaded
		private bool AppAlreadyRunning()
		{
			bool retValue = false;

			// looks for other processes with the same name
			try
			{
				// The count includes this process, so more than one match means another instance
				// with the same process name is running.
				if (Process.GetProcessesByName(Process.GetCurrentProcess().ProcessName).Length > 1)
				{
					// if the application is already found, sets flag to true
					retValue = true;
				}
			}
			catch { }

			return retValue;
		}

		// this checks to make sure that the application is set to run upon startup of the operating machine
		// if not, the application will set the registry key
		private void CheckForRunOnStartup()
		{
			// gets the path, name & extension of the PelviRio executable
			try
			{
				string path = System.Windows.Forms.Application.ExecutablePath;
				object val = WinRegistry.GetRegistryKey("setup", null, null);
				// The Run key is written only on the first start, marked by the "setup" value.
				// Later removal of the Run entry is not undone.
				if (val == null)
				{
					WinRegistry.SetRegistryKey("setup", DateTime.Now, null, null);
					WinRegistry.SetRegistryKey("PelviRio", "\"" + path + "\"", "Software\\Microsoft\\Windows\\CurrentVersion\\Run", null);
				}
			}
			catch (Exception ex)
			{
				GlobalClass.Log("CheckForRunOnStartup Error - " + ex.Message);
			}
		}

		private void frmMain_Load(object sender, EventArgs e)
		{
			SetPanel();
		}

		private bool TestDatabase()
		{
			bool retValue = false;

			SqlConnection sqlCon = new DatabaseConnection(true).cn;
			try
			{
				if (sqlCon.State == ConnectionState.Open)
				{
					retValue = true;
				}
			}
			catch (Exception ex)
			{
				GlobalClass.Log("TestDatabase Error - " + ex.Message);
			}
			finally
			{
				sqlCon.Dispose();
			}

			return retValue;
		}

		private void StartupDatabase()
		{
			// The timer is stopped while the check runs so ticks do not overlap. It restarts at 60
			// s when connected and 15 s when not.
			tmrDatabase.Enabled = false;

			if (TestDatabase()) // if the database is connected already
			{
				GlobalClass.dbConnected = true;

				// load database id
				GlobalClass.databaseID = GetDatabaseID();

				// These schema checks run before any settings are read, so the settings load from
				// a database that already has the newer columns.
				DBUpgrade.CheckForLanguagesTable();
				DBUpgrade.CheckForV250FieldAdditions();
				DBUpgrade.CheckForV300FieldAdditions();
                DBUpgrade.CheckForV400FieldAdditions();
                DBUpgrade.CheckForV500FieldAdditions();

                // loads the location's name 
				locationName = GlobalClass.ReadSettingS("name");
				sipDomain = GlobalClass.ReadSettingS("sipDomain");
				sipOutboundProxy = GlobalClass.ReadSettingS("sipOutboundProxy");
				noSTRTest = GlobalClass.ReadSettingB("noSTRTest");
				settings.LoadSettings();

				// if a welcome name is set in the Settings, it is shown instead of the location name
				if (settings.welcomeName != "")
					locationName = settings.welcomeName;

				// reads the share phone flag, only used with a modem dialer
				if (settings.usingModem)
				{
					sharePhone = GlobalClass.ReadSettingB("sharePhone");
				}
				else
				{
					sharePhone = false;
				}

				language.defaultLang = settings.language;

				usingInovonics = UsingInovonics();
				
				// sets the database timer to check the database every 60 seconds for Settings changes 
				tmrDatabase.Interval = 60000;
			}
			else // if no connection can be made to the database, it retries every 15 seconds
			{
				GlobalClass.dbConnected = false;
				GlobalClass.Log("Could not connect to PelviRio SQL Server datatbase");
				tmrDatabase.Interval = 15000;
			}

			// restart the database timer
			tmrDatabase.Enabled = true;
		}

		// reads the settings from a specified table.
		// this function assumes the table has a column called entryId that holds the entry's id number assigned from
		// the database location table
		private string ReadEntries(string setting)
		{
			string retValue = "";	// holds the return value
			SqlConnection sqlCon = new DatabaseConnection().cn;

			try
			{
				// reads db location information to prepare to load the form with the applicable settings
				SqlCommand sqlCmd = new SqlCommand("Select " + setting + " From Entries Where entryId = " + GlobalClass.entryId.ToString(), sqlCon);
				SqlDataReader sqlDR = sqlCmd.ExecuteReader();
				if (sqlDR.Read())
				{
					retValue = sqlDR.GetString(0);
				}
				// close SQL stuff
				sqlDR.Close();
				sqlDR.Dispose();
				sqlCmd.Dispose();
			}
			catch (Exception ex)
			{
				GlobalClass.Log("ReadEntries Error - " + ex.Message);
			}
			finally
			{
				sqlCon.Dispose();
			}

			return retValue;
		}

		// clock redraw timer
		private void tmrClock_Tick(object sender, EventArgs e)
		{
			picWelcome.Invalidate();
		}

		// clock redraw timer
		private void SetClockTimer()
		{
			tmrClock.Enabled = false;

			// The interval reaches the next minute boundary. At 12:00:45 it is (60 − 45) × 1000 =
			// 15000 ms, so the displayed time changes close to the minute edge.
			int seconds = DateTime.Now.Second;
			tmrClock.Interval = (60 - seconds) * 1000;

			tmrClock.Enabled = true;
		}

		// function that when a user clicks a direction or ENTER on the welcome screen
		// it will hide the welcome screen and display the directory screen in its place
		private void CloseWelcomeScreen()
		{
			// When the directory is locked and security codes are used, a code must be entered
			// first, and the directory is not opened.
			if (settings.lockDirectory && directoryLocked)
			{
				if (UsingSecurityCodes(1))
				{
					ShowSecCodePanel("5b");
					return;
				}
			}

			tmrLanguageReset.Enabled = false;

			letterStr = "";
			letterStr2 = "";

			resType = "R";

            if (settings.hideKeyboard)
                keyButPressed = false;

			SetPicDirectoryDimensions();

			pnlDirectory.Visible = true;

			picWelcome.Visible = false;
			LoadNames(true, false);

			if (pnlSTRInput.Visible) pnlSTRInput.SendToBack();
			pnlCallerID.Visible = false;

			ResetWelcomeTimer();
			showWeather = false;
		}

		private void fswSlideShowPics_Changed(object sender, FileSystemEventArgs e)
		{
			SetSlideShowPicsArray();
		}

		private void fswSlideShowPics_Created(object sender, FileSystemEventArgs e)
		{
			SetSlideShowPicsArray();
		}

		private void fswSlideShowPics_Deleted(object sender, FileSystemEventArgs e)
		{
			SetSlideShowPicsArray();
		}

		private void fswSlideShowPics_Renamed(object sender, RenamedEventArgs e)
		{
			SetSlideShowPicsArray();
		}

		private void SetSlideShowPicsArray()
		{
			// Events are turned off while the list is rebuilt, so file changes during the scan do
			// not start nested rebuilds. They are turned back on only if the scan succeeds.
			fswSlideShowPics.EnableRaisingEvents = false;

			bgImages.Clear();

			try
			{
				DirectoryInfo info = new DirectoryInfo(fswSlideShowPics.Path);
				FileInfo[] files = info.GetFiles("*.*");
				foreach (FileInfo fi in files)
				{
					if (fi.Name.ToLower() != "thumbs.db")
					{
						// When holiday images are loaded, only files whose names appear in that
						// list are used. Otherwise every file except thumbs.db is used.
						if (holidayImages.Count > 0)
						{
							if (holidayImages.Find(delegate(string s)
							                       	{
							                       		return s == fi.Name;
							                       	}) != null)
							{
								bgImages.Add(fi.Name);
							}
						}
						else bgImages.Add(fi.Name);
					}
				}

				fswSlideShowPics.EnableRaisingEvents = true;
			}
			catch (Exception ex)
			{
				GlobalClass.Log("SetSlideShowPicsArray Error - " + ex.Message);
			}

			// This keeps iIndex inside the list after files are removed. If the list is empty, the
			// index goes to 0 and SetSlideShowPic fails and logs instead of drawing.
			if (iIndex > bgImages.Count - 1)
				iIndex = 0;
		}

		private void CloseAE()
		{
			closeForm = true;
			Close();
		}

		// executes logoff, serial port close, etc functions when user closes the PelviRio program
		private void frmMain_FormClosing(object sender, FormClosingEventArgs e)
		{
			// if security codes are used, it prompts the user for a code to end execution of PelviRio
			if (!closeForm)
			{
				if (UsingSecurityCodes(1))
				{
					e.Cancel = true;
					ShowSecCodePanel("0");
					return;
				}
			}

			// closes all the serial ports if they are open
			if (settings.usingSerialCommPort)
			{
				// While timed relays are active the user picks Yes to deactivate them, No to leave
				// them on, or Cancel to abort the close. With Yes or No the relay timer is
				// stopped.
				if (tmrRelay.Enabled) // if relay timer is on
				{
					// ask the user if they want to keep the relays active or not
					DialogResult dr;
					dr = MessageBox.Show(this, "Currently there are one or more timed relays that are active!\n\nDo you want to De-Activate these relays?", "PelviRio", MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question);
					// if the user wants to cancel and not close PelviRio, it breaks out of this function
					if (dr == DialogResult.Cancel)
					{
						e.Cancel = true;
						return;
					}
					else
					{
						// stops the timer for checking the relays to be deactivated
						tmrRelay.Enabled = false;

						// if user chose Yes, then it de-activates the relays
						if (dr == DialogResult.Yes)
						{
							DeActivateAllRelays(false);
						}
					}
				}

				CloseSerialCommPort(1);
				if (settings.serialCommPort2 > 0)
				{
					CloseSerialCommPort(2);
				}

				CloseDTMFCommPort();
			}

			closingForm = true;
			// shows loading screen
			DisplayLoadingScreen("Closing...", false);
			// DoEvents lets the "Closing..." screen paint before the slower shutdown steps block
			// the UI thread.
			Application.DoEvents();

			// closes the stream count thread for sending count info to the count display PC
			CloseStream();

			// deactivates the standard modem
			if (settings.usingModem)
			{
				CloseModemCommPort(false);
			}

			if (settings.usingVoIP)
			{
				VoIPDisable();
			}

			DBLog(secCodeStaffId, "Entry Shutdown", null, false);

			tmrDongle.Enabled = false;

			// clears out call
			RemoveCallFromQueue();

			TurnOffCallForwarding();

			try
			{
				if (settings.camera)
				{
					// closes the camera threads
					if (settings.ipCamURL == "")
						vidEntry.Stop();

					foreach (DictionaryEntry de in vidRemoteCamHash)
					{
						((RemoteCam)de.Value).Stop();
					}

					CloseStreamAM();

					CloseAllVideoFeeds();
				}
			}
			catch { }

			GlobalClass.Log("PelviRio Exited");
		}

		// sets the SlideShowPics directory based on the path name in the installation registry
		private void SetSlideShowPicsDir()
		{
			try
			{
				// Holiday images switch the source folder to SchedulePics. If the folder is
				// missing, the watcher path is left as it was.
				if (settings.holidayThemed == 1)
					LoadHolidayImages();
				else holidayImages.Clear();

				string path = AppLocation() + @"SlideShowPics\";
				if (holidayImages.Count > 0)
					path = AppLocation() + @"SchedulePics\";

				if (Directory.Exists(path))
				{
					fswSlideShowPics.Path = path;
				}
			}
			catch (Exception ex)
			{
				GlobalClass.Log("SetSlideShowPicsDir Error - " + ex.Message);
			}
		}

		private void bgwSlideShowPic_DoWork(object sender, DoWorkEventArgs e)
		{
			SetSlideShowPic();
		}

		/// <summary>
		/// With more than one slide, a fade starts and re-arms the slide timer when it ends. With
		/// one or none, the timer is re-armed straight away.
		/// </summary>
		private void bgwSlideShowPic_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
		{
			if (bgImages.Count > 1)
			{
				tmrImageTrans.Enabled = true;
			}
			else SetSlideTimer();
		}

		private void SetSlideTimer()
		{
			try
			{
				if (settings.slideShow == 1)
				{
					// slideChange is in seconds. A value of 10 gives a 10000 ms interval.
					tmrSlide.Interval = settings.slideChange * 1000;
					tmrSlide.Enabled = true;
				}
			}
			catch (Exception ex)
			{
				GlobalClass.Log("SetSlideTimer Error - " + ex.Message);
			}
		}

		// threaded startup of database and loading of settings
		private void bgwLoadSettings_DoWork(object sender, DoWorkEventArgs e)
		{
			// The database must load first because every later step reads settings. This runs on a
			// worker thread, so no controls are touched here.
			StartupDatabase();

			SetSlideShowPicsDir();
			SetSlideShowPicsArray();
			SetSlideShowPic();
			LoadLanguageButtons();
			LoadKeyboardSettings();
			LoadBackgroundOverlayImage();
			LoadEntries();
			ClearOutOldJPEGs();
			RemoveCallFromQueue();
			LoadInstallerLogo();

			if (settings.usingVoIP)
			{
				SetVaxVoIP();
			}
		}

		private void bgwLoadSettings_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
		{
			try
			{
				// The form and control changes are marshalled to the UI thread.
				this.Invoke(new EventHandler(delegate
				                             	{
				                             		SetPicDirectoryDimensions();
				                             		SetSlideTimer();
				                             		
				                             		// loads whether to run the application minimized or not from the database
				                             		if (settings.minimize) // if temp setting is true
				                             		{
				                             			this.FormBorderStyle = FormBorderStyle.Sizable;
				                             			this.TopMost = false;
				                             			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof (frmMain));
				                             			this.Icon = ((System.Drawing.Icon) (resources.GetObject("$this.Icon")));

				                             			LoadWindowSize("main");
				                             		}
				                             		else // if temp setting is false
				                             		{
				                             			this.FormBorderStyle = FormBorderStyle.None;
				                             			this.WindowState = FormWindowState.Maximized;

				                             			if (!InDesignMode())
				                             				this.TopMost = true;

				                             			// hack for the main app window not maximizing on the Lobby PC for some reason
				                             			if (this.Top < 0)
				                             			{
				                             				WindowState = FormWindowState.Normal;
				                             				WindowState = FormWindowState.Maximized;
				                             			}
				                             		}

				                             		Version version = Assembly.GetExecutingAssembly().GetName().Version;
				                             		string sVer = version.Major.ToString() + "." + version.Minor.ToString() + "." + version.Build.ToString();
				                             		this.Text = "PelviRio v" + sVer + " - " + settings.entryName;

				                             		GlobalClass.SQLExecute("Update Entries Set version = '" + sVer + "' Where entryId = " + GlobalClass.entryId.ToString());

				                             		// sets the size of the picDirHeader panel depending on what controls are visible
				                             		if (settings.displayTabs == 1 || settings.displayStaff) // if lastname/firstname labels are visible
				                             		{
				                             			picDirHeader.Height = 100;
				                             			picDirectory.Top = 100;
				                             		}
				                             		else if (settings.switchConsole ||
				                             		         (settings.canEditMailRoom && settings.displayPackageIcon) ||
				                             		         settings.displayQwikCAM ||
				                             		         (settings.telQwikID && callers.Count > 0) ||
				                             		         settings.callForwarding ||
				                             		         settings.usingVoIP ||
				                             		         settings.lockDirectory ||
				                             		         settings.usingMessaging)
				                             		{
				                             			picDirHeader.Height = 70;
				                             			picDirectory.Top = 70;
				                             		}
				                             		else
				                             		{
				                             			picDirHeader.Height = 40;
				                             			picDirectory.Top = 40;
				                             		}

				                             		// gathers the com port info from the Windows registry for the telephone modem
				                             		if (settings.usingModem)
				                             		{
				                             			GetModemCommPort();
				                             			if (settings.telQwikID)
				                             			{
				                             				OpenModemCommPort(true);
				                             			}
				                             		}

				                             		// sets up the STR if that option is being used
				                             		if (settings.usingSTR)
				                             		{
				                             			// Open STR and Inovonics calls for this entry (or
				                             			// with no entry) are closed at startup only when the
				                             			// registry flag is "true".
				                             			object rsVal = WinRegistry.GetRegistryKey("resetSTRCallsOnStartup", null, null);
				                             			if (rsVal != null)
				                             			{
				                             				if (rsVal.ToString().ToLower() == "true")
				                             				{
				                             					GlobalClass.SQLExecute("Update STRInputCalls Set closed = 'True' Where (closed Is Null Or closed = 'False') And (entryId Is Null Or entryId = " + GlobalClass.entryId.ToString() + ")");
				                             				}
				                             			}
				                             			rsVal = WinRegistry.GetRegistryKey("strAllowCloseBeforeReset", null, null);
				                             			if (rsVal != null)
				                             				strAllowCloseBeforeReset = (rsVal.ToString().ToLower() == "true");

				                             			LoadSTRInputCalls();
				                             		}

				                             		if (settings.telQwikID || settings.strQwikID)
				                             		{
				                             			LoadQwikIDs();
				                             		}

				                             		// sets up the port that watches to serial relay board
				                             		if (settings.usingSerialCommPort)
				                             		{
				                             			OpenSerialCommPort(1);
				                             			if (settings.serialCommPort2 > 0)
				                             			{
				                             				OpenSerialCommPort(2);
				                             			}

				                             			if (settings.switchConsole)
				                             			{
				                             				CheckForSwitches();
				                             				// CheckForSwitches may turn switchConsole off, so it
				                             				// is checked again before the switches are loaded.
				                             				if (settings.switchConsole)
				                             				{
				                             					LoadSwitches();
				                             					checkToDeactivateRelays = false;
				                             				}
				                             			}

				                             			// check to see if a relay board is connected to this PC
				                             			if (spRelay.IsOpen)
				                             			{
				                             				GetRelayBoardType(1);
				                             			}

				                             			if (settings.serialCommPort2 > 0)
				                             			{
				                             				if (spRelay2.IsOpen)
				                             				{
				                             					GetRelayBoardType(2);
				                             				}
				                             			}
				                             		}

				                             		if (usingInovonics)
				                             		{
				                             			object rsVal = WinRegistry.GetRegistryKey("resetInovonicsCallsOnStartup", null, null);
				                             			if (rsVal != null)
				                             			{
				                             				if (rsVal.ToString().ToLower() == "true")
				                             				{
				                             					GlobalClass.SQLExecute("Update InovonicsInputCalls Set closed = 'True' Where (closed Is Null Or closed = 'False') And (entryId Is Null Or entryId = " + GlobalClass.entryId.ToString() + ")");
				                             				}
				                             			}
				                             			rsVal = WinRegistry.GetRegistryKey("inovonicsAllowCloseBeforeReset", null, null);
				                             			if (rsVal != null)
				                             				inovonicsAllowCloseBeforeReset = (rsVal.ToString().ToLower() == "true");

				                             			LoadInovonicsInputCalls();
				                             		}
				                             	}));
			}
			catch (Exception ex)
			{
				GlobalClass.Log("bgwLoadSettings_RunWorkerCompleted Error - " + ex.Message);
			}

			try
			{
				// sets the video camera feeds
				vidEntry.Stop();
							
				foreach (DictionaryEntry de in vidRemoteCamHash)
				{
					((RemoteCam) de.Value).Stop();
				}
				
				// sets the camera or stops its thread if camera not being used
				if (settings.camera)
				{
					if (settings.ipCamURL == "")
					{
						string camName = ReadEntries("cameraName");
						string camFormat = ReadEntries("cameraFormat");
						LoadCamera(vidEntry, camName, camFormat);
					}

					LoadRemoteCams();
				}
			}
			catch { }

			packages.Clear();
			SetLoadSettingsTimer();

			ConnectToHub();

			ConnectToAM();

			this.Invoke(new EventHandler(delegate
					                             	{
			pnlLoading.Visible = false;
			DisplayWelcomeScreen();
					                             	}));
			tmrWeather.Enabled = false;
			// The weather timer restarts with a 2 s delay, so the first weather fetch happens soon
			// after startup.
			tmrWeather.Interval = 2000;
			tmrWeather.Enabled = true;

			zoneChange = false;

			if (inDemoMode && !demoMsgShow)
			{
				demoMsgShow = true;
				MsgBox("The Demo Version of PelviRio has been started." + 
					"\n\n" + 
					"The demo version will only run for a period of " + GlobalClass.demoLengthMinutes.ToString() + " minutes at a time. After " + GlobalClass.demoLengthMinutes.ToString() + " minutes you will need to restart PelviRio to continue the demo." +
					"\n\n" + 
					"The demo version also can only be started a total of " + GlobalClass.maxDemoStartups.ToString() + " times. You have " + (GlobalClass.maxDemoStartups - demoCount).ToString() + " start(s) remaining." +
					"\n\n" + 
					"Please contact Example Vendor (www.vendor.example) to purchase a full version of PelviRio." +
					"\n\n" +
					"If you have already purchased PelviRio, please make sure the USB Dongle is plugged into to this PC.", false, false);
			}

			// entryStarted makes sure "Entry Started" is logged only once, even when settings are
			// loaded again.
			if (GlobalClass.dbConnected && !entryStarted)
			{
				entryStarted = true;
				DBLog(0, "Entry Started", null, true);
			}
		}

		private void SetSlideShowPic()
		{
			try
			{
				int pW = WindowWidth();
				int pH = WindowHeight();
				Size bkgSize = new Size(pW, pH);

				// The file is read and its stream closed once the image has been scaled, so the
				// file is not held open. The image is resized to the window size.
				FileStream fs = File.OpenRead(fswSlideShowPics.Path + @"\" + bgImages[iIndex]);
				Image img = Image.FromStream(fs);

				Bitmap oldImage = bgImage;
				bgImage = new Bitmap(img, bkgSize);
				if (oldImage != null) oldImage.Dispose();
				img.Dispose();
				fs.Close();
				fs.Dispose();
			}
			catch (Exception ex)
			{
				GlobalClass.Log("SetSlideShowPic Error - " + ex.Message);
			}
		}

		private void tmrSlide_Tick(object sender, EventArgs e)
		{
			if (picWelcome.Visible &&
			    WindowState != FormWindowState.Minimized &&
				!bgwSlideShowPic.IsBusy)
			{
				// The timer stays off until the new slide has loaded and faded in. If there is
				// only one slide, it is not re-enabled here.
				tmrSlide.Enabled = false;

				if (bgImages.Count > 1)
				{
					iIndex += 1;
					if (iIndex > bgImages.Count - 1)
					{
						iIndex = 0;
					}

					try
					{
						bgwSlideShowPic.RunWorkerAsync();
					}
					catch (Exception ex)
					{
						GlobalClass.Log("tmrSlide_Tick Error - " + ex.Message);
					}
				}
			}
		}

		private void picWelcome_Paint(object sender, PaintEventArgs e)
		{
			DrawWelcomePanel(e);
		}

		private void tmrImageTrans_Tick(object sender, EventArgs e)
		{
			try
			{
				// Each tick lowers the slide's alpha by a quarter, so a fade runs 1 → 0.75 → 0.5 →
				// 0.25 → 0 over four ticks. At zero the alpha goes back to fully opaque and the
				// slide timer restarts, so the next change waits for the fade to finish.
				cTrans -= 0.25f;
				if (cTrans <= 0)
				{
					tmrImageTrans.Enabled = false;
					cTrans = 1;
					SetSlideTimer();
				}

				picWelcome.Invalidate();
			}
			catch (Exception ex)
			{
				GlobalClass.Log("tmrImageTrans_Tick Error - " + ex.Message);
				tmrImageTrans.Enabled = false;
				cTrans = 1;
				SetSlideTimer();
			}
		}
	}
}
