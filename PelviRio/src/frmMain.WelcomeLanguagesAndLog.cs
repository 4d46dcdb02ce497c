/*
 * Runs the kiosk's touch input and welcome flow: it interprets on-screen keyboard presses, paints
 * the directory header and the language and delivery buttons on the welcome picture, and writes
 * activity log entries with camera photos. KeyPressed reads the pending key from cKey and appends
 * characters to the two letter buffers, letterStr and letterStr2; CloseButton later treats the
 * tail of letterStr2 as a maintenance command. A set of one-shot timers links the screens:
 * tmrShowWelcome returns to the welcome screen after inactivity, tmrPlayWelcome leads to
 * tmrPlayContact's spoken prompt, and tmrLanguageReset restores the default language. Language
 * buttons are drawn and hit-tested with the same geometry and the same slot counting, so both
 * sides must change together. Each DBLog overload ends in DBLogT, which takes photos when none are
 * given, saves the entry and may attach the next MJPEG frame to it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.SqlClient;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;

namespace PelviRio
{
    public partial class frmMain : Form
    {
        /// <summary>
        /// Handles the key already stored in the cKey field. The playSound argument is only a
        /// default: it is cleared when a scroll hits its limit or an access code matches, so those
        /// presses make no tick. Every path ends by clearing cKey and starting tmrKeyboard.
        /// </summary>
        private void KeyPressed(bool playSound)
        {
            // Any key press restarts the inactivity countdown, so the welcome screen does not come
            // back while someone is typing.
            ResetWelcomeTimer();

            // This is the negation of (editNotes && notesHasFocus), so the call box stays open
            // only while notes editing is allowed and the notes box has focus.
            if ((!settings.editNotes) || (!notesHasFocus))
            {
                //close welcome screen, if not...
                CloseCallBox();
            }

            //if demo pause active, and user did a key press...
            if (tmrPlayWelcome.Enabled)
            {
                //stop it
                tmrPlayWelcome.Enabled = false;
                //if serialComm, modem, or STR is active...
                if ((settings.usingModem) || (settings.usingSerialCommPort) || (settings.usingSTR))
                {
                    //play the user to push the call button message
                    tmrPlayContact.Interval = 3000;
                    // Three seconds here, against the eight seconds tmrPlayWelcome_Tick uses,
                    // because the welcome prompt was cut off by the key press.
                    tmrPlayContact.Enabled = true;
                }
            }

            //if any switches are on, close them
            pnlSwitches.Visible = false;
            //close qwikCams, if enabled
            CloseQwikCams();

            // cKey holds either a command token ("up", "down", "close", "enter", "«") or a
            // character to type; an empty value falls through the default case and changes
            // nothing.
            switch (cKey)
            {
                case "up":
                    // startDrawingTop is 0 when the list sits at its top and grows more negative
                    // as it scrolls, so it stays between maxDrawingTop and 0. Example: at -30,
                    // "up" gives +30, which is clamped to 0 and stays silent.
                    startDrawingTop += 60;
                    if (startDrawingTop > 0)
                    {
                        startDrawingTop = 0;
                        // A press clamped at the limit produces no tick, since the list did not
                        // move.
                        playSound = false;
                    }
                    // The directory is repainted at the new offset; the paint code reads
                    // startDrawingTop.
                    picDirectory.Invalidate();
                    break;
                case "down":
                    // Mirror of "up": moving 60 pixels further down, clamped at maxDrawingTop, the
                    // most negative offset allowed.
                    startDrawingTop -= 60;
                    if (startDrawingTop < maxDrawingTop)
                    {
                        startDrawingTop = maxDrawingTop;
                        // Silent at the bottom limit, the same as at the top.
                        playSound = false;
                    }
                    picDirectory.Invalidate();
                    break;
                case "close":
                    // The close key goes to CloseButton, which reads letterStr2 as a command
                    // before clearing anything.
                    CloseButton();
                    break;
                default:
                    //comparison
                    if (cKey != "")
                    {
                        // Both buffers get every character. CloseButton clears both, and the
                        // access-code checks read only letterStr2.
                        letterStr += cKey;
                        letterStr2 += cKey;

                        // While tmrTenantAccess runs, keys feed only the access-code check and are
                        // neither typed into the notes nor used for the directory.
                        if (tmrTenantAccess.Enabled)
                        {
                            // The whole accumulated letterStr2 is checked after every character,
                            // so a match can happen on the key that completes it.
                            if (ValidTenantAccessCode(letterStr2))
                            {
                                playSound = false;
                                // A match silences the tick and hands the same buffer to
                                // ValidTenantAccessCodeEntered.
                                ValidTenantAccessCodeEntered(letterStr2);
                            }
                        }
                        else
                        {
                            //if setting notes is on, and the cursor is focused on the notes box...
                            //to fix bug entering letters into notes when setting notes is OFF
                            if (settings.editNotes && notesHasFocus)
                            {
                                // Notes editing: "enter" inserts a line break, "«" works as
                                // backspace, and any other token is inserted at the caret,
                                // replacing the selection.
                                switch (cKey)
                                {
                                    case "enter":
                                        // Assigning SelectedText replaces the selection, or
                                        // inserts at the caret when nothing is selected.
                                        txtNotes1.SelectedText = Environment.NewLine;
                                        break;
                                    case "«":
                                        // With a selection, backspace removes only the selected
                                        // text and leaves the characters around it.
                                        if (txtNotes1.SelectionLength > 0)
                                        {
                                            txtNotes1.SelectedText = "";
                                        }
                                        else if (txtNotes1.SelectionStart > 0)
                                        {
                                            // Any exception from Substring or Remove is swallowed,
                                            // so a failed backspace leaves the text as it was.
                                            try
                                            {
                                                // Backspace without a selection: deletes the
                                                // character before the caret, or the whole line
                                                // break if the caret follows one.
                                                int selStart = txtNotes1.SelectionStart;
                                                selStart--;
                                                // Environment.NewLine is two characters on Windows,
                                                // so both are removed together. Example: "ab\r\ncd"
                                                // with the caret at 4 gives selStart 3,
                                                // Substring(2,2) is the line break, selStart becomes
                                                // 2 and the text becomes "abcd". When selStart is 0
                                                // the check is skipped and a single character goes.
                                                if ((selStart > 0) && (txtNotes1.Text.Substring(selStart - 1, 2) == Environment.NewLine))
                                                {
                                                    selStart--;
                                                    // Assigning Text resets the caret, which is why
                                                    // selStart is put back afterwards.
                                                    txtNotes1.Text = txtNotes1.Text.Remove(selStart, 2);
                                                }
                                                else
                                                {
                                                    txtNotes1.Text = txtNotes1.Text.Remove(selStart, 1);
                                                }
                                                // Puts the caret where the deleted text began.
                                                txtNotes1.SelectionStart = selStart;
                                            }
                                            catch { }
                                        }
                                        break;
                                    default:
                                        // Tokens not listed above, including single characters,
                                        // are typed as they are.
                                        txtNotes1.SelectedText = cKey;
                                        break;
                                }
                            }
                            else
                            {
                                //else, return to directory
                                LoadNames(false, false);
                                //to fix bug with settings.editNotes menu when directory has folders
                                if (ValidTenantAccessCode2(letterStr2))
                                {
                                    // As in the tenant-access branch, a match silences the tick
                                    // and the code is processed.
                                    playSound = false;
                                    ValidTenantAccessCodeEntered(letterStr2);
                                }
                            }
                        }
                    }
                    break;
            }

            // The tick plays only if no branch above cleared playSound.
            if (playSound)
            {
                PlaySound("tick.wav", false);
            }

            // Clearing cKey stops the same key from being handled twice.
            cKey = "";
            // tmrKeyboard is a one-shot: its tick disables it and repaints the keyboard picture
            // after a short delay.
            tmrKeyboard.Enabled = true;
        }

        /// <summary>
        /// With the button held, dragging across the keyboard moves the current key through
        /// SetCurrentKey; plain hovering only restarts the inactivity countdown.
        /// </summary>
        private void picKeyboard_MouseMove(object sender, MouseEventArgs e) {
            if (kbMouseDown)
            {
                // The final argument is false here; SetCurrentKey receives the drag position in
                // picture coordinates.
                SetCurrentKey(e.X, e.Y, false);
            }
            else
            {
                // Mouse movement counts as activity, so the welcome screen is held off.
                ResetWelcomeTimer();
            }
        }

        /// <summary>
        /// Disables itself first, so each start of tmrKeyboard gives exactly one keyboard repaint.
        /// </summary>
        private void tmrKeyboard_Tick(object sender, EventArgs e)
        {
            tmrKeyboard.Enabled = false;
            picKeyboard.Invalidate();
        }

        private void picDirHeader_Paint(object sender, PaintEventArgs e)
        {
            try
            {
                //specify header height
                int headerHeight = 40;
                // tabsPanelTop is used as the tab height and as the vertical position of the icon
                // row: 40 without tabs, 60 when any tab is shown.
                int tabsPanelTop = headerHeight;
                //specify tabs width/size vars
                int tabwidth = 150;
                int tabsX;
                int tabsY;
                int tabsSep = 5;

                if ((settings.displayTabs == 1) || (settings.displayStaff))
                {
                    tabsPanelTop = 60;
                }

                RectangleF r;
                StringFormat sf = new StringFormat();
                // Text that does not fit is cut with an ellipsis and never wraps, in every
                // rectangle drawn with sf.
                sf.Trimming = StringTrimming.EllipsisCharacter;  //Display ellepsis (...) for words that cannot be fit.
                sf.FormatFlags = StringFormatFlags.NoWrap;

                Pen pen;
                //get the version info from the assemly
                Version ver = Assembly.GetExecutingAssembly().GetName().Version;
                //set the label copyright
                string copyText = "Copyright© 2000-" + DateTime.Now.ToString("yyyy") + " Contoso Ltd. US Pat. # 7,783,018 (PelviRio v" + ver.Major.ToString() + "." + ver.Minor.ToString() + "." + ver.Build.ToString() + ") ";

                //copyright logo - stroke and paint version
                sf.Alignment = StringAlignment.Far;
                sf.LineAlignment = StringAlignment.Far;
                r = new RectangleF(0, 0, picDirHeader.Width, headerHeight);
                e.Graphics.DrawString(copyText, new Font("Tahoma", 7), Brushes.White, r, sf);

                sf.Alignment = StringAlignment.Center;
                sf.LineAlignment = StringAlignment.Center;
                // The title is drawn twice: dark slate gray offset by 2 pixels, then white on top
                // at the origin, which gives a drop shadow in a 30-pixel-high box.
                r = new RectangleF(2, 2, picDirHeader.Width, headerHeight - 10);

                e.Graphics.DrawString(locationName + " - " + settings.entryName, new Font("Tahoma", 17.0F, FontStyle.Bold), Brushes.DarkSlateGray, r, sf);
                r = new RectangleF(0, 0, picDirHeader.Width, headerHeight - 10);
                e.Graphics.DrawString(locationName + " - " + settings.entryName, new Font("Tahoma", 17.0F, FontStyle.Bold), Brushes.White, r, sf);

                //set the label copyright for demo
                if (inDemoMode)
                {
                    // The demo label shows demoCount and sits at the top right, 17 pixels in from
                    // the edge, the same margin the error icon uses.
                    string demoText = "Demo Version (" + demoCount.ToString() + ")";

                    sf.Alignment = StringAlignment.Far;
                    sf.LineAlignment = StringAlignment.Near;
                    r = new RectangleF(0, 0, picDirHeader.Width - 17, headerHeight - 10);
                    e.Graphics.DrawString(demoText, new Font("Tahoma", 12.0F, FontStyle.Bold), Brushes.White, r, sf);
                }

                if ((settings.displayTabs == 1) || (settings.displayStaff))
                {
                    Font tabFont = new Font("Arial", 12.0F, FontStyle.Bold);
                    sf.Alignment = StringAlignment.Center;
                    sf.LineAlignment = StringAlignment.Center;

                    // Tabs sit on the bottom edge of the header. Example: a 100-pixel header with
                    // 60-pixel tabs gives tabsY 40.
                    tabsY = (picDirHeader.Height) - tabsPanelTop;
                    tabsX = 10;

                    //if tabs are shown paint the tabs other wise paint the rest of the header black
                    System.Drawing.Color Azul = Color.FromArgb(0, 0, 192);
                    // This pen is as wide as a tab is tall, so a horizontal line through the tab's
                    // vertical centre fills a tabwidth × tabsPanelTop block, which is the
                    // highlighted tab's background.
                    Pen pencil = new Pen(Azul, tabsPanelTop);
                    Brush blueBrush = new SolidBrush(Color.FromArgb(0, 126, 255));
                    // resType picks the highlighted tab: "R" for the first tab, "S" for staff, and
                    // "E" and "O" for the two tabs drawn when displayTabs is 1. Only the selected
                    // tab gets a filled background and a 1-pixel outline on its left, right and
                    // top.
                    if (resType == "R")
                    {
                        e.Graphics.DrawLine(pencil, tabsX, tabsY + (tabsPanelTop / 2), tabsX + tabwidth, tabsY + (tabsPanelTop / 2));
                        pen = new Pen(Color.FromArgb(224, 224, 224), 1.0F);
                        e.Graphics.DrawLine(pen, tabsX, tabsY, tabsX, tabsY + tabsPanelTop);
                        e.Graphics.DrawLine(pen, tabsX + tabwidth, tabsY, tabsX + tabwidth, tabsY + tabsPanelTop);
                        e.Graphics.DrawLine(pen, tabsX, tabsY, tabsX + tabwidth, tabsY);
                    }

                    SizeF sizef = e.Graphics.MeasureString(language.GetText(47), tabFont);
                    // The label box is centred in the tab, then moved 10 pixels right to leave
                    // room for the 20×20 icon drawn 18 pixels left of the text. Example: tabsX 10,
                    // width 150, text 60 wide gives r.X = 10 + 75 − 30 + 10 = 65 and an icon at
                    // 47.
                    r = new RectangleF(tabsX + (tabwidth / 2) - (sizef.Width / 2) + 10, tabsY + 2, sizef.Width, tabsPanelTop);
                    if (resType == "R")
                    {
                        // The first tab's label comes from entry 47 of the language texts; white
                        // on the blue fill when selected, light blue otherwise.
                        e.Graphics.DrawString(language.GetText(47), tabFont, Brushes.White, r, sf);
                        e.Graphics.DrawImage(PelviRio.Properties.Resources.residents_white_20x20, r.X- 18, tabsY + (tabsPanelTop / 2) - 10);
                    }
                    else
                    {
                        e.Graphics.DrawString(language.GetText(47), tabFont, blueBrush, r, sf);
                        e.Graphics.DrawImage(PelviRio.Properties.Resources.residents_blue_20x20, r.X - 18, tabsY + (tabsPanelTop / 2) - 10);
                    }

                    //if the staff/entity tab is off, don't draw it 
                    if (settings.displayStaff)
                    {

                        // Each following tab moves right by tabwidth + tabsSep = 155 pixels, so
                        // tabs hidden by settings leave no gap.
                        tabsX += tabwidth + tabsSep;
                        Pen pencil2 = new Pen(Color.FromArgb(231, 231, 231), tabsPanelTop);
                        Brush greyBrush = new SolidBrush(Color.FromArgb(231, 231, 231));
                        //staff/entity tab
                        if (resType == "S")
                        {
                            e.Graphics.DrawLine(pencil2, tabsX, tabsY + (tabsPanelTop / 2), tabsX + tabwidth, tabsY + (tabsPanelTop / 2));
                            pen = new Pen(Color.FromArgb(255, 255, 255), 1.0F);
                            e.Graphics.DrawLine(pen, tabsX, tabsY, tabsX, tabsY + tabsPanelTop);
                            e.Graphics.DrawLine(pen, tabsX + tabwidth, tabsY, tabsX + tabwidth, tabsY + tabsPanelTop);
                            e.Graphics.DrawLine(pen, tabsX, tabsY, tabsX + tabwidth, tabsY);
                        }
                        // Unlike the other tabs, the staff tab label is fixed text and is not
                        // taken from the language tables.
                        sizef = e.Graphics.MeasureString("Staff/Other", tabFont);
                        r = new RectangleF(tabsX + (tabwidth / 2) - (sizef.Width / 2) + 10, tabsY + 2, sizef.Width, tabsPanelTop);
                        if (resType == "S")
                        {
                            e.Graphics.DrawString("Staff/Other", tabFont, Brushes.Black, r, sf);
                            e.Graphics.DrawImage(PelviRio.Properties.Resources.staffOther_black_20x20, r.X - 18, tabsY + (tabsPanelTop / 2) - 10);
                        }
                        else
                        {
                            e.Graphics.DrawString("Staff/Other", tabFont, greyBrush, r, sf);
                            e.Graphics.DrawImage(PelviRio.Properties.Resources.staffOther_grey_20x20, r.X - 18, tabsY + (tabsPanelTop / 2) - 10);
                        }
                    }

                    //if the emergency/off-premises tab is off, don't draw it 
                    if (settings.displayTabs == 1)
                    {
                        // The emergency and off-premises tabs both depend on displayTabs being 1
                        // and are laid out one after the other.
                        tabsX += tabwidth + tabsSep;

                        Pen pencil3 = new Pen(Color.FromArgb(192, 0, 0), tabsPanelTop);
                        Brush redBrush = new SolidBrush(Color.FromArgb(255, 0, 0));
                        //emergency tab
                        if (resType == "E")
                        {
                            e.Graphics.DrawLine(pencil3, tabsX, tabsY + (tabsPanelTop / 2), tabsX + tabwidth, tabsY + (tabsPanelTop / 2));
                            pen = new Pen(Color.FromArgb(224, 224, 224), 1.0F);
                            e.Graphics.DrawLine(pen, tabsX, tabsY, tabsX, tabsY + tabsPanelTop);
                            e.Graphics.DrawLine(pen, tabsX + tabwidth, tabsY, tabsX + tabwidth, tabsY + tabsPanelTop);
                            e.Graphics.DrawLine(pen, tabsX, tabsY, tabsX + tabwidth, tabsY);
                        }
                        sizef = e.Graphics.MeasureString(language.GetText(48), tabFont);
                        r = new RectangleF(tabsX + (tabwidth / 2) - (sizef.Width / 2) + 10, tabsY + 2, sizef.Width, tabsPanelTop);
                        if (resType == "E")
                        {
                            e.Graphics.DrawString(language.GetText(48), tabFont, Brushes.White, r, sf);
                        }
                        else
                        {
                            e.Graphics.DrawString(language.GetText(48), tabFont, redBrush, r, sf);
                        }
                        // The emergency icon is the same whether or not the tab is selected; only
                        // the label colour changes.
                        e.Graphics.DrawImage(PelviRio.Properties.Resources.emergency_20x20, r.X - 18, tabsY + (tabsPanelTop / 2) - 10);

                        tabsX += tabwidth + tabsSep;

                        Pen pencil4 = new Pen(Color.FromArgb(255, 255, 192), tabsPanelTop);
                        Brush yellowBrush = new SolidBrush(Color.FromArgb(255, 255, 192));
                        if (resType == "O")
                        {
                            e.Graphics.DrawLine(pencil4, tabsX, tabsY + (tabsPanelTop / 2), tabsX + tabwidth, tabsY + (tabsPanelTop / 2));
                            pen = new Pen(Color.FromArgb(224, 224, 224), 1.0F);
                            e.Graphics.DrawLine(pen, tabsX, tabsY, tabsX, tabsY + tabsPanelTop);
                            e.Graphics.DrawLine(pen, tabsX + tabwidth, tabsY, tabsX + tabwidth, tabsY + tabsPanelTop);
                            e.Graphics.DrawLine(pen, tabsX, tabsY, tabsX + tabwidth, tabsY);
                        }
                        // The off-premises label comes from entry 49; black on the pale yellow
                        // fill when selected, yellow otherwise.
                        sizef = e.Graphics.MeasureString(language.GetText(49), tabFont);
                        r = new RectangleF(tabsX + (tabwidth / 2) - (sizef.Width / 2) + 10, tabsY + 2, sizef.Width, tabsPanelTop);
                        if (resType == "O")
                        {
                            e.Graphics.DrawString(language.GetText(49), tabFont, Brushes.Black, r, sf);
                            e.Graphics.DrawImage(PelviRio.Properties.Resources.offPremises_black_20x20, r.X - 18, tabsY + (tabsPanelTop / 2) - 10);
                        }
                        else
                        {
                            e.Graphics.DrawString(language.GetText(49), tabFont, yellowBrush, r, sf);
                            e.Graphics.DrawImage(PelviRio.Properties.Resources.offPremises_yellow_20x20, r.X - 18, tabsY + (tabsPanelTop / 2) - 10);
                        }
                    }
                }

                // iX starts at the right edge. Each enabled icon takes 38 pixels plus a 4-pixel
                // gap, so icons stack leftwards in this order: switch console, package, scanner,
                // qwikCAM, qwikID, call forwarding, phone, lock, messaging. Example: width 800
                // with the first two enabled puts them at 762 and 720.
                int iX = picDirHeader.Width;

                //switch console button
                if (settings.switchConsole)
                {
                    iX -= 38;
                    // tabsY is reused here as the icon top: tabsPanelTop plus a small offset per
                    // image (+1, +2 or −3) to line up images of different heights.
                    tabsY = tabsPanelTop + 1;
                    if (switchConsoleLedOn)
                    {
                        // The console image reflects switchConsoleLedOn, giving a lit and an unlit
                        // state.
                        e.Graphics.DrawImage(PelviRio.Properties.Resources.switchConsoleButton2On_36x28, iX, tabsY);
                    }
                    else
                    {
                        e.Graphics.DrawImage(PelviRio.Properties.Resources.switchConsoleButton2Off_36x28, iX, tabsY);
                    }
                    iX -= 4;
                }

                //package button
                if ((settings.canEditMailRoom) && (settings.displayPackageIcon))
                {
                    iX -= 38;
                    tabsY = tabsPanelTop;
                    e.Graphics.DrawImage(PelviRio.Properties.Resources.package_36x30, iX, tabsY);
                    iX -= 4;
                }

                //scanner button
                if ((settings.canEditMailRoom) && (settings.scanPackages))
                {
                    iX -= 38;
                    tabsY = tabsPanelTop;
                    e.Graphics.DrawImage(PelviRio.Properties.Resources.scanner_36x28, iX, tabsY);
                    iX -= 4;
                }

                //qwikCAM
                if (settings.displayQwikCAM)
                {
                    iX -= 38;
                    tabsY = tabsPanelTop;
                    e.Graphics.DrawImage(PelviRio.Properties.Resources.qwikCamButton3_36x28, iX, tabsY);
                    iX -= 4;
                }

                //qwikID
                if ((settings.telQwikID) && (callers.Count > 0))
                {
                    iX -= 38;
                    tabsY = tabsPanelTop + 1;
                    e.Graphics.DrawImage(PelviRio.Properties.Resources.qwikIdButton_36x28, iX, tabsY);
                    iX -= 4;
                }

                //call forwarding
                if (settings.callForwarding)
                {
                    iX -= 38;
                    tabsY = tabsPanelTop + 1;
                    // The call-forwarding image shows the current result of CallForwardingEnabled,
                    // checked again on every paint.
                    if (CallForwardingEnabled())
                    {
                        e.Graphics.DrawImage(PelviRio.Properties.Resources.callForwardOn_27x27, iX, tabsY);
                    }
                    else
                    {
                        e.Graphics.DrawImage(PelviRio.Properties.Resources.callForwardOff_27x27, iX, tabsY);
                    }
                    iX -= 4;
                }

                //telephone
                if (settings.usingVoIP)
                {
                    iX -= 38;
                    tabsY = tabsPanelTop - 3;
                    e.Graphics.DrawImage(PelviRio.Properties.Resources.phone_35x35, iX, tabsY);
                    iX -= 4;
                }

                //lock lock
                if (settings.lockDirectory)
                {
                    iX -= 38;
                    tabsY = tabsPanelTop + 1;
                    e.Graphics.DrawImage(PelviRio.Properties.Resources.lockButton_36x28, iX, tabsY);
                    iX -= 4;
                }

                //text messenging
                if (settings.usingMessaging)
                {
                    iX -= 38;
                    tabsY = tabsPanelTop + 2;
                    e.Graphics.DrawImage(PelviRio.Properties.Resources.textIcon_35x26, iX, tabsY);
                    iX -= 4;
                }

                //display errors icon
                if (CheckToDrawErrors())
                {
                    // The error icon does not use the right-to-left row; it always sits 17 pixels
                    // from the right edge at the very top.
                    iX = picDirHeader.Width - 17;
                    tabsY = 1;
                    e.Graphics.DrawImage(PelviRio.Properties.Resources.alert_16x16, iX, tabsY);
                }

                //STR drawing
                if (settings.usingSTR)
                {
                    // The STR phone icon is drawn at the top-left corner only while a call is
                    // active, red when strLineActive is 0.
                    if (STRHasAnActiveCall())
                    {
                        iX = 2;
                        tabsY = 2;
                        if (strLineActive == 0)
                        {
                            //draws the active call icon as red
                            e.Graphics.DrawImage(PelviRio.Properties.Resources.phone_red_35x35, iX, tabsY);
                        }
                        else
                        {
                            e.Graphics.DrawImage(PelviRio.Properties.Resources.phone_35x35, iX, tabsY);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                GlobalClass.Log("picDirHeader_Paint Error - " + ex.Message);
            }
        }

        /// <summary>
        /// The keyboard background is painted whether or not the keyboard is shown.
        /// </summary>
        private void picKeyboardBG_Paint(object sender, PaintEventArgs e)
        {
            //must draw keyboard regardless of dispalying keyboard
            DrawKeyboardBackground2(e);
        }

        /// <summary>
        /// One-shot: plays the welcome prompt 02.wav and, when a modem, serial port or STR is in
        /// use, schedules the 03.wav contact prompt eight seconds later through tmrPlayContact.
        /// KeyPressed cancels this timer if a key comes first.
        /// </summary>
        private void tmrPlayWelcome_Tick(object sender, EventArgs e)
        {
            tmrPlayWelcome.Enabled = false;
            PlaySound("02.wav", true);
            //if serialComm, modem, or STR is active...
            if ((settings.usingModem) || (settings.usingSerialCommPort) || (settings.usingSTR))
            {
                //play the user to push the call button message
                tmrPlayContact.Interval = 8000;
                tmrPlayContact.Enabled = true;
            }
        }

        //the close button pressed
        private void CloseButton()
        {
            // Reads the last four characters of letterStr2 as a command, or "CLEAN" from the last
            // five. Example: "12EDIT" gives "EDIT"; "XCLEAN" first gives "LEAN", then "CLEAN".
            // Buffers shorter than four characters give "", which takes the default case.
            string tenantAccessType = "";

            //if tenant access code has been entered...
            if (tmrTenantAccess.Enabled)
            {
                // Tenant access mode ends before the command is read, so its timer never carries
                // on past a close press.
                ResetTenantAccess();
            }

            if (letterStr2.Length >= 4)
            {
                tenantAccessType = letterStr2.Substring(letterStr2.Length - 4, 4);
            }

            if (letterStr2.Length >= 5)
            {
                if (letterStr2.Substring(letterStr2.Length - 5, 5) == "CLEAN")
                {
                    tenantAccessType = "CLEAN";
                }
            }

            switch (tenantAccessType)
            {
                case "EXIT":
                    // With security codes on, each command opens the security code panel with its
                    // own code ("0" exit, "1" zone, "2" editor, "3" log viewer) instead of acting
                    // at once.
                    if (UsingSecurityCodes(1))
                    {
                        ShowSecCodePanel("0");
                    }
                    else
                    {
                        // CloseAE is the exit step; the editor and log viewer branches also call
                        // it once their program has started.
                        CloseAE();
                    }
                    break;
                case "ZONE":
                    if (UsingSecurityCodes(1))
                    {
                        ShowSecCodePanel("1");
                    }
                    else
                    {
                        // The overlay is raised before the welcome screen, so picWelcome_MouseDown
                        // ignores touches while zones change.
                        bgOverlayOn = true;
                        DisplayWelcomeScreen();
                        ChangeZones();
                    }
                    break;
                case "EDIT":
                    // The editor and log viewer must be in the application folder; if the file is
                    // missing nothing happens, and the letter buffers keep their contents.
                    string shellPath = AppLocation() + "PelviRioEditor.exe";
                    if (File.Exists(shellPath))
                    {
                        if (UsingSecurityCodes(1))
                        {
                            ShowSecCodePanel("2");
                        }
                        else
                        {
                            // This app closes only if Shell reports that the program started.
                            if (Shell(shellPath))
                            {
                                CloseAE();
                            }
                        }
                    }
                    break;
                case "VIEW":
                case "LOGS":
                    shellPath = AppLocation() + "PelviRioLogViewer.exe";
                    if (File.Exists(shellPath))
                    {
                        if (UsingSecurityCodes(1))
                        {
                            ShowSecCodePanel("3");
                        }
                        else
                        {
                            if (Shell(shellPath))
                            {
                                CloseAE();
                            }
                        }
                    }
                    break;
                case "WIPE":
                case "CLEAN":
                    // Wipe mode: sets clean and the overlay, shows the welcome screen and starts
                    // tmrClean; the buffers are not cleared here.
                    clean = true;
                    bgOverlayOn = true;
                    DisplayWelcomeScreen();
                    tmrClean.Enabled = true;
                    break;
                default:
                    // With typed text, the first close press clears both buffers and reloads the
                    // list; a press with both buffers empty goes back to the welcome screen.
                    if ((letterStr != "") || (letterStr2 != ""))
                    {
                        letterStr = "";
                        letterStr2 = "";
                        LoadNames(false, false);
                    }
                    else
                    {
                        //show welcome screen
                        DisplayWelcomeScreen();
                    }

                    // The call box closes after either branch of the default case.
                    CloseCallBox();
                    break;
            }
        }

        /// <summary>
        /// Returns the kiosk to its idle state. An empty language becomes the default; any other
        /// non-default language starts tmrLanguageReset so it reverts later. Prompt timers,
        /// switches, cameras, tenant access and the directory are then shut down before picWelcome
        /// is shown.
        /// </summary>
        private void DisplayWelcomeScreen()
        {
            //stop any sounds being played
            sPlayer.Stop();

            if (language.currentLang == "")
            {
                //set it to the current default lang
                language.currentLang = language.defaultLang;
            }
            else if (language.currentLang != language.defaultLang)
            {
                // A chosen non-default language stays on the welcome screen until tmrLanguageReset
                // fires.
                tmrLanguageReset.Enabled = true;
            }

            //stop any timers
            tmrPlayWelcome.Enabled = false;
            tmrPlayContact.Enabled = false;
            //if any switches are on, close them
            pnlSwitches.Visible = false;
            //close qwikCams, if enabled
            CloseQwikCams();
            // Tenant access is reset every time, so a half-typed access session never survives a
            // return to the welcome screen.
            ResetTenantAccess();
            //reset directory
            tmrDirMove.Enabled = false;
            //dont show welcome screen if directory is shown
            pnlDirectory.Visible = false;
            picWelcome.Visible = true;
            //check to see if any panels are open, if so, close, then show the welcomepanel
            CheckForOpenPanels();
            // SetPanel runs after CheckForOpenPanels, so layout is applied once the other panels
            // are closed.
            SetPanel();
            // If the keyboard is normally hidden and was opened with the keyboard button, that
            // state is cleared and the directory dimensions are recalculated.
            if ((settings.hideKeyboard) && (keyButPressed))
            {
                keyButPressed = false;
                SetPicDirectoryDimensions();
            }
        }

        /// <summary>
        /// Shows the loading panel with msg. With hideAnim, the label moves to (60,150) in 15-point
        /// text; otherwise it sits beside the animation at (192,184) in 20-point text. Language and
        /// tenant access are left as they are. Errors are logged.
        /// </summary>
        private void DisplayLoadingScreen(string msg, bool hideAnim)
        {
            try
            {
                //stop any sounds being played
                sPlayer.Stop();
                //stop any timers
                tmrPlayWelcome.Enabled = false;
                tmrPlayContact.Enabled = false;
                tmrDirMove.Enabled = false;
                pnlDirectory.Visible = false;
                picWelcome.Visible = false;
                lblLoading.Text = msg;
                if (hideAnim)
                {
                    picLoadingAnim.Visible = false;
                    lblLoading.Left = 60;
                    lblLoading.Top = 150;
                    lblLoading.Font = new Font("Tahoma", 15F);
                }
                else
                {
                    picLoadingAnim.Visible = true;
                    lblLoading.Left = 192;
                    lblLoading.Top = 184;
                    lblLoading.Font = new Font("Tahoma", 20F);
                }
                pnlLoading.Visible = true;
                // BringToFront keeps the loading panel above anything SetPanel leaves visible.
                pnlLoading.BringToFront();
                SetPanel();
            }
            catch (Exception ex)
            {
                GlobalClass.Log("DisplayLoadingScreen Error - " + ex.Message);
            }
        }

        /// <summary>
        /// Fires once after the inactivity period set in ResetWelcomeTimer.
        /// </summary>
        private void tmrShowWelcome_Tick(object sender, EventArgs e)
        {
            tmrShowWelcome.Enabled = false;
            //show welcome screen
            DisplayWelcomeScreen();
        }

        /// <summary>
        /// welcomeTime is in seconds; 0 or less turns off the automatic return. Example: 30 gives a
        /// 30000 ms interval. Disabling first restarts the countdown from zero.
        /// </summary>
        private void ResetWelcomeTimer()
        {
            //stop the current timer
            tmrShowWelcome.Enabled = false;
            //set it based on the entries time
            if (settings.welcomeTime > 0)
            {
                tmrShowWelcome.Interval = settings.welcomeTime * 1000;
                tmrShowWelcome.Enabled = true;
            }
        }

        /// <summary>
        /// Reads WelcomeTime for the current entry with a parameterised query. The value is read
        /// with GetInt16, so any other column type throws; that is logged and 0 is returned. A
        /// missing row also gives 0. The connection is disposed in finally, and the reader and
        /// command are disposed only on success.
        /// </summary>
        private int GetWelcomeTime()
        {
            int welcomeTime = 0;
            SqlCommand cmd;
            SqlDataReader rs;
            SqlConnection cn = new DatabaseConnection().cn;

            try
            {
                cmd = new SqlCommand("Select WelcomeTime From Entries Where entryId = @entryId", cn);
                cmd.Parameters.AddWithValue("@entryId", GlobalClass.entryId);
                rs = cmd.ExecuteReader();
                if (rs.Read())
                {
                    welcomeTime = rs.GetInt16(0);
                }
                rs.Close();
                rs.Dispose();
                cmd.Dispose();
            }
            catch (Exception ex)
            {
                GlobalClass.Log("GetWelcomeTime Error - " + ex.Message);
            }
            finally
            {
                cn.Dispose();
            }
            return welcomeTime;
        }

        /// <summary>
        /// One-shot contact prompt; 03.wav is skipped when the names list is empty.
        /// </summary>
        private void tmrPlayContact_Tick(object sender, EventArgs e)
        {
            tmrPlayContact.Enabled = false;
            //if there are names in the table, prompt the user to choose a name and contact
            //otherwise, do not play
            if (names.Count > 0)
            {
                PlaySound("03.wav", true);
            }
        }

        /// <summary>
        /// Rebuilds langButtons from the entry's languages in alphabetical order. If no default
        /// language is set yet, the first one read becomes the default. On error the list may be
        /// partly filled and the error is logged.
        /// </summary>
        private void LoadLanguageButtons()
        {
            SqlCommand cmd;
            SqlDataReader rs;
            SqlConnection cn = new DatabaseConnection().cn;
            langButtons.Clear();

            try
            {
                cmd = new SqlCommand("Select language From Languages Where entryId = @entryId Order By language", cn);
                cmd.Parameters.AddWithValue("@entryId", GlobalClass.entryId);
                rs = cmd.ExecuteReader();
                while (rs.Read())
                {
                    string lang = rs.GetString(0);
                    // The default is set only from the first row and only when defaultLang is
                    // still empty, so a default set earlier is never replaced here.
                    if ((langButtons.Count == 0) && (language.defaultLang == ""))
                    {
                        language.defaultLang = lang;
                    }
                    langButtons.Add(lang);
                }
                rs.Close();
                rs.Dispose();
                cmd.Dispose();
            }
            catch (Exception ex)
            {
                GlobalClass.Log("LoadLanguageButtons Error - " + ex.Message);
            }
            finally
            {
                cn.Dispose();
            }
        }

        private void DrawLanguageButtons(PaintEventArgs e)
        {
            try
            {
                if (langButtons.Count > 0)
                {
                    // The current language gets no button, so "slot" counts only the drawn
                    // buttons. CheckLanguageButton must count the same way for hit-testing to
                    // match.
                    int slot = 0;
                    // Languages are compared in lower case, so a current language stored in a
                    // different case still gets no button.
                    for (int i = 0; i < langButtons.Count; i++)
                    {
                        if (langButtons[i].ToLower() != language.currentLang.ToLower())
                        {
                            DrawLanguageButton(e, langButtons[i], slot);
                            slot++;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                GlobalClass.Log("DrawLanguageButtons Error - " + ex.Message);
            }
        }

        /// <summary>
        /// Draws one language button in drawn position b. Buttons are spaced 65 pixels apart and
        /// centred on the full langButtons.Count, not on the number drawn. Example: height 600 and
        /// three languages give slot 0 at 300 − 130/2 = 235 and slot 1 at 300. Errors are
        /// swallowed.
        /// </summary>
        private void DrawLanguageButton(PaintEventArgs e, string lang, int b)
        {
            try
            {
                int iW = picWelcome.Width;
                int iH = picWelcome.Height;
                float fontSize = 20;
                // Below 800 pixels of width the label font drops to 16 points and the button moves
                // 35 pixels toward the right edge.
                if (iW < 800)
                {
                    fontSize = 16;
                }
                Font f;
                StringFormat s = new StringFormat();
                RectangleF r;
                //move lange button left if the logo is hidden on a smaller resolution
                int hideX = 0;
                if (iW < 800)
                {
                    hideX = 35;
                }

                int bH = 65;
                // Text starts at iW − 183, 41 pixels into the 225-pixel image, which leaves room
                // for the flag drawn 9 pixels in.
                int bX = iW - 183 + hideX;

                int bY = (iH / 2) - (((langButtons.Count - 1) * bH) / 2);
                bY += (b * bH);

                e.Graphics.DrawImage(PelviRio.Properties.Resources.rightButtonGray_225x50, iW - 224 + hideX, bY);
                e.Graphics.DrawImage(language.GetFlag(lang), iW - 224 + 9 + hideX, bY + 9);
                s.Alignment = StringAlignment.Near;
                s.LineAlignment = StringAlignment.Center;
                f = new Font("Microsoft Sans Serif", fontSize);
                r = new RectangleF(bX, bY, iW - bX, 50);
                // The label is text entry 0 in the button's own language, so each button is
                // captioned in its own language.
                e.Graphics.DrawString(language.GetText(0, lang), f, Brushes.White, r, s);
            }
            catch { }
        }

        /// <summary>
        /// Hit-tests the language buttons with the same layout as DrawLanguageButton: a 225×50 box
        /// starting at iW − 224 + hideX, and b counted only for non-current languages. The first
        /// hit calls LanguageClick and stops the loop; a miss or an exception returns false.
        /// </summary>
        private bool CheckLanguageButton(int cX, int cY)
        {
            bool buttonPressed = false;
            try
            {
                if (langButtons.Count > 0)
                {
                    int b = 0;
                    for (int i = 0; i < langButtons.Count; i++)
                    {
                        if (langButtons[i].ToLower() != language.currentLang.ToLower())
                        {
                            int iW = picWelcome.Width;
                            int iH = picWelcome.Height;
                            //move lange button left if the logo is hidden on a smaller resolution
                            int hideX = 0;
                            if (iW < 800)
                            {
                                hideX = 35;
                            }
                            int bH = 65;
                            int bX = iW - 224 + hideX;
                            int bY = (iH / 2) - (((langButtons.Count - 1) * bH) / 2);
                            bY += (b * bH);
                            // The box includes both edges, so a 225-pixel image gives 226 pixels
                            // of hit width and a 50-pixel height gives 51.
                            if ((cX >= bX) && (cX <= (bX + 225)))
                            {
                                if ((cY >= bY) && (cY <= (bY + 50)))
                                {
                                    LanguageClick(langButtons[i]);
                                    buttonPressed = true;
                                    break;
                                }
                            }
                            // b goes up only for languages that get a button, the same as slot in
                            // DrawLanguageButtons.
                            b++;
                        }
                    }
                }
            }
            catch { }
            return buttonPressed;
        }

        /// <summary>
        /// Switches the current language. For a non-default language, tmrLanguageReset is turned
        /// off and on, which restarts its countdown. Then the welcome picture is repainted and
        /// either the 23.wav voice prompt or a plain tone is played.
        /// </summary>
        private void LanguageClick(string lang)
        {
            tmrLanguageReset.Enabled = false;
            language.currentLang = lang;
            if (language.currentLang.ToLower() != language.defaultLang.ToLower())
            {
                tmrLanguageReset.Enabled = true;
            }
            picWelcome.Invalidate();
            if (settings.voicePrompts)
            {
                PlaySound("23.wav", true);
            }
            else
            {
                PlaySound("tone.wav", false);
            }
        }

        /// <summary>
        /// One-shot: restores the default language and repaints the welcome picture with it.
        /// </summary>
        private void tmrLanguageReset_Tick(object sender, EventArgs e)
        {
            tmrLanguageReset.Enabled = false;
            language.currentLang = language.defaultLang;
            picWelcome.Invalidate();
        }

        /// <summary>
        /// The delivery button is drawn only when both the serial port and the welcome-button
        /// setting are on. It sits 150 pixels above the bottom, right-aligned, with the text 29
        /// pixels into the green image. Errors are swallowed.
        /// </summary>
        private void DrawDeliveryButton(PaintEventArgs e)
        {
            if (!settings.usingSerialCommPort)
            {
                return;
            }
            if (!settings.usingWelcomeButton)
            {
                return;
            }

            try
            {
                int iW = picWelcome.Width;
                int iH = picWelcome.Height;
                float fontSize = 20;
                Font f;
                StringFormat s = new StringFormat();
                RectangleF r;
                int bX = iW - 195;
                int bY = iH - 150;
                e.Graphics.DrawImage(PelviRio.Properties.Resources.rightButtonGreen_225x50, iW - 224, bY);
                s.Alignment = StringAlignment.Near;
                s.LineAlignment = StringAlignment.Center;
                f = new Font("Microsoft Sans Serif", fontSize);
                r = new RectangleF(bX, bY, 225, 50);
                e.Graphics.DrawString(settings.welcomeButtonLabel, f, Brushes.White, r, s);
            }
            catch { }
        }

        /// <summary>
        /// Hit-tests the delivery button on the same rectangle as DrawDeliveryButton and under the
        /// same two settings.
        /// </summary>
        private bool CheckDeliveryButton(int cX, int cY)
        {
            bool buttonPressed = false;
            if (!settings.usingSerialCommPort)
            {
                return buttonPressed;
            }
            if (!settings.usingWelcomeButton)
            {
                return buttonPressed;
            }

            try
            {
                int iW = picWelcome.Width;
                int iH = picWelcome.Height;
                int bH = 50;
                int bX = iW - 224;
                int bY = iH - 150;
                if ((cX >= bX) && (cX <= (bX + 225)))
                {
                    if ((cY >= bY) && (cY <= (bY + (bH))))
                    {
                        // While tmrDeliveryButton runs, further presses are still reported as
                        // handled but play no tone and do not call ActivateDeliveryButton again.
                        if (!tmrDeliveryButton.Enabled)
                        {
                            PlaySound("tone.wav", false);
                            ActivateDeliveryButton();
                            tmrDeliveryButton.Enabled = true;
                        }
                        buttonPressed = true;
                    }
                }
            }
            catch { }
            return buttonPressed;
        }

        /// <summary>
        /// Touches are ignored while bgOverlayOn is set. Otherwise the error panel is hidden and
        /// the touch is offered in turn to the language buttons, the delivery button, the error
        /// icon and the weather area; only a touch none of them takes closes the welcome screen.
        /// </summary>
        private void picWelcome_MouseDown(object sender, MouseEventArgs e)
        {
            if (bgOverlayOn)
            {
                return;
            }
            pnlErrors.Visible = false;
            if (!CheckLanguageButton(e.X, e.Y))
            {
                if (!CheckDeliveryButton(e.X, e.Y))
                {
                    if (CheckErrorButton(e.X, e.Y, false))
                    {
                        DisplayErrors();
                    }
                    else if (CheckWeatherButton(e.X, e.Y))
                    {
                        DisplayWeather();
                    }
                    else
                    {
                        CloseWelcomeScreen();
                    }
                }
            }
        }

        //display weathermap on another thread
        private void bgwWeather_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // When the background weather work finishes, the welcome picture is repainted so the
            // result can be drawn.
            picWelcome.Invalidate();//force an repaint
        }

        #region Cameras

        /// <summary>
        /// Opens the named capture device and returns true only if the second Start succeeds. A
        /// device that is not found returns false without logging. The camera is started once, then
        /// after 250 ms the requested format is applied if found, and it is started again; success
        /// waits a further 500 ms.
        /// </summary>
        private bool LoadCamera(AxVIDEOCAPLib.AxVideoCap camera, string cameraName, string cameraFormat)
        {
            bool Cam_loaded = false;
            try
            {
                short deviceNo = ((VIDEOCAPLib.IDevices)camera.Devices).FindDevice(cameraName);
                if (deviceNo > -1)
                {
                    camera.Device = deviceNo;
                    camera.ShowDateTime = false;
                    camera.Start();
                    Pause(250);

                    short videoFormat = ((VIDEOCAPLib.IVideoFormats)camera.VideoFormats).FindVideoFormat(cameraFormat);
                    if (videoFormat > -1)
                    {
                        camera.VideoFormat = videoFormat;
                    }
                    if (camera.Start() > -1)
                    {
                        Cam_loaded = true;
                        Pause(500);
                    }
                    else
                    {
                        GlobalClass.Log("Could not start camera - " + cameraName + " - " + cameraFormat);
                    }
                }
            }
            catch (Exception ex)
            {
                GlobalClass.Log("LoadCamera Error - " + ex.Message);
            }
            return Cam_loaded;
        }
        #endregion

        #region IP Camera
        /// <summary>
        /// Threaded log entry with no preset primary image; the signature argument is passed on as
        /// image2.
        /// </summary>
        public void DBLog(long resId, string action, string data, string signature)
        {
            DBLog(resId, action, data, true, "", signature);
        }

        public void DBLog(long resId, string action, string data, bool useThread)
        {
            DBLog(resId, action, data, useThread, "", "");
        }

        public void DBLog(long resId, string action, string data, bool useThread, string image)
        {
            DBLog(resId, action, data, useThread, image, "");
        }

        /// <summary>
        /// With useThread, the work is queued on the thread pool and the caller returns at once;
        /// otherwise DBLogT runs on the calling thread. Neither path returns the new log id.
        /// </summary>
        public void DBLog(long resId, string action, string data, bool useThread, string image, string image2)
        {
            
            if (useThread)
            {
                ThreadPool.QueueUserWorkItem(new WaitCallback((o) => { DBLogT(resId, action, data, image, image2); }));
            }
            else
            {
                DBLogT(resId, action, data, image, image2);
            }
        }

        /// <summary>
        /// Fills in missing images, then saves the entry. With an empty image: a still is
        /// downloaded from an IP camera that is not MJPEG, a local snapshot is taken when there is
        /// no IP camera URL, and nothing is taken for an MJPEG camera. Every exception is
        /// swallowed, so a failed log leaves no trace.
        /// </summary>
        private void DBLogT(long resId, string action, string data, string image, string image2)
        {
            try
            {
                if ( image == "" )
                {
                    if (settings.ipCamURL != "")
                    {
                        if (!settings.ipCamURL_Mjpeg)
                        {
                            image = DownloadIPCamStillImage(settings.entryName);
                        }
                    }
                    else
                    {
                        image = TakePhoto(vidEntry, settings.entryName, 0);
                    }
                }

                if (image2 == "")
                {
                    // image2 comes from the first remote camera marked secondCamera; Hashtable
                    // enumeration order is not defined, so with several marked cameras which one
                    // is used is not fixed.
                    foreach (DictionaryEntry de in vidRemoteCamHash)
                    {
                        RemoteCam rCam = (RemoteCam)de.Value;
                        if (rCam.secondCamera)
                        {
                            image2 = TakePhoto(rCam, rCam.cameraLoc, 0);
                            break;
                        }
                    }
                }

                //if no primary camera and there is a secondary cameras, do a save of the secondary to the log2
                if ((image == "") && (image2 != "") && (settings.ipCamURL == ""))
                {
                    image = image2;
                    image2 = "";
                }

                // The id returned by DBLogSave is needed below to attach a later MJPEG frame to
                // this same entry.
                long dblogId = GlobalClass.DBLogSave(resId, action, data, image, image2);

                //if no file is associated with the log, meaning that the action type was a webcam feed
                if ((image == "") && (settings.ipCamURL != "") && (settings.ipCamURL_Mjpeg))
                {
                    //capture the next image and save it to this log
                    m_mjpeg_log.id = dblogId;
                    m_mjpeg_log.resId = resId;
                    m_mjpeg_log.action = action;
                    m_mjpeg_log.data = data;
                    m_mjpeg_log.logNextImage = true;
                    m_mjpeg_log.ParseStream(new Uri(settings.ipCamURL));
                }
            }
            catch { }
        }
        #endregion

        /// <summary>
        /// Saves a JPEG snapshot and returns its path, or "" when settings.camera is off, the
        /// snapshot fails or an exception occurs (logged). A quality of 0 or less becomes 90. The
        /// file goes in the photos folder under appDataPath, named from cameraLoc, the MMddyy date
        /// and the current millisecond (0–999).
        /// </summary>
        private string TakePhoto(AxVIDEOCAPLib.AxVideoCap camera, string cameraLoc, short quality)
        {
            string fileName = "";
            //set the video format, add event responses to the snapshot code
            //need to make sure the values are good (i.e. not negative or too large)
            short qual = 90;
            if (quality > 0)
            {
                qual = quality;
            }
            try
            {
                if (settings.camera)
                {
                    //gets the photos folder set in appdata
                    //quality values ranging from 1-100
                    string fileNameAndPath = GlobalClass.appDataPath + "photos\\" + cameraLoc + "_" + DateTime.Now.ToString("MMddyy") + "_" + DateTime.Now.Millisecond.ToString() + ".jpg";
                    // The path is returned only when SnapShotJPEG reports success, so callers can
                    // test for "".
                    if (camera.SnapShotJPEG(fileNameAndPath, qual))
                    {
                        fileName = fileNameAndPath;
                    }
                }
            }
            catch (Exception ex)
            {
                GlobalClass.Log("TakePhoto Error - " + ex.Message);
            }
            return fileName;
        }
    }
}
