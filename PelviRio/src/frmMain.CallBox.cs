/*
 * Restores and saves the main window's size, position and maximized state, collects holiday images
 * for today's date, and schedules a settings reload just after midnight. The main part runs the
 * call box panel. ContactSelected lays out the labels, resets the icons, and calls
 * DisplayContactButtons, which fills up to three call buttons from the contact's Names row. Each
 * button's Tag holds a one-letter type followed by its parameters, and CallButtonClick later
 * splits that Tag apart. Tenant access codes are read by CheckTACodes, which filters TenantAccess
 * rows by date, weekday and time of day; SetTACodes stores the valid codes in lblTenantAccess.Tag
 * for ValidTenantAccessCode to match. Each database helper opens its own connection, disposes it
 * in finally, logs any error and returns a default value.
 */
#region

using System;
using System.ComponentModel;
using System.Data;
using System.Data.SqlClient;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;
using System.IO.Ports;
using System.Media;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Text;
using System.Windows.Forms;
using PelviRio.Properties;
using ZXing;

#endregion

namespace PelviRio
{
    public partial class frmMain : Form
    {

        #region "Create/Load Form"
		/// <summary>
		/// Reads the width, height, left, top and maximized flag from registry values named name
		/// plus W, H, X, Y or M under the entryId key. When a value is missing, the default
		/// computed first is used instead. For "main" that default is a window 200 pixels smaller
		/// than WindowWidth and WindowHeight, centred on the primary screen; for any other name the
		/// defaults stay 0. Any exception is swallowed, so the properties already set before the
		/// failure keep their values.
		/// </summary>
		private void LoadWindowSize(string name)
		{
			int defWidth = 0;
			int defHeight = 0;
			int defX = 0;
			int defY = 0;
			try
			{
				if (name == "main")
				{
					defWidth = this.WindowWidth() - 200;
					defHeight = this.WindowHeight() - 200;
					// Worked example: a screen 1920 wide with WindowWidth 1600 gives defWidth 1400
					// and defX = 960 - 700 = 260.
					defX = Screen.PrimaryScreen.Bounds.Width / 2 - defWidth / 2;
					defY = Screen.PrimaryScreen.Bounds.Height / 2 - defHeight / 2;
				}
				object value = WinRegistry.GetRegistryKey(name + "W", null, GlobalClass.entryId.ToString());
				if (value != null)
				{
					defWidth = Convert.ToInt32(value);
				}
				// The size is applied even when nothing is stored, so the default computed above
				// takes effect.
				base.Width = defWidth;
				value = WinRegistry.GetRegistryKey(name + "H", null, GlobalClass.entryId.ToString());
				if (value != null)
				{
					defHeight = Convert.ToInt32(value);
				}
				base.Height = defHeight;
				value = WinRegistry.GetRegistryKey(name + "X", null, GlobalClass.entryId.ToString());
				if (value != null)
				{
					defX = Convert.ToInt32(value);
					// A negative stored coordinate is clamped to 0. There is no upper bound check
					// against the screen size.
					if (defX < 0)
					{
						defX = 0;
					}
				}
				base.Left = defX;
				value = WinRegistry.GetRegistryKey(name + "Y", null, GlobalClass.entryId.ToString());
				if (value != null)
				{
					defY = Convert.ToInt32(value);
					if (defY < 0)
					{
						defY = 0;
					}
				}
				base.Top = defY;
				// When no M value is stored, WindowState is left as it was.
				value = WinRegistry.GetRegistryKey(name + "M", null, GlobalClass.entryId.ToString());
				if (value != null)
				{
					// Compares the stored text with "true", ignoring case, which matches the bool
					// that SaveWindowSize writes.
					if (value.ToString().ToLower() == "true")
					{
						this.WindowState = FormWindowState.Maximized;
					}
					else
					{
						this.WindowState = FormWindowState.Normal;
					}
				}
			}
			catch
			{
			}
		}

        /// <summary>
        /// Writes the same registry value names that LoadWindowSize reads. When the form is
        /// maximized, only M=true is written, so X, Y, W and H keep the last normal-state bounds.
        /// When it is minimized, nothing is written, so minimized coordinates are never stored.
        /// </summary>
        private void SaveWindowSize(string name)
        {
            if (this.WindowState == FormWindowState.Maximized)
            {
                WinRegistry.SetRegistryKey(name + "M", true, null, GlobalClass.entryId.ToString());
            }
            else if (this.WindowState != FormWindowState.Minimized)
            {
                WinRegistry.SetRegistryKey(name + "X", this.Left, null, GlobalClass.entryId.ToString());
                WinRegistry.SetRegistryKey(name + "Y", this.Top, null, GlobalClass.entryId.ToString());
                WinRegistry.SetRegistryKey(name + "H", this.Height, null, GlobalClass.entryId.ToString());
                WinRegistry.SetRegistryKey(name + "W", this.Width, null, GlobalClass.entryId.ToString());
                WinRegistry.SetRegistryKey(name + "M", false, null, GlobalClass.entryId.ToString());
            }
        }

        /// <summary>
        /// The window layout is saved every time the form loses activation, not only when it
        /// closes.
        /// </summary>
        private void frmMain_Deactivate(System.Object sender, EventArgs e)
        {
            SaveWindowSize("main");
        }

        /// <summary>
        /// Rebuilds holidayImages from the Holidays rows whose month-and-day range contains today
        /// and whose image file exists under SchedulePics in the app location. The SQL filters by
        /// month only; the exact day check is done in code below.
        /// </summary>
        private void LoadHolidayImages()
        {
            string holidayImage = "";
            int sMonth = 0;
            int sDay = 0;
            int eMonth = 0;
            int eDay = 0;
            DateTime eDate;
            DateTime sDate;

            // tDate has no time part, so the comparisons below work on whole days.
            DateTime tDate = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day);

            holidayImages.Clear();
            string sPath = AppLocation() + @"SchedulePics\";

            SqlConnection cn = new DatabaseConnection().cn;
            try
            {
                string sqlstr = "Select image, sMonth, sDay, eMonth, eDay From Holidays Where sMonth <= " + tDate.Month.ToString() + " And eMonth >= " + tDate.Month.ToString();
                SqlCommand cm = new SqlCommand(sqlstr, cn);
                SqlDataReader rd = cm.ExecuteReader();
                while ((rd.Read()))
                {
                    holidayImage = rd.GetString(0);
                    sMonth = rd.GetInt16(1);
                    sDay = rd.GetInt16(2);
                    eMonth = rd.GetInt16(3);
                    eDay = rd.GetInt16(4);
                    sDate = new DateTime(tDate.Year, sMonth, sDay);
                    eDate = new DateTime(tDate.Year, eMonth, eDay);

                    // Both ends of the range are inclusive. Example: a start of 12/20 and an end
                    // of 12/26 still matches on December 26, because tDate is midnight that day.
                    if (tDate >= sDate && tDate <= eDate)
                    {
                        // A row whose image file is missing is skipped without logging.
                        if (File.Exists(sPath + holidayImage))
                        {
                            holidayImages.Add(holidayImage);
                        }
                    }
                }
                rd.Close();
                rd.Dispose();
                cm.Dispose();
            }
            catch (Exception eh)
            {
                GlobalClass.Log("LoadHolidayImages Error - " + eh.Message);
            }
            finally
            {
                // The connection is disposed here whether or not the query failed.
                cn.Dispose();
            }
        }


        /// <summary>
        /// Arms tmrLoadSettings to fire 10 seconds after 23:59:59 today, which is just after
        /// midnight. The wait is summed from the Hours, Minutes and Seconds parts; Days is 0
        /// because the target is on the same day, and milliseconds are dropped. Example: at
        /// 23:00:00 the remaining time is 3599 s, so the interval is (3599 + 10) * 1000 = 3,609,000
        /// ms.
        /// </summary>
        private void SetLoadSettingsTimer()
        {
            try
            {
                DateTime midnight = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, 23, 59, 59);
                TimeSpan timeRemain = midnight - DateTime.Now;
                int timeInSecs = 0;
                timeInSecs += timeRemain.Hours * 60 * 60;
                timeInSecs += timeRemain.Minutes * 60;
                timeInSecs += timeRemain.Seconds;

                // Disabling the timer before setting Interval and enabling it again restarts the
                // countdown from now.
                tmrLoadSettings.Enabled = false;
                tmrLoadSettings.Interval = (timeInSecs + 10) * 1000;
                tmrLoadSettings.Enabled = true;
            }
            catch (Exception eh)
            {
                GlobalClass.Log("SetLoadSettingsTimer Error - " + eh.Message);
            }
        }

        private void tmrLoadSettings_Tick(System.Object sender, EventArgs e)
        {
            // The timer is disabled before UpdateSettings, so it fires once; it does not rearm
            // itself here.
            tmrLoadSettings.Enabled = false;
            UpdateSettings();
        }
        #endregion

        #region "Call Box Functions"
        /// <summary>
        /// Cancel button handler; all of the work is in CallBoxCancelButtonClick.
        /// </summary>
        private void cmdCancelCall_Click(System.Object sender, EventArgs e)
        {
            CallBoxCancelButtonClick();
        }

        /// <summary>
        /// Stops the auto-close timer and closes the panel. CloseCallBox runs CloseMessage and the
        /// package check only if the panel is visible. The method then restarts the welcome timer,
        /// stops any voice prompt still playing, and returns focus to the form.
        /// </summary>
        private void CallBoxCancelButtonClick()
        {
            tmrCallBox.Enabled = false;
            CloseCallBox();
            ResetWelcomeTimer();
            if (settings.voicePrompts == true)
            {
                sPlayer.Stop();
            }
            this.Focus();
        }

        /// <summary>
        /// Opens the call box for one contact. A resId of 0 returns at once and changes nothing. An
        /// rType of "R" or "S" marks a contact that can also get the notes, photo, message, package
        /// and tenant access icons. The steps run in this order: align the labels, reset tenant
        /// access and the icons, fill the buttons, pick the instruction text, and show the panel
        /// only when there is something to offer.
        /// </summary>
        private void ContactSelected(long resId, string rType, bool playSound, bool strTurnOnAudio)
        {
            if (resId == 0)
            {
                return;
            }
            bool hasTA = false;
            ResetTenantAccess();

            // The wider of the two value labels is right-aligned 30 pixels from the panel edge,
            // and the other label takes the same Left so both line up. Example: with pnlCall 800
            // wide and lblCallBuilding 200 wide, both Lefts become 570.
            if ((lblCallBuilding.Width > lblCallSuite.Width))
            {
                lblCallBuilding.Left = pnlCall.Width - lblCallBuilding.Width - 30;
                lblCallSuite.Left = lblCallBuilding.Left;
            }
            else
            {
                lblCallSuite.Left = pnlCall.Width - lblCallSuite.Width - 30;
                lblCallBuilding.Left = lblCallSuite.Left;
            }
            if (lblCallSuite.Text != "")
            {
                // Each caption label sits 9 pixels left of its value label and is hidden when the
                // value is empty.
                lblSuite.Left = lblCallSuite.Left - lblSuite.Width - 9;
                lblSuite.Visible = true;
            }
            else
            {
                lblSuite.Visible = false;
            }
            if (lblCallBuilding.Text != "")
            {
                lblBuilding.Left = lblCallBuilding.Left - lblBuilding.Width - 9;
                lblBuilding.Visible = true;
            }
            else
            {
                lblBuilding.Visible = false;
            }
            // lblCallName stretches to 10 pixels before lblSuite.Left. When lblSuite is hidden,
            // that Left is whatever it was last set to.
            lblCallName.Width = lblSuite.Left - lblCallName.Left - 10;

            ResetWelcomeTimer();
            if ((settings.tenantAccess == true))
            {
                // SetTACodes also writes this contact's valid code list into lblTenantAccess.Tag.
                // When tenantAccess is off, hasTA stays false and the tenant access label is
                // hidden.
                hasTA = SetTACodes(resId);
            }
            lblTenantAccess.Visible = hasTA;

            // Every icon and side panel is reset here. DisplayContactButtons then turns on only
            // the ones that apply to this contact.
            picCallBoxTab.Visible = false;
            picBoxDropShadow.Visible = false;
            picPackage.BackColor = System.Drawing.Color.Transparent;
            picPackageDis.BackColor = System.Drawing.Color.Transparent;
            picPhotoId.BackColor = System.Drawing.Color.Transparent;
            picMessage.BackColor = System.Drawing.Color.Transparent;
            picNotes.BackColor = System.Drawing.Color.Transparent;

            pnlPackages.Visible = false;
            packageAdded = 0;
            // The disabled package icon shows only for R and S contacts when the mail room is
            // editable. picPackage itself waits for the count from PackagesWaiting.
            picPackageDis.Visible = (settings.canEditMailRoom) && (rType == "R" || rType == "S");
            picPackage.Visible = false;

            ToolTip ctt = new ToolTip();
            // An empty tooltip clears any text left on picPackage by the previous contact.
            ctt.SetToolTip(picPackage, "");

            picPhotoId.Visible = false;
            picPhotoId.Tag = "";
            pnlContactPhoto.Visible = false;
            pnlContactPhotoTbl.Visible = false;

            pnlMessage.Visible = false;
            txtMessage.Text = "";
            picMessage.Visible = false;
            picNotes.Visible = false;
            txtNotes1.Text = "";
            pnlNotes.Visible = false;

            // The Tag is cleared because DisplayContactButtons fills the door monitor only while
            // this Tag is "", which is what limits it to the first qualifying S button.
            picDoorMonitorOff.Tag = "";
            picDoorMonitorOff.Visible = false;
            picDoorMonitorOn.Visible = false;
            picDoorMonitorShunt.Visible = false;
            pnlShunt.Visible = false;
            int btns = DisplayContactButtons(resId, rType, strTurnOnAudio);
            // residentId is read later by the tenant access timeout and by
            // ValidTenantAccessCodeEntered when they log events.
            this.residentId = resId;
            lblNoContacts.Visible = false;
            // Text 6 is used for several buttons and text 7 for exactly one. The Russian language
            // uses a 12 point font instead of 14.
            if (btns > 0)
            {
                if (btns > 1)
                {
                    lblCallInstr.Text = language.GetText(6);
                }
                else
                {
                    lblCallInstr.Text = language.GetText(7);
                }
                if (language.currentLang.ToUpper() == "RUSSIAN")
                {
                    lblCallInstr.Font = new Font("Tahoma", 12, FontStyle.Bold);
                }
                else
                {
                    lblCallInstr.Font = new Font("Tahoma", 14, FontStyle.Bold);
                }
            }
            else
            {
                lblCallInstr.Text = "";
            }

            // The panel opens for a non-R/S contact only when it has at least one button. An R or
            // S contact opens it when it has any button or tenant access codes, or when
            // displayNotes, displayPhoto, canEditMailRoom or usingMessaging is on. Otherwise
            // nothing is shown.
            if ((((rType != "R" && rType != "S") && btns > 0) | ((rType == "R" || rType == "S") && ((btns > 0 | hasTA) | settings.displayNotes | settings.displayPhoto | settings.canEditMailRoom | settings.usingMessaging))))
            {
                if (playSound == true)
                {
                    PlaySound("tone.wav", false);
                }
                lblName3.Text = language.GetText(8);
                lblSuite.Text = language.GetText(9);
                cmdCancelCall.Text = language.GetText(4);
                pnlCall.Visible = true;
                pnlCall.BringToFront();
                // callBoxTime is in seconds. Example: 30 gives 30000 ms, after which
                // tmrCallBox_Tick closes the panel.
                tmrCallBox.Interval = settings.callBoxTime * 1000;
                tmrCallBox.Enabled = true;
                if ((playSound == true) && (settings.voicePrompts == true))
                {
                    // 04.wav plays for more than one button and 05.wav for exactly one. No prompt
                    // plays when there are no buttons.
                    if (btns > 1)
                    {
                        PlaySound("04.wav", true);
                    }
                    else if (btns == 1)
                    {
                        PlaySound("05.wav", true);
                    }
                }

                // When packageIconClicked is set, the packages view opens as soon as the panel
                // shows.
                if ((this.packageIconClicked == true))
                {
                    PackagesButtonClicked();
                }
            }
        }

        /// <summary>
        /// Reads the Names row for resId and fills call slots 1 to 3, returning how many buttons it
        /// made visible. Each Tag is one type letter followed by parameters; CallButtonClick later
        /// splits off the first character. For R and S contacts it also sets the notes, message,
        /// photo, IP camera and package icons. On an exception it logs the error and returns the
        /// count reached so far.
        /// </summary>
        private int DisplayContactButtons(long resId, string rType, bool strTurnOnAudio)
        {
            int b = 0;
            cmdCall1.Visible = false;
            cmdCall2.Visible = false;
            cmdCall3.Visible = false;
            lblDialLocation1.Text = "";
            lblDialLocation2.Text = "";
            lblDialLocation3.Text = "";
            string locstr = "Select button1Type, button2Type, button3Type, button1Loc, button2Loc, button3Loc, button1Comm, button2Comm, button3Comm, phone1, phone2, phone3, relay1, relay2, relay3, relay1Board, relay2Board, relay3Board, relay1Length, relay2Length, relay3Length, common1Wire, common2Wire, common3Wire, hideBut1, hideBut2, hideBut3, capcode, dmCode, ipCamURL";
            // notes1 is added to the query only when displayNotes is on, and rd["notes1"] below is
            // read under the same setting.
            if ((settings.displayNotes == true))
            {
                locstr += ", notes1";
            }
            locstr += " From Names Where id = " + resId.ToString();
            SqlConnection cn = new DatabaseConnection().cn;

            try
            {
                SqlCommand cm = new SqlCommand(locstr, cn);
                SqlDataReader rd = cm.ExecuteReader();

                if ((rd.Read()))
                {
                    // cmdCallHash and lblCallHash are keyed 1 to 3, matching the slot numbers used
                    // in the column names.
                    for (int i = 1; i <= 3; i++)
                    {
                        string typeStr = rd["button" + i.ToString() + "Type"].ToString();
                        bool hideBut = Convert.ToBoolean(rd["hideBut" + i.ToString()]);
                        // Each slot needs a type, must not be hidden, and needs its own dButton1-3 on.
                        // A slot whose type is known but whose required fields are empty still
                        // gets its Tag set but stays hidden and is not counted.
                        if (typeStr != "" && hideBut == false & ((i == 1 ? settings.dButton1 : i == 2 ? settings.dButton2 : settings.dButton3) == true))
                        {
                            string locStr = rd["button" + i.ToString() + "Loc"].ToString();
                            string commStr = rd["button" + i.ToString() + "Comm"].ToString();

                            Button cmdCall = ((Button)(cmdCallHash[i]));
                            Label lblCall = ((Label)(lblCallHash[i]));
                            // Every button gets the same base caption, with the location added
                            // after " - " when one is set.
                            cmdCall.Text = this.language.GetText(dongleValue);
                            if (locStr != "")
                            {
                                cmdCall.Text = cmdCall.Text + " - " + locStr;
                            }

                            // A type P slot needs usingModem. Its Tag is "P" followed by the phone
                            // number, and the button shows only when that number is not empty.
                            if (typeStr == "P")
                            {
                                if ((settings.usingModem == true))
                                {
                                    string phoneNum = rd["phone" + i.ToString()].ToString();
                                    cmdCall.Tag = typeStr + phoneNum;
                                    if (phoneNum != "")
                                    {
                                        cmdCall.Visible = true;
                                        lblCall.Text = commStr;
                                        b += 1;
                                    }
                                }
                            }
                            else if (typeStr == "R")
                            {
                                if ((settings.usingSerialCommPort == true))
                                {
                                    string relayNum = rd["relay" + i.ToString()].ToString();
                                    string relayBoard = rd["relay" + i.ToString() + "Board"].ToString();
                                    string relayLen = rd["relay" + i.ToString() + "Length"].ToString();
                                    string commWire = rd["common" + i.ToString() + "Wire"].ToString();
                                    // The Tag is board, relay, length and common wire joined by
                                    // commas. Example: board 1, relay 4, length 3 and an empty
                                    // common wire give "R1,4,3,". The common wire may be empty;
                                    // the other three fields are required.
                                    cmdCall.Tag = typeStr + relayBoard + "," + relayNum + "," + relayLen + "," + commWire;
                                    if ((relayBoard != "" && relayNum != "" && relayLen != ""))
                                    {
                                        cmdCall.Visible = true;
                                        lblCall.Text = commStr;
                                        b += 1;
                                    }
                                }
                            }
                            else if (typeStr == "N")
                            {
                                // Type N is also gated by usingModem and carries only the board
                                // and relay, for example "N1,4".
                                if ((settings.usingModem == true))
                                {
                                    string relayNum = rd["relay" + i.ToString()].ToString();
                                    string relayBoard = rd["relay" + i.ToString() + "Board"].ToString();
                                    cmdCall.Tag = typeStr + relayBoard + "," + relayNum;
                                    if ((relayBoard != "" && relayNum != ""))
                                    {
                                        cmdCall.Visible = true;
                                        lblCall.Text = commStr;
                                        b += 1;
                                    }
                                }
                            }
                            else if (typeStr == "S")
                            {
                                if (settings.usingSTR == true)
                                {
                                    string devAdd;
                                    string modAdd;
                                    // STRGetDeviceAddress fills devAdd and modAdd. The last field
                                    // of the Tag is 2 when strTurnOnAudio is set and 1 otherwise,
                                    // so "0A" and "03" give "S0A,03,1". Both addresses are parsed
                                    // as hexadecimal further down.
                                    STRGetDeviceAddress(resId, i, out devAdd, out modAdd);
                                    if (strTurnOnAudio == true)
                                    {
                                        cmdCall.Tag = typeStr + devAdd + "," + modAdd + ",2";
                                    }
                                    else
                                    {
                                        cmdCall.Tag = typeStr + devAdd + "," + modAdd + ",1";
                                    }
                                    if ((devAdd != "" && modAdd != ""))
                                    {
                                        cmdCall.Visible = true;
                                        lblCall.Text = commStr;
                                        b += 1;

                                        // Once one S slot has set the door monitor Tag, later S
                                        // slots skip this block.
                                        if (picDoorMonitorOff.Tag.ToString() == "")
                                        {
                                            string dmCode = "";
                                            if ((rd["dmCode"] != DBNull.Value))
                                            {
                                                dmCode = rd["dmCode"].ToString();
                                            }
                                            if (dmCode != "" && settings.canTurnOnDoorMon == true)
                                            {
                                                picDoorMonitorOff.Tag = devAdd + "," + modAdd;
                                                bool strTurnOnAudio1;
                                                // When the monitor is on, the shunt icon shows if
                                                // the returned audio flag is set and the on icon
                                                // shows if it is not. When the monitor is off, the
                                                // off icon shows.
                                                if ((IsDoorMonitorOn(Convert.ToInt32(devAdd, 16), Convert.ToInt32(modAdd, 16), -1, out strTurnOnAudio1)))
                                                {
                                                    if ((strTurnOnAudio1 == true))
                                                    {
                                                        picDoorMonitorShunt.Visible = true;
                                                    }
                                                    else
                                                    {
                                                        picDoorMonitorOn.Visible = true;
                                                    }
                                                }
                                                else
                                                {
                                                    picDoorMonitorOff.Visible = true;
                                                }
                                            }
                                        }
                                    }
                                }

                            }
                            else if (typeStr == "V")
                            {
                                // Type V needs usingVoIP, with the same phone-number rule as type
                                // P.
                                if ((settings.usingVoIP == true))
                                {
                                    string phoneNum = rd["phone" + i.ToString()].ToString();
                                    cmdCall.Tag = typeStr + phoneNum;
                                    if (phoneNum != "")
                                    {
                                        cmdCall.Visible = true;
                                        lblCall.Text = commStr;
                                        b += 1;
                                    }
                                }

                            }
                            else if (typeStr == "G" && settings.usingGolmar)
                            {
                                string phoneNum = rd["phone" + i.ToString()].ToString();
                                cmdCall.Tag = typeStr + phoneNum;
                                if (phoneNum != "")
                                {
                                    cmdCall.Visible = true;
                                    lblCall.Text = commStr;
                                    b += 1;
                                }
                            }
                        }
                    }

                    // The resident icons below are set only for R and S contacts.
                    if ((rType == "R" || rType == "S"))
                    {
                        if (settings.displayNotes == true)
                        {
                            string notesStr = rd["notes1"].ToString();
                            // The notes icon appears when notes exist, or when editing is allowed
                            // even with empty notes. ReadOnly follows editNotes.
                            if (notesStr != "" | settings.editNotes == true)
                            {
                                picNotes.Visible = true;
                                txtNotes1.Text = notesStr;
                                if (settings.editNotes == true)
                                {
                                    txtNotes1.ReadOnly = false;
                                }
                                else
                                {
                                    txtNotes1.ReadOnly = true;
                                }
                                ToolTip ntt = new ToolTip();
                                ntt.SetToolTip(picNotes, "Click to view Tenant Notes.");
                            }
                        }

                        if ((settings.usingMessaging == true))
                        {
                            if (rType == "S" || rType == "R")
                            {
                                // The message icon appears when the contact has a capcode. Without
                                // one, it appears only when UsingEmail is true and a Notification
                                // row exists for this contact.
                                if (rd["capcode"].ToString() != "")
                                {
                                    picMessage.Visible = true;
                                }
                                else if (UsingEmail() && HasNotification(resId))
                                {
                                    picMessage.Visible = true;
                                }
                                ToolTip mtt = new ToolTip();
                                mtt.SetToolTip(picMessage, "Click to send a message.");
                            }
                        }

                        if ((settings.displayPhoto == true))
                        {
                            // With takePhotos on, picPhotoId shows the camera icon with an empty
                            // Tag. LoadResidentPhotos runs whenever displayPhoto is on.
                            if ((settings.takePhotos == true))
                            {
                                picPhotoId.Image = Resources.camera_60x47;
                                picPhotoId.Visible = true;
                                picPhotoId.Tag = "";
                            }
                            LoadResidentPhotos(resId);
                        }

                        // The IP camera reuses picPhotoId only when the camera icon is not
                        // showing. Its Tag holds the URL, while camera mode leaves the Tag empty.
                        if (picPhotoId.Visible == false)
                        {
                            string ipcamURL = rd["ipCamURL"].ToString();
                            if (ipcamURL != "")
                            {
                                picPhotoId.Image = Resources.ipCam_60x47;
                                picPhotoId.Visible = true;
                                picPhotoId.Tag = ipcamURL;
                            }
                        }
                    }
                }
                rd.Close();
                rd.Dispose();
                cm.Dispose();

                // The package count is fetched after the reader is closed; PackagesWaiting opens
                // its own connection.
                if ((rType == "R" || rType == "S") && (settings.canEditMailRoom || settings.displayPackageIcon))
                {
                    int pkgs = PackagesWaiting(resId);
                    if (pkgs > 0)
                    {
                        picPackage.Visible = true;
                        ToolTip ptt = new ToolTip();
                        if (settings.canEditMailRoom == true)
                        {
                            ptt.SetToolTip(picPackage, pkgs.ToString() + " item(s) waiting. Click to add an item or marked as picked up.");
                        }
                        else
                        {
                            ptt.SetToolTip(picPackage, pkgs.ToString() + " item(s) waiting to be picked up.");
                        }
                        // The Tag keeps the waiting count as text, for example "2".
                        picPackage.Tag = pkgs.ToString();
                    }
                }
                // Fallback for an R or S contact with no usable button when instId > 0: if an
                // Emails row exists, slot 1 becomes an "A" button. That Tag has no parameters, so
                // CallButtonClick passes an empty number.
                if (b == 0 && (rType == "R" || rType == "S") && instId > 0)
                {
                    if (HasEmail(resId) == true)
                    {
                        Button cmdCall = ((Button)(cmdCallHash[1]));
                        Label lblCall = ((Label)(lblCallHash[1]));
                        cmdCall.Text = this.language.GetText(dongleValue);
                        cmdCall.Tag = "A";
                        cmdCall.Visible = true;
                        lblCall.Text = "Contact PelviRio app";
                        b += 1;
                    }
                }

            }
            catch (Exception eh)
            {
                GlobalClass.Log("DisplayContactButtons Error - " + eh.Message);
            }
            finally
            {
                cn.Dispose();
            }

            return b;
        }

        /// <summary>
        /// Returns true when Notification has at least one row for resId. When resId is 0 or less
        /// the filter is left off, so any row counts. An error returns false.
        /// </summary>
        private bool HasNotification(long resId)
        {
            bool found = false;
            SqlConnection cn = new DatabaseConnection().cn;
            try
            {
                string sqlstr = "Select Top 1 resId From Notification";
                if (resId > 0)
                {
                    sqlstr += " Where resId = " + resId.ToString();
                }
                SqlCommand cm = new SqlCommand(sqlstr, cn);
                SqlDataReader rd = cm.ExecuteReader();
                if ((rd.Read()))
                {
                    found = true;
                }
                rd.Close();
                rd.Dispose();
                cm.Dispose();
            }
            catch (Exception eh)
            {
                GlobalClass.Log("HasNotification Error - " + eh.Message);
            }
            finally
            {
                cn.Dispose();
            }
            return found;
        }

        /// <summary>
        /// Same pattern against Emails: true when any row exists for resId, or any row at all when
        /// resId is not positive. An error returns false.
        /// </summary>
        private bool HasEmail(long resId)
        {
            bool found = false;
            SqlConnection cn = new DatabaseConnection().cn;
            try
            {
                string sqlstr = "Select Top 1 id From Emails";
                if (resId > 0)
                {
                    sqlstr += " Where resId = " + resId.ToString();
                }
                SqlCommand cm = new SqlCommand(sqlstr, cn);
                SqlDataReader rd = cm.ExecuteReader();
                if ((rd.Read()))
                {
                    found = true;
                }
                rd.Close();
                rd.Dispose();
                cm.Dispose();
            }
            catch (Exception eh)
            {
                GlobalClass.Log("HasEmail Error - " + eh.Message);
            }
            finally
            {
                cn.Dispose();
            }
            return found;
        }

        /// <summary>
        /// Reads pagerCommPort from the first Settings row and returns true when it is above 0.
        /// GetByte throws on NULL or on a non-byte column; the exception is caught and logged, and
        /// the method returns false.
        /// </summary>
        private bool PagingEnabled()
        {
            bool found = false;
            SqlConnection cn = new DatabaseConnection().cn;
            try
            {
                string sqlstr = "Select pagerCommPort From Settings";
                SqlCommand cm = new SqlCommand(sqlstr, cn);
                SqlDataReader rd = cm.ExecuteReader();
                if ((rd.Read()))
                {
                    if (rd.GetByte(0) > 0)
                    {
                        found = true;
                    }
                }
                rd.Close();
                rd.Dispose();
                cm.Dispose();
            }
            catch (Exception eh)
            {
                GlobalClass.Log("PagingEnabled Error - " + eh.Message);
            }
            finally
            {
                cn.Dispose();
            }
            return found;
        }

        /// <summary>
        /// Counts the packages for this contact that have no pickUpDate. It returns 0 when the
        /// query fails.
        /// </summary>
        private int PackagesWaiting(long resId)
        {
            int pkgs = 0;
            SqlConnection cn = new DatabaseConnection().cn;
            try
            {
                string sqlstr = "Select Count(nameId) From Packages Where pickUpDate Is Null And nameId = " + resId.ToString();
                SqlCommand cm = new SqlCommand(sqlstr, cn);
                SqlDataReader rd = cm.ExecuteReader();

                if ((rd.Read()))
                {
                    // Count returns an int, which is why GetInt32 is used here.
                    pkgs = rd.GetInt32(0);
                }
                rd.Close();
                rd.Dispose();
                cm.Dispose();
            }
            catch (Exception eh)
            {
                GlobalClass.Log("PackagesWaiting Error - " + eh.Message);
            }
            finally
            {
                cn.Dispose();
            }
            return pkgs;
        }

        private void tmrCallBox_Tick(System.Object sender, EventArgs e)
        {
            // The timer is disabled first, so each call box closes automatically only once.
            tmrCallBox.Enabled = false;
            CloseCallBox();
        }

        private void CloseCallBox()
        {
            // The visibility check lets cancel, the timer and tenant access all call this method
            // without running CloseMessage or CheckForAddedPackages twice.
            if ((pnlCall.Visible == true))
            {
                CloseMessage();
                pnlCall.Visible = false;
                CheckForAddedPackages();
            }
        }
        #endregion

        /// <summary>
        /// Loads every TenantAccess row for the contact in mode 1, so CheckTACodes returns the
        /// currently valid codes joined by GlobalClass.sepChar. The result goes into
        /// lblTenantAccess.Tag even when it is empty, which clears the previous contact's list.
        /// Returns whether any code is valid right now.
        /// </summary>
        private bool SetTACodes(long resId)
        {
            string sqlstr = "Select * From TenantAccess Where resId = " + resId.ToString();

            string codes = CheckTACodes(sqlstr, 1);
            lblTenantAccess.Tag = codes;

            if (codes != "")
            {
                return true;
            }
            return false;
        }

        private string CheckTACodes(string sqlstr, int type, string code = null)
        {
            string codes = "";
            bool valid = false;
            DateTime cStartDate;
            DateTime cEndDate;
            // curDate has no time part, so a codeEndDate stored as midnight still includes that
            // whole day.
            DateTime curDate = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day);
            DateTime cStartTime;
            DateTime cEndTime;

            SqlConnection cn = new DatabaseConnection().cn;
            try
            {
                SqlCommand cm = new SqlCommand(sqlstr, cn);
                if (code != null)
                {
                    cm.Parameters.AddWithValue("@code", code);
                }
                SqlDataReader rd = cm.ExecuteReader();

                while ((rd.Read()))
                {
                    valid = true;
                    if ((Convert.ToBoolean(rd["codeDates"])))
                    {
                        cStartDate = Convert.ToDateTime(rd["codeStartDate"]);
                        cEndDate = Convert.ToDateTime(rd["codeEndDate"]);
                        if (curDate < cStartDate || curDate > cEndDate)
                        {
                            valid = false;
                        }
                    }

                    // The weekday flag overwrites valid, so the day check only runs while the
                    // date check has passed.
                    if (valid && (Convert.ToBoolean(rd["codeDays"])))
                    {
                        if (curDate.DayOfWeek == DayOfWeek.Monday)
                        {
                            valid = Convert.ToBoolean(rd["codeMon"]);
                        }
                        else if (curDate.DayOfWeek == DayOfWeek.Tuesday)
                        {
                            valid = Convert.ToBoolean(rd["codeTue"]);
                        }
                        else if (curDate.DayOfWeek == DayOfWeek.Wednesday)
                        {
                            valid = Convert.ToBoolean(rd["codeWed"]);
                        }
                        else if (curDate.DayOfWeek == DayOfWeek.Thursday)
                        {
                            valid = Convert.ToBoolean(rd["codeThr"]);
                        }
                        else if (curDate.DayOfWeek == DayOfWeek.Friday)
                        {
                            valid = Convert.ToBoolean(rd["codeFri"]);
                        }
                        else if (curDate.DayOfWeek == DayOfWeek.Saturday)
                        {
                            valid = Convert.ToBoolean(rd["codeSat"]);
                        }
                        else if (curDate.DayOfWeek == DayOfWeek.Sunday)
                        {
                            valid = Convert.ToBoolean(rd["codeSun"]);
                        }
                    }

                    // The time check can only set valid to false, so running it after an earlier
                    // failure changes nothing.
                    if ((Convert.ToBoolean(rd["codeTimes"])))
                    {
                        cStartTime = Convert.ToDateTime(rd["codeStartTime"]);
                        cEndTime = Convert.ToDateTime(rd["codeEndTime"]);

                        // Only the hour, minute and second of the stored times are used, placed on
                        // today's date. Example: with a window of 08:00 to 18:00, a check at
                        // 18:00:30 is invalid.
                        cStartTime = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, cStartTime.Hour, cStartTime.Minute, cStartTime.Second);
                        cEndTime = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, cEndTime.Hour, cEndTime.Minute, cEndTime.Second);

                        if (DateTime.Now < cStartTime || DateTime.Now > cEndTime)
                        {
                            valid = false;
                        }
                    }

                    if (valid == true)
                    {
                        if (type == 1)
                        {
                            string tCode = rd["code"].ToString();
                            // The separator goes only between codes, so one code gives "1234" with
                            // no separator.
                            if ((codes.Length > 0))
                            {
                                codes += GlobalClass.sepChar;
                            }
                            codes += tCode;
                        }
                        else
                        {
                            codes = "true";
                            // residentId becomes the owner of the matched code, and GetCodeDesc
                            // and DBLog in ValidTenantAccessCodeEntered then use that contact.
                            residentId = Convert.ToInt32(rd["resId"]);
                            break;
                        }
                    }
                }
                rd.Close();
                rd.Dispose();
                cm.Dispose();
            }
            catch (Exception eh)
            {
                GlobalClass.Log("CheckTACodes Error - " + eh.Message);
            }
            finally
            {
                cn.Dispose();
            }
            return codes;
        }

        // Tenant Access Button

        private void lblTenantAccess_Click(System.Object sender, EventArgs e)
        {
            // Starts tenant access code entry. It plays a prompt, closes the call box, shows text
            // 5 in yellow on red, and clears the letterStr2 buffer. It then starts
            // tmrTenantAccess, whose expiry counts as an invalid attempt. The keyboard opens only
            // when hideKeyboard is set and it is not already shown.
            ResetWelcomeTimer();
            if ((settings.voicePrompts == true))
            {
                PlaySound("06.wav", true);
            }
            else
            {
                PlaySound("tone.wav", false);
            }
            tmrCallBox.Enabled = false;
            CloseCallBox();
            lblInstructions.Text = language.GetText(5);
            lblInstructions.BackColor = Color.Red;
            lblInstructions.ForeColor = Color.Yellow;
            this.letterStr2 = "";
            tmrTenantAccess.Enabled = true;
            if ((this.settings.hideKeyboard == true && this.keyButPressed == false))
            {
                this.ShowKeyboard();
            }
        }

        private void ShowKeyboard()
        {
            // keyButPressed is set first, which stops lblTenantAccess_Click from starting the
            // animation again. keyboardHeight records picKeyboardBG's current height before
            // tmrShowKeyboardAnim starts.
            this.keyButPressed = true;
            picKeyboardBG.Invalidate();
            keyboardHeight = picKeyboardBG.Height;
            tmrShowKeyboardAnim.Enabled = true;
        }

        private void tmrTenantAccess_Tick(System.Object sender, EventArgs e)
        {
            // On timeout, entry is reset, the invalid sound plays, and the attempt is logged
            // against the current residentId.
            this.ResetTenantAccess();
            PlaySound("invalid.wav", false);
            DBLog(residentId, "Invalid Tenant Access", "", true);
        }

        private bool ValidTenantAccessCode(string code)
        {
            bool found = false;
            string taCodes = (string)lblTenantAccess.Tag;
            // Codes shorter than 3 characters never match, and a null or empty Tag returns false.
            // The match is an exact, case-sensitive string comparison against each stored code.
            if ((code.Length >= 3 && taCodes != "" && taCodes != null))
            {
                foreach (string taCode in lblTenantAccess.Tag.ToString().Split(GlobalClass.sepChar))
                {
                    if (taCode == code)
                    {
                        found = true;
                        break;
                    }
                }
            }
            return found;
        }

        private string GetCodeDesc(long resId, string code)
        {
            string desc = "";
            SqlConnection cn = new DatabaseConnection().cn;
            try
            {
                // Returns the descr of the matching row, or "" when no row matches or the query
                // fails. A null code is passed as DBNull.
                SqlCommand cm = new SqlCommand("Select descr From TenantAccess Where resId = " + resId.ToString() + " And code = @code", cn);
                cm.Parameters.AddWithValue("@code", (object)code ?? DBNull.Value);
                SqlDataReader rs = cm.ExecuteReader();
                if ((rs.Read()))
                {
                    desc = rs.GetString(0);
                }
                rs.Close();
                rs.Dispose();
                cm.Dispose();
            }
            catch (Exception eh)
            {
                GlobalClass.Log("GetCodeDesc Error - " + eh.Message);
            }
            finally
            {
                cn.Dispose();
            }
            return desc;
        }

        private void ResetTenantAccess()
        {
            // Stops the entry timeout and clears the typed buffer. ContactSelected and the timeout
            // both call this.
            tmrTenantAccess.Enabled = false;
            this.letterStr2 = "";
        }

        private void ValidTenantAccessCodeEntered(string code)
        {
            // After a valid code the welcome screen returns and the cursor moves to 0,0. With
            // voice prompts, 22.wav plays when taRelayLength is 5 or more and 09.wav otherwise;
            // without them, valid.wav plays. The code's description is then logged and the tenant
            // access relay is activated.
            DisplayWelcomeScreen();
            Cursor.Position = new Point(0, 0);
            if ((settings.voicePrompts == true))
            {
                if (settings.taRelayLength >= 5)
                {
                    PlaySound("22.wav", true);
                }
                else
                {
                    PlaySound("09.wav", true);
                }
            }
            else
            {
                PlaySound("valid.wav", false);
            }
            string desc = GetCodeDesc(residentId, code);
            DBLog(residentId, "Tenant Access", desc, true);
            ActivateRelay(settings.taRelayBoard, settings.taRelay, settings.taRelayLength, false, false, 1);
        }

        private bool ValidTenantAccessCode2(string code)
        {
            bool valid = false;
            // Accepts suite and code typed together, and only codes longer than 3 characters.
            // Example: suite "204" with code "1234" matches the entry "2041234". For an S contact
            // with an empty suite and company, the entry is "ST" plus the code. Mode 2 in
            // CheckTACodes also sets residentId.
            if ((settings.tenantAccess == true && code.Length > 3))
            {
                string sqlstr = "Select TenantAccess.* From TenantAccess INNER JOIN Names ON TenantAccess.resId = Names.id Where (Names.suite + TenantAccess.code = @code And Names.suite <> '') Or ('ST' + TenantAccess.code = @code And Names.suite = '' And Names.resType = 'S' And Names.company = '')";
                string taCodes = CheckTACodes(sqlstr, 2, code);
                if (taCodes == "true")
                {
                    valid = true;
                }
            }
            return valid;
        }

        #region "Call Button Click"

        private void cmdCall1_Click(System.Object sender, EventArgs e)
        {
            // The three handlers pass slots 1 to 3, the same keys used by cmdCallHash.
            CallButtonClick(1);
        }

        private void cmdCall2_Click(System.Object sender, EventArgs e)
        {
            CallButtonClick(2);
        }

        private void cmdCall3_Click(System.Object sender, EventArgs e)
        {
            CallButtonClick(3);
        }

        /// <summary>
        /// Splits the button Tag into type and parameters. Example: "R1,4,3," gives cType "R" and
        /// cNum "1,4,3,", and "A" gives an empty cNum. Any voice prompt is stopped before SetupCall
        /// and CallButton run. A null Tag makes ToString throw, and that exception is caught and
        /// logged.
        /// </summary>
        private void CallButtonClick(int index)
        {
            string cType = "";
            string cNum = "";
            try
            {
                string cTag = ((Button)cmdCallHash[index]).Tag.ToString();
                if (cTag.Length > 0)
                {
                    cType = cTag.Substring(0, 1);
                }
                if (cTag.Length > 1)
                {
                    cNum = cTag.Substring(1);
                }

                if ((settings.voicePrompts == true))
                {
                    sPlayer.Stop();
                }

                SetupCall();
                CallButton(cType, cNum, index, false);
            }
            catch (Exception eh)
            {
                GlobalClass.Log("CallButtonClick Error - " + eh.Message);
            }
        }
        #endregion
    }
}
