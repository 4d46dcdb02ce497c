/*
 * Decides at startup whether the app runs with a hardware dongle or as a limited demo, and
 * rechecks that on a timer. It also provides the warning box that can end the process, and the
 * on-screen security-code keypad that guards privileged actions. It maps clicks on the directory
 * header to tabs and action icons, and holds small loaders for packages and entries plus
 * process-launch helpers. For codes, a caller opens the panel with ShowSecCodePanel(tag). Keypad
 * buttons or typing fill txtSecCode, then SecCodeEntered checks the code through ValidSecurityCode
 * against TenantAccess and acts on the stored tag. CheckForDongle must run before tmrDongle ticks,
 * because SetupDemoMode sets inDemoMode and demoStarted, which the tick reads.
 */
using System;
using System.IO;
using System.IO.Ports;
using System.Net;
using System.Diagnostics;
using System.Data;
using System.Data.SqlClient;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Media;
using System.Runtime.InteropServices;
using System.Management;
using System.Timers;
using System.Windows.Forms;

using System.Security;

// for JSON
using Newtonsoft.Json;

using PelviRio.Properties;

using Newtonsoft.Json.Linq;
using System.Security.Policy;

namespace PelviRio
{
    public partial class frmMain : System.Windows.Forms.Form
    {
        //// Function to download picture from IP camera
        private string DownloadIPCamStillImage(string cameraLoc)
        {
            // Stays empty unless the download completes, so callers get either the saved file path
            // or "" on any failure.
            string imageName = "";

            // Disposed in the finally block, so the client is released whether or not DownloadFile
            // throws.
            WebClient wc = new WebClient();
            try
            {
                // Millisecond is only the 0–999 part of the current second, so the name carries
                // the day plus that fraction and not the hour or minute.
                string dateId = DateTime.Now.ToString("MMddyy") + "_" + DateTime.Now.Millisecond;
                // No separator is added between appDataPath and "photos", so appDataPath is
                // expected to end with one; cameraLoc only prefixes the file name.
                string tmpImgFile = GlobalClass.appDataPath + "photos\\" + cameraLoc + "_" + dateId + ".jpg";

                // The source is always the single configured still-image URL; cameraLoc does not
                // choose which camera is read.
                wc.DownloadFile(settings.ipCamURL, tmpImgFile);
                imageName = tmpImgFile;
            }
            catch (Exception ex)
            {
                // The error is logged and swallowed, and the method returns "".
                GlobalClass.Log("DownloadIPCamStillImage Error - " + ex.Message);
            }
            finally
            {
                wc.Dispose();
            }

            return imageName;
        }
  
        #region Pause
        /// <summary>
        /// Waits by spinning while pumping the message loop, so the window keeps painting, but
        /// other event handlers can run inside this call before it returns.
        /// </summary>
        public static void Pause(int milliseconds)
        {
            DateTime dt = DateTime.Now;

            // A zero or negative value gives a deadline already past, so the loop body never runs.
            dt = dt.Add(new TimeSpan(0, 0, 0, 0, milliseconds));

            while (DateTime.Now < dt)
            {
                Application.DoEvents();
            }
            // This final pump means even a zero-length pause processes pending window messages
            // once.
            Application.DoEvents();
        }
        #endregion

        #region Dongle
        /// <summary>
        /// Runs the license check: a registry override, then dongle presence, then the product
        /// register, and finally starts the periodic recheck timer.
        /// </summary>
        private void CheckForDongle()
        {
            // The override is read as a string and compared case-insensitively to "true", so
            // "True" and "TRUE" both skip the check; a missing value leaves skipDongleCheck as it
            // was.
            object skipDongleCheckSetting = WinRegistry.GetRegistryKey("skipDongleCheck4242", null, null);

            if (skipDongleCheckSetting != null && skipDongleCheckSetting.ToString().ToLower() == "true")
            {
                skipDongleCheck = true;
            }

            // InDesignMode is true whenever a debugger is attached, so debug runs skip all dongle
            // and demo handling and the timer is never started.
            if (!skipDongleCheck && !InDesignMode())
            {
                // With no dongle present the app falls into demo mode instead of exiting.
                if (!KeyLok.IsPresent())
                {
                    SetupDemoMode();
                }
                else
                {
                    // Read authorization is requested before the register read on each path that
                    // reads it.
                    KeyLok.AuthorizeRead();
                    // Register 16 must hold dongleValue; any other value means the dongle belongs
                    // to another product.
                    if (KeyLok.ReadRegister(16) != dongleValue)
                    {
                        GlobalClass.Log("Tried to start PelviRio with Dongle from a different product");
                        // Passing exitAE as true makes MsgBox end the process once the box is
                        // dismissed, so startup never continues past here with a wrong dongle.
                        MsgBox("The Dongle you are using is for a different Brightgate Systems product.\n\nPlease insert an PelviRio v5 Dongle into one of your USB ports then restart PelviRio!!!", true, true);
                    }
                }

                // The timer is enabled for both demo and dongle mode; tmrDongle_Tick branches on
                // inDemoMode to decide what to check.
                tmrDongle.Enabled = true;
            }
        }

        /// <summary>
        /// Counts demo startups in a registry value and ends the app once the count exceeds
        /// GlobalClass.maxDemoStartups; it also records the start time used by the demo time limit.
        /// </summary>
        private void SetupDemoMode()
        {
            inDemoMode = true;
            // tmrDongle_Tick measures the demo session length from this moment.
            demoStarted = DateTime.Now;

            // Any exception inside is swallowed, for example when a stored pair is not a number.
            // That skips both the limit check and the write-back and keeps whatever demoCount
            // held.
            try
            {
                // The stored count is a six-character string holding three two-digit character
                // codes, one per digit of the count.
                object demoCountRegistry = WinRegistry.GetRegistryKey("Aed Register", "Software\\Microsoft\\Windows\\CurrentVersion\\App Management", null);

                // No stored value means this is the first demo start.
                if (demoCountRegistry == null)
                {
                    demoCount = 1;
                }
                else
                {
                    string tmpStr = demoCountRegistry.ToString();

                    // Decoding example: "484853" splits into 48, 48 and 53, which become the
                    // characters '0', '0' and '5'. The joined "005" parses to 5, and the count
                    // becomes 6.
                    if (tmpStr.Length == 6)
                    {
                        int i1 = Convert.ToInt32(tmpStr.Substring(0, 2));
                        int i2 = Convert.ToInt32(tmpStr.Substring(2, 2));
                        int i3 = Convert.ToInt32(tmpStr.Substring(4, 2));

                        string t1 = Convert.ToChar(i1).ToString();
                        string t2 = Convert.ToChar(i2).ToString();
                        string t3 = Convert.ToChar(i3).ToString();

                        tmpStr = t1 + t2 + t3;

                        demoCount = Convert.ToInt32(tmpStr);
                        demoCount++;
                    }
                    else if (tmpStr != "")
                    {
                        demoCount = GlobalClass.maxDemoStartups + 1;
                    }
                    else
                    {
                        demoCount = 1;
                    }
                }

                // Past the limit, MsgBox with exitAE true terminates the process, and the count is
                // not written again.
                if (demoCount > GlobalClass.maxDemoStartups)
                {
                    MsgBox("This Demo Version of PelviRio has been started over " + GlobalClass.maxDemoStartups.ToString() +
                        " times.\n\nPlease contact Brightgate Systems (www.brightgate.example) to purchase a full version of PelviRio.", true, true);
                }
                else
                {
                    // Encoding example: a count of 6 formats as "006". Each digit's character code
                    // (48, 48, 54) is written as "484854". Digit codes 48–57 are always two
                    // characters, so the six-character form the decoder expects is kept.
                    string countStr = demoCount.ToString("000");
                    int i1 = Convert.ToInt32(Convert.ToChar(countStr.Substring(0, 1)));
                    int i2 = Convert.ToInt32(Convert.ToChar(countStr.Substring(1, 1)));
                    int i3 = Convert.ToInt32(Convert.ToChar(countStr.Substring(2, 1)));

                    countStr = i1.ToString() + i2.ToString() + i3.ToString();

                    WinRegistry.SetRegistryKey("Aed Register", countStr, "Software\\Microsoft\\Windows\\CurrentVersion\\App Management", null);
                }
            }
            catch { }
        }

        /// <summary>
        /// Runs periodically after CheckForDongle enables it. In demo mode it enforces the session
        /// length; otherwise it confirms the dongle is still present with the right register value.
        /// </summary>
        private void tmrDongle_Tick(object sender, EventArgs e)
        {
            if (inDemoMode)
            {
                // Session end = demoStarted plus GlobalClass.demoLengthMinutes. For example, a
                // start at 10:00 with 30 minutes ends after 10:30.
                DateTime dtTmp = demoStarted.Add(new TimeSpan(0, GlobalClass.demoLengthMinutes, 0));

                if (DateTime.Now > dtTmp)
                {
                    // The timer is stopped before the modal box so no further ticks queue up while
                    // it is shown; MsgBox then exits the process.
                    tmrDongle.Enabled = false;
                    MsgBox("The PelviRio Demo will only run for a period of " + GlobalClass.demoLengthMinutes.ToString() +
                        " minutes at a time. \nClick the 'OK' button then restart PelviRio to continue your demo.\n\nPlease contact Brightgate Systems (www.brightgate.example) to purchase a full version of PelviRio.", true, true);
                    return;
                }
            }
            else
            {
                // Stays false unless the dongle is both present and holds dongleValue in register
                // 16, so removing it or swapping it mid-session both end the app.
                bool dongleFound = false;

                if (KeyLok.IsPresent())
                {
                    KeyLok.AuthorizeRead();
                    if (KeyLok.ReadRegister(16) == dongleValue)
                    {
                        dongleFound = true;
                    }
                }
                if (!dongleFound)
                {
                    // As in the demo branch, the timer is stopped before the terminating message
                    // box.
                    tmrDongle.Enabled = false;
                    GlobalClass.Log("Dongle was not found");
                    MsgBox("Please insert the PelviRio Dongle into one of your USB ports then restart PelviRio!!!", true, true);
                }
            }
        }
        #endregion

        #region LoadBackgroundOverlayImage
        /// <summary>
        /// Scales the 1024x768 overlay resource to the current window size into bgOverlay. If that
        /// fails, the exception is swallowed and bgOverlay keeps its previous value.
        /// </summary>
        private void LoadBackgroundOverlayImage()
        {
            try
            {
                int wWidth = WindowWidth();
                int wHeight = WindowHeight();

                Size sz = new Size(wWidth, wHeight);

                bgOverlay = new Bitmap(Resources.bgOverlay_1024x768, sz);
            }
            catch { }
        }
        #endregion

        #region MsgBox
        /// <summary>
        /// Plain warning box with no overlay and no exit.
        /// </summary>
        public void MsgBox(string msg)
        {
            MsgBox(msg, false, false);
        }
        /// <summary>
        /// With displayOverlaw, the welcome screen is redrawn with the overlay on before the box
        /// opens, so the box sits over the dimmed screen. With exitAE, the process ends with code 0
        /// after the user clicks OK.
        /// </summary>
        public void MsgBox(string msg, bool displayOverlaw, bool exitAE)
        {
            if (displayOverlaw)
            {
                bgOverlayOn = true;
                DisplayWelcomeScreen();
            }

            System.Windows.Forms.MessageBox.Show(this, msg, "PelviRio", MessageBoxButtons.OK, MessageBoxIcon.Warning);

            if (exitAE)
            {
                // Environment.Exit ends the process here, so no code after a terminating MsgBox
                // call ever runs.
                System.Environment.Exit(0);
            }
        }
        #endregion

        /* 
         * 
         * SECURITY CODES 
         * 
         */
        #region cmdSecCodeCancel_Click
        private void cmdSecCodeCancel_Click(object sender, EventArgs e)
        {
            // Cancelling only hides the panel; txtSecCode and secCodeStaffId are reset the next
            // time ShowSecCodePanel runs.
            CloseSecCodePanel();
        }
        #endregion

        #region UsingSecurityCodes
        /// <summary>
        /// Reports whether any security code exists that could grant access. It is true when a
        /// TenantAccess row has accessType0 set, or, for accessType above 0, the matching
        /// accessTypeN column. Always false while a debugger is attached.
        /// </summary>
        private bool UsingSecurityCodes(int accessType)
        {
            if (InDesignMode())
            {
                return false;
            }

            bool codesFound = false;
            // The connection comes from DatabaseConnection and is disposed in the finally block on
            // every path.
            SqlConnection cn = new DatabaseConnection().cn;
            string tmpQry = "";

            // Example: accessType 1 builds "Where accessType0 = 'True' Or accessType1 = 'True'"; 0
            // or below checks accessType0 alone.
            if (accessType > 0)
            {
                tmpQry = " Or accessType" + accessType.ToString() + " = 'True'";
            }

            try
            {
                SqlCommand cmd = new SqlCommand("Select Top 1 id From TenantAccess Where accessType0 = 'True'" + tmpQry, cn);
                SqlDataReader sdr = cmd.ExecuteReader();

                if (sdr.Read())
                {
                    // One row is enough; Top 1 keeps the query from returning more.
                    codesFound = true;
                }

                sdr.Close();
                sdr.Dispose();
                cmd.Dispose();
            }
            catch (Exception ex)
            {
                // A query error is logged and reported as "no codes", which callers treat as not
                // prompting for a code.
                GlobalClass.Log("UsingSecurityCodes Error - " + ex.Message);
            }
            finally
            {
                cn.Dispose();
            }

            return codesFound;
        }
        #endregion

        #region cmdSecCode0_MouseDown, cmdSecCode0_MouseUp, cmdSecCode1_MouseDown, cmdSecCode1_MouseUp, ...
        /// <summary>
        /// The border appears while a keypad button is held and is removed on release, giving press
        /// feedback; the same pattern repeats for every digit below.
        /// </summary>
        private void cmdSecCode1_MouseDown(object sender, MouseEventArgs e)
        {
            cmdSecCode1.FlatAppearance.BorderSize = 1;
        }
        private void cmdSecCode1_MouseUp(object sender, MouseEventArgs e)
        {
            cmdSecCode1.FlatAppearance.BorderSize = 0;

            // Keypad digits are appended without touching secCodeKeyboardEntry, so a code entered
            // only on the keypad is checked against the numericalCode column.
            txtSecCode.Text = txtSecCode.Text + "1";

            PlaySound("tick.wav", false);
        }

        private void cmdSecCode2_MouseDown(object sender, MouseEventArgs e)
        {
            cmdSecCode2.FlatAppearance.BorderSize = 1;
        }
        private void cmdSecCode2_MouseUp(object sender, MouseEventArgs e)
        {
            cmdSecCode2.FlatAppearance.BorderSize = 0;

            txtSecCode.Text = txtSecCode.Text + "2";

            PlaySound("tick.wav", false);
        }

        private void cmdSecCode3_MouseDown(object sender, MouseEventArgs e)
        {
            cmdSecCode3.FlatAppearance.BorderSize = 1;
        }
        private void cmdSecCode3_MouseUp(object sender, MouseEventArgs e)
        {
            cmdSecCode3.FlatAppearance.BorderSize = 0;

            txtSecCode.Text = txtSecCode.Text + "3";

            PlaySound("tick.wav", false);
        }

        private void cmdSecCode4_MouseDown(object sender, MouseEventArgs e)
        {
            cmdSecCode4.FlatAppearance.BorderSize = 1;
        }
        private void cmdSecCode4_MouseUp(object sender, MouseEventArgs e)
        {
            cmdSecCode4.FlatAppearance.BorderSize = 0;

            txtSecCode.Text = txtSecCode.Text + "4";

            PlaySound("tick.wav", false);
        }

        private void cmdSecCode5_MouseDown(object sender, MouseEventArgs e)
        {
            cmdSecCode5.FlatAppearance.BorderSize = 1;
        }
        private void cmdSecCode5_MouseUp(object sender, MouseEventArgs e)
        {
            cmdSecCode5.FlatAppearance.BorderSize = 0;

            txtSecCode.Text = txtSecCode.Text + "5";

            PlaySound("tick.wav", false);
        }

        private void cmdSecCode6_MouseDown(object sender, MouseEventArgs e)
        {
            cmdSecCode6.FlatAppearance.BorderSize = 1;
        }
        private void cmdSecCode6_MouseUp(object sender, MouseEventArgs e)
        {
            cmdSecCode6.FlatAppearance.BorderSize = 0;

            txtSecCode.Text = txtSecCode.Text + "6";

            PlaySound("tick.wav", false);
        }

        private void cmdSecCode7_MouseDown(object sender, MouseEventArgs e)
        {
            cmdSecCode7.FlatAppearance.BorderSize = 1;
        }
        private void cmdSecCode7_MouseUp(object sender, MouseEventArgs e)
        {
            cmdSecCode7.FlatAppearance.BorderSize = 0;

            txtSecCode.Text = txtSecCode.Text + "7";

            PlaySound("tick.wav", false);
        }

        private void cmdSecCode8_MouseDown(object sender, MouseEventArgs e)
        {
            cmdSecCode8.FlatAppearance.BorderSize = 1;
        }
        private void cmdSecCode8_MouseUp(object sender, MouseEventArgs e)
        {
            cmdSecCode8.FlatAppearance.BorderSize = 0;

            txtSecCode.Text = txtSecCode.Text + "8";

            PlaySound("tick.wav", false);
        }

        private void cmdSecCode9_MouseDown(object sender, MouseEventArgs e)
        {
            cmdSecCode9.FlatAppearance.BorderSize = 1;
        }
        private void cmdSecCode9_MouseUp(object sender, MouseEventArgs e)
        {
            cmdSecCode9.FlatAppearance.BorderSize = 0;

            txtSecCode.Text = txtSecCode.Text + "9";

            PlaySound("tick.wav", false);
        }

        private void cmdSecCode0_MouseDown(object sender, MouseEventArgs e)
        {
            cmdSecCode0.FlatAppearance.BorderSize = 1;
        }
        private void cmdSecCode0_MouseUp(object sender, MouseEventArgs e)
        {
            cmdSecCode0.FlatAppearance.BorderSize = 0;

            txtSecCode.Text = txtSecCode.Text + "0";

            PlaySound("tick.wav", false);
        }
        #endregion

        #region ValidSecurityCode
        /// <summary>
        /// Looks up the entered code in TenantAccess for the given access column. On a match it
        /// stores the row's resId in secCodeStaffId and returns true; errors and no match return
        /// false.
        /// </summary>
        private bool ValidSecurityCode(int accessType)
        {
            bool validCode = false;
            string qry;
            string codeValue;
            SqlConnection cn = new DatabaseConnection().cn;

            try
            {
                // Set by txtSecCode_KeyPress on any typed key other than Enter or Escape. Typed
                // entry is compared against the raw code column; keypad-only entry is compared
                // against numericalCode.
                if (secCodeKeyboardEntry)
                {
                    qry = "Select resId From TenantAccess Where code = @code" +
                         " And accessType" + accessType.ToString() + " = 'True'";
                    codeValue = txtSecCode.Text;
                }
                else
                {
                    qry = "Select resId From TenantAccess Where numericalCode = @code" +
                        " And accessType" + accessType.ToString() + " = 'True'";
                    // Keypad entry is all digits, which ConvertCodeToNumbers passes through
                    // unchanged, so the lookup value equals what was tapped.
                    codeValue = ConvertCodeToNumbers(txtSecCode.Text);
                }

                SqlCommand cmd = new SqlCommand(qry, cn);
                // The code value is sent as a parameter; only the integer access type is placed
                // into the SQL text, choosing the accessTypeN column.
                cmd.Parameters.AddWithValue("@code", codeValue);
                SqlDataReader sdr = cmd.ExecuteReader();

                // Only the first matching row is read, so if several rows share a code, the staff
                // id comes from whichever row the server returns first.
                if (sdr.Read())
                {
                    secCodeStaffId = sdr.GetInt32(0);
                    validCode = true;
                }

                sdr.Close();
                sdr.Dispose();
                cmd.Dispose();
            }
            catch (Exception ex)
            {
                // Errors are logged and treated as an invalid code.
                GlobalClass.Log("ValidSecurityCode Error - " + ex.Message);
            }
            finally
            {
                cn.Dispose();
            }

            return validCode;
        }
        #endregion

        #region ConvertCodeToNumbers
        /// <summary>
        /// Turns a code into the digits of a phone keypad: letters map to their key, digits stay as
        /// they are. Example: "ab1z" is uppercased letter by letter into A→2, B→2, 1, Z→9, giving
        /// "2219". The output always has the same length as the input.
        /// </summary>
        private string ConvertCodeToNumbers(string code)
        {
            string numCode = "";
            string currChar;

            for (int i = 0; i < code.Length; i++)
            {
                currChar = code.Substring(i, 1).ToUpper();

                // char.IsDigit also accepts non-ASCII Unicode digits, which are copied through
                // unchanged.
                if (char.IsDigit(currChar, 0))
                {
                    numCode += currChar;
                }
                else
                {
                    switch (currChar)
                    {
                        case "A":
                        case "B":
                        case "C":
                            numCode += "2";
                            break;
                        case "D":
                        case "E":
                        case "F":
                            numCode += "3";
                            break;
                        case "G":
                        case "H":
                        case "I":
                            numCode += "4";
                            break;
                        case "J":
                        case "K":
                        case "L":
                            numCode += "5";
                            break;
                        case "M":
                        case "N":
                        case "O":
                            numCode += "6";
                            break;
                        // P, Q, R and S share key 7, and W, X, Y and Z share key 9, matching the
                        // four-letter keys of a phone pad.
                        case "P":
                        case "Q":
                        case "R":
                        case "S":
                            numCode += "7";
                            break;
                        case "T":
                        case "U":
                        case "V":
                            numCode += "8";
                            break;
                        case "W":
                        case "X":
                        case "Y":
                        case "Z":
                            numCode += "9";
                            break;
                        default:
                            // Any other character, such as punctuation or a space, becomes "!",
                            // which keeps its position in the output.
                            numCode += "!";
                            break;
                    }
                }
            }

            return numCode;
        }
        #endregion

        #region cmdSecCodeOK_Click
        private void cmdSecCodeOK_Click(object sender, EventArgs e)
        {
            // Same path as pressing Enter in txtSecCode.
            SecCodeEntered();
        }
        #endregion

        #region ShowSecCodePanel, CloseSecCodePanel
        /// <summary>
        /// Opens the code prompt for one action. The type string is stored in pnlSecCode.Tag, and
        /// SecCodeEntered reads it to choose the access column and the action to run after a valid
        /// code.
        /// </summary>
        private void ShowSecCodePanel(string type)
        {
            // The window size is checked first so the centering below uses current dimensions.
            CheckWindowSize();
            bgOverlayOn = true;
            DisplayWelcomeScreen();

            pnlSecCode.Tag = type;
            // Centered in the window. For example, a 1024-wide window and a 300-wide panel give
            // Left = 512 - 150 = 362.
            pnlSecCode.Left = (WindowWidth() / 2) - (pnlSecCode.Width / 2);
            pnlSecCode.Top = (WindowHeight() / 2) - (pnlSecCode.Height / 2);
            pnlSecCode.Visible = true;
            pnlSecCode.BringToFront();

            txtSecCode.Text = "";
            txtSecCode.Focus();

            // Both are reset for every prompt, so a staff id or typed-entry flag from an earlier
            // prompt cannot carry over.
            secCodeStaffId = 0;
            secCodeKeyboardEntry = false;

            SystemSounds.Asterisk.Play();
        }

        /// <summary>
        /// Hides the prompt and drops the overlay, then returns focus to the main form.
        /// </summary>
        private void CloseSecCodePanel()
        {
            bgOverlayOn = false;
            pnlSecCode.Visible = false;

            // Don't need to redraw whole welcome screen... just remove the picture
            picWelcome.Invalidate();

            // Focus goes back to the form, so later key presses no longer reach txtSecCode.
            this.Focus();
        }
        #endregion

        #region txtSecCode_KeyPress
        /// <summary>
        /// Enter (13) submits and Escape (27) cancels; both are marked handled so the text box
        /// never receives them.
        /// </summary>
        private void txtSecCode_KeyPress(object sender, KeyPressEventArgs e)
        {
            if (e.KeyChar == 13)
            {
                e.Handled = true;
                SecCodeEntered();
            }
            else
            {
                if (e.KeyChar == 27)
                {
                    e.Handled = true;
                    CloseSecCodePanel();
                }
                else
                {
                    // Every other key, including Backspace or a digit from a physical keyboard,
                    // switches the lookup to the code column for this whole entry.
                    secCodeKeyboardEntry = true;
                }
            }
        }
        #endregion

        /// <summary>
        /// Validates the entered code for the action stored in the panel Tag, then runs that
        /// action. An invalid code is logged, reported and the panel closed.
        /// </summary>
        private void SecCodeEntered()
        {
            bool validSecCode;
            // The Tag is set by ShowSecCodePanel; the cast assumes it always holds a string.
            string tag = (string)pnlSecCode.Tag;

            // Door-monitor actions ("4a" to "4c") need accessType5; every other tag is checked
            // against accessType1.
            if (tag == "4a" || tag == "4b" || tag == "4c")
            {
                validSecCode = ValidSecurityCode(5);
            }
            else
            {
                validSecCode = ValidSecurityCode(1);
            }

            if (validSecCode)
            {
                switch (tag)
                {
                    // Tag "0": a valid code closes the application.
                    case "0":
                        CloseAE();
                        break;
                    case "1":
                        // The panel is hidden directly rather than through CloseSecCodePanel, so
                        // bgOverlayOn stays on while ChangeZones shows its dialog; ChangeZones
                        // clears the overlay itself.
                        pnlSecCode.Visible = false;
                        ChangeZones();
                        break;
                    case "2":
                        // The entered code is passed as the command-line argument to the editor.
                        // If it launches, this app closes; if Shell fails, only the prompt closes.
                        if (Shell(AppLocation() + "PelviRioEditor.exe", txtSecCode.Text))
                        {
                            CloseAE();
                        }
                        else
                        {
                            CloseSecCodePanel();
                        }
                        break;
                    case "3":
                        // Same pattern as tag "2", but for the log viewer.
                        if (Shell(AppLocation() + "PelviRioLogViewer.exe", txtSecCode.Text))
                        {
                            CloseAE();
                        }
                        else
                        {
                            CloseSecCodePanel();
                        }
                        break;
                    case "4a":
                        CloseSecCodePanel();
                        DoorMonitor_TurnOn();
                        break;
                    case "4b":
                        CloseSecCodePanel();
                        // Shunts the door monitor for the current shuntSeconds value.
                        DoorMonitor_Shunt(shuntSeconds);
                        break;
                    case "4c":
                        CloseSecCodePanel();
                        DoorMonitor_ReEnable();
                        break;
                    case "5a":
                        CloseSecCodePanel();
                        // Tag "5a" is what the header lock icon opens; a valid code sets
                        // directoryLocked.
                        directoryLocked = true;
                        break;
                    case "5b":
                        CloseSecCodePanel();
                        // Tag "5b" clears the lock and also closes the welcome screen.
                        directoryLocked = false;
                        CloseWelcomeScreen();
                        break;
                    // A valid code with an unrecognized tag does nothing, and the panel stays
                    // open.
                    default:
                        break;
                }
            }
            else
            {
                // Both the invalid attempt and its message happen before the panel closes, so the
                // user must reopen the prompt to retry.
                DBLog(0, "Invalid Security Code", "", true);
                MsgBox("Invalid Security Code");
                CloseSecCodePanel();
            }
        }

        #region picKeyboardBG_MouseUp, tmrShowKeyboardAnim_Tick
        /// <summary>
        /// When the keyboard is configured hidden and no key is currently pressed, a release in the
        /// right-hand area of the keyboard background shows the keyboard.
        /// </summary>
        private void picKeyboardBG_MouseUp(object sender, MouseEventArgs e)
        {
            if (settings.hideKeyboard && !keyButPressed)
            {
                // The area starts 120 px from the right edge and 16 px above the vertical center.
                // For example, a 1024x60 control gives x = 904 and y = 14.
                int x = picKeyboardBG.Width - 120, y = (picKeyboardBG.Height / 2) - 16;

                // The upper limits add the full width and height to x and y, so any release inside
                // the control right of x and below y passes.
                if (e.X >= x && e.X <= x + picKeyboardBG.Width && e.Y >= y && e.Y <= y + picKeyboardBG.Height)
                {
                    PlaySound("tick.wav", false);
                    ShowKeyboard();
                }
            }
        }

        /// <summary>
        /// Animates the keyboard opening by growing keyboardHeight 40 px per tick, capped at 205.
        /// Starting from 0, the heights are 40, 80, 120, 160, 200, then 205, when the timer stops.
        /// </summary>
        private void tmrShowKeyboardAnim_Tick(object sender, EventArgs e)
        {
            int i = 40;

            if (keyboardHeight + i < 205)
            {
                keyboardHeight = keyboardHeight + i;
                // Each growing step resizes the directory area to match the new keyboard height.
                SetPicDirectoryDimensions();
            }
            else
            {
                // The last step snaps to exactly 205 and only repaints the directory, without
                // calling SetPicDirectoryDimensions again.
                keyboardHeight = 205;
                tmrShowKeyboardAnim.Enabled = false;
                picDirectory.Invalidate();
            }
        }
        #endregion

        #region picDirHeader_MouseUp
        /// <summary>
        /// Maps a click on the directory header to a tab or an action icon, then runs the first
        /// matching choice. The order is tab change, packages, scan, cameras, switches, caller ID,
        /// call forwarding, VoIP zones, lock, message group. A click matching none of them closes
        /// the drop-down panels.
        /// </summary>
        private void picDirHeader_MouseUp(object sender, MouseEventArgs e)
        {
            // The top 30 px band holds the error button; a click there elsewhere only closes the
            // drop-down panels.
            if (e.Y < 30)
            {
                if (CheckErrorButton(e.X, e.Y, true))
                {
                    DisplayErrors();
                }
                else
                {
                    pnlSwitches.Visible = false;
                    CloseQwikCams();
                    pnlVoIPZones.Visible = false;
                    pnlMessage_Group.Visible = false;
                }
            }
            else
            {
                string selRes = "";

                bool selSwitchAction = false;
                bool selPkgAction = false;
                bool selScanAction = false;
                bool selCamAction = false;
                bool selIDAction = false;
                bool selCFAction = false;
                bool selVoIPAction = false;
                bool selLockAction = false;
                bool selMsgGrp = false;

                //// Check all of the X/Y positions
                int left;

                // Tabs are 150 px wide with 5 px gaps, starting at x = 10: Residential spans
                // 10–160, and each later tab starts 155 px after the previous one.
                int offsetTab = 150;
                int offsetX = 5;

                left = 10;
                // Residential
                if (e.X >= left && e.X <= left + offsetTab)
                {
                    selRes = "R";
                }
                //// Next Offset Amount ////

                if (settings.displayStaff)
                {
                    // Staff
                    left += (offsetTab + offsetX);
                    if (e.X >= left && e.X <= left + offsetTab)
                    {
                        selRes = "S";
                    }
                    //// Next Offset Amount ////
                }

                // Entry and Outgoing tabs exist only when displayTabs is 1.
                if (settings.displayTabs == 1)
                {
                    // Entry
                    left += (offsetTab + offsetX);
                    if (e.X >= left && e.X <= left + offsetTab)
                    {
                        selRes = "E";
                    }

                    // Outgoing
                    left += (offsetTab + offsetX);
                    if (e.X >= left && e.X <= left + offsetTab)
                    {
                        selRes = "O";
                    }
                }

                // Icons are tested anywhere in the header when no extra tabs are shown. Otherwise
                // they are tested only when the click falls in the y range 60–88.
                if ((settings.displayTabs != 1 && !settings.displayStaff) || (e.Y >= 60 && e.Y <= 88))
                {
                    //// Actions ////
                    left = picDirHeader.Width;

                    //// Next Offset Amount ////

                    if (settings.switchConsole)
                    {
                        // Switches
                        left = left - 38;
                        if (e.X >= left && e.X <= left + 36)
                        {
                            selSwitchAction = true;
                        }
                        left = left - 4;
                    }

                    if (settings.canEditMailRoom && settings.displayPackageIcon)
                    {
                        // Packages
                        left = left - 38;
                        if (e.X >= left && e.X <= left + 36)
                        {
                            selPkgAction = true;
                        }
                        left = left - 4;
                    }

                    if (settings.canEditMailRoom && settings.scanPackages)
                    {
                        // Scn Packages
                        left = left - 38;
                        if (e.X >= left && e.X <= left + 36)
                        {
                            selScanAction = true;
                        }
                        left = left - 4;
                    }

                    if (settings.displayQwikCAM)
                    {
                        // QwikCAM
                        left = left - 38;
                        if (e.X >= left && e.X <= left + 36)
                        {
                            selCamAction = true;
                        }
                        left = left - 4;
                    }

                    // The caller ID icon is present only while callers holds at least one entry,
                    // which also shifts every icon to its left.
                    if (settings.telQwikID && callers.Count > 0)
                    {
                        // QwikID
                        left = left - 38;
                        if (e.X >= left && e.X <= left + 36)
                        {
                            selIDAction = true;
                        }
                        left = left - 4;
                    }

                    if (settings.callForwarding)
                    {
                        // Call Forwarding
                        left = left - 38;
                        // Call forwarding and VoIP zones use a 27 px hit width inside their 38 px
                        // step, and the message group uses 35 px.
                        if (e.X >= left && e.X <= left + 27)
                        {
                            selCFAction = true;
                        }
                        left = left - 4;
                    }

                    if (settings.usingVoIP)
                    {
                        // VoIP Zones
                        left = left - 38;
                        if (e.X >= left && e.X <= left + 27)
                        {
                            selVoIPAction = true;
                        }
                        left = left - 4;
                    }

                    if (settings.lockDirectory)
                    {
                        // SecCode
                        left = left - 38;
                        if (e.X >= left && e.X <= left + 36)
                        {
                            selLockAction = true;
                        }
                        left = left - 4;
                    }

                    if (settings.usingMessaging)
                    {
                        // Msg Grp
                        left = left - 38;
                        if (e.X >= left && e.X <= left + 35)
                        {
                            selMsgGrp = true;
                        }
                        left = left - 4;
                    }
                }

                // Any click below the error band restarts the welcome-screen timer.
                ResetWelcomeTimer();

                // Clicking the tab already shown is not a change, so control falls through to the
                // action checks.
                if (selRes != "" && selRes != resType)
                {
                    resType = selRes;
                    PlaySound("tick.wav", false);

                    CloseCallBox();
                    // Changing tabs clears both search-letter strings, so the new list starts
                    // unfiltered.
                    letterStr = "";
                    letterStr2 = "";

                    picDirHeader.Invalidate();
                    // The second argument is false here and true for the packages action, which
                    // loads the same list in package view.
                    LoadNames(false, false);

                    pnlSwitches.Visible = false;
                    CloseQwikCams();
                    pnlVoIPZones.Visible = false;
                    pnlMessage_Group.Visible = false;
                }
                else
                {
                    if (selPkgAction)
                    {
                        PlaySound("tick.wav", false);

                        CloseCallBox();
                        letterStr = "";
                        letterStr2 = "";

                        // Don't change tabs if on Staff view
                        if (resType == "E" || resType == "O")
                        {
                            resType = "R";
                        }
                        picDirHeader.Invalidate();
                        LoadNames(false, true);

                        pnlSwitches.Visible = false;
                        CloseQwikCams();
                        pnlVoIPZones.Visible = false;
                        pnlMessage_Group.Visible = false;
                    }
                    else
                    {
                        if (selScanAction)
                        {
                            PlaySound("tick.wav", false);

                            CloseCallBox();
                            letterStr = "";
                            letterStr2 = "";

                            CloseQwikCams();
                            pnlSwitches.Visible = false;
                            pnlVoIPZones.Visible = false;
                            pnlMessage_Group.Visible = false;

                            OpenScannerWindow(0);
                        }
                        else
                        {
                            if (selCamAction)
                            {
                                // The camera icon toggles; a second click closes the camera panel
                                // instead of reopening it.
                                if (pnlQwikCams.Visible)
                                {
                                    CloseQwikCams();
                                }
                                else
                                {
                                    PlaySound("tick.wav", false);

                                    CloseCallBox();
                                    letterStr = "";
                                    letterStr2 = "";

                                    pnlTakePhotos.Visible = false;

                                    // A running MJPEG stream is stopped before the camera panel is
                                    // resized and shown.
                                    if (settings.ipCamURL != "" && settings.ipCamURL_Mjpeg == true)
                                    {
                                        m_mjpeg_qc.StopStream();
                                    }

                                    ResizeQwikCams();
                                    // The welcome timer is disabled while the panel is open, so
                                    // the welcome screen does not cover it.
                                    tmrShowWelcome.Enabled = false;
                                }

                                pnlSwitches.Visible = false;
                                pnlVoIPZones.Visible = false;
                                pnlMessage_Group.Visible = false;
                            }
                            else
                            {
                                if (selSwitchAction)
                                {
                                    if (pnlSwitches.Visible)
                                    {
                                        pnlSwitches.Visible = false;
                                    }
                                    else
                                    {
                                        PlaySound("tick.wav", false);

                                        CloseCallBox();
                                        letterStr = "";
                                        letterStr2 = "";

                                        LoadSwitches();
                                        // The switches panel is aligned to the header's right
                                        // edge, just below the header.
                                        pnlSwitches.Left = picDirHeader.Width - pnlSwitches.Width;
                                        pnlSwitches.Top = picDirHeader.Top + picDirHeader.Height;
                                        pnlSwitches.Visible = true;
                                        pnlSwitches.BringToFront();
                                        tmrShowWelcome.Enabled = false;
                                    }

                                    CloseQwikCams();
                                    pnlVoIPZones.Visible = false;
                                    pnlMessage_Group.Visible = false;
                                }
                                else
                                {
                                    if (selIDAction)
                                    {
                                        PlaySound("tick.wav", false);

                                        CloseCallBox();
                                        letterStr = "";
                                        letterStr2 = "";

                                        pnlCallerID.Visible = true;
                                        pnlCallerID.BringToFront();

                                        pnlSwitches.Visible = false;
                                        CloseQwikCams();
                                        pnlVoIPZones.Visible = false;
                                        pnlMessage_Group.Visible = false;
                                    }
                                    else
                                    {
                                        if (selCFAction)
                                        {
                                            PlaySound("tick.wav", false);

                                            CloseCallBox();
                                            letterStr = "";
                                            letterStr2 = "";

                                            pnlSwitches.Visible = false;
                                            CloseQwikCams();
                                            pnlVoIPZones.Visible = false;
                                            pnlMessage_Group.Visible = false;

                                            // Each click offers to flip the current forwarding
                                            // state. No is the default button, so pressing Enter
                                            // leaves forwarding unchanged.
                                            if (CallForwardingEnabled())
                                            {
                                                DialogResult result = System.Windows.Forms.MessageBox.Show(this, "Are you sure you want to turn OFF Call Forwarding?", "PelviRio", MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2);

                                                if (result == DialogResult.Yes)
                                                {
                                                    TurnOffCallForwarding();
                                                }
                                            }
                                            else
                                            {
                                                DialogResult result = System.Windows.Forms.MessageBox.Show(this, "Are you sure you want to turn ON Call Forwarding?\n\nThis will forward all calls from an entry to this location.", "PelviRio", MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2);

                                                if (result == DialogResult.Yes)
                                                {
                                                    TurnOnCallForwarding();
                                                }
                                            }
                                        }
                                        else
                                        {
                                            if (selVoIPAction)
                                            {
                                                if (pnlVoIPZones.Visible)
                                                {
                                                    pnlVoIPZones.Visible = false;
                                                }
                                                else
                                                {
                                                    PlaySound("tick.wav", false);

                                                    CloseCallBox();
                                                    letterStr = "";
                                                    letterStr2 = "";

                                                    LoadVoIPZones();
                                                    pnlVoIPZones.Left = picDirHeader.Width - pnlVoIPZones.Width;
                                                    pnlVoIPZones.Top = picDirHeader.Top + picDirHeader.Height;
                                                    pnlVoIPZones.Visible = true;
                                                    pnlVoIPZones.BringToFront();
                                                    tmrShowWelcome.Enabled = false;
                                                }

                                                pnlSwitches.Visible = false;
                                                CloseQwikCams();
                                                pnlMessage_Group.Visible = false;

                                            }
                                            else
                                            {
                                                if (selLockAction)
                                                {
                                                    PlaySound("tick.wav", false);

                                                    CloseCallBox();
                                                    letterStr = "";
                                                    letterStr2 = "";

                                                    // The lock prompt opens only when some code exists
                                                    // for accessType0 or accessType1; otherwise the
                                                    // click only plays the tick and clears the search
                                                    // letters.
                                                    if (UsingSecurityCodes(1))
                                                    {
                                                        ShowSecCodePanel("5a");
                                                    }
                                                }
                                                else
                                                {
                                                    if (selMsgGrp)
                                                    {
                                                        if (pnlMessage_Group.Visible)
                                                        {
                                                            pnlMessage_Group.Visible = false;
                                                        }
                                                        else
                                                        {
                                                            PlaySound("tick.wav", false);

                                                            CloseCallBox();
                                                            letterStr = "";
                                                            letterStr2 = "";

                                                            pnlMessage_Group.Left = picDirHeader.Width - pnlMessage_Group.Width;
                                                            pnlMessage_Group.Top = picDirHeader.Top + picDirHeader.Height;
                                                            pnlMessage_Group.Visible = true;
                                                            pnlMessage_Group.BringToFront();

                                                            string pagCC = "";
                                                            bool catchAllNotification = false;
                                                            bool checkMobileAppRegistration = false;

                                                            // Each send method is offered only when configured:
                                                            // a pager capcode for entry 0, an email
                                                            // notification, or a mobile-app registration.
                                                            if (PagingEnabled()) // Check paging is turned on
                                                            {
                                                                pagCC = GetCapcode(0);                      // Check for Entry Catch-All capcode
                                                            }
                                                            if (UsingEmail())
                                                            {
                                                                catchAllNotification = HasNotification(0);  // Check for Entry Catch-All notification
                                                            }
                                                            checkMobileAppRegistration = HasEmail(0);

                                                            lblMessage_Group.Text = "Send Message to:";
                                                            chkPager_Group.Visible = (pagCC != "");                  // Show Pager checkbox
                                                            chkEmail_Group.Visible = catchAllNotification;           // Show Email checkbox
                                                            chkMobileApp_Group.Visible = checkMobileAppRegistration; // Check Mobile App registration

                                                            chkPager_Group.Checked = false;
                                                            chkEmail_Group.Checked = false;
                                                            chkMobileApp_Group.Checked = false;

                                                            // Check whether any checkbox is shown
                                                            int checkSendTypes = 0;

                                                            // Counts the visible send methods, so a single
                                                            // option can be preselected.
                                                            if (chkPager_Group.Visible)
                                                            {
                                                                checkSendTypes++;
                                                            }
                                                            if (chkEmail_Group.Visible)
                                                            {
                                                                checkSendTypes++;
                                                            }
                                                            if (chkMobileApp_Group.Visible)
                                                            {
                                                                checkSendTypes++;
                                                            }
                                                            
                                                            // With exactly one method available it is checked
                                                            // for the user. With zero or several, none is
                                                            // checked.
                                                            if (checkSendTypes == 1)
                                                            {
                                                                // Select the only visible checkbox
                                                                if (chkPager_Group.Visible)
                                                                {
                                                                    chkPager_Group.Checked = true;
                                                                }
                                                                else if (chkEmail_Group.Visible)
                                                                {
                                                                    chkEmail_Group.Checked = true;
                                                                }
                                                                else if (chkMobileApp_Group.Visible)
                                                                {
                                                                    chkMobileApp_Group.Checked = true; 
                                                                }
                                                            }

                                                            txtMessage_Group.Focus();
                                                            tmrShowWelcome.Enabled = false;

                                                        }

                                                        pnlSwitches.Visible = false;
                                                        CloseQwikCams();
                                                        pnlVoIPZones.Visible = false;
                                                    }
                                                    else
                                                    {
                                                        // A click that matched no tab change and no action
                                                        // closes every drop-down panel.
                                                        pnlSwitches.Visible = false;
                                                        CloseQwikCams();
                                                        pnlVoIPZones.Visible = false;
                                                        pnlMessage_Group.Visible = false;
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }
        #endregion

        #region InDesignMode -- Help to load settings and FormLoad work while in design mode
        /// <summary>
        /// Returns true whenever a debugger is attached, and false otherwise or if the check
        /// throws. Callers use it to skip dongle checks and security-code lookups during debug
        /// runs.
        /// </summary>
        private bool InDesignMode()
        {
            bool returnVal = false;
            
            try
            {
                if (Debugger.IsAttached)
                {
                    returnVal = true;
                }
            }
            catch { }

            return returnVal;
        }
        #endregion

        #region LoadPackages
        /// <summary>
        /// Fills packages with the nameId of every name that has at least one package not yet
        /// picked up. Grouping by nameId gives one entry per name.
        /// </summary>
        private void LoadPackages()
        {
            // The list is cleared first, so a failed query leaves it empty or holding only the
            // rows read before the error.
            packages.Clear();
            SqlConnection cn = new DatabaseConnection().cn;

            try
            {
                SqlCommand cmd = new SqlCommand("Select nameId From Packages Where pickUpDate Is Null Group By nameId", cn);
                SqlDataReader sdr = cmd.ExecuteReader();

                while (sdr.Read())
                {
                    // GetInt64 requires nameId to be a 64-bit integer column; a type mismatch
                    // throws and is logged.
                    packages.Add(sdr.GetInt64(0));
                }

                sdr.Close();
                sdr.Dispose();
                cmd.Dispose();
            }
            catch (Exception ex)
            {
                GlobalClass.Log("LoadPackages Error - " + ex.Message);
            }
            finally
            {
                cn.Dispose();
            }
        }
        #endregion

        #region LoadEntries
        /// <summary>
        /// Rebuilds entries from the Entries table in entryId order; the list is cleared first, as
        /// in LoadPackages.
        /// </summary>
        private void LoadEntries()
        {
            entries.Clear();
            SqlConnection cn = new DatabaseConnection().cn;

            try
            {
                SqlCommand cmd = new SqlCommand("Select entryId, entryName From Entries Order By entryId", cn);
                SqlDataReader sdr = cmd.ExecuteReader();

                while (sdr.Read())
                {
                    Entry tmpEntry = new Entry();
                    // GetInt16 requires entryId to be a 16-bit integer column.
                    tmpEntry.id = sdr.GetInt16(0);
                    tmpEntry.name = sdr.GetString(1);

                    entries.Add(tmpEntry);
                }

                sdr.Close();
                sdr.Dispose();
                cmd.Dispose();
            }
            catch (Exception ex)
            {
                GlobalClass.Log("LoadEntries Error - " + ex.Message);
            }
            finally
            {
                cn.Dispose();
            }
        }
        #endregion

        #region CheckDBLoginSettings
        /// <summary>
        /// If any of the user, password, server or port settings is empty, it shows the login and
        /// zone form modally. It blocks until that form closes.
        /// </summary>
        private void CheckDBLoginSettings()
        {
            // If any of the Datbase settings are missing then display login screens
            try
            {
                if (GlobalClass.sqlUid == "" || GlobalClass.sqlPwd == "" || 
                    GlobalClass.sqlServer == "" || GlobalClass.sqlPort == "")
                {
                    frmLoginZone zForm = new frmLoginZone();
                    // initialLoad marks this as the startup call rather than a later zone change.
                    zForm.initialLoad = true;

                    zForm.ShowDialog();
                }
            }
            catch { }
        }
        #endregion

        #region ChangeZones
        /// <summary>
        /// Shows the zone form modally. If the entry id changed, it tears down current state and
        /// reloads settings in the background; otherwise it just restores the display.
        /// </summary>
        private void ChangeZones()
        {
            try
            {
                // Saved before the dialog, so a change made inside it can be detected afterwards.
                int tmpEntryId = GlobalClass.entryId;

                // Hide AE window so zone-changer window shows
                TopMost = false;

                frmLoginZone zForm = new frmLoginZone();

                // initialLoad is set to FALSE automatically (Default value)
                zForm.ShowDialog();

                // Turn foreground color back to normal
                bgOverlayOn = false;

                // A new entry zone triggers a full reset before settings reload: open items, call
                // forwarding, VoIP, the call queue, settings, caller ID and STR input.
                if (tmpEntryId != GlobalClass.entryId)
                {
                    entryStarted = false;
                    zoneChange = true;
                    CloseAnyOpenItems();
                    TurnOffCallForwarding();

                    if (settings.usingVoIP)
                    {
                        VoIPDisable();
                    }

                    DisplayLoadingScreen("Loading...", false);

                    DBLog(0, "Entry Zone Change", "", true);

                    // Remove existing call from queue
                    RemoveCallFromQueue();

                    // Reset all settings to default settings
                    settings.ResetSettings();

                    // Remove any caller ID
                    callers.Clear();
                    pnlCallerID.Visible = false;

                    // Clear-out any STR Input
                    strInputCalls.Clear();
                    inovonicsInputCalls.Clear();
                    pnlSTRInput.Visible = false;
                    cInputCallID = 0;
                    lstSTRInputCalls.Items.Clear();

                    // Reload Settings
                    bgwLoadSettings.RunWorkerAsync();
                }
                else
                {
                    picWelcome.Invalidate();

                    // With the zone unchanged, the window is made topmost again unless it is set
                    // to minimize.
                    if (settings.minimize == false)
                    {
                        TopMost = true;
                    }
                }
            }
            catch { }
        }
        #endregion

        #region Shell
        /// <summary>
        /// Returns the executable's folder with a trailing backslash. Returns "" if that fails,
        /// which leaves Shell with only the bare file name.
        /// </summary>
        private string AppLocation()
        {
            string tmpPath = "";

            try
            {
                tmpPath = System.Windows.Forms.Application.ExecutablePath;
                tmpPath = Path.GetDirectoryName(tmpPath);
                tmpPath = tmpPath + "\\";
            }
            catch { }

            return tmpPath;
        }

        /// <summary>
        /// Launches with no arguments.
        /// </summary>
        private bool Shell(string filename)
        {
            return Shell(filename, "");
        }
        /// <summary>
        /// Returns true when Process.Start does not throw. It does not wait for the program or
        /// check how it exits.
        /// </summary>
        private bool Shell(string filename, string arguments)
        {
            bool shellSuccessful = true;

            try
            {
                Process prc = new Process();

                prc.EnableRaisingEvents = false;
                prc.StartInfo.FileName = filename;
                prc.StartInfo.Arguments = arguments;
                prc.Start();

                // Disposing the Process object releases its handle only; the launched program
                // keeps running.
                prc.Dispose();
            }
            catch (Exception ex)
            {
                shellSuccessful = false;
                GlobalClass.Log("Shell Error - " + ex.Message);
            }

            return shellSuccessful;
        }
        #endregion
    }
}
