/*
 * Scales and shows resident photos, runs the call-box side panels (tenant photo, notes, packages,
 * message), records package arrivals and pickups, and sends messages and package notices.
 * ResizePhoto scales an image file to a target box, caches the scaled bitmap and its path for each
 * photo kind, then shows the matching control; the QwikID photo panel closes on click or after a
 * 30-second timer. The side panels share one tab picture, one drop shadow and the call-box and
 * welcome timers: opening a panel first closes the others and stops those timers, and closing a
 * panel restarts them. Package rows live in the Packages and Packages_Types tables; each add or
 * pickup is also queued in UpdateQueue and logged. packageAdded holds the first package id added
 * while the panel is open, so CheckForAddedPackages can send one combined notice when the panel
 * closes.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Drawing;
using System.Linq;
using System.Management;
using System.Net.Sockets;
using System.Runtime.InteropServices.ComTypes;
using System.Security.Cryptography;
using System.Text;
using System.Timers;
using System.Threading;
using System.Windows.Forms;
using System.Text.RegularExpressions;
using ZXing;
using Newtonsoft.Json;
using System.Media;

namespace PelviRio
{
    public partial class frmMain : System.Windows.Forms.Form
    {    
        /// <summary>
        /// The flags pick which cache, target box and control are used; the if/else chains below
        /// test them in the order QwikID, call box, input call.
        /// </summary>
        private void ResizePhoto(string f, bool qwikIDPhoto, bool callBoxPhoto, bool inputCallPhoto)
        {
            // Target box: 400x300 for QwikID and call-box photos, and the current size of
            // picSTRPhoto for input-call photos.
            int maxWidth = 0;
            int maxHeight = 0;
            if ((qwikIDPhoto) || (callBoxPhoto))
            {
                maxWidth = 400;
                maxHeight = 300;
            }
            else if (inputCallPhoto)
            {
                maxWidth = picSTRPhoto.Width;
                maxHeight = picSTRPhoto.Height;
            }
            try
            {
                // doIt becomes true when f is the same path last scaled for the chosen kind; the
                // cached bitmap is then reused and only the show step below runs.
                bool doIt = false;
                if ((qwikIDPhoto) && (lQwikIDPhoto == f))
                {
                    doIt = true;
                }
                if ((callBoxPhoto) && (lCallBoxPhoto == f))
                {
                    doIt = true;
                }
                if ((inputCallPhoto) && (lInputCallPhoto == f))
                {
                    doIt = true;
                }
                if (!doIt)
                {
                    // The Bitmap is built from an in-memory copy of the file's bytes, so the
                    // Bitmap does not read the file after ReadAllBytes returns.
                    Bitmap bmp = new Bitmap(new MemoryStream(File.ReadAllBytes(f)));
                    int width = bmp.Width;
                    int height = bmp.Height;
                    //Increase photo if smaller than max size
                    if ((inputCallPhoto) && ((width < maxWidth) && (height < maxHeight)))
                    {
                        height = (height * maxWidth) / width;
                        width = maxWidth;
                    }
                    //Resize to fit if greater than max size
                    if (width > maxWidth)
                    {
                        height = (height * maxWidth) / width;
                        width = maxWidth;
                    }
                    if (height > maxHeight)
                    {
                        width = (width * maxHeight) / height;
                        height = maxHeight;
                    }
                    Size size = new Size(width, height);
                    if (qwikIDPhoto)
                    {
                        // new Bitmap(bmp, size) draws a scaled copy, so the source bmp can be
                        // disposed further down while the cache keeps its own image.
                        tQwikIDPhoto = new Bitmap(bmp, size);
                        lQwikIDPhoto = f;
                        //position photo on panel
                        picPhoto.Width = width;
                        picPhoto.Height = height;
                        picPhoto.Left = 0;
                        picPhoto.Top = 13;
                        pnlPhoto.Width = picPhoto.Width;
                        pnlPhoto.Height = 13 + picPhoto.Height;
                        pnlPhoto.Left = WindowWidth() - pnlPhoto.Width;
                        pnlPhoto.Top = 85;
                        lblPhoto.Left = pnlPhoto.Width - lblPhoto.Width - 3;
                    }
                    else if (callBoxPhoto)
                    {
                        tCallBoxPhoto = new Bitmap(bmp, size);
                        lCallBoxPhoto = f;
                    }
                    else if (inputCallPhoto)
                    {
                        tInputCallPhoto = new Bitmap(bmp, size);
                        lInputCallPhoto = f;
                    }
                    bmp.Dispose();
                }
                // The show step runs both after fresh scaling and when the cache is reused.
                if (qwikIDPhoto)
                {
                    pnlPhoto.Visible = true;
                    pnlPhoto.BringToFront();
                    //Timer to automatically close photo
                    tmrPhoto.Interval = 30000;
                    tmrPhoto.Enabled = true;
                    picPhoto.Invalidate();
                }
                else if (callBoxPhoto)
                {
                    // The call box shows only a contact icon with an empty Tag; picPhotoId_Click
                    // takes an empty Tag to mean "show the resident photo table" rather than the
                    // QwikID photo.
                    picPhotoId.Image = PelviRio.Properties.Resources.contact_60x47;
                    picPhotoId.Visible = true;
                    picPhotoId.Tag = "";
                    ToolTip ToolTip1 = new ToolTip();
                    ToolTip1.SetToolTip(this.picPhotoId, "Click to view Tenant Photo.");
                }
                else if (inputCallPhoto)
                {
                    picSTRPhoto.Visible = true;
                }
            }
            catch (Exception ex)
            {
                // A file that can't be read or decoded ends up here, so nothing new is shown and
                // the previous cache entry and path stay as they were.
                GlobalClass.Log("ResizePhoto Error - " + ex.Message);
            }
        }
        private void picPhoto_Click(object sender, EventArgs e)
        {
            ClosePhoto();
        }
        private void lblPhoto_Click(object sender, EventArgs e)
        {
            ClosePhoto();
        }
        private void pnlPhoto_Click(object sender, EventArgs e)
        {
            ClosePhoto();
        }
        /// <summary>
        /// Disabling the timer first keeps an elapse that is still pending from firing later; the
        /// m_mjpeg stream is stopped together with hiding the panel.
        /// </summary>
        private void ClosePhoto()
        {
            tmrPhoto.Enabled = false;
            pnlPhoto.Visible = false;
            m_mjpeg.StopStream();
        }
        private void TimerPhoto(Object source, ElapsedEventArgs e)
        {
            // The elapsed handler's signature is that of System.Timers.Timer, which may run off
            // the UI thread, so the close is marshalled onto the form's thread through Invoke.
            this.Invoke(new EventHandler(delegate
            {
                ClosePhoto();
            }));
        }
        private void picPhoto_Paint(object sender, PaintEventArgs e)
        {
            try
            {
                // tQwikIDPhoto is the scaled copy from ResizePhoto, and picPhoto is sized to it
                // there, so drawing at 0,0 fills the box.
                if (tQwikIDPhoto != null)
                {
                    e.Graphics.DrawImage(tQwikIDPhoto, 0, 0);
                }
            }
            catch (System.Exception ex)
            {
                GlobalClass.Log("picPhoto_Paint Error - " + ex.Message);
            }
        }
        /// <summary>
        /// Deletes every .jpg directly inside the photos folder through GlobalClass.KillFile;
        /// subfolders are not searched, and a missing folder throws and is only logged.
        /// </summary>
        private void ClearOutOldJPEGs()
        {
            try
            {
                // The folder name is appended to appDataPath directly, so appDataPath needs its
                // trailing separator for this to name the photos folder.
                string path = GlobalClass.appDataPath + @"photos\";
                DirectoryInfo dir = new DirectoryInfo(path);
                //Get all jpegs in path
                FileInfo[] files = dir.GetFiles("*.jpg");
                //loop through jpegs
                foreach (FileInfo file in files)
                {
                    GlobalClass.KillFile(path + file.Name);
                }
            }
            catch (System.Exception ex)
            {
                GlobalClass.Log("ClearOutOldJPEGs Error - " + ex.Message);
            }
        }
        //Call box button clicks
        private void picPhotoId_Click(object sender, EventArgs e)
        {
            //Close all other tabs first
            ClosePackages();
            // Every other side panel is closed first so that only one panel is shown over the
            // shared panel rectangle at a time.
            CloseMessage();
            CloseTenantNotes();
            CloseShunt();
            if (pnlContactPhotoTbl.Visible)
            {
                CloseTenantPhoto();
            }
            else
            {
                // A non-empty Tag shows the QwikID photo; an empty Tag, as ResizePhoto sets, loads
                // the resident's stored photos into resPhotos instead.
                if (picPhotoId.Tag.ToString() != "")
                {
                    DisplayQwikIDPhoto(residentId, false, false, 0);
                }
                else
                {
                    PlaySound("tick.wav", false);
                    DisplayResidentPhotos(residentId);
                    if (resPhotos.Count > 0)
                    {
                        // 427 is the shared panel width from SetPanelLocations; when photos can be
                        // taken, 40 pixels are taken off the table and panel to make room for the
                        // take/add button at the table's top-right corner.
                        tblContactPhoto.Width = 427;
                        picTakeAddPhoto.Visible = false;
                        pnlContactPhoto.Width = 427;
                        if (settings.takePhotos)
                        {
                            tblContactPhoto.Width = tblContactPhoto.Width - 40;
                            picTakeAddPhoto.Visible = true;
                            picTakeAddPhoto.Top = 5;
                            picTakeAddPhoto.Left = pnlContactPhotoTbl.Width - picTakeAddPhoto.Width - 5;
                            pnlContactPhoto.Width = pnlContactPhoto.Width - 40;
                        }
                        pnlContactPhotoTbl.Visible = true;
                        // The shared tab picture is placed at a fixed top of 157 with the middle
                        // image, the same image the packages and message panels use.
                        picCallBoxTab.Top = 157;
                        picCallBoxTab.Image = PelviRio.Properties.Resources.callBoxTabMiddle_79x84;
                        picCallBoxTab.Visible = true;
                        picBoxDropShadow.Visible = true;
                        picPhotoId.BackColor = Color.FromArgb(248, 248, 248);
                        // The call-box and welcome timers stay stopped while a panel is open; each
                        // Close method turns them back on.
                        tmrCallBox.Enabled = false;
                        tmrShowWelcome.Enabled = false;
                    }
                    else if (settings.takePhotos)
                    {
                        // With no stored photos the table is not opened; the take-photo screen
                        // opens only if the settings allow taking photos, and otherwise the click
                        // only closes the other panels.
                        ShowTakePhotos(residentId, false);
                    }
                }
            }
        }
        private void CloseTenantPhoto()
        {
            // Does nothing unless the photo table is open, so the other click handlers can call
            // every Close method without checking first.
            if (pnlContactPhotoTbl.Visible)
            {
                pnlContactPhoto.Visible = false;
                pnlContactPhotoTbl.Visible = false;
                picCallBoxTab.Visible = false;
                picBoxDropShadow.Visible = false;
                picPhotoId.BackColor = Color.Transparent;
                tmrCallBox.Enabled = true;
                ResetWelcomeTimer();
            }
        }
        private void SetPanelLocations()
        {
            // The notes, packages, message and both contact-photo panels all share the rectangle
            // at 206,86 sized 427x293, so they stack in one spot; the drop shadow is 8 pixels
            // larger each way (435x301), and the notes box is 16 pixels smaller than its panel
            // (411x277).
            pnlContactPhoto.Left = 206;
            pnlContactPhoto.Top = 86;
            pnlContactPhoto.Width = 427;
            pnlContactPhoto.Height = 293;
            pnlContactPhotoTbl.Left = 206;
            pnlContactPhotoTbl.Top = 86;
            pnlContactPhotoTbl.Width = 427;
            pnlContactPhotoTbl.Height = 293;
            tblContactPhoto.Left = 0;
            tblContactPhoto.Top = 0;
            tblContactPhoto.Width = 427;
            tblContactPhoto.Height = 293;
            pnlNotes.Left = 206;
            pnlNotes.Top = 86;
            pnlNotes.Width = 427;
            pnlNotes.Height = 293;
            txtNotes1.Width = 411;
            txtNotes1.Height = 277;
            pnlPackages.Left = 206;
            pnlPackages.Top = 86;
            pnlPackages.Width = 427;
            pnlPackages.Height = 293;
            pnlMessage.Left = 206;
            pnlMessage.Top = 86;
            pnlMessage.Width = 427;
            pnlMessage.Height = 293;
            picBoxDropShadow.Left = 206;
            picBoxDropShadow.Top = 86;
            picBoxDropShadow.Width = 435;
            picBoxDropShadow.Height = 301;
        }
        private void picNotes_Click(object sender, EventArgs e)
        {
            //Close all other tabs first
            ClosePackages();
            CloseTenantPhoto();
            CloseMessage();
            CloseShunt();
            if (pnlNotes.Visible)
            {
                CloseTenantNotes();
            }
            else
            {
                PlaySound("tick.wav", false);
                pnlNotes.Visible = true;
                pnlNotes.BringToFront();
                // The tab is lined up with the panel's bottom and uses the bottom image: 86 + 293
                // - 76 = 303 with the sizes from SetPanelLocations.
                picCallBoxTab.Top = pnlNotes.Top + pnlNotes.Height - 76;
                picCallBoxTab.Image = PelviRio.Properties.Resources.callBoxTabBottom_79x84;
                picCallBoxTab.Visible = true;
                picBoxDropShadow.Visible = true;
                picNotes.BackColor = Color.FromArgb(248, 248, 248);
                // Invalidate repaints the button so its new background shows at once.
                picNotes.Invalidate();
                tmrCallBox.Enabled = false;
                tmrShowWelcome.Enabled = false;
            }
        }
        private void CloseTenantNotes()
        {
            if (pnlNotes.Visible)
            {
                pnlNotes.Visible = false;
                picCallBoxTab.Visible = false;
                picBoxDropShadow.Visible = false;
                picNotes.BackColor = Color.Transparent;
                tmrCallBox.Enabled = true;
                ResetWelcomeTimer();
            }
        }
        /// <summary>
        /// A click on the call area closes every side panel.
        /// </summary>
        private void pnlCall_Click(object sender, EventArgs e)
        {
            ClosePackages();
            CloseTenantPhoto();
            CloseMessage();
            CloseTenantNotes();
            CloseShunt();
        }
        private void picPackage_Click(object sender, EventArgs e)
        {
            PackagesButtonClicked();
        }
        /// <summary>
        /// The other panels always close, but the packages panel opens or closes only when
        /// settings.canEditMailRoom is set; otherwise the click only closes the others.
        /// </summary>
        private void PackagesButtonClicked()
        {
            //Close all other tabs first
            CloseTenantPhoto();
            CloseMessage();
            CloseTenantNotes();
            CloseShunt();
            if (settings.canEditMailRoom)
            {
                if (pnlPackages.Visible)
                {
                    ClosePackages();
                }
                else
                {
                    PlaySound("tick.wav", false);
                    pnlPackages.Visible = true;
                    pnlPackages.BringToFront();
                    picCallBoxTab.Top = pnlPackages.Top;
                    picCallBoxTab.Image = PelviRio.Properties.Resources.callBoxTabMiddle_79x84;
                    picCallBoxTab.Visible = true;
                    picBoxDropShadow.Visible = true;
                    picPackage.BackColor = Color.FromArgb(248, 248, 248);
                    picPackageDis.BackColor = Color.FromArgb(248, 248, 248);
                    tmrCallBox.Enabled = false;
                    tmrShowWelcome.Enabled = false;
                    // Package types are loaded before the list, so the type combo and the add
                    // button are ready by the time the list appears.
                    ShowPackagesTypes();
                    ShowPackages();
                    // With scanning on, the type combo is narrowed to 215 pixels and the add
                    // button and scanner icon are placed after it with 5 and 3 pixel gaps.
                    if (settings.scanPackages)
                    {
                        cboPackageTypes.Width = 215;
                        cmdAddPackage.Left = cboPackageTypes.Left + cboPackageTypes.Width + 5;
                        picScanner.Left = cmdAddPackage.Left + cmdAddPackage.Width + 3;
                        picScanner.Visible = true;
                    }
                }
            }
        }
        /// <summary>
        /// After hiding the panel, CheckForAddedPackages sends one notice covering the packages
        /// added since the panel opened, and then zeroes packageAdded.
        /// </summary>
        private void ClosePackages()
        {
            if (pnlPackages.Visible)
            {
                pnlPackages.Visible = false;
                picCallBoxTab.Visible = false;
                picBoxDropShadow.Visible = false;
                picPackage.BackColor = Color.Transparent;
                picPackageDis.BackColor = Color.Transparent;
                tmrCallBox.Enabled = true;
                ResetWelcomeTimer();
                CheckForAddedPackages();
            }
        }
        private void picPackageDis_Click(object sender, EventArgs e)
        {
            PackagesButtonClicked();
        }
        private void picMessage_Click(object sender, EventArgs e)
        {
            //Close all other tabs first
            ClosePackages();
            CloseTenantPhoto();
            CloseTenantNotes();
            CloseShunt();
            if (pnlMessage.Visible)
            {
                CloseMessage();
            }
            else
            {
                PlaySound("tick.wav", false);
                pnlMessage.Visible = true;
                pnlMessage.BringToFront();
                picCallBoxTab.Top = 231;
                picCallBoxTab.Image = PelviRio.Properties.Resources.callBoxTabMiddle_79x84;
                picCallBoxTab.Visible = true;
                picBoxDropShadow.Visible = true;
                picMessage.BackColor = Color.FromArgb(248, 248, 248);
                tmrCallBox.Enabled = false;
                tmrShowWelcome.Enabled = false;
                // Each channel is offered only when the resident has the data for it: a capcode
                // only when paging is enabled, a notification entry only when email is in use, and
                // HasEmail decides the mobile-app box.
                string capcode = "";
                bool hasNotification = false;
                bool hasEmail = false;
                if (PagingEnabled())
                {
                    capcode = GetCapcode(residentId);
                }
                if (UsingEmail())
                {
                    hasNotification = HasNotification(residentId);
                }
                hasEmail = HasEmail(residentId);
                lblMessage.Text = "Send Message to:";
                chkPager.Visible = capcode != "";
                chkEmail.Visible = hasNotification;
                chkMobileApp.Visible = hasEmail;
                chkPager.Checked = false;
                chkEmail.Checked = false;
                chkMobileApp.Checked = false;
                // When exactly one channel is shown it is checked in advance; with none or
                // several, nothing is checked and cmdSendMessage_Click beeps until the user picks
                // one.
                int trues = 0;
                if (chkPager.Visible) trues++;
                if (chkEmail.Visible) trues++;
                if (chkMobileApp.Visible) trues++;
                if (trues == 1)
                {
                    if (chkPager.Visible)
                    {
                        chkPager.Checked = true;
                    }
                    else if (chkEmail.Visible)
                    {
                        chkEmail.Checked = true;
                    }
                    else if (chkMobileApp.Visible)
                    {
                        chkMobileApp.Checked = true;
                    }
                }
                txtMessage.Focus();
            }
        }
        private void CloseMessage()
        {
            // Does nothing unless the message panel is open, like the other Close methods.
            if (pnlMessage.Visible)
            {
                pnlMessage.Visible = false;
                picCallBoxTab.Visible = false;
                picBoxDropShadow.Visible = false;
                picMessage.BackColor = Color.Transparent;
                tmrCallBox.Enabled = true;
                ResetWelcomeTimer();
            }
        }
        private void ShowPackagesTypes()
        {
            // The add button stays disabled unless at least one type loads, so a failed or empty
            // query leaves no way to add a package with a blank type.
            cmdAddPackage.Enabled = false;
            cboPackageTypes.Items.Clear();
            // Each database method takes its own connection from DatabaseConnection and disposes
            // it in finally, whether the query succeeded or not.
            SqlConnection cn = new DatabaseConnection().cn;
            try
            {
                // Types are listed in id order and the first is selected, so the combo's default
                // is the type with the lowest id.
                SqlCommand mycommand = new SqlCommand("Select packageTypeLongName From Packages_Types Order By id", cn);
                SqlDataReader myreader = mycommand.ExecuteReader();
                while (myreader.Read())
                {
                    string type = myreader.GetString(0);
                    cboPackageTypes.Items.Add(type);
                }
                myreader.Close();
                myreader.Dispose();
                mycommand.Dispose();
            }
            catch (System.Exception ex)
            {
                GlobalClass.Log("ShowPackagesTypes Error - " + ex.Message);
            }
            finally
            {
                cn.Dispose();
            }
            if (cboPackageTypes.Items.Count > 0)
            {
                cboPackageTypes.SelectedIndex = 0;
                cmdAddPackage.Enabled = true;
            }
        }
        /// <summary>
        /// Returns the type's long name, or "" when no row has that id or the query fails.
        /// </summary>
        private string GetPackageTypeName(int id)
        {
            string type = "";
            SqlConnection cn = new DatabaseConnection().cn;
            try
            {
                // id is an int, so the text appended to the SQL is only digits and a sign.
                SqlCommand mycommand = new SqlCommand("Select packageTypeLongName From Packages_Types Where id = " + id.ToString(), cn);
                SqlDataReader myreader = mycommand.ExecuteReader();
                if (myreader.Read())
                {
                    type = myreader.GetString(0);
                }
                myreader.Close();
                myreader.Dispose();
                mycommand.Dispose();
            }
            catch (System.Exception ex)
            {
                GlobalClass.Log("GetPackageTypeName Error - " + ex.Message);
            }
            finally
            {
                cn.Dispose();
            }
            return type;
        }
        /// <summary>
        /// Returns 0 when no type has that name or the query fails; cmdAddPackage_Click then
        /// inserts type 0.
        /// </summary>
        private long GetPackageTypeId(string name)
        {
            long id = 0;
            SqlConnection cn = new DatabaseConnection().cn;
            try
            {
                SqlCommand mycommand = new SqlCommand("Select id From Packages_Types Where packageTypeLongName = @name", cn);
                // A null name is sent as DBNull, and an = comparison with NULL matches no row, so
                // the result is 0.
                mycommand.Parameters.AddWithValue("@name", (object)name ?? DBNull.Value);
                SqlDataReader myreader = mycommand.ExecuteReader();
                if (myreader.Read())
                {
                    id = myreader.GetInt64(0);
                }
                myreader.Close();
                myreader.Dispose();
                mycommand.Dispose();
            }
            catch (System.Exception ex)
            {
                GlobalClass.Log("GetPackageTypeId Error - " + ex.Message);
            }
            finally
            {
                cn.Dispose();
            }
            return id;
        }
        /// <summary>
        /// Closes the four panels that use the tab picture; the shunt panel is left alone.
        /// </summary>
        private void picCallBoxTab_Click(object sender, EventArgs e)
        {
            ClosePackages();
            CloseTenantPhoto();
            CloseMessage();
            CloseTenantNotes();
        }
        /// <summary>
        /// Draws the count badge at 36,24 and writes picPackage.Tag, which ShowPackages sets to the
        /// pending count, centred in a 28x28 box over it; a null Tag throws and is only logged.
        /// </summary>
        private void picPackage_Paint(object sender, PaintEventArgs e)
        {
            try
            {
                e.Graphics.DrawImage(PelviRio.Properties.Resources.packageCount_28x30, 36, 24);
                RectangleF rectf;
                StringFormat drawFormat = new StringFormat();
                drawFormat.Alignment = StringAlignment.Center;
                drawFormat.LineAlignment = StringAlignment.Center;
                rectf = new RectangleF(37, 24, 28, 28);
                e.Graphics.DrawString(picPackage.Tag.ToString(), new Font("Tahoma", 10, FontStyle.Bold), Brushes.White, rectf, drawFormat);
            }
            catch (System.Exception ex)
            {
                GlobalClass.Log("picPackage_Paint Error - " + ex.Message);
            }
        }
        /// <summary>
        /// With resId &gt; 0 returns that resident's capcode; with 0 or less the id filter is left
        /// off and the first non-empty capcode of any resident is returned. Returns "" when none
        /// matches.
        /// </summary>
        private string GetCapcode(long resId)
        {
            string capcode = "";
            SqlConnection cn = new DatabaseConnection().cn;
            try
            {
                string strCmd = "Select Top 1 capcode From Names Where capcode Is Not null And capcode <> ''";
                if (resId > 0)
                {
                    strCmd = strCmd + " And id = " + resId.ToString();
                }
                SqlCommand mycommand = new SqlCommand(strCmd, cn);
                SqlDataReader myreader = mycommand.ExecuteReader();
                if (myreader.Read())
                {
                    capcode = myreader.GetString(0);
                }
                myreader.Close();
                myreader.Dispose();
                mycommand.Dispose();
            }
            catch (System.Exception ex)
            {
                GlobalClass.Log("GetCapcode Error - " + ex.Message);
            }
            finally
            {
                cn.Dispose();
            }
            return capcode;
        }
        /// <summary>
        /// Pages each resident with a non-empty capcode; SendPage runs while the reader is still
        /// open, one call per row.
        /// </summary>
        private void SendPageToAllCapcodes(string msg)
        {
            SqlConnection cn = new DatabaseConnection().cn;
            try
            {
                SqlCommand mycommand = new SqlCommand("Select capcode From Names Where capcode Is Not null And capcode <> ''", cn);
                SqlDataReader myreader = mycommand.ExecuteReader();
                while (myreader.Read())
                {
                    string cap = myreader.GetString(0);
                    SendPage(cap, msg);
                }
                myreader.Close();
                myreader.Dispose();
                mycommand.Dispose();
            }
            catch (System.Exception ex)
            {
                GlobalClass.Log("SendPageToAllCapcodes Error - " + ex.Message);
            }
            finally
            {
                cn.Dispose();
            }
        }
        private void cmdSendMessage_Click(object sender, EventArgs e)
        {
            // Needs both text and at least one checked channel; anything else only beeps and
            // leaves the panel open.
            if (txtMessage.Text != "")
            {
                if ((chkPager.Checked) || (chkEmail.Checked) || (chkMobileApp.Checked))
                {
                    // The panel is closed and the call cancelled before sending, so sending
                    // happens after the call-box screen has been reset.
                    CloseMessage();
                    CallBoxCancelButtonClick();
                    if (chkPager.Checked)
                    {
                        // Pager text gets the sender's entry name and the send time in "M/d/yy
                        // h:mm tt" format appended.
                        string msg1 = txtMessage.Text + " - From: " + settings.entryName + " - " + DateTime.Now.ToString("M/d/yy h:mm tt");
                        string capcode1 = GetCapcode(residentId);
                        SendPage(capcode1, msg1);
                    }
                    if (chkEmail.Checked)
                    {
                        // GetEmailAddress joins every address on file with commas, so a single
                        // SendEmail call covers all of them; with none on file nothing is sent.
                        string email = GetEmailAddress(residentId);
                        if (email != "")
                        {
                            SendEmail(email, "", "PelviRio message from " + settings.entryName, txtMessage.Text, 0, "", "", "");
                        }
                    }
                    if (chkMobileApp.Checked)
                    {
                        SendTextMessage(residentId, txtMessage.Text);
                    }
                }
                else
                {
                    SystemSounds.Beep.Play();
                }
            }
            else
            {
                SystemSounds.Beep.Play();
            }
        }
        /// <summary>
        /// Lists the current resident's packages that are not picked up, newest id first, and
        /// updates the badge, tooltip and pickup button from the count.
        /// </summary>
        private void ShowPackages()
        {
            string type;
            string datestr;
            long id;
            DateTime pDate;
            // Each row holds type name, date text, a blank column and the package id as text; the
            // same array is filled again for each record.
            string[] row = new string[4];
            cmdAllPickedUp.Visible = false;
            cmdSelPickUp.Visible = false;
            cmdDeletePackage.Visible = false;
            lstPackages.Items.Clear();
            SqlConnection cn = new DatabaseConnection().cn;
            try
            {
                SqlCommand mycommand = new SqlCommand("Select id, packageType, packageDate From Packages Where nameId = " + residentId.ToString() + " And pickUpDate Is Null Order By id Desc", cn);
                SqlDataReader myreader = mycommand.ExecuteReader();
                while (myreader.Read())
                {
                    id = myreader.GetInt64(0);
                    // packageType is read as Int32 and turned into its long name with a separate
                    // query for each row.
                    type = GetPackageTypeName(myreader.GetInt32(1));
                    pDate = myreader.GetDateTime(2);
                    // Same calendar day shows only the time, same year shows month, day and time,
                    // and older packages show only the short date.
                    if ((pDate.Day == DateTime.Now.Day) && (pDate.Month == DateTime.Now.Month) && (pDate.Year == DateTime.Now.Year))
                    {
                        datestr = pDate.ToString("h:mm tt");
                    }
                    else if (pDate.Year == DateTime.Now.Year)
                    {
                        datestr = pDate.ToString("MMM d h:mm tt");
                    }
                    else
                    {
                        datestr = pDate.ToString("M/d/yy");
                    }
                    row[0] = type;
                    row[1] = datestr;
                    row[2] = "";
                    row[3] = id.ToString();
                    lstPackages.Items.Add(new ListViewItem(row));
                }
                myreader.Close();
                myreader.Dispose();
                mycommand.Dispose();
            }
            catch (System.Exception ex)
            {
                GlobalClass.Log("ShowPackages Error - " + ex.Message);
            }
            finally
            {
                cn.Dispose();
            }
            // One package shows "Package Picked Up" and more than one "All Packages Picked Up";
            // the badge text in Tag is the row count that picPackage_Paint draws.
            if (lstPackages.Items.Count > 0)
            {
                if (lstPackages.Items.Count == 1)
                {
                    cmdAllPickedUp.Text = "Package Picked Up";
                }
                else
                {
                    cmdAllPickedUp.Text = "All Packages Picked Up";
                }
                cmdAllPickedUp.Visible = true;
                picPackage.Tag = lstPackages.Items.Count.ToString();
                picPackage.Visible = true;
                picPackage.Invalidate();
                ToolTip ToolTip1 = new ToolTip();
                ToolTip1.SetToolTip(this.picPackage, lstPackages.Items.Count.ToString() + " item(s) waiting. Click to add an item or marked as picked up.");
            }
            else
            {
                // With no pending packages the badge is hidden; cmdAddPackage_Click checks this
                // visibility to tell that the resident had no packages before.
                picPackage.Visible = false;
            }
        }
        private void cmdAddPackage_Click(object sender, EventArgs e)
        {
            long id = 0;
            string type = cboPackageTypes.Text;
            // An empty type only beeps; otherwise a row is inserted with the server time, and
            // SCOPE_IDENTITY gives back the new id, cast to int for the (int) unbox.
            if (type == "")
            {
                SystemSounds.Beep.Play();
            }
            else
            {
                long typeId = GetPackageTypeId(type);
                string strInsert = "Insert Into Packages (nameId, packageType, packageDate) Values (" + residentId.ToString() + ", " + typeId.ToString() + ", GetDate()); Select Cast(SCOPE_IDENTITY() As int);";
                SqlConnection addcn = new DatabaseConnection().cn;
                try
                {
                    SqlCommand addcomm = new SqlCommand(strInsert, addcn);
                    // If the insert fails id stays 0, which the steps below then use as the record
                    // id.
                    id = (int)addcomm.ExecuteScalar();
                    addcomm.Dispose();
                }
                catch (Exception ex)
                {
                    GlobalClass.Log("cmdAddPackage_Click Error - " + ex.Message);
                }
                finally
                {
                    addcn.Dispose();
                }
                try
                {
                    // Only the first id of a session is kept; CheckForAddedPackages later collects
                    // every pending package with an id at or above it. Example: adds giving ids 57
                    // and 58 leave packageAdded at 57, and the notice covers both.
                    if (packageAdded == 0)
                    {
                        packageAdded = id;
                    }
                    // The badge is hidden only when the resident had no pending packages, so the
                    // directory marker is set once, and this check has to run before ShowPackages
                    // makes the badge visible.
                    if (!picPackage.Visible)
                    {
                        if (settings.displayPackageIcon)
                        {
                            Resident res = names.Find(en => en.resId == residentId);
                            if (res != null) res.package = true;
                            packages.Add(residentId);
                            picDirectory.Invalidate();
                        }
                    }
                    ShowPackages();
                    // "PackagesA" queues the new record; AllPickedUp uses "PackagesU" for pickups.
                    UpdateQueue("PackagesA", residentId, id);
                    DBLog(residentId, "Package Delivery", id.ToString(), true);
                }
                catch
                {
                }
                // The STR message LED is refreshed with true after an add; AllPickedUp passes
                // false after pickup.
                if (settings.displaySTRMsgLED)
                {
                    STRCheckForMsgLED(residentId, true);
                }
            }
        }
        /// <summary>
        /// Adds one UpdateQueue row; table is written into the SQL as a quoted string, and resId
        /// and recordId as numbers.
        /// </summary>
        public void UpdateQueue(string table, long resId, long recordId)
        {
            GlobalClass.SQLExecute("Insert Into UpdateQueue (tableName, resId, recordId) Values ('" + table + "', " + resId.ToString() + ", " + recordId.ToString() + ")");
        }
        private void cmdAllPickedUp_Click(object sender, EventArgs e)
        {
            // With signatures required the signature screen takes over; otherwise every package is
            // marked picked up with an empty signature.
            if (settings.requireSignature)
            {
                PackageSignature(0, false);
            }
            else
            {
                AllPickedUp("");
            }
        }
        /// <summary>
        /// Marks every pending package of the current resident as picked up with the server time,
        /// then queues and logs each one with the signature passed in.
        /// </summary>
        public void AllPickedUp(string signature)
        {
            SqlConnection cn = new DatabaseConnection().cn;
            try
            {
                SqlCommand mycommand = new SqlCommand("Select id From Packages Where nameId = " + residentId.ToString() + " And pickUpDate Is Null", cn);
                SqlDataReader myreader = mycommand.ExecuteReader();
                while (myreader.Read())
                {
                    long id = myreader.GetInt64(0);
                    // Each id is updated with its own GlobalClass.SQLExecute call while this
                    // reader is still open, so queue and log entries are written one package at a
                    // time.
                    GlobalClass.SQLExecute("Update Packages Set pickUpDate = GetDate() Where id = " + id.ToString() + ";");
                    UpdateQueue("PackagesU", residentId, id);
                    DBLog(residentId, "Package Pickup", id.ToString(), signature);
                }
                myreader.Close();
                myreader.Dispose();
                mycommand.Dispose();
            }
            catch (System.Exception ex)
            {
                GlobalClass.Log("CheckForAddedPackages Error - " + ex.Message);
            }
            finally
            {
                cn.Dispose();
            }
            // packageAdded is zeroed before ClosePackages runs, so closing the panel sends no
            // arrival notice for packages that were just collected.
            packageAdded = 0;
            try
            {
                // The directory marker and list are cleared only when the icon setting is on,
                // while the panel close and call cancel run either way; errors from these steps
                // are ignored.
                if (settings.displayPackageIcon)
                {
                    Resident res = names.Find(en => en.resId == residentId);
                    if (res != null) res.package = false;
                    packages.Remove(residentId);
                    lstPackages.Items.Clear();
                    picDirectory.Invalidate();
                }
                ClosePackages();
                CallBoxCancelButtonClick();
            }
            catch
            {
            }
            if (settings.displaySTRMsgLED)
            {
                STRCheckForMsgLED(residentId, false);
            }
        }
        /// <summary>
        /// Sets residentId and packageAdded on the form before running the check, so both stay
        /// changed after it returns, with packageAdded back at 0.
        /// </summary>
        public void CheckForAddedPackages(long resId, long firstPackageId)
        {
            residentId = resId;
            packageAdded = firstPackageId;
            CheckForAddedPackages();
        }
        private void CheckForAddedPackages()
        {
            // Runs only when a package was added since the last check, and zeroes packageAdded at
            // the end so one session yields one notice.
            if (packageAdded > 0)
            {
                int type;
                string packagesAdded = "";
                string trackingCodes = "";
                // Groups the pending packages with id at or above the first added one by type,
                // with one row and the lowest tracking code per type. Example: pending ids 40, 41
                // and 44 of types 1, 1 and 2 give two rows, so the text becomes "name of 1 And
                // name of 2".
                string strCmd = "Select packageType, Min(trackingCode) From Packages Where nameId = " + residentId.ToString() + " And id >= " + packageAdded.ToString() + " And pickUpDate Is Null Group By packageType";
                SqlConnection cn = new DatabaseConnection().cn;
                try
                {
                    SqlCommand mycommand = new SqlCommand(strCmd, cn);
                    SqlDataReader myreader = mycommand.ExecuteReader();
                    while (myreader.Read())
                    {
                        string tracking = "";
                        type = myreader.GetInt32(0);
                        // A type whose packages have no tracking code returns NULL here and adds
                        // nothing to the code list; codes that are present are joined with ", ".
                        if (!myreader.IsDBNull(1))
                        {
                            tracking = myreader.GetString(1);
                        }
                        if (packagesAdded != "")
                        {
                            packagesAdded = packagesAdded + " And ";
                        }
                        packagesAdded = packagesAdded + GetPackageTypeName(type);
                        if (tracking != "")
                        {
                            if (trackingCodes != "")
                            {
                                trackingCodes = trackingCodes + ", ";
                            }
                            trackingCodes = trackingCodes + tracking;
                        }
                    }
                    myreader.Close();
                    myreader.Dispose();
                    mycommand.Dispose();
                }
                catch (System.Exception ex)
                {
                    GlobalClass.Log("CheckForAddedPackages Error - " + ex.Message);
                }
                finally
                {
                    cn.Dispose();
                }
                // If the query failed or returned no rows, no notice is sent, but packageAdded is
                // still zeroed.
                if (packagesAdded != "")
                {
                    CheckForNotifications(residentId, packagesAdded, trackingCodes);
                    if (HasEmail(residentId))
                    {
                        // The text message is built from the EmailMsg template by replacing
                        // #name#, #date#, #time#, #location#, #type# and #tracking#; the email
                        // address that GetResidentInfo returns is not used here.
                        string msg = EmailMsg();
                        string name = "";
                        string email = "";
                        name = GetResidentInfo(residentId, out email);
                        msg = msg.Replace("#name#", name);
                        msg = msg.Replace("#date#", DateTime.Now.ToString("MMM d"));
                        msg = msg.Replace("#time#", DateTime.Now.ToString("h:mm tt"));
                        // When this entry has an id, its name is added after the location name.
                        if (GlobalClass.entryId > 0)
                        {
                            msg = msg.Replace("#location#", locationName + " - " + GetEntryName(GlobalClass.entryId));
                        }
                        else
                        {
                            msg = msg.Replace("#location#", locationName);
                        }
                        msg = msg.Replace("#type#", packagesAdded);
                        msg = msg.Replace("#tracking#", trackingCodes);
                        SendTextMessage(residentId, msg);
                    }
                }
                packageAdded = 0;
            }
        }
        /// <summary>
        /// Sends the package email only when the resident has an address on file; the display name
        /// prefers company, then "last, first", then whichever single name part is set, and stays
        /// "" when all three are empty.
        /// </summary>
        private void CheckForNotifications(long resId, string packagesAdded, string trackingCode)
        {
            string email = GetEmailAddress(resId);
            if (email != "")
            {
                SqlConnection cn = new DatabaseConnection().cn;
                try
                {
                    SqlCommand mycommand = new SqlCommand("Select firstName, lastName, company From Names Where id = " + resId.ToString(), cn);
                    SqlDataReader myreader = mycommand.ExecuteReader();
                    if (myreader.Read())
                    {
                        string fname = myreader.GetString(0);
                        string lname = myreader.GetString(1);
                        string comp = myreader.GetString(2);
                        string resName = "";
                        // Example: company "" with lastName L and firstName F gives "L, F"; only
                        // lastName L gives "L".
                        if (comp != "")
                        {
                            resName = comp;
                        }
                        else if ((lname != "") && (fname != ""))
                        {
                            resName = lname + ", " + fname;
                        }
                        else if (lname != "")
                        {
                            resName = lname;
                        }
                        else if (fname != "")
                        {
                            resName = fname;
                        }
                        SendEmail(email, resName, "", "", GlobalClass.entryId, resName, packagesAdded, trackingCode);
                    }
                    myreader.Close();
                    myreader.Dispose();
                    mycommand.Dispose();
                }
                catch (System.Exception ex)
                {
                    GlobalClass.Log("CheckForNotifications Error - " + ex.Message);
                }
                finally
                {
                    cn.Dispose();
                }
            }
        }
        /// <summary>
        /// Returns every Notification address for the resident joined by commas, or "" when there
        /// are none or the query fails.
        /// </summary>
        private string GetEmailAddress(long resId)
        {
            string email = "";
            SqlConnection cn = new DatabaseConnection().cn;
            try
            {
                SqlCommand mycommand = new SqlCommand("Select email From Notification Where resId = " + resId.ToString(), cn);
                SqlDataReader myreader = mycommand.ExecuteReader();
                while (myreader.Read())
                {
                    if (email != "")
                    {
                        email = email + ",";
                    }
                    email = email + myreader.GetString(0);
                }
                myreader.Close();
                myreader.Dispose();
                mycommand.Dispose();
            }
            catch (System.Exception ex)
            {
                GlobalClass.Log("GetEmailAddress Error - " + ex.Message);
            }
            finally
            {
                cn.Dispose();
            }
            return email;
        }
        /// <summary>
        /// Sends one separate email per Notification row, so an address that appears on several
        /// rows is emailed once per row.
        /// </summary>
        private void SendToAllEmailAddresses(string subject, string msg)
        {
            SqlConnection cn = new DatabaseConnection().cn;
            try
            {
                SqlCommand mycommand = new SqlCommand("Select email From Notification", cn);
                SqlDataReader myreader = mycommand.ExecuteReader();
                while (myreader.Read())
                {
                    string email = myreader.GetString(0);
                    SendEmail(email, "", subject, msg, 0, "", "", "");
                }
                myreader.Close();
                myreader.Dispose();
                mycommand.Dispose();
            }
            catch (System.Exception ex)
            {
                GlobalClass.Log("SendToAllEmailAddresses Error - " + ex.Message);
            }
            finally
            {
                cn.Dispose();
            }
        }
        private void lstPackages_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Delete shows for exactly one selected package; pick-up-selected shows only when more
            // than one package is listed, since with a single package the all-picked-up button
            // already covers it.
            if (lstPackages.SelectedItems.Count == 1)
            {
                if (lstPackages.Items.Count > 1)
                {
                    cmdSelPickUp.Visible = true;
                }
                cmdDeletePackage.Visible = true;
            }
            else
            {
                cmdSelPickUp.Visible = false;
                cmdDeletePackage.Visible = false;
            }
        }
    }
}
