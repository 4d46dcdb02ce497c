/*
 * Runs the main form's photo capture flow, its text-message broadcast, and a raw TCP link to an
 * intercom server, plus several database lookups on the Names, Entries and QwikID tables. A
 * capture goes ShowTakePhotos, then cmdTakePhoto_Click, then cmdPhotoVerifyYes_Click or
 * cmdPhotoVerifyNo_Click, then cmdSavePhoto_Click and SavePhoto. These handlers pass the resident
 * id, the additional-photo flag and the temp file path through the Tag properties of
 * pnlTakePhotos, cmdTakePhoto and picPhotoVerify, so a Tag must be set before a later step reads
 * it. The TCP link runs on two BackgroundWorkers: one opens the connection, the other reads until
 * the stream ends. Calls or cancels asked for while disconnected are parked in golmarPlaceCall and
 * golmarCancelCall and replayed once the link connects.
 */
namespace PelviRio
{
    using PelviRio.JSON;
    using AxVIDEOCAPLib;
    using Newtonsoft.Json;
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Data;
    using System.Data.SqlClient;
    using System.Drawing;
    using System.Drawing.Imaging;
    using System.IO.Ports;
    using System.Linq;
    using System.Management;
    using System.Media;
    using System.Net.Sockets;
    using System.Resources;
    using System.Runtime.InteropServices;
    using System.Text;
    using System.Threading;
    using System.Timers;
    using System.Windows.Forms;
    using ZXing;
    using ZXing.QrCode;

    public partial class frmMain : Form
    {

        /// <summary>
        /// Opens the capture panel for the Names row resId. It picks a live preview: the local
        /// vidEntry control when no IP camera URL is set, or the MJPEG picQwikCam stream when one
        /// is. When a URL is set but ipCamURL_Mjpeg is false, neither preview is added. The panel
        /// and button Tags store resId and additionalPhoto for cmdTakePhoto_Click and
        /// cmdSavePhoto_Click to read back. Any exception is logged and the panel may stay partly
        /// set up.
        /// </summary>
        private void ShowTakePhotos(long resId, bool additionalPhoto)
        {
            try
            {
                // Stops other camera views first, so the shared MJPEG reader and picQwikCam are
                // free to be used here.
                CloseQwikCams();
                CloseCallBox();

                // clear verify photo from memory
                picPhotoVerify.Visible = false;
                // Drops the reference to any image left from an earlier capture so the panel opens
                // on a live preview.
                picPhotoVerify.Image = null;
                pnlPhotoVerify.Visible = false;

                // hide photo descr panel
                pnlPhotoDescr.Visible = false;
                // Clears the description so text from a previous save is not stored with the new
                // photo.
                txtPhotoDescr.Text = "";

                lblTakePhoto.Text = lblCallName.Text;

                if (this.settings.ipCamURL == "")
                {
                    // webcam photos are 640 x 480, so must shrink for display
                    this.pnlTakePhotos.Controls.Add(this.vidEntry);
                    this.vidEntry.ResizeControl(320, 240);
                    this.vidEntry.Top = 76;
                    // Centers the 320-pixel preview; with a 400-pixel-wide panel, Left = 200 - 160
                    // = 40.
                    this.vidEntry.Left = (this.pnlTakePhotos.Width / 2) - (this.vidEntry.Width / 2);
                    this.vidEntry.Visible = true;
                }
                else
                {
                    if (this.settings.ipCamURL_Mjpeg)
                    {
                        this.pnlTakePhotos.Controls.Add(this.picQwikCam);
                        this.picQwikCam.Width = 320;
                        this.picQwikCam.Height = 240;
                        this.picQwikCam.Top = 76;
                        this.picQwikCam.Left = (this.pnlTakePhotos.Width / 2) - (this.picQwikCam.Width / 2);
                        this.picQwikCam.Visible = true;
                        // Starts pulling frames from the URL; mjpeg_qc_FrameReady copies each
                        // frame into picQwikCam, and cmdTakePhoto_Click later saves whatever frame
                        // is showing.
                        this.m_mjpeg_qc.ParseStream(new Uri(this.settings.ipCamURL));
                    }
                }
                // Stored as the text "True" or "False"; cmdTakePhoto_Click and cmdSavePhoto_Click
                // turn it back into a bool with Convert.ToBoolean.
                this.cmdTakePhoto.Tag = additionalPhoto.ToString();
                this.cmdTakePhoto.Top = 323;
                this.cmdTakePhoto.Left = (this.pnlTakePhotos.Width / 2) - (this.cmdTakePhoto.Width / 2);
                this.cmdTakePhoto.Visible = true;

                // Setup Cameras
                this.cboTakePhotos.Items.Clear();
                // Index 0 is a placeholder, and index 1 is this entry's own camera. Each remote
                // camera follows, listed by its cameraLoc text, which is also how later handlers
                // match the selection back to a camera.
                this.cboTakePhotos.Items.Add("Select Camera");
                this.cboTakePhotos.Items.Add(this.settings.entryName);
                foreach (DictionaryEntry de in this.vidRemoteCamHash)
                {
                    RemoteCam rc = (RemoteCam) de.Value;
                    this.cboTakePhotos.Items.Add(rc.cameraLoc);
                    // Hides every remote view so only the chosen camera is shown once the user
                    // picks one in cboTakePhotos_SelectedIndexChanged.
                    rc.Visible = false;
                }
                this.cboTakePhotos.SelectedIndex = 0;
                // More than two items means at least one remote camera exists; with only the
                // placeholder and the local camera there is nothing to choose, so the list stays
                // hidden.
                if (this.cboTakePhotos.Items.Count > 2) {
                    this.cboTakePhotos.Visible = true;
                } else {
                    this.cboTakePhotos.Visible = false;
                }

                // cmdTakePhoto_Click and cmdSavePhoto_Click read the id back from this Tag with
                // Convert.ToInt64.
                this.pnlTakePhotos.Tag = resId.ToString();
                // Docks the panel to the bottom edge of the window.
                this.pnlTakePhotos.Top = this.WindowHeight() - this.pnlTakePhotos.Height;
                this.pnlTakePhotos.Left = 0;
                this.pnlTakePhotos.Visible = true;
                this.pnlTakePhotos.BringToFront();
            }
            catch (Exception exception)
            {
                GlobalClass.Log("ShowTakePhotos Error - " + exception.Message);
            }
        }

        /// <summary>
        /// Cancels a capture. It frees the in-memory copy of any photo taken, deletes its temp
        /// file, hides the panel and stops the MJPEG stream if one was running.
        /// </summary>
        private void picCloseTakePhotos_Click(object sender, EventArgs e)
        {
            try
            {
                // Convert.ToString turns a null Tag into an empty string, so when no photo was
                // taken the file delete below is skipped.
                string currFilename = Convert.ToString(this.picPhotoVerify.Tag);

                // clear temp photo from memory
                if (this.bTempPhoto != null)
                {
                    // Releases the bitmap before deleting its file; the bitmap was built from a
                    // memory copy, so the file itself is not held open by it.
                    this.bTempPhoto.Dispose();
                }
                this.picPhotoVerify.Image = null;
                this.picPhotoVerify.Tag = null;
                this.picPhotoVerify.Visible = false;

                if (currFilename != "")
                {
                    GlobalClass.KillFile(currFilename);
                }

                // hide take photos panel
                this.pnlTakePhotos.Visible = false;
                // Only an MJPEG IP camera has a running stream to stop; the local webcam preview
                // needs no teardown here.
                if ((this.settings.ipCamURL != "") && (this.settings.ipCamURL_Mjpeg))
                {
                    this.m_mjpeg_qc.StopStream();
                }
            }
            catch (Exception exception)
            {
                GlobalClass.Log("picCloseTakePhotos_Click Error - " + exception.Message);
            }
        }

        /// <summary>
        /// Takes one picture from the selected source into a temp JPEG, then shows it for approval.
        /// The file name comes from the resident id and a photo number: 0 for the main photo, or
        /// the next free additional number. For resId 42 with two additional photos already stored,
        /// the file is photos\res42_3.jpg; a main photo would be photos\res42_0.jpg. Errors are
        /// shown to the user and logged.
        /// </summary>
        private void cmdTakePhoto_Click(object sender, EventArgs e)
        {
            try
            {
                short jpegQuality = 100;
                long resId = Convert.ToInt64(this.pnlTakePhotos.Tag);
                bool additionalPhoto = Convert.ToBoolean(this.cmdTakePhoto.Tag);
                int photoCount = 0;
                if (additionalPhoto)
                {
                    photoCount = this.AdditionalPhotosCount(resId) + 1;   // save next additional photo number
                }
                string tempFilename = GlobalClass.appDataPath + @"photos\res" + resId.ToString() + "_" + photoCount.ToString() + ".jpg";

                // play camera sound
                this.PlaySound("camera.wav", false);

                if ((this.settings.ipCamURL != "") && (this.settings.ipCamURL_Mjpeg))
                {
                    // With an MJPEG camera, the saved picture is simply the frame currently shown
                    // in picQwikCam; the camera list is not consulted.
                    using (System.IO.FileStream fs = System.IO.File.Create(tempFilename)) this.picQwikCam.Image.Save(fs, ImageFormat.Jpeg);
                }
                else
                {
                    string selectedCam = this.cboTakePhotos.SelectedItem.ToString();
                    // Falls back to the local camera when nothing real was picked, when the local
                    // camera was picked, or when the list is hidden because no remote cameras
                    // exist.
                    if ((selectedCam == "Select Camera") || (selectedCam == this.settings.entryName) || (!this.cboTakePhotos.Visible))
                    {
                        this.vidEntry.SnapShotJPEG(tempFilename, jpegQuality);
                    }
                    else
                    {
                        // Finds the remote camera whose cameraLoc matches the selected text. If
                        // none matches, no file is written and the file read below throws, which
                        // the catch reports.
                        foreach (DictionaryEntry de in this.vidRemoteCamHash)
                        {
                            RemoteCam rc = (RemoteCam)de.Value;
                            if (selectedCam == rc.cameraLoc)
                            {
                                rc.SnapShotJPEG(tempFilename, jpegQuality);
                                break;
                            }
                        }
                    }
                }

                // store to memory
                this.bTempPhoto = new Bitmap(new System.IO.MemoryStream(System.IO.File.ReadAllBytes(tempFilename)));

                // store filename to picPhotoVerify tag for possible delete later
                this.picPhotoVerify.Tag = tempFilename;

                // make smaller if webcam - should not really happen
                this.picPhotoVerify.Width = 320;
                this.picPhotoVerify.Height = 240;
                this.picPhotoVerify.Top = 76;
                this.picPhotoVerify.Left = (this.pnlTakePhotos.Width / 2) - (this.picPhotoVerify.Width / 2);

                this.picPhotoVerify.Image = bTempPhoto;
                this.picPhotoVerify.Visible = true;
                this.picPhotoVerify.BringToFront();
                // Swaps the shutter button for the Yes/No approval panel at the same vertical
                // position, 323.
                this.cmdTakePhoto.Visible = false;
                this.pnlPhotoVerify.Top = 323;
                this.pnlPhotoVerify.Left = 0;
                this.pnlPhotoVerify.Visible = true;
            }
            catch (Exception exception)
            {
                this.MsgBox("cmdTakePhoto_Click Error - " + exception.Message);
                GlobalClass.Log("cmdTakePhoto_Click Error - " + exception.Message);
            }
        }

        /// <summary>
        /// Writes the photo at path image to the database and returns the new AdditionalPhotos id,
        /// or 0. An additional photo is inserted as a new AdditionalPhotos row labelled with
        /// txtPhotoDescr and linked to resId. Otherwise, the photo and its description overwrite
        /// the photo columns of the Names row resId. The main-photo path and any failure both
        /// return 0. Failures are only logged, and the connection is always disposed in finally.
        /// </summary>
        private long SavePhoto(string image, long resId, bool additionalPhoto)
        {
            long photoId = 0;
            SqlConnection cn = new DatabaseConnection().cn;

            try
            {
                SqlCommand cmd;
                // get photo bytes
                byte[] buffer = GlobalClass.ReadFile(image);

                if (additionalPhoto)
                {
                    // SCOPE_IDENTITY returns a numeric value; casting it to bigint in SQL makes
                    // the scalar a boxed Int64, so the (long) unbox below does not throw.
                    cmd = new SqlCommand("Insert Into AdditionalPhotos (photo, label, resId) Values (@photo, @label, @resId); Select Cast(SCOPE_IDENTITY() As bigint);", cn);
                    cmd.Parameters.Add(new SqlParameter("@label", this.txtPhotoDescr.Text));
                    cmd.Parameters.Add(new SqlParameter("@resId", resId));
                    cmd.Parameters.Add(new SqlParameter("@photo", buffer));
                    photoId = (long)cmd.ExecuteScalar();
                }
                else
                {
                    cmd = new SqlCommand("Update Names Set photo = @photo, photoDescr = @photoDescr Where id = " + resId.ToString(), cn);
                    cmd.Parameters.Add(new SqlParameter("@photoDescr", this.txtPhotoDescr.Text));
                    cmd.Parameters.Add(new SqlParameter("@photo", buffer));
                    cmd.ExecuteNonQuery();
                }
                cmd.Dispose();
            }
            catch (Exception exception)
            {
                GlobalClass.Log("SavePhoto Error - " + exception.Message);
            }
            finally
            {
                cn.Dispose();
            }
            return photoId;
        }

        /// <summary>
        /// Rejects the photo just taken. It frees the bitmap, deletes the temp file and brings the
        /// shutter button back, so the user can retake without reopening the panel.
        /// </summary>
        private void cmdPhotoVerifyNo_Click(object sender, EventArgs e)
        {
            try
            {
                string currFilename = Convert.ToString(this.picPhotoVerify.Tag);
                this.bTempPhoto.Dispose();
                this.picPhotoVerify.Image = null;
                this.picPhotoVerify.Tag = null;
                // delete temp photo file
                GlobalClass.KillFile(currFilename);
                // show take photo/cancel buttons
                this.cmdTakePhoto.Visible = true;
                this.picPhotoVerify.Visible = false;
                this.pnlPhotoVerify.Visible = false;
            }
            catch (Exception exception)
            {
                GlobalClass.Log("cmdPhotoVerifyNo_Click Error - " + exception.Message);
            }
        }

        /// <summary>
        /// Accepts the photo and moves to the description step. The temp file and bitmap stay in
        /// place for cmdSavePhoto_Click to store.
        /// </summary>
        private void cmdPhotoVerifyYes_Click(object sender, EventArgs e)
        {
            // hide photo verify panel
            this.pnlPhotoVerify.Visible = false;

            // show photo description panel
            this.pnlPhotoDescr.Top = 323;
            this.pnlPhotoDescr.Left = 0;
            this.pnlPhotoDescr.Visible = true;
            // Focus goes to the description box so typing can start at once.
            txtPhotoDescr.Focus();  // set focus on description textbox
        }

        private void picTakeAddPhoto_Click(object sender, EventArgs e)
        {
            // Opens the capture panel in additional-photo mode for the resident currently shown,
            // so the saved photo becomes a new AdditionalPhotos row.
            this.ShowTakePhotos(this.residentId, true);
        }

        /// <summary>
        /// Switches the visible preview to the camera picked in the list.
        /// </summary>
        private void cboTakePhotos_SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                // Removes the placeholder once a real camera is chosen, so it can't be
                // re-selected; the check on item 0's text keeps later changes from removing a real
                // camera.
                if ((this.cboTakePhotos.SelectedIndex > 0) && (this.cboTakePhotos.Items[0].ToString() == "Select Camera")) {
                    this.cboTakePhotos.Items.RemoveAt(0);
                }

                string selectedCam = this.cboTakePhotos.SelectedItem.ToString();
                if (selectedCam != "Select Camera")
                {
                    if (selectedCam == this.settings.entryName) {
                        this.vidEntry.Visible = true;
                    } else {
                        this.vidEntry.Visible = false;
                    }
                    // Each remote view whose cameraLoc matches is moved into the capture panel,
                    // sized to 320x240 at Top 76 and centered the same way as the local preview;
                    // all others are hidden.
                    foreach (DictionaryEntry de in this.vidRemoteCamHash)
                    {
                        RemoteCam rc = (RemoteCam)de.Value;
                        if (selectedCam == rc.cameraLoc)
                        {
                            this.pnlTakePhotos.Controls.Add(rc);
                            rc.ResizeControl(320, 240);
                            rc.Top = 76;
                            rc.Left = (this.pnlTakePhotos.Width / 2) - (rc.Width / 2);
                            rc.Visible = true;
                        }
                        else
                        {
                            rc.Visible = false;
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                GlobalClass.Log("cboTakePhotos_SelectedIndexChanged Error - " + exception.Message);
            }
        }

        /// <summary>
        /// Final save step. It reads the temp file path, resident id and additional flag from the
        /// Tags set earlier, stores the photo through SavePhoto, closes the panel and stops any
        /// MJPEG stream. It then queues an update: "AdditionalPhotos" with the new row id, or
        /// "PhotoA" with the resident id.
        /// </summary>
        private void cmdSavePhoto_Click(object sender, EventArgs e)
        {
            try
            {
                // save temp photo to database
                string tempImage = this.picPhotoVerify.Tag.ToString();
                long resId = Convert.ToInt64(this.pnlTakePhotos.Tag);
                bool additionalPhoto = Convert.ToBoolean(this.cmdTakePhoto.Tag);
                long newPhotoId = this.SavePhoto(tempImage, resId, additionalPhoto);

                // hide take photos panel
                this.pnlTakePhotos.Visible = false;

                if ((this.settings.ipCamURL != "") && (this.settings.ipCamURL_Mjpeg))
                {
                    this.m_mjpeg_qc.StopStream();
                }

                if (additionalPhoto) {
                    this.UpdateQueue("AdditionalPhotos", 0, newPhotoId);
                } else {
                    this.UpdateQueue("PhotoA", resId, 0);
                }
            }
            catch (Exception exception)
            {
                GlobalClass.Log("cmdSavePhoto_Click Error - " + exception.Message);
            }
        }

        /// <summary>
        /// Returns the stored photo description for the Names row resId. It gives "" when the row
        /// is missing, the column is NULL, or reading fails, since the empty catch swallows errors.
        /// </summary>
        private string PhotoDescription(long resId)
        {
            string result = "";
            SQLSelect sql = new SQLSelect("Select photoDescr From Names Where id = " + resId.ToString(), "PhotoDescription");
            try
            {
                if (sql.rdr.Read())
                {
                    if (!sql.rdr.IsDBNull(0)) {
                        result = sql.rdr.GetString(0);
                    }
                }
            }
            catch { }
            sql.Close();
            return result;
        }

        /// <summary>
        /// Shows entry index of resPhotos and lblPhotos in the contact-photo panel, sizing the
        /// picture to fill what the caption leaves. With a 300-pixel-high panel and a caption, the
        /// label sits at Top 300 - 40 - 5 = 255 and the picture gets 300 - 40 - 15 = 245 pixels.
        /// Without a caption the label collapses to 0 and the picture takes 285. An index outside
        /// either list throws and is only logged.
        /// </summary>
        private void DisplayResidentPhoto(int index)
        {
            try
            {
                this.picContactPhoto.Image = this.resPhotos[index].Image;
                this.lblContactPhoto.Text = this.lblPhotos[index];
                this.picContactPhoto.Width = this.pnlContactPhoto.Width - 10;
                this.picContactPhoto.Left = (this.pnlContactPhoto.Width / 2) - (this.picContactPhoto.Width / 2);
                // An empty caption gets no space, so the picture can use the full panel height.
                if (this.lblContactPhoto.Text != "")
                {
                    this.lblContactPhoto.Height = 40;
                    this.lblContactPhoto.Width = this.pnlContactPhoto.Width - 10;
                    this.lblContactPhoto.Left = (this.pnlContactPhoto.Width / 2) - (this.lblContactPhoto.Width / 2);
                    this.lblContactPhoto.Top = this.pnlContactPhoto.Height - this.lblContactPhoto.Height - 5;
                }
                else
                {
                    this.lblContactPhoto.Height = 0;
                }
                this.picContactPhoto.Height = this.pnlContactPhoto.Height - this.lblContactPhoto.Height - 15;
                this.picContactPhoto.Top = 5;
                this.pnlContactPhoto.Visible = true;
                this.pnlContactPhoto.BringToFront();
            }
            catch (Exception exception)
            {
                GlobalClass.Log("DisplayResidentPhoto Error - " + exception.Message);
            }
        }

        /// <summary>
        /// Saves the notes when focus leaves the box, but only if editing is enabled and the text
        /// changed while focused. The Names row for residentId is updated, and "NamesU" is queued
        /// for that id. The focus flag and directory layout are reset whatever happens, including
        /// after a failed save.
        /// </summary>
        private void txtNotes1_Leave(object sender, EventArgs e)
        {
            try
            {
                if ((this.settings.editNotes) && (this.notesChanged))
                {
                    // update resident notes1
                    SqlConnection cn = new DatabaseConnection().cn;
                    try
                    {
                        SqlCommand cmd = new SqlCommand("Update Names Set notes1 = @notes1 Where id = " + this.residentId.ToString(), cn);
                        cmd.Parameters.Add(new SqlParameter("@notes1", this.txtNotes1.Text));
                        cmd.ExecuteNonQuery();
                        cmd.Dispose();
                    }
                    finally
                    {
                        // Disposes the connection even if the update throws; the outer catch then
                        // logs it, and the flag stays true so the next Leave retries.
                        cn.Dispose();
                    }
                    // update any possible open directories in different clients
                    this.UpdateQueue("NamesU", this.residentId, 0);
                    this.notesChanged = false;
                }
            }
            catch (Exception exception)
            {
                GlobalClass.Log("txtNotes1_Leave Error - " + exception.Message);
            }
            this.notesHasFocus = false;
            this.SetPicDirectoryDimensions();
        }

        private void txtNotes1_Enter(object sender, EventArgs e)
        {
            // Resets the flag on entry so text loaded into the box while it was not focused does
            // not count as an edit.
            this.notesChanged = false;
            this.notesHasFocus = true;
            this.SetPicDirectoryDimensions();
        }

        private void txtNotes1_TextChanged(object sender, EventArgs e)
        {
            this.notesChanged = true;
        }

        /// <summary>
        /// True only when the Names row resId exists and has a non-NULL photo; any read error is
        /// swallowed and reported as false.
        /// </summary>
        private bool PhotoExists(long resId)
        {
            bool result = false;
            SQLSelect sql = new SQLSelect("Select photo From Names Where id = " + resId.ToString() + " And photo Is Not Null", "PhotoExists");
            try
            {
                if (sql.rdr.Read())
                {
                    result = true;
                }
            }
            catch { }
            sql.Close();
            return result;
        }

        /// <summary>
        /// Caps keyboardWidth at the window width and falls back to defaultKeyboardWidth otherwise.
        /// With a default of 1000 in an 800-pixel window, the width becomes 800. SetMinimumFormSize
        /// runs only when the width actually changes, which avoids re-laying out the form on every
        /// call.
        /// </summary>
        private void CheckKeyboardSize()
        {
            int currKeyboardWidth = this.keyboardWidth;
            this.keyboardWidth = this.defaultKeyboardWidth;
            int width = this.WindowWidth();
            if (width < this.keyboardWidth) {
                this.keyboardWidth = width;
            }
            if (currKeyboardWidth != this.keyboardWidth)
            {
                this.SetMinimumFormSize();
            }
        }

        /// <summary>
        /// Handles each frame of the main IP camera stream. It shows the frame in picPhoto and
        /// re-lays out pnlPhoto when the frame size differs. The panel is flush with the right edge
        /// at Top 85, with a 13-pixel strip above the picture for lblPhoto.
        /// </summary>
        private void mjpeg_FrameReady(object sender, FrameReadyEventArgs e)
        {
            // The layout is redone only when both width and height differ from the current picture
            // size.
            if ((e.Bitmap.Width != this.picPhoto.Width) && (e.Bitmap.Height != this.picPhoto.Height))
            {
                this.picPhoto.Width = e.Bitmap.Width;
                this.picPhoto.Height = e.Bitmap.Height;

                this.picPhoto.Left = 0;
                this.picPhoto.Top = 13;

                this.pnlPhoto.Width = this.picPhoto.Width;
                this.pnlPhoto.Height = 13 + this.picPhoto.Height;
                this.pnlPhoto.Left = this.WindowWidth() - this.pnlPhoto.Width;
                this.pnlPhoto.Top = 85;
                this.lblPhoto.Left = this.pnlPhoto.Width - this.lblPhoto.Width - 3;
            }
            this.picPhoto.Image = e.Bitmap;

            // Log the IP Camera Image
            if (this.logIPCamImageResId > 0)
            {
                try
                {
                    string fileName = GlobalClass.appDataPath + @"photos\" + this.settings.entryName + "_" + DateTime.Now.ToString("MMddyy") + "_" + DateTime.Now.Millisecond.ToString() + ".jpg";
                    using (System.IO.FileStream fs = System.IO.File.Create(fileName)) e.Bitmap.Save(fs, ImageFormat.Jpeg);
                    this.DBLog(this.logIPCamImageResId, "IP Cam Image", "", true, fileName);
                }
                catch { }

                // Resets even when saving failed, so each request stores at most one frame and
                // never repeats on later frames.
                this.logIPCamImageResId = 0;
            }
        }

        private void mjpeg_qc_FrameReady(object sender, FrameReadyEventArgs e)
        {
            // Feeds the capture panel's live preview; cmdTakePhoto_Click saves whatever frame was
            // set here last.
            this.picQwikCam.Image = e.Bitmap;
        }

        /// <summary>
        /// Takes a single frame from the logging stream. The stream is stopped on the first frame
        /// to arrive, so each start yields one frame. That frame is saved only when logNextImage is
        /// set, and its file name is attached to the log row m_mjpeg_log.id.
        /// </summary>
        private void mjpeg_log_FrameReady(object sender, FrameReadyEventArgs e)
        {
            m_mjpeg_log.StopStream();

            if (!m_mjpeg_log.logNextImage) {
                return;
            }

            try
            {
                string fileName = GlobalClass.appDataPath + @"photos\" + this.settings.entryName + "_" + DateTime.Now.ToString("MMddyy") + "_" + DateTime.Now.Millisecond.ToString() + ".jpg";
                using (System.IO.FileStream fs = System.IO.File.Create(fileName)) e.Bitmap.Save(fs, ImageFormat.Jpeg);
                GlobalClass.DBLogUpdate(this.m_mjpeg_log.id, fileName);
                // Cleared only after the file and log update succeed; on an exception the flag
                // stays set.
                m_mjpeg_log.logNextImage = false;
            }
            catch { }
        }

        /// <summary>
        /// One-shot handler for a delayed relay action. The timer carries its own board, relay,
        /// length and port, and passes them to ActivateRelay with both flags false. It then removes
        /// itself from activateRelaysTimers and disposes. Disabling first stops the timer from
        /// firing again while the call runs.
        /// </summary>
        private void ActivateRelaysTimer_Tick(Object source, ElapsedEventArgs e)
        {
            try
            {
                ActivateRelaysTimer art = (ActivateRelaysTimer) source;
                art.Enabled = false;
                this.ActivateRelay(art.relayBoard, art.relay, art.relayLength, false, false, art.port);
                this.activateRelaysTimers.Remove(art);
                art.Dispose();
            }
            catch (Exception exception)
            {
                GlobalClass.Log("ActivateRelaysTimer_Tick Error - " + exception.Message);
            }
        }

        /// <summary>
        /// Returns the ipCamURL of the Names row resId, or "" when the row is missing, the value is
        /// NULL or the query fails.
        /// </summary>
        private string GetIPCamURL(long resId)
        {
            string result = "";
            SqlConnection cn = new DatabaseConnection().cn;

            try
            {
                SqlCommand cmd = new SqlCommand("Select ipCamURL From Names Where id = " + resId.ToString(), cn);
                SqlDataReader rdr = cmd.ExecuteReader();
                if (rdr.Read())
                {
                    if (!rdr.IsDBNull(0)) {
                        result = rdr.GetString(0);
                    }
                }
                rdr.Close();
                rdr.Dispose();
                cmd.Dispose();
            }
            catch (Exception exception)
            {
                GlobalClass.Log("GetIPCamURL Error - " + exception.Message);
            }
            finally
            {
                cn.Dispose();
            }
            return result;
        }

        /// <summary>
        /// Lists every Names row that has an IP camera URL and whose inZone text contains this
        /// entry's id between commas. For entryId 7, an inZone of ",3,7,9," matches but ",17," does
        /// not. An id only matches when commas surround it, including at the start and end. If a
        /// row has a NULL company, GetString throws; the list then holds the rows read before that
        /// row, and the error is logged.
        /// </summary>
        private System.Collections.Generic.List<IPCam> GetIPCams(long resId)
        {
            System.Collections.Generic.List<IPCam> result = new System.Collections.Generic.List<IPCam>();
            SqlConnection cn = new DatabaseConnection().cn;

            try
            {
                SqlCommand cmd = new SqlCommand("Select company, ipCamURL From Names Where ipCamURL Is Not Null And inZone Like '%," + GlobalClass.entryId.ToString() + ",%'", cn);
                SqlDataReader rdr = cmd.ExecuteReader();
                while (rdr.Read())
                {
                    result.Add(new IPCam(rdr.GetString(0), rdr.GetString(1)));
                }
                rdr.Close();
                rdr.Dispose();
                cmd.Dispose();
            }
            catch (Exception exception)
            {
                GlobalClass.Log("GetIPCams Error - " + exception.Message);
            }
            finally
            {
                cn.Dispose();
            }

            return result;
        }

        /// <summary>
        /// Runs on a System.Timers thread, so DialPhone is marshalled to the UI thread with Invoke.
        /// Disabling first makes the dial happen once, using the number and forwarding details
        /// carried by the timer.
        /// </summary>
        private void tmrDialPhone_Tick(Object source, ElapsedEventArgs e)
        {
            try
            {
                DialPhoneTimer dpt = (DialPhoneTimer) source;
                dpt.Enabled = false;
                this.Invoke(new EventHandler((s, ea) =>
                {
                    this.DialPhone(dpt.number, dpt.forwardedCall, dpt.callForwardingName);
                }));
            }
            catch (Exception exception)
            {
                GlobalClass.Log("tmrDialPhone_Tick Error - " + exception.Message);
            }
        }

        /// <summary>
        /// Hides the camera panel and stops its MJPEG stream if one is configured, so the stream is
        /// not left running after the view closes.
        /// </summary>
        private void CloseQwikCams()
        {
            pnlQwikCams.Visible = false;
            if ((this.settings.ipCamURL != "") && (this.settings.ipCamURL_Mjpeg))
            {
                this.m_mjpeg_qc.StopStream();
            }
        }

        private void lblAnsweredByApp_Close_Click(object sender, EventArgs e)
        {
            this.tmrAnsweredByApp.Enabled = false;
            this.pnlAnsweredByApp.Visible = false;
        }

        /// <summary>
        /// Auto-hide for the notice, so it disappears after the timer interval even if nobody
        /// closes it.
        /// </summary>
        private void tmrAnsweredByApp_Tick(object sender, EventArgs e)
        {
            this.tmrAnsweredByApp.Enabled = false;
            this.pnlAnsweredByApp.Visible = false;
        }

        /// <summary>
        /// Shows a timed notice in the top-right corner, 80 pixels in from the right and top edges,
        /// and plays a sound. This happens only when talkListen is 2; any other value does nothing.
        /// </summary>
        private void DisplayAnsweredByApp()
        {
            if (this.settings.talkListen == 2)
            {
                int dist = 80;
                this.pnlAnsweredByApp.Left = WindowWidth() - (this.pnlAnsweredByApp.Width + dist);
                this.pnlAnsweredByApp.Top = dist;
                this.tmrAnsweredByApp.Enabled = true;
                this.pnlAnsweredByApp.Visible = true;
                this.pnlAnsweredByApp.BringToFront();
                this.PlaySound("notify.wav", false);
            }
        }

        /// <summary>
        /// Sends the text notification on a thread-pool thread, so the HTTP call never blocks the
        /// UI; the caller gets no result or error back.
        /// </summary>
        private void SendTextMessage(long resId, string msg)
        {
            ThreadPool.QueueUserWorkItem(o => this.SendTextMessageT(resId, msg));   // run as a background thread
        }

        /// <summary>
        /// Posts instId, resId, entryId, the message and a local timestamp to the
        /// sendTextNotification endpoint. It returns at once when instId is 0. A resId of 0 is what
        /// the group message sends. Design-mode runs add isDevelopment=true. Every failure,
        /// including a bad or empty response, is swallowed.
        /// </summary>
        private void SendTextMessageT(long resId, string msg)
        {
            if (this.instId == 0) {
                return;
            }

            try
            {
                string url = GlobalClass.apiUrl + "sendTextNotification.php";

                System.Collections.Generic.List<string> postKeys = new System.Collections.Generic.List<string>();
                System.Collections.Generic.List<string> postValues = new System.Collections.Generic.List<string>();
                postKeys.Add("instId");
                postValues.Add(this.instId.ToString());
                postKeys.Add("resId");
                postValues.Add(resId.ToString());
                postKeys.Add("entryId");
                postValues.Add(GlobalClass.entryId.ToString());
                postKeys.Add("msg");
                postValues.Add(msg);
                postKeys.Add("dateTime");
                postValues.Add(DateTime.Now.ToString("M/d/yyyy h:mm tt"));
                if (this.InDesignMode())
                {
                    postKeys.Add("isDevelopment");
                    postValues.Add("true");
                }

                string response = GlobalClass.PostPageRequest(url, postKeys, postValues);
                SendNotification jsonResponse = JsonConvert.DeserializeObject<SendNotification>(response);
                int notificationsSent = jsonResponse.notificationsSent;
            }
            catch { }
        }

        /// <summary>
        /// Sends the group message by each checked channel after a confirmation whose default
        /// button is No. It beeps when the text is empty or no channel is checked. The pager text
        /// gets " - From: &lt;entry name&gt; - &lt;date time&gt;" appended, email uses a subject
        /// built from the entry name, and the mobile-app path uses resId 0. The text box is cleared
        /// only after sending.
        /// </summary>
        private void cmdSendMessage_Group_Click(object sender, EventArgs e)
        {
            if (this.txtMessage_Group.Text != "")
            {
                if (chkPager_Group.Checked || chkEmail_Group.Checked || chkMobileApp_Group.Checked)
                {
                    if (MessageBox.Show(this, "Are you sure you want to send this message to all possible residents?", "PelviRio", MessageBoxButtons.YesNo, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button2) == DialogResult.No) {
                        return;
                    }

                    this.pnlMessage_Group.Visible = false;
                    if (chkPager_Group.Checked)
                    {
                        string message = txtMessage_Group.Text + " - From: " + settings.entryName + " - " + System.DateTime.Now.ToString("M/d/yy h:mm tt");
                        this.SendPageToAllCapcodes(message);
                    }
                    if (chkEmail_Group.Checked)
                    {
                        this.SendToAllEmailAddresses("PelviRio message from " + settings.entryName, this.txtMessage_Group.Text);
                    }
                    if (chkMobileApp_Group.Checked)
                    {
                        string message = this.txtMessage_Group.Text;
                        this.SendTextMessage(0, message);
                    }

                    this.txtMessage_Group.Text = "";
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
        /// Asks the intercom server to dial the station at dotted address resIP, using a 6-byte
        /// packet. The octets w.x.y.z give bytes 80, 1, w, x, y, z. When disconnected, it stores
        /// resIP in golmarPlaceCall, starts a reconnect and returns; bgwGolmar_RunWorkerCompleted
        /// replays the call after connecting. An address without four parts, or with an octet above
        /// 255, throws from the indexing or Convert.ToByte and is only logged.
        /// </summary>
        private void GolmarMakeCall(string resIP)
        {
            // Make sure still connected
            if (!this.golmarClient.Connected)
            {
                GlobalClass.Log("GolmarMakeCall - Not connected to E100! Trying to connect now.");
                this.golmarPlaceCall = resIP;
                this.ConnectToE100();
                return;
            }
            // Clears the pending call before sending so a later reconnect does not dial it again.
            this.golmarPlaceCall = "";

            try
            {
                byte[] b = new byte[6];
                b[0] = (byte)80;    // "P" Protocol
                b[1] = Convert.ToByte(1);   // Dial Station
                // IP Address
                string[] ipBytes = resIP.Split(new char[] { '.' });
                b[2] = Convert.ToByte(ipBytes[0]);  // octet 1
                b[3] = Convert.ToByte(ipBytes[1]);  // octet 2
                b[4] = Convert.ToByte(ipBytes[2]);  // octet 3
                b[5] = Convert.ToByte(ipBytes[3]);  // octet 4
                if (this.GolmarSendStream(b))
                {
                    GlobalClass.Log("GolmarMakeCall - CALL sent to E100");
                }
            }
            catch (Exception e)
            {
                GlobalClass.Log("GolmarMakeCall - " + e.Message);
            }
        }

        /// <summary>
        /// Starts the background connect unless already connected or a connect is already running;
        /// the IsBusy check matters because RunWorkerAsync throws when called on a busy worker.
        /// </summary>
        private void ConnectToE100()
        {
            if (this.golmarClient.Connected)
            {
                GlobalClass.Log("ConnectToE100 - Already Connected!");
                return;
            }
            if (this.bgwGolmar.IsBusy)
            {
                GlobalClass.Log("ConnectToE100 - bgwGolmar.IsBusy");
                return;
            }
            try
            {
                this.bgwGolmar.RunWorkerAsync();    // Connect to E100
            }
            catch (Exception e)
            {
                GlobalClass.Log("ConnectToE100 Error - " + e.Message);
            }
        }

        /// <summary>
        /// Opens the TCP connection on the worker thread so a slow connect does not freeze the UI.
        /// If the constructor throws, golmarClient keeps its previous instance, which the
        /// completion handler then finds not connected.
        /// </summary>
        private void bgwGolmar_DoWork(object sender, DoWorkEventArgs e)
        {
            try
            {
                this.golmarClient = new TcpClient(this.settings.golmarE100IP, 59703);
            }
            catch (Exception exception)
            {
                GlobalClass.Log("bgwGolmar_DoWork Error - " + exception.Message);
            }
        }

        /// <summary>
        /// After a connect attempt, takes the stream, starts the reader worker on it, and replays a
        /// pending call or, failing that, a pending cancel. A pending call takes precedence and the
        /// cancel flag stays set. A failed attempt is only logged; nothing retries until the next
        /// call or cancel.
        /// </summary>
        private void bgwGolmar_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (this.golmarClient.Connected)
            {
                GlobalClass.Log("bgwGolmar_RunWorkerCompleted - Connected to E100");
                try
                {
                    this.golmarClientStream = this.golmarClient.GetStream();

                    this.bgwGolmarClient.RunWorkerAsync(this.golmarClientStream);

                    if (golmarPlaceCall != "") {
                        GolmarMakeCall(golmarPlaceCall);
                    } else if (this.golmarCancelCall) {
                        this.GolmarCancelCall();
                    }
                }
                catch (Exception exception)
                {
                    GlobalClass.Log("bgwGolmar_RunWorkerCompleted Error - " + exception.Message);
                }
            }
            else
            {
                GlobalClass.Log("bgwGolmar_RunWorkerCompleted Error - golmarClient.Connected = " + golmarClient.Connected.ToString());
            }
        }

        /// <summary>
        /// Reads from the server until the stream closes. A read of 0 bytes or an exception ends
        /// the loop, for example when GolmarCloseStream closes the stream. Only the first byte of
        /// each read is checked, and a 'p' there is logged; other data is dropped.
        /// </summary>
        private void bgwGolmarClient_DoWork(object sender, DoWorkEventArgs e)
        {
            byte[] b = new byte[4096];
            int numbytes;

            NetworkStream golmarClientStream = e.Argument as NetworkStream;

            while (true)
            {
                numbytes = 0;

                try
                {
                    numbytes = golmarClientStream.Read(b, 0, 4096);
                }
                catch { break; }

                if (numbytes == 0)
                {
                    break;
                }

                if (b[0] == (byte)'p')
                {
                    GlobalClass.Log("bgwGolmarClient_DoWork - Status received");
                }
            }
        }

        /// <summary>
        /// Runs when the reader stops and closes both the stream and the client.
        /// golmarClient.Connected then reads false, so the next call or cancel reconnects.
        /// </summary>
        private void bgwGolmarClient_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            try
            {
                this.golmarClientStream.Close();
                this.golmarClient.Close();
            }
            catch (Exception exception)
            {
                GlobalClass.Log("bgwGolmarClient_RunWorkerCompleted Error - " + exception.Message);
            }

            GlobalClass.Log("bgwGolmarClient_RunWorkerCompleted");
        }

        /// <summary>
        /// Writes and flushes the whole buffer, returning false on failure. The failure path closes
        /// the stream, which ends the reader loop; its completion handler then closes the client.
        /// </summary>
        private bool GolmarSendStream(byte[] buffer)
        {
            try
            {
                this.golmarClientStream.Write(buffer, 0, buffer.Length);
                this.golmarClientStream.Flush();
                return true;
            }
            catch (Exception exception)
            {
                GlobalClass.Log("GolmarSendStream Error - " + exception.Message);
                this.GolmarCloseStream();
                return false;
            }
        }

        private void GolmarCloseStream()
        {
            try
            {
                this.golmarClientStream.Close();
            }
            catch (Exception exception)
            {
                GlobalClass.Log("GolmarCloseStream Error - " + exception.Message);
            }
        }

        /// <summary>
        /// Sends the single-byte cancel packet (81). When disconnected, it sets golmarCancelCall
        /// and reconnects instead, and bgwGolmar_RunWorkerCompleted sends the cancel once
        /// connected, unless a call is also pending.
        /// </summary>
        private void GolmarCancelCall()
        {
            // Make sure still connected
            if (!this.golmarClient.Connected)
            {
                GlobalClass.Log("GolmarCancelCall - Not connected to E100! Trying to connect now.");
                this.golmarCancelCall = true;
                this.ConnectToE100();
                return;
            }
            this.golmarCancelCall = false;

            try
            {
                byte[] b = new byte[] { (byte)81 };
                if (this.GolmarSendStream(b))
                {
                    GlobalClass.Log("GolmarCancelCall - CANCEL call sent to E100");
                }
            }
            catch (Exception exception)
            {
                GlobalClass.Log("GolmarCancelCall Error - " + exception.Message);
            }
        }

        /// <summary>
        /// Same cancel flow as the parameterless overload, but it can first stop the sound player.
        /// The player is stopped even when the cancel must wait for a reconnect.
        /// </summary>
        private void GolmarCancelCall(bool stopWavPlayer)
        {
            if (stopWavPlayer)
            {
                this.sPlayer.Stop();
            }
            // Make sure still connected
            if (!this.golmarClient.Connected)
            {
                GlobalClass.Log("GolmarCancelCall - Not connected to E100! Trying to connect now.");
                this.golmarCancelCall = true;
                this.ConnectToE100();
                return;
            }
            this.golmarCancelCall = false;

            try
            {
                byte[] b = new byte[] { (byte)81 };
                if (this.GolmarSendStream(b))
                {
                    GlobalClass.Log("GolmarCancelCall - CANCEL call sent to E100");
                }
            }
            catch (Exception exception)
            {
                GlobalClass.Log("GolmarCancelCall Error - " + exception.Message);
            }
        }

        /// <summary>
        /// SerialPort raises this on a worker thread. It drains every waiting byte into
        /// relay2Buffer, then lets ProcessRelayInput(2) parse what has built up. The buffer may
        /// hold a partial message across events. It is cleared on any error so a bad read does not
        /// corrupt later parsing.
        /// </summary>
        private void spRelay2_DataReceived(object sender, SerialDataReceivedEventArgs e)
        {
            // Set before reading so the flag reflects activity on the port even if the read fails.
            this.relayDataReceived = true;
            try
            {
                while (this.spRelay2.BytesToRead > 0)
                {
                    this.relay2Buffer.Add((byte)this.spRelay2.ReadByte());
                }
                this.ProcessRelayInput(2);
            }
            catch (Exception exception)
            {
                this.relay2Buffer.Clear();
                GlobalClass.Log("spRelay2_DataReceived Error - " + exception.Message);
            }
        }

        /// <summary>
        /// Records a new QwikID row for this entry, with the server's current time and strTT33Id,
        /// and returns the matching in-memory object. The row id is read back through
        /// SCOPE_IDENTITY cast to int to match the (int) unbox. Only after the insert succeeds is
        /// the call added to callers and the directory header repainted. On failure the error is
        /// logged and the object comes back without a database id.
        /// </summary>
        private QwikID STRSaveQwikIDInfo_TT33(long strTT33Id)
        {
            QwikID newCall = new QwikID();

            newCall.strTT33Id = strTT33Id;
            newCall.callTime = DateTime.Now;
            string q = "Insert Into QwikID (entryId, callTime, strTT33Id) ";
            q += "Values (" + GlobalClass.entryId.ToString() + ", GetDate(), " + strTT33Id.ToString() + "); ";
            q += "Select Cast(SCOPE_IDENTITY() As int);";

            SqlConnection cn = new DatabaseConnection().cn;

            try
            {
                SqlCommand cmd = new SqlCommand(q, cn);

                newCall.id = (int) cmd.ExecuteScalar();

                cmd.Dispose();

                this.callers.Add(newCall);
                
                // Invalidate schedules a repaint so the header picks up the new entry in callers.
                this.picDirHeader.Invalidate();
            }
            catch (Exception exception)
            {
                GlobalClass.Log("STRSaveQwikIDInfo_TT33 Error - " + exception.Message);
            }
            finally
            {
                cn.Dispose();
            }

            return newCall;
        }

        /// <summary>
        /// Returns the tt33Station of the Entries row entryId, or 0 when the row is missing, the
        /// value is NULL or the query fails.
        /// </summary>
        private int GetTT33Station(long entryId)
        {
            int result = 0;
            SqlConnection cn = new DatabaseConnection().cn;

            try
            {
                SqlCommand cmd = new SqlCommand("Select tt33Station From Entries Where entryId = " + entryId.ToString(), cn);
                SqlDataReader rdr = cmd.ExecuteReader();
                if (rdr.Read()) {
                    if (rdr["tt33Station"] != DBNull.Value) {
                        result = Convert.ToInt32(rdr["tt33Station"]);
                    }
                }
                rdr.Close();
                rdr.Dispose();
                cmd.Dispose();
            }
            catch (Exception exception)
            {
                GlobalClass.Log("GetTT33Station Error - " + exception.Message);
            }
            finally
            {
                cn.Dispose();
            }
            return result;
        }

        // Returns "" if this entry does not have a camera or does not have an IP cam URL
        private string GetEntryIPCamURL(long entryId)
        {
            string result = "";
            SqlConnection cn = new DatabaseConnection().cn;

            try
            {
                SqlCommand cmd = new SqlCommand("Select camera, ipCamURL From Entries Where entryId = " + entryId.ToString(), cn);
                SqlDataReader rdr = cmd.ExecuteReader();
                if (rdr.Read())
                {
                    // Convert.ToBoolean throws on a NULL camera value, so such a row goes to the
                    // catch and yields "" like a row without a camera.
                    if ((Convert.ToBoolean(rdr["camera"])) && (rdr["ipCamURL"] != DBNull.Value)) {
                        result = rdr["ipCamURL"].ToString();
                    }
                }
                rdr.Close();
                rdr.Dispose();
                cmd.Dispose();
            }
            catch (Exception exception)
            {
                GlobalClass.Log("GetEntryIPCamURL Error - " + exception.Message);
            }
            finally
            {
                cn.Dispose();
            }
            return result;
        }
    }
}
