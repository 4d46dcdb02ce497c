/*
 * Tracks the health of the database, the hub, the STR and Inovonics networks and their devices,
 * and shows it as a blinking error icon and an error panel. The panel lists failing devices read
 * from the database. The same form part also shunts door monitors, reads and toggles call
 * forwarding, lays out quick-view cameras, and keeps a TCP link to the AM server. CheckForErrors
 * ranks the current state as 0, 1 or 2. ErrorReceived, ErrorTimer and CheckToDrawErrors use that
 * ranking and the shared flashError and errorSounded fields to drive tmrError and tmrUrgent. The
 * AM link is a loop: ConnectToAM starts bgwLoginAM, its completion starts bgwAM reading the
 * stream, bgwAM's completion closes the socket and arms tmrAMReconnect, and that timer calls
 * ConnectToAM again on the form's thread.
 */
using System;
using System.Threading;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Printing;
using System.Drawing.Imaging;
using System.Net.Sockets;
using System.Xml.Serialization;
using System.Collections.Generic;
using System.Text;
using System.Data;
using System.Data.SqlClient;
using System.Security.Cryptography;
using System.Timers;
using System.ComponentModel;
using System.Management;
using System.Collections;
using PelviRio.Properties;

namespace PelviRio
{
	public partial class frmMain : Form
	{        
        #region ShuntDoor
        /// <summary>
        /// Entry point for a shunt request. When UsingSecurityCodes(5) is true, the duration is
        /// saved in shuntSeconds and code panel "4b" is shown instead of shunting now. Otherwise
        /// DoorMonitor_Shunt runs at once.
        /// </summary>
        private void ShuntDoor(int seconds)
        {
            // Cleared first so that a staff id from an earlier code entry is not passed to
            // GetResidentInfo when DoorMonitor_Shunt writes its log line.
            secCodeStaffId = 0L;
            if (UsingSecurityCodes(5))
            {
                shuntSeconds = seconds;
                ShowSecCodePanel("4b");
                return;
            }
            DoorMonitor_Shunt(seconds);
        }

        // Shunts the selected Door Monitor from firing
        private void DoorMonitor_Shunt(int seconds)
        {
            // Hides the shunt choice panel and restarts the call box timer before any work, so the
            // panel closes even if parsing below fails.
            CloseShunt();
            try
            {
                // The tag holds two hex addresses separated by a comma. For example, "1A,2F"
                // becomes 26 and 47. A tag with no comma, or with the comma first, does nothing. A
                // null tag or non-hex text throws and ends up in the catch below.
                string tag = picDoorMonitorOff.Tag.ToString();
                int comma = tag.IndexOf(',');
                if (comma > 0)
                {
                    long addr = Convert.ToInt32(tag.Substring(0, comma), 16);
                    long addr2 = Convert.ToInt32(tag.Substring(comma + 1), 16);
                    ShuntDoorMonitor(true, addr, addr2, seconds);
                    // Swaps the icons so the header shows the shunted state instead of the armed
                    // one.
                    picDoorMonitorOn.Visible = false;
                    picDoorMonitorShunt.Visible = true;
                    string residentInfo = GetResidentInfo(secCodeStaffId);
                    // The log entry is filed under the current residentId, and its detail text
                    // comes from the staff id captured during code entry (0 when no code was asked
                    // for).
                    DBLog(residentId, "Concierge Shunted Door Monitor", residentInfo, true);
                }

            }
            catch (Exception ex)
            {
                GlobalClass.Log("DoorMonitor_Shunt Error - " + ex.Message);
            }
        }

        /// <summary>
        /// Does work only while the panel is open, so a call when it is already hidden leaves the
        /// timers and welcome countdown alone.
        /// </summary>
        private void CloseShunt()
        {
            if (pnlShunt.Visible)
            {
                pnlShunt.Visible = false;
                tmrCallBox.Enabled = true;
                ResetWelcomeTimer();
            }
        }

        /// <summary>
        /// Toggles the shunt panel. Other overlays are closed first so that only one panel is on
        /// top. While the panel is open, the call box and welcome timers are paused, and CloseShunt
        /// later re-enables the call box timer and resets the welcome timer.
        /// </summary>
        private void picDoorMonitorOn_Click(object sender, EventArgs e)
        {
            ClosePackages();
            CloseTenantPhoto();
            CloseTenantNotes();
            CloseMessage();
            if (pnlShunt.Visible)
            {
                CloseShunt();
                return;
            }
            pnlShunt.Visible = true;
            pnlShunt.BringToFront();
            tmrCallBox.Enabled = false;
            tmrShowWelcome.Enabled = false;
        }

        /// <summary>
        /// Writes the on or off state for one STR device pair. The addresses are formatted as
        /// uppercase hex with no padding, so 26 becomes "1A", and this must match the text stored
        /// in strAddr1 and strAddr2. The update also stamps dmDateTime with server time and clears
        /// any pending dmShuntEnd.
        /// </summary>
        private void SetDoorMonitorOn(bool on, long addr1, long addr2)
        {
            string strAddr = addr1.ToString("X");
            string strAddr2 = addr2.ToString("X");
            GlobalClass.SQLExecute(string.Concat(new string[]
            {
                "Update STRDevices Set doorMonOn = '",
                on.ToString(),
                "', dmDateTime = GetDate(), dmShuntEnd = Null Where strAddr1 = '",
                strAddr,
                "' And strAddr2 = '",
                strAddr2,
                "'"
            }));
        }
        #endregion

        #region GetDoorMonitorCode
        // Gets the Door Monitor code for a particular account
        private string GetDoorMonitorCode(long resId)
        {
            // Stays empty when the account has no row, when dmCode is null, or when the query
            // fails.
            string result = "";
            DatabaseConnection databaseConnection = new DatabaseConnection();
            SqlConnection cn = databaseConnection.cn;
            try
            {
                string cmdText = "Select dmCode From Names Where id = " + resId.ToString();
                SqlCommand sqlCommand = new SqlCommand(cmdText, cn);
                SqlDataReader sqlDataReader = sqlCommand.ExecuteReader();
                if (sqlDataReader.Read())
                {
                    if (sqlDataReader["dmCode"] != DBNull.Value)
                    {
                        result = sqlDataReader["dmCode"].ToString();
                    }
                }
                sqlDataReader.Close();
                sqlDataReader.Dispose();
                sqlCommand.Dispose();
            }
            catch (Exception ex)
            {
                GlobalClass.Log("GetDoorMonitorCode Error - " + ex.Message);
            }
            finally
            {
                // The connection is disposed on both the success and failure paths.
                cn.Dispose();
            }
            return result;
        }

        /// <summary>
        /// Lights the device's button LED, then records the armed state in STRDevices.
        /// </summary>
        private void STRManualEnabledDoorMonitor(long addr1, long addr2)
        {
            STRSetButton1LED(addr1, addr2, true);
            SetDoorMonitorOn(true, addr1, addr2);
        }
        #endregion

        /// <summary>
        /// Each tick flips flashError between 0 and 1 and repaints both header images, which makes
        /// the error icon blink. The timer then turns itself off once no fault remains.
        /// </summary>
        private void ErrorTimer(object source, ElapsedEventArgs e)
        {
            if (flashError == 0)
            {
                flashError = 1;
            }
            else
            {
                flashError = 0;
            }
            picWelcome.Invalidate();
            picDirHeader.Invalidate();
            bool hasError = false;
            // In this check, any status text other than "true" counts as a fault, and device error
            // counts are not considered.
            if (settings.usingSTR)
            {
                if (strTranStatus != "true")
                {
                    hasError = true;
                }
            }
            if (usingInovonics)
            {
                if (inovonicsNetStatus != "true")
                {
                    hasError = true;
                }
            }
            if (!tcpHub.Connected)
            {
                hasError = true;
            }
            if (!GlobalClass.dbConnected)
            {
                hasError = true;
            }
            // When this is false, the blinking stops until ErrorReceived enables the timer again.
            tmrError.Enabled = hasError;
        }

        #region CheckForErrors
        // Handles flashing the error button
        private bool CheckToDrawErrors()
        {
            // The branches run in the same priority order as CheckForErrors, and only the first
            // match applies.
            bool drawError = false;
            bool hasError = false;
            if (!GlobalClass.dbConnected)
            {
                // Only connection-level faults call ErrorReceived, so only they can start the
                // urgent timer. In these branches the icon is drawn only on the phase where
                // flashError is 0, which makes it blink.
                ErrorReceived();
                if (flashError == 0)
                {
                    drawError = true;
                }
                hasError = true;
            }
            else if (!tcpHub.Connected)
            {
                ErrorReceived();
                if (flashError == 0)
                {
                    drawError = true;
                }
                hasError = true;
            }
            else if (settings.usingSTR && strTranStatus == "false")
            {
                ErrorReceived();
                if (flashError == 0)
                {
                    drawError = true;
                }
                hasError = true;
            }
            else if (usingInovonics && inovonicsNetStatus == "false")
            {
                ErrorReceived();
                if (flashError == 0)
                {
                    drawError = true;
                }
                hasError = true;
            }
            else if (settings.usingSTR && strDeviceErrCount > 0 && !noSTRTest)
            {
                // Device-only faults draw the icon on every phase, so it stays solid instead of
                // blinking, and they do not call ErrorReceived.
                drawError = true;
                hasError = true;
            }
            else if (usingInovonics && inovonicsDeviceErrCount > 0)
            {
                drawError = true;
                hasError = true;
            }
            // An open error panel closes by itself once every fault has cleared; otherwise it is
            // repainted with the current list.
            if (pnlErrors.Visible)
            {
                if (!hasError)
                {
                    pnlErrors.Visible = false;
                }
                else
                {
                    picErrors.Invalidate();
                }
            }
            if (!hasError)
            {
                // Resetting this lets the urgent timer start again the next time a connection
                // fault appears.
                errorSounded = false;
            }
            return drawError;
        }

        #region CheckForErrors
        // Checks to see if anything is wrong with the program
        private int CheckForErrors()
        {
            // Returns 2 for a connection-level fault (database, hub, STR translator, Inovonics
            // coordinator), 1 when only devices report errors, and 0 otherwise. Connection faults
            // are tested first, so a mix of both kinds returns 2.
            int result = 0;
            if (!GlobalClass.dbConnected)
            {
                result = 2;
            }
            else if (!tcpHub.Connected)
            {
                result = 2;
            }
            else if (settings.usingSTR && strTranStatus == "false")
            {
                result = 2;
            }
            else if (usingInovonics && inovonicsNetStatus == "false")
            {
                result = 2;
            }
            else if (settings.usingSTR && strDeviceErrCount > 0 && !noSTRTest)
            {
                result = 1;
            }
            else if (usingInovonics && inovonicsDeviceErrCount > 0)
            {
                result = 1;
            }
            return result;
        }
        #endregion

        /// <summary>
        /// Hit-tests a click against the error icon. The bounds are inclusive, and the icon counts
        /// only while CheckForErrors reports a fault, so clicks on a hidden icon are ignored. Any
        /// exception gives false.
        /// </summary>
        private bool CheckErrorButton(int cX, int cY, bool dirPage)
        {
            bool clicked = false;
            try
            {
                if (dirPage)
                {
                    // Directory page: a 16x16 square one pixel from the top and 17 pixels in from
                    // the header's right edge.
                    int buttonWidth = 16;
                    int buttonHeight = 16;
                    int buttonLeft = picDirHeader.Width - 17;
                    int buttonTop = 1;
                    if (cX >= buttonLeft && cX <= buttonLeft + buttonWidth && cY >= buttonTop && cY <= buttonTop + buttonHeight && CheckForErrors() > 0)
                    {
                        clicked = true;
                    }
                }
                else
                {
                    int width = picWelcome.Width;
                    int buttonWidth = 64;
                    int buttonHeight = 64;
                    // Welcome page: a 64x64 square vertically centred on y = 42. For example, with
                    // a width of 1280 the left edge is 1280 - 128 - 64 = 1088 and the top is 10.
                    int buttonLeft = width - 128 - buttonWidth;
                    int buttonTop = 42 - buttonHeight / 2;
                    if (weatherTmp != "")
                    {
                        // When weather text is shown, the icon sits 142 pixels further left, at
                        // 946 in the example above.
                        buttonLeft -= 142;
                    }
                    if (cX >= buttonLeft && cX <= buttonLeft + buttonWidth && cY >= buttonTop && cY <= buttonTop + buttonHeight && CheckForErrors() > 0)
                    {
                        clicked = true;
                    }
                }
            }
            catch
            {
            }
            return clicked;
        }

        #region DisplayErrors
        // Displays Error Panel
        private void DisplayErrors()
        {
            // Sizes the picture two pixels smaller than the panel to leave the border visible, and
            // centres the panel in the window. For example, a 1024-wide window with a 600-wide
            // panel gives left = 212. The draw helpers may enlarge picErrors again during paint.
            PlaySound("tone.wav", false);
            picErrors.Width = pnlErrors.Width - 2;
            picErrors.Height = pnlErrors.Height - 2;
            int width = WindowWidth();
            int height = WindowHeight();
            pnlErrors.Left = width / 2 - pnlErrors.Width / 2;
            pnlErrors.Top = height / 2 - pnlErrors.Height / 2;
            pnlErrors.Visible = true;
            pnlErrors.BringToFront();
            picErrors.Invalidate();
        }
        #endregion

        #region picErrors_Paint
        private void picErrors_Paint(object sender, PaintEventArgs e)
        {
            int errorCount = 0;
            // Rows start at 50 to clear the title drawn at the top. Each connection fault takes a
            // 40-pixel row with a 32x32 alert icon at x = 8 and text at x = 40.
            int y = 50;
            try
            {
                if (!GlobalClass.dbConnected)
                {
                    e.Graphics.DrawImage(Resources.alert_32x32, 8, y);
                    e.Graphics.DrawString("Cannot connect to PelviRio Database.", new Font("Tahoma", 18f), Brushes.Black, new PointF(40f, (float)y));
                    y += 40;
                    errorCount++;
                }
                if (!tcpHub.Connected)
                {
                    e.Graphics.DrawImage(Resources.alert_32x32, 8, y);
                    // When the hub closed the link itself, the message explains why instead of
                    // reporting a plain connection failure.
                    if (closedByHub)
                    {
                        e.Graphics.DrawString("Same entry name started from a different location.", new Font("Tahoma", 18f), Brushes.Black, new PointF(40f, (float)y));
                    }
                    else
                    {
                        e.Graphics.DrawString("Cannot connect to PelviRio Hub.", new Font("Tahoma", 18f), Brushes.Black, new PointF(40f, (float)y));
                    }
                    y += 40;
                    errorCount++;
                }
                if (settings.usingSTR && strTranStatus == "false")
                {
                    e.Graphics.DrawImage(Resources.alert_32x32, 8, y);
                    e.Graphics.DrawString("STR Translator is not connected to PelviRio Hub.", new Font("Tahoma", 18f), Brushes.Black, new PointF(40f, (float)y));
                    y += 40;
                    errorCount++;
                }
                if (usingInovonics && inovonicsNetStatus == "false")
                {
                    e.Graphics.DrawImage(Resources.alert_32x32, 8, y);
                    e.Graphics.DrawString("Inovonics Network Coordinator is not connected to PelviRio Hub.", new Font("Tahoma", 18f), Brushes.Black, new PointF(40f, (float)y));
                    y += 40;
                    errorCount++;
                }
                // The device sections use a 30-pixel heading, then 25-pixel rows drawn by the
                // helpers at x = 45.
                if (settings.usingSTR && strDeviceErrCount > 0 && !noSTRTest)
                {
                    e.Graphics.DrawImage(Resources.alert_32x32, 8, y);
                    e.Graphics.DrawString("The following STR Devices are Not Responding:", new Font("Tahoma", 18f), Brushes.Black, new PointF(40f, (float)y));
                    y += 30;
                    errorCount += strDeviceErrCount;
                    // The helper draws from y but returns nothing, so y is advanced here by 25
                    // pixels per STR device to place the wireless list below it.
                    DrawSTRDeviceErrors(e, y);
                    y += strDeviceErrCount * 25;
                }
                if (usingInovonics && inovonicsDeviceErrCount > 0)
                {
                    e.Graphics.DrawImage(Resources.alert_32x32, 8, y);
                    e.Graphics.DrawString("The following Wireless Devices need to be checked:", new Font("Tahoma", 18f), Brushes.Black, new PointF(40f, (float)y));
                    y += 30;
                    errorCount += inovonicsDeviceErrCount;
                    // This is the last section, so y is not advanced after the Inovonics list.
                    DrawInovonicsDeviceErrors(e, y);
                }
                int width = picErrors.Width;
                int height = picErrors.Height;
                // The close icon drawn here at (width - 40, 8) is the 32x32 area that
                // picErrors_MouseDown tests.
                e.Graphics.DrawImage(Resources.close_32x32, width - 40, 8);
                e.Graphics.DrawString("PelviRio Errors", new Font("Tahoma", 18f, FontStyle.Bold), Brushes.Black, new PointF(8f, 8f));
                // The footer sits in a 20-pixel band 30 pixels above the bottom. Text too long for
                // the width is cut with an ellipsis instead of wrapping.
                RectangleF rect = new RectangleF(8f, (float)(height - 30), (float)(width - 16), 20f);
                StringFormat stringFormat = new StringFormat();
                stringFormat.Trimming = StringTrimming.EllipsisCharacter;
                string s = "For questions about any of these errors, please go to support-portal.example and click on the Support page.";
                e.Graphics.DrawString(s, new Font("Tahoma", 11f), Brushes.Blue, rect, stringFormat);
            }
            catch (Exception ex)
            {
                GlobalClass.Log("picErrors_Paint Error - " + ex.Message);
            }
        }
        #endregion

        #region DrawSTRDeviceErrors
        /// <summary>
        /// Lists every STR device flagged err = 'True', one 25-pixel line each, starting at y. The
        /// inner join to Names leaves out devices with no matching resident row. The sort puts
        /// numeric suites before non-numeric ones within each sortField, then sorts by length, then
        /// by text, so suite "9" comes before "10".
        /// </summary>
        private void DrawSTRDeviceErrors(PaintEventArgs e, int y)
        {
            DatabaseConnection databaseConnection = new DatabaseConnection();
            SqlConnection cn = databaseConnection.cn;
            string cmdText = "Select STRDevices.button, STRDevices.strAddr1, STRDevices.strAddr2, STRDevices.descr, STRDevices.deviceType, Names.firstName, Names.lastName, Names.company, Names.suite, (Case When IsNumeric(Names.suite) = 1 Then 0 Else 1 End) As IsNum From Names INNER JOIN STRDevices ON STRDevices.resId = Names.ID Where err = 'True' Order By Names.sortField, IsNum, Len(Names.suite), Names.suite";
            try
            {
                SqlCommand sqlCommand = new SqlCommand(cmdText, cn);
                SqlDataReader sqlDataReader = sqlCommand.ExecuteReader();
                while (sqlDataReader.Read())
                {
                    string button = "";
                    string addr1 = "";
                    string addr2 = "";
                    string descr = "";
                    string deviceType = "";
                    string firstName = "";
                    string lastName = "";
                    string company = "";
                    string suite = "";
                    string resName = "";
                    string line = "";
                    if (sqlDataReader["button"] != DBNull.Value)
                    {
                        button = Convert.ToString(sqlDataReader["button"]);
                    }
                    if (sqlDataReader["strAddr1"] != DBNull.Value)
                    {
                        addr1 = Convert.ToString(sqlDataReader["strAddr1"]);
                    }
                    if (sqlDataReader["strAddr2"] != DBNull.Value)
                    {
                        addr2 = Convert.ToString(sqlDataReader["strAddr2"]);
                    }
                    if (sqlDataReader["descr"] != DBNull.Value)
                    {
                        descr = Convert.ToString(sqlDataReader["descr"]);
                    }
                    if (sqlDataReader["deviceType"] != DBNull.Value)
                    {
                        deviceType = Convert.ToString(sqlDataReader["deviceType"]);
                    }
                    if (sqlDataReader["firstName"] != DBNull.Value)
                    {
                        firstName = Convert.ToString(sqlDataReader["firstName"]);
                    }
                    if (sqlDataReader["lastName"] != DBNull.Value)
                    {
                        lastName = Convert.ToString(sqlDataReader["lastName"]);
                    }
                    if (sqlDataReader["company"] != DBNull.Value)
                    {
                        company = Convert.ToString(sqlDataReader["company"]);
                    }
                    if (sqlDataReader["suite"] != DBNull.Value)
                    {
                        suite = Convert.ToString(sqlDataReader["suite"]);
                    }
                    // The label is built as the suite followed by a space, then the company, or
                    // else "last, first", or whichever single name part exists.
                    if (suite != "")
                    {
                        resName = suite + " ";
                    }
                    if (company != "")
                    {
                        resName += company;
                    }
                    else if (lastName != "" && firstName != "")
                    {
                        resName = resName + lastName + ", " + firstName;
                    }
                    else if (lastName != "")
                    {
                        resName += lastName;
                    }
                    else if (firstName != "")
                    {
                        resName += firstName;
                    }
                    if (resName != "")
                    {
                        line = "- " + resName;
                        // Type "E" devices show their description, or a fixed model label when
                        // they have none. Other devices show their call button number when one is
                        // set.
                        if (deviceType == "E")
                        {
                            if (descr != "")
                            {
                                line = line + " (" + descr + ")";
                            }
                            else
                            {
                                line += " (ECI333)";
                            }
                        }
                        else if (button != "")
                        {
                            line = line + " (Call Button " + button + ")";
                        }
                    }
                    else
                    {
                        // With no suite and no name at all, the raw address strings are shown so
                        // the device can still be found.
                        line = "- Address: " + addr1 + " " + addr2;
                    }
                    e.Graphics.DrawString(line, new Font("Tahoma", 14f), Brushes.Black, new PointF(45f, (float)y));
                    y += 25;
                }
                sqlDataReader.Close();
                sqlDataReader.Dispose();
                sqlCommand.Dispose();
            }
            catch (Exception ex)
            {
                GlobalClass.Log("DrawSTRDeviceErrors Error - " + ex.Message);
            }
            finally
            {
                cn.Dispose();
            }
            // Grows the picture when the list runs past the footer band. The new width is 19
            // pixels narrower than the panel, instead of the 2 set in DisplayErrors.
            if (y > picErrors.Height - 30)
            {
                picErrors.Height = y + 30;
                picErrors.Width = pnlErrors.Width - 19;
            }
        }
        #endregion

        #region DrawInovonicsDeviceErrors
        /// <summary>
        /// Lists wireless devices that report a low battery or have not sent a message for more
        /// than 65 minutes. The silence time is computed on the server in whole minutes. Layout,
        /// sorting and name building follow DrawSTRDeviceErrors.
        /// </summary>
        private void DrawInovonicsDeviceErrors(PaintEventArgs e, int y)
        {
            DatabaseConnection databaseConnection = new DatabaseConnection();
            SqlConnection cn = databaseConnection.cn;
            string cmdText = "Select InovonicsDevices.id As deviceId, InovonicsDevices.lowBattery, DateDiff(MINUTE, InovonicsDevices.lastMessage, GetDate()) As timeSpan, InovonicsDeviceTypes.descr, Names.firstName, Names.lastName, Names.company, Names.suite, (Case When IsNumeric(Names.suite) = 1 Then 0 Else 1 End) As IsNum From InovonicsDevices INNER JOIN InovonicsResDevices ON InovonicsResDevices.deviceId = InovonicsDevices.id INNER JOIN Names ON InovonicsResDevices.resId = Names.ID INNER JOIN InovonicsDeviceTypes ON InovonicsDeviceTypes.id = InovonicsDevices.deviceTypeID Where InovonicsDevices.lowBattery = 'True' Or InovonicsDevices.lastMessage < DateAdd(MINUTE, -65, GetDate()) Order By Names.sortField, IsNum, Len(Names.suite), Names.suite";
            try
            {
                SqlCommand sqlCommand = new SqlCommand(cmdText, cn);
                SqlDataReader sqlDataReader = sqlCommand.ExecuteReader();
                while (sqlDataReader.Read())
                {
                    string deviceId = "";
                    string descr = "";
                    string firstName = "";
                    string lastName = "";
                    string company = "";
                    string suite = "";
                    string resName = "";
                    string line = "";
                    if (sqlDataReader["deviceId"] != DBNull.Value)
                    {
                        deviceId = Convert.ToString(sqlDataReader["deviceId"]);
                    }
                    if (sqlDataReader["descr"] != DBNull.Value)
                    {
                        descr = Convert.ToString(sqlDataReader["descr"]);
                    }
                    bool lowBat = Convert.ToBoolean(sqlDataReader["lowBattery"]);
                    int tSpan = Convert.ToInt32(sqlDataReader["timeSpan"]);
                    if (sqlDataReader["firstName"] != DBNull.Value)
                    {
                        firstName = Convert.ToString(sqlDataReader["firstName"]);
                    }
                    if (sqlDataReader["lastName"] != DBNull.Value)
                    {
                        lastName = Convert.ToString(sqlDataReader["lastName"]);
                    }
                    if (sqlDataReader["company"] != DBNull.Value)
                    {
                        company = Convert.ToString(sqlDataReader["company"]);
                    }
                    if (sqlDataReader["suite"] != DBNull.Value)
                    {
                        suite = Convert.ToString(sqlDataReader["suite"]);
                    }
                    if (suite != "")
                    {
                        resName = suite + " ";
                    }
                    if (company != "")
                    {
                        resName += company;
                    }
                    else if (lastName != "" && firstName != "")
                    {
                        resName = resName + lastName + ", " + firstName;
                    }
                    else if (lastName != "")
                    {
                        resName += lastName;
                    }
                    else if (firstName != "")
                    {
                        resName += firstName;
                    }
                    if (resName != "")
                    {
                        line = "- " + resName;
                        // Falls back to a generic label when the device type has no description.
                        if (descr != "")
                        {
                            line = line + " (" + descr + ")";
                        }
                        else
                        {
                            line += " (Wireless Device)";
                        }
                    }
                    else
                    {
                        // With no resident name, the device id is shown instead.
                        line = "- ID: " + deviceId;
                    }
                    // Silence takes precedence over the battery state, so a device that is both
                    // silent and low on battery shows only "Not Responding".
                    if (tSpan > 65)
                    {
                        line += " Not Responding";
                    }
                    else if (lowBat)
                    {
                        line += " Low Battery";
                    }
                    e.Graphics.DrawString(line, new Font("Tahoma", 14f), Brushes.Black, new PointF(45f, (float)y));
                    y += 25;
                }
                sqlDataReader.Close();
                sqlDataReader.Dispose();
                sqlCommand.Dispose();
            }
            catch (Exception ex)
            {
                GlobalClass.Log("DrawInovonicsDeviceErrors Error - " + ex.Message);
            }
            finally
            {
                cn.Dispose();
            }
            // Uses the same growth rule as the STR list, so the later of the two lists sets the
            // final height.
            if (y > picErrors.Height - 30)
            {
                picErrors.Height = y + 30;
                picErrors.Width = pnlErrors.Width - 19;
            }
        }
        #endregion

        /// <summary>
        /// Hides the error panel when the press lands inside the 32x32 close icon at (width - 40,
        /// 8). Any other press is ignored.
        /// </summary>
        private void picErrors_MouseDown(object sender, MouseEventArgs e)
        {
            int width = picErrors.Width;
            int top = 8;
            int left = width - 40;
            if (e.X >= left && e.X <= left + 32 && e.Y >= top && e.Y <= top + 32)
            {
                pnlErrors.Visible = false;
            }
        }
        #endregion

        /// <summary>
        /// Any fault enables the blinking timer. The urgent timer starts only for level 2 faults
        /// that have not yet sounded, and not while the form is closing or a zone change is under
        /// way.
        /// </summary>
        private void ErrorReceived()
        {
            int errorLevel = CheckForErrors();
            if (errorLevel > 0)
            {
                tmrError.Enabled = true;
                if (!errorSounded && errorLevel > 1 && !closingForm && !zoneChange)
                {
                    tmrUrgent.Enabled = true;
                }
            }
        }

        #region TestDatabase
        /// <summary>
        /// The test runs on a pool thread so that the database round trip does not block the timer
        /// callback.
        /// </summary>
        private void DatabaseTimer(object source, ElapsedEventArgs e)
        {
            try
            {
                ThreadPool.QueueUserWorkItem(delegate
                {
                    TestDatabaseT();
                });
            }
            catch (Exception ex)
            {
                GlobalClass.Log("DatabaseTimer Error - " + ex.Message);
            }
        }

        private void TestDatabaseT()
        {
            // The timer is off during the test so that a slow test does not overlap the next tick.
            // It is re-enabled afterwards whether the test passed, failed or threw.
            tmrDatabase.Enabled = false;
            try
            {
                if (TestDatabase())
                {
                    // A passing test while the flag still says disconnected is treated as
                    // recovery, and settings are reloaded.
                    if (!GlobalClass.dbConnected)
                    {
                        UpdateSettings();
                    }
                }
                else
                {
                    GlobalClass.dbConnected = false;
                    // After a failure, retries happen every 15 seconds. This method does not
                    // change the interval back.
                    tmrDatabase.Interval = 15000.0;
                }
            }
            catch
            {
            }
            tmrDatabase.Enabled = true;
        }
        #endregion

        #region CallForwarding
        /// <summary>
        /// Runs two queries on one connection. The first finds the entry this one forwards to, only
        /// if forwarding is both allowed and on. The second reads that entry's name and phone
        /// number. It returns false with empty outputs when either lookup finds nothing or a query
        /// fails.
        /// </summary>
        private bool CallForwardingOn(out string name, out string num)
        {
            bool result = false;
            name = "";
            num = "";
            DatabaseConnection databaseConnection = new DatabaseConnection();
            SqlConnection cn = databaseConnection.cn;
            try
            {
                string cmdText = "Select callForwardingEntryId From Entries Where entryId = " + GlobalClass.entryId.ToString() + " And callForwardingAllowed = 'True' And callForwardingOn = 'True'";
                SqlCommand sqlCommand = new SqlCommand(cmdText, cn);
                SqlDataReader sqlDataReader = sqlCommand.ExecuteReader();
                if (sqlDataReader.Read() && sqlDataReader["callForwardingEntryId"] != DBNull.Value)
                {
                    int forwardEntryId = Convert.ToInt32(sqlDataReader["callForwardingEntryId"]);
                    // The first reader is closed before the second command runs, because a
                    // SqlConnection allows only one open reader at a time unless multiple active
                    // result sets are enabled.
                    sqlDataReader.Close();
                    cmdText = "Select entryName, entryPhoneNum From Entries Where entryId = " + forwardEntryId.ToString();
                    sqlCommand = new SqlCommand(cmdText, cn);
                    sqlDataReader = sqlCommand.ExecuteReader();
                    if (sqlDataReader.Read())
                    {
                        name = Convert.ToString(sqlDataReader["entryName"]);
                        num = Convert.ToString(sqlDataReader["entryPhoneNum"]);
                        result = true;
                    }
                }
                sqlDataReader.Close();
                sqlDataReader.Dispose();
                sqlCommand.Dispose();
            }
            catch (Exception ex)
            {
                GlobalClass.Log("CallForwardingOn Error - " + ex.Message);
            }
            finally
            {
                cn.Dispose();
            }
            return result;
        }

        /// <summary>
        /// Checks the reverse direction: it is true when at least one other entry with forwarding
        /// allowed and on names this entry as its target.
        /// </summary>
        private bool CallForwardingEnabled()
        {
            bool result = false;
            DatabaseConnection databaseConnection = new DatabaseConnection();
            SqlConnection cn = databaseConnection.cn;
            try
            {
                string cmdText = "Select Count(entryId) From Entries Where callForwardingEntryId = " + GlobalClass.entryId.ToString() + " And callForwardingAllowed = 'True' And callForwardingOn = 'True'";
                SqlCommand sqlCommand = new SqlCommand(cmdText, cn);
                SqlDataReader sqlDataReader = sqlCommand.ExecuteReader();
                if (sqlDataReader.Read() && sqlDataReader.GetInt32(0) > 0)
                {
                    result = true;
                }
                sqlDataReader.Close();
                sqlDataReader.Dispose();
                sqlCommand.Dispose();
            }
            catch (Exception ex)
            {
                GlobalClass.Log("CallForwardingEnabled Error - " + ex.Message);
            }
            finally
            {
                cn.Dispose();
            }
            return result;
        }

        /// <summary>
        /// Switches on forwarding for every entry that names this entry as its target and has
        /// forwarding allowed, then repaints the header so the change shows.
        /// </summary>
        private void TurnOnCallForwarding()
        {
            GlobalClass.SQLExecute("Update Entries Set callForwardingOn = 'True' Where callForwardingEntryId = " + GlobalClass.entryId.ToString() + " And callForwardingAllowed = 'True'");
            picDirHeader.Invalidate();
        }

        /// <summary>
        /// Same rows as TurnOnCallForwarding, set back to off.
        /// </summary>
        private void TurnOffCallForwarding()
        {
            GlobalClass.SQLExecute("Update Entries Set callForwardingOn = 'False' Where callForwardingEntryId = " + GlobalClass.entryId.ToString() + " And callForwardingAllowed = 'True'");
            picDirHeader.Invalidate();
        }
        #endregion

        private long GetResidentIDFromLogs(long id)
        {
            long result = 0L;
            string cmdText = "Select residentId From Logs Where id = " + id.ToString();
            DatabaseConnection databaseConnection = new DatabaseConnection();
            SqlConnection cn = databaseConnection.cn;
            try
            {
                SqlCommand sqlCommand = new SqlCommand(cmdText, cn);
                SqlDataReader sqlDataReader = sqlCommand.ExecuteReader();
                if (sqlDataReader.Read())
                {
                    // The value is read as a 32-bit integer and widened to long. The result stays
                    // 0 when no log row has that id.
                    result = sqlDataReader.GetInt32(0);
                }
                sqlDataReader.Close();
                sqlDataReader.Dispose();
                sqlCommand.Dispose();
            }
            catch (Exception ex)
            {
                GlobalClass.Log("GetResidentIDFromLogs Error - " + ex.Message);
            }
            finally
            {
                cn.Dispose();
            }
            return result;
        }

        #region LoadRemoteCams
        private void LoadRemoteCams()
        {
            try
            {
                // Removes the previous camera controls from both the form and the quick-cam panel
                // and disposes their labels. Errors are ignored so that the tables below are still
                // cleared.
                foreach (DictionaryEntry dictionaryEntry in vidRemoteCamHash)
                {
                    RemoteCam videoCap = (RemoteCam)dictionaryEntry.Value;
                    Controls.Remove(videoCap);
                    pnlQwikCams.Controls.Remove(videoCap);
                    Label label = (Label)lblRemoteCamHash[videoCap.id];
                    pnlQwikCams.Controls.Remove(label);
                    label.Dispose();
                }
            }
            catch
            {
            }
            vidRemoteCamHash.Clear();
            lblRemoteCamHash.Clear();
            // Provides the OcxState blobs stored in the form's resources for each control name.
            ComponentResourceManager componentResourceManager = new ComponentResourceManager(typeof(frmMain));
            string cmdText = "Select id, cameraLoc, cameraName, cameraFormat, secondCamera From RemoteCameras Where entryId = " + GlobalClass.entryId.ToString();
            DatabaseConnection databaseConnection = new DatabaseConnection();
            SqlConnection cn = databaseConnection.cn;
            try
            {
                SqlCommand sqlCommand = new SqlCommand(cmdText, cn);
                SqlDataReader sqlDataReader = sqlCommand.ExecuteReader();
                while (sqlDataReader.Read())
                {
                    long camId = sqlDataReader.GetInt64(0);
                    string cameraLoc = sqlDataReader.GetString(1);
                    string cameraName = sqlDataReader.GetString(2);
                    string cameraFormat = sqlDataReader.GetString(3);
                    bool secondCamera = sqlDataReader.GetBoolean(4);
                    RemoteCam remoteCam = new RemoteCam(camId, cameraLoc, cameraName, cameraFormat, secondCamera);
                    remoteCam.BeginInit();
                    // Names follow insertion order, "rCam0", "rCam1" and so on. The same name
                    // picks the matching "…OcxState" resource.
                    string camControlName = "rCam" + vidRemoteCamHash.Count.ToString();
                    // The control is added to the form between BeginInit and EndInit so that it is
                    // sited before initialisation completes. The 50x50 size is temporary, because
                    // ResizeQwikCams sets it to 320x240.
                    remoteCam.Enabled = true;
                    remoteCam.Name = camControlName;
                    remoteCam.OcxState = (AxHost.State)componentResourceManager.GetObject(camControlName + ".OcxState");
                    remoteCam.Size = new Size(50, 50);
                    Controls.Add(remoteCam);
                    remoteCam.EndInit();
                    // Keyed by camera id. A duplicate id makes Hashtable.Add throw, which the
                    // catch logs, and loading stops at that row.
                    vidRemoteCamHash.Add(camId, remoteCam);
                    remoteCam.LicenseKey = "YOUR_VIDEOCAP_LICENSE_KEY";
                    LoadCamera(remoteCam, cameraName, cameraFormat);
                    Label label = new Label();
                    label.AutoSize = true;
                    label.Text = cameraLoc;
                    // The label uses the same key, so ResizeQwikCams can find each camera's
                    // caption through remoteCam.id.
                    lblRemoteCamHash.Add(camId, label);
                    pnlQwikCams.Controls.Add(label);
                }
                sqlDataReader.Close();
                sqlDataReader.Dispose();
                sqlCommand.Dispose();
            }
            catch (Exception ex)
            {
                GlobalClass.Log("LoadRemoteCams Error - " + ex.Message);
            }
            finally
            {
                cn.Dispose();
            }
        }

        /// <summary>
        /// Stacks the entry camera and every remote camera in a single column of 320x240 slots,
        /// each preceded by a 22-pixel gap where its caption sits 14 pixels above it. The panel is
        /// then sized and aligned to the right edge below the directory header.
        /// </summary>
        private void ResizeQwikCams()
        {
            try
            {
                int camWidth = 320;
                int camHeight = 240;
                int left = 8;
                int top = 22;
                // Scrolling back to the top first makes the Top values set below relative to the
                // panel's origin.
                pnlQwikCams.VerticalScroll.Value = 0;
                lblQwikCam.Left = left;
                lblQwikCam.Top = top - 14;
                lblQwikCam.Text = settings.entryName;
                // Chooses the entry camera source. An empty URL uses the local video control. An
                // MJPEG URL uses the picture box fed by the stream parser. Any other URL shows
                // neither, blanks the caption and reserves no slot.
                if (settings.ipCamURL == "")
                {
                    pnlQwikCams.Controls.Add(vidEntry);
                    vidEntry.ResizeControl(Convert.ToInt16(camWidth), Convert.ToInt16(camHeight));
                    vidEntry.Top = top;
                    vidEntry.Left = left;
                    vidEntry.Visible = true;
                    picQwikCam.Visible = false;
                    top += camHeight + 22;
                }
                else
                {
                    if (settings.ipCamURL_Mjpeg)
                    {
                        pnlQwikCams.Controls.Add(picQwikCam);
                        picQwikCam.Width = camWidth;
                        picQwikCam.Height = camHeight;
                        picQwikCam.Top = top;
                        picQwikCam.Left = left;
                        picQwikCam.Visible = true;
                        m_mjpeg_qc.ParseStream(new Uri(settings.ipCamURL));
                        top += camHeight + 22;
                    }
                    else
                    {
                        picQwikCam.Visible = false;
                        lblQwikCam.Text = "";
                    }
                    vidEntry.Visible = false;
                }
                foreach (DictionaryEntry dictionaryEntry in vidRemoteCamHash)
                {
                    RemoteCam remoteCam = (RemoteCam)dictionaryEntry.Value;
                    pnlQwikCams.Controls.Add(remoteCam);
                    remoteCam.ResizeControl(Convert.ToInt16(camWidth), Convert.ToInt16(camHeight));
                    remoteCam.Top = top;
                    remoteCam.Left = left;
                    remoteCam.Visible = true;
                    Label label = (Label)lblRemoteCamHash[remoteCam.id];
                    label.Left = left;
                    label.Top = top - 14;
                    top += camHeight + 22;
                }
                // The panel width adds the 8-pixel margin on both sides: 320 + 16 = 336. For
                // example, the entry camera plus two remote cameras gives top = 22 + 3 × 262 = 808
                // and a height of 800.
                camWidth += left * 2;
                int panelHeight = top - 8;
                pnlQwikCams.Width = camWidth;
                pnlQwikCams.Height = panelHeight;
                pnlQwikCams.Top = picDirHeader.Top + picDirHeader.Height;
                // When the stack is taller than the space below the header, the panel is clipped
                // to that space and widened by 17 pixels.
                if (panelHeight > WindowHeight() - pnlQwikCams.Top)
                {
                    panelHeight = WindowHeight() - pnlQwikCams.Top;
                    pnlQwikCams.Height = panelHeight;
                    pnlQwikCams.Width += 17;
                }
                pnlQwikCams.Left = picDirHeader.Width - pnlQwikCams.Width;
                pnlQwikCams.Visible = true;
                pnlQwikCams.BringToFront();
            }
            catch (Exception ex)
            {
                GlobalClass.Log("ResizeQwikCams Error - " + ex.Message);
            }
        }
        #endregion

        #region AM Helpers
        // Creates a tcpClient and connects to AM through a worker thread
        private void ConnectToAM()
        {
            // Does nothing while already connected. If the login worker is still running, a retry
            // is scheduled through the timer, because RunWorkerAsync throws on a busy worker.
            if (!tcpAM.Connected)
            {
                if (bgwLoginAM.IsBusy)
                {
                    tmrAMReconnect.Enabled = true;
                }
                else
                {
                    try
                    {
                        bgwLoginAM.RunWorkerAsync();
                    }
                    catch (Exception ex)
                    {
                        GlobalClass.Log("ConnectToAM Error - " + ex.Message);
                    }
                }
            }
        }

        // Connects to AM
        private void bgwLoginAM_DoWork(object sender, DoWorkEventArgs e)
        {
            try
            {
                // The constructor connects synchronously on the worker thread. On failure, tcpAM
                // still refers to the previous client, which RunWorkerCompleted sees as not
                // connected. Refused connections are not logged; other failures are.
                tcpAM = new TcpClient(GlobalClass.aeAMServer, GlobalClass.aeAMServerPort);
            }
            catch (Exception ex)
            {
                if (!ex.Message.StartsWith("No connection could be made because the target machine actively refused it"))
                {
                    GlobalClass.Log("bgwLoginAM_DoWork Error - " + ex.Message);
                }
            }
        }

        // If connected to AM, starts a new background worker
        private void bgwLoginAM_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Runs on the form's thread. On success, the stream is kept in amStream so that
            // bgwAM_RunWorkerCompleted can close it, and it is also passed to the reader. On
            // failure, a retry is armed.
            if (tcpAM.Connected)
            {
                try
                {
                    amStream = tcpAM.GetStream();
                    bgwAM.RunWorkerAsync(amStream);
                }
                catch (Exception ex)
                {
                    GlobalClass.Log("bgwLoginAM_RunWorkerCompleted Error - " + ex.Message);
                }
            }
            else
            {
                tmrAMReconnect.Enabled = true;
            }
        }

        // Gets any messages coming from AM
        private void bgwAM_DoWork(object sender, DoWorkEventArgs e)
        {
            // Reads in chunks of up to 4096 bytes until the peer closes the connection (0 bytes)
            // or a read throws. Either way the worker ends, which triggers the reconnect path.
            byte[] buffer = new byte[4096];
            NetworkStream networkStream = e.Argument as NetworkStream;
            for (; ; )
            {
                int bytesRead = 0;
                try
                {
                    bytesRead = networkStream.Read(buffer, 0, 4096);
                }
                catch
                {
                    break;
                }
                if (bytesRead == 0)
                {
                    break;
                }
                // Each chunk is decoded and passed to the form's thread through ReportProgress, so
                // all parsing happens there.
                string data = new UTF8Encoding().GetString(buffer, 0, bytesRead);
                bgwAM.ReportProgress(0, data);
            }
        }

        // Parses the packets coming in from AM
        private void bgwAM_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            // Chunks are appended because read boundaries need not match packet boundaries.
            // ParseAMData works on the accumulated text.
            amBuffer.Append(Convert.ToString(e.UserState));
            ParseAMData();
        }

        // Disconnects AM connection if disconnected and tries reconnecting
        private void bgwAM_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            try
            {
                // Both stream and client are closed before a retry is armed, so the next login
                // starts with a fresh TcpClient.
                amStream.Close();
                tcpAM.Close();
            }
            catch (Exception ex)
            {
                GlobalClass.Log("bgwAM_RunWorkerCompleted Error - " + ex.Message);
            }
            tmrAMReconnect.Enabled = true;
        }

        private void TimerAMReconnect(object source, ElapsedEventArgs e)
        {
            // Turned off first so that each arming gives exactly one retry. BeginInvoke queues
            // ConnectToAM onto the form's thread without making the timer callback wait.
            tmrAMReconnect.Enabled = false;
            this.BeginInvoke((EventHandler)delegate { ConnectToAM(); });
        }
        #endregion
    }
}
