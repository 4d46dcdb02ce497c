/*
 * Records and shows caller ID announcements for the QwikID panel. It cleans up an announced name
 * and number, looks for an earlier forwarded call to that number, and inserts a QwikID row. It
 * then matches the caller against Names (or Entries) to build a display name and location, logs
 * the call and shows a photo or camera stream. The in-memory callers list backs the panel:
 * LoadQwikIDs rebuilds it from the database and DrawQwikID paints one row per entry. Mouse down
 * records the point, and mouse up acts on the chosen row by X position: call back, remove or
 * select. Photos are copied from the database to cache files on a thread-pool thread, and each UI
 * change is marshalled back with Invoke.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.IO.Ports;
using System.Management;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Data;
using System.Data.SqlClient;
using System.Timers;
using System.Threading;
using System.Text;
using System.Data.SqlTypes;
using Newtonsoft.Json;
using PelviRio.Properties;

namespace PelviRio
{
    public partial class frmMain
    {
        #region Global Variables


        #endregion
        #region Event Handlers

        #region callerID

        /// <summary>
        /// Get caller ID information that was announced on an active call
        /// </summary>
        /// <param name="callName"></param>
        /// <param name="callNumber"></param>
        private void CallerIDInfo(string callName, string callNumber)
        {
            /* Remove any phoneCallHistory popup */
            try
            {
                // Invoke runs ClosePhoto on the form's thread and waits for it, so this method
                // works when called from another thread.
                Invoke(new EventHandler(delegate
                    {
                        ClosePhoto();
                    }));

                // A name that only repeats the number is blanked, so the display later built as
                // name plus newline plus number does not show the number twice.
                if (callName == callNumber)
                {
                    callName = "";
                }

                // Formatting characters are stripped so the number can match the stored phone
                // columns, e.g. "(555) 123-4567" becomes "5551234567". A null number throws here
                // and the catch swallows it, leaving callNumber null.
                callNumber = callNumber.Replace("-", "");
                callNumber = callNumber.Replace(" ", "");
                callNumber = callNumber.Replace("(", "");
                callNumber = callNumber.Replace(")", "");
                callNumber = callNumber.Replace("'", "");

                // Only a number exactly dongleValue characters long that starts with 1 loses that
                // first digit; numbers of any other length keep it.
                if (callNumber.Length == dongleValue && callNumber.Substring(0, 1) == "1") {
                    // Remove the 1 because we use that for linking and don't care about long distance
                    callNumber = callNumber.Substring(1);
                }
            } catch {
                // Doesn't matter if it is working properly.
                // Won't kill the program if this fails.
            }

            // 0 means no forwarded call was found; later code treats any value above 0 as a
            // forwarded call.
            long forwardedCallLogId = 0;
            // An empty number skips the lookup, so forwardedCallLogId stays 0.
            if (callNumber != "") {
                // Top 1 with Order By aDateTime Desc picks the newest 'Forwarded Call' log row
                // whose entry has this phone number.
                string sqlFwd = "Select Top 1 Logs.id From Logs INNER JOIN Entries ON Entries.entryId = Logs.entryId Where Entries.entryPhoneNum = @callNumber And Logs.action = 'Forwarded Call' Order By Logs.aDateTime Desc";
                // Need to see if it was recently forwarded, so we can report who the original call was from instead
                DatabaseConnection db = new DatabaseConnection();
                SqlConnection cn = db.cn;
                try {
                    SqlCommand cmd = new SqlCommand(sqlFwd, cn);
                    cmd.Parameters.AddWithValue("@callNumber", callNumber ?? "");
                    SqlDataReader drFwd = cmd.ExecuteReader();
                    if (drFwd.Read()) {
                        // Read as Int64 to match the long field it fills.
                        forwardedCallLogId = drFwd.GetInt64(0);
                    }
                    drFwd.Close();
                    drFwd.Dispose();
                    cmd.Dispose();
                } catch (Exception ex) {
                    GlobalClass.Log("CallerIDInfo Error - " + ex.Message);
                } finally {
                    // Every method here opens its own DatabaseConnection and disposes it in
                    // finally, so the connection is released even when the query throws.
                    cn.Dispose();
                }
            }
            
            try {
                // If the insert fails, SaveQwikIDInfo still returns the object with id left at 0,
                // so the id test below gates all further processing.
                QwikID newQwikID = SaveQwikIDInfo(callName, callNumber, forwardedCallLogId);
                if (newQwikID.id > 0) {
                    // Passing true for logCall and showPhoto logs this new announcement and may
                    // pop up a photo; ProcessQwikIDs passes false for both when it replays saved
                    // rows.
                    ProcessQwikID(newQwikID, true, true);
                    // DrawQwikID draws the extra ringing line only while the tag is "W", so "R"
                    // removes it on the next paint.
                    tmrPhoneRingTag = "R";
                    picCallerID.Invalidate();
                }
            } catch {
                // doesn't matter if this doesn't work.  Doesn't kill the app
            }
        }


        /// <summary>
        /// Save name and number
        /// </summary>
        /// <param name="callName"></param>
        /// <param name="callNumber"></param>
        private QwikID SaveQwikIDInfo(string callName, string callNumber, long forwardedCallLogId) {
            // The returned object carries the new row id on success and id left at 0 on failure.
            QwikID cq = new QwikID();

            // Name and number are cut to 50 characters and trimmed, so a 60-character name keeps
            // its first 50 characters minus any trailing spaces.
            if (callName.Length > 50) {
                callName = callName.Substring(0, 50).Trim();
            }
            if (callNumber.Length > 50) {
                callNumber = callNumber.Substring(0, 50).Trim();
            }

            cq.callName = callName;
            cq.callNumber = callNumber;
            // The in-memory time comes from the local clock, while the stored callTime comes from
            // the server's GetDate(), so the two can differ.
            cq.callTime = DateTime.Now;
            cq.forwardedCallLogId = forwardedCallLogId;

            // Each single quote is doubled so the value stays inside its SQL string literal;
            // entryId and forwardedCallLogId go in as numbers.
            string sql = "Insert Into QwikID (entryId, callName, callNumber, callTime, forwardedCallLogId) Values (" + GlobalClass.entryId.ToString() + ", '" + callName.Replace("'", "''") + "', '" + callNumber.Replace("'", "''") + "', GetDate(), " + forwardedCallLogId.ToString() + "); ";
            // SCOPE_IDENTITY gives the identity value created by the insert in this batch; the
            // cast to int lets the (int) unboxing below succeed.
            sql += "Select Cast(SCOPE_IDENTITY() As int);";
            DatabaseConnection db = new DatabaseConnection();
            SqlConnection cn = db.cn;
            try
            {
                SqlCommand cmd = new SqlCommand(sql, cn);
                // If the insert or the cast throws, id stays 0 and the caller is not added to the
                // list.
                cq.id = (int)cmd.ExecuteScalar();
                cmd.Dispose();
                // New callers are appended, and DrawQwikID paints index 0 at the top, so the
                // newest call appears at the bottom.
                callers.Add(cq);
                // The directory header is repainted whenever callers changes, here and in
                // RemoveQwikID.
                picDirHeader.Invalidate();
            } catch (Exception ex)
            {
                GlobalClass.Log("SaveQwikIDInfo Error - " + ex.Message);
            }
            finally
            {
                cn.Dispose();
            }
            return cq;
        }


        /// <summary>
        /// Display any phones that have been detected
        /// </summary>
        private void LoadQwikIDs()
        {
            // The list is cleared first, so a failed query leaves it empty instead of stale.
            callers.Clear();
            DatabaseConnection db = new DatabaseConnection();
            SqlConnection cn = db.cn;
            try
            {
                // Rows are limited to this entry, and rows that RemoveQwikID marked removed =
                // 'True' are skipped.
                string sql = "Select id, callName, callNumber, callTime, callReturned, forwardedCallLogId, strCallAddr1, strCallAddr2, voipCallId, strTT33Id From QwikID Where entryId = " + GlobalClass.entryId.ToString() + " And (removed Is Null Or removed = 'False')";
                SqlCommand cmd = new SqlCommand(sql, cn);
                SqlDataReader dr = cmd.ExecuteReader();
                while (dr.Read())
                {
                    QwikID cq = new QwikID();
                    cq.id = dr.GetInt32(0);
                    if (!dr.IsDBNull(1)) { 
                        cq.callName = dr.GetString(1);
                    }
                    if (!dr.IsDBNull(2)) { 
                        cq.callNumber = dr.GetString(2);
                    }
                    // callTime is read without a null check; a null value throws and ends the load
                    // at the catch, keeping the rows already added.
                    cq.callTime = dr.GetDateTime(3);
                    if (!dr.IsDBNull(4)) { 
                        // A non-null return time is kept as a formatted string; DrawQwikID and
                        // RemoveQwikID treat any value other than "" as returned.
                        cq.callReturned = dr.GetDateTime(4).ToString();
                    }
                    if (!dr.IsDBNull(5)) { 
                        cq.forwardedCallLogId = dr.GetInt64(5);
                    }
                    if (!dr.IsDBNull(6)) { 
                        cq.strCallAddr1 = dr.GetString(6);
                    }
                    if (!dr.IsDBNull(7)) { 
                        cq.strCallAddr2 = dr.GetString(7);
                    }
                    if (!dr.IsDBNull(8)) { 
                        cq.voipCallId = dr.GetString(8);
                    }
                    if (!dr.IsDBNull(9)) { 
                        cq.strTT33Id = dr.GetInt16(9);
                    }
                    // With telQwikID on, any row with a name or a number is shown. Otherwise a row
                    // needs strQwikID plus both STR addresses, or a TTE33-2 id above 0, which is
                    // accepted whatever the settings. For example, with telQwikID off, a plain
                    // phone row is dropped.
                    if (settings.telQwikID && ((cq.callName != "") || cq.callNumber != "")) {
                        callers.Add(cq);
                    } else if ((settings.strQwikID && cq.strCallAddr1 != "" && cq.strCallAddr2 != "") || cq.strTT33Id > 0) {
                        callers.Add(cq);
                    }
                }
                dr.Close();
                dr.Dispose();
                cmd.Dispose();
            } catch (Exception ex)
            {
                GlobalClass.Log("LoadQwikIDs Error - " + ex.Message);
            }
            finally
            {
                cn.Dispose();
            }
            // Runs even after a failed load; with an empty list it does nothing, so the panel's
            // visibility is left as it was.
            ProcessQwikIDs();
        }

        private void ProcessQwikIDs()
        {
            try {
                // An empty list leaves the panel's visibility unchanged rather than hiding it.
                if (callers.Count > 0) {
                    cmdHideCallerID.Text = language.GetText(37);
                    for (int i = 0; i < callers.Count; i++) {
                        // Saved callers are re-resolved without logging or photos, so a reload
                        // does not write duplicate log entries.
                        ProcessQwikID(callers[i], false, false);
                    }

                    pnlCallerID.Visible = true;
                    picCallerID.Invalidate();
                }
            } catch (Exception ex) {
                GlobalClass.Log("ProcessQwikIDs Error - " + ex.Message);
            }
        }

        /// <summary>
        /// The caller is resolved by one lookup, chosen in priority order: STR address pair,
        /// TTE33-2 id, forwarded log, VoIP id, plain number. Every query returns the same seven
        /// columns, so one reader path handles them all.
        /// </summary>
        private void ProcessQwikID(QwikID qwikID, bool logCall, bool showPhoto)
        {
            string sql = "";
            bool foundCaller = false;
            DatabaseConnection db = new DatabaseConnection();
            SqlConnection cn = db.cn;
            try
            {
                // The branch order matters: a row with both STR addresses is resolved as STR even
                // if it also has a number or VoIP id.
                if (qwikID.strCallAddr1 != "" && qwikID.strCallAddr2 != "") {
                    // <summary>
                    // STR enabled building calling by Addr
                    // </summary>
                    long strResId = STRGetResidentID(Convert.ToInt32(qwikID.strCallAddr1, 16), Convert.ToInt32(qwikID.strCallAddr2, 16));
                    // The STR addresses are stored as hex text and parsed base 16, e.g. "1A"
                    // becomes 26, before STRGetResidentID maps the pair to a Names id.
                    sql = "Select id, firstName, lastName, company, suite, building, floor From Names Where id = " + strResId.ToString();
                } else if (qwikID.strTT33Id > 0) {
                    // <summary>
                    // STR TTE33-2 enabled building calling
                    // </summary>
                    sql = "Select 0, '', '', entryName, '', NULL, '' From Entries Where entryId = " + qwikID.strTT33Id.ToString();
                } else if (qwikID.forwardedCallLogId > 0) {
                    // For a forwarded call, the resident is found through the logged forward, not
                    // through the incoming number.
                    long cfResId = GetResidentIDFromLogs(qwikID.forwardedCallLogId);
                    sql = "Select id, firstName, lastName, company, suite, building, floor From Names Where id = " + cfResId.ToString();
                } else if (qwikID.voipCallId != "") {
                    // A VoIP caller matches any of the three phone slots whose button type is 'V';
                    // when several residents match, Top 1 takes one of them.
                    sql = "Select Top 1 id, firstName, lastName, company, suite, building, floor From Names Where (phone1 = @callNumber And button1Type = 'V') Or (phone2 = @callNumber And button2Type = 'V') Or (phone3 = @callNumber And button3Type = 'V')";
                } else if (qwikID.callNumber != "") { // POTS
                    // A POTS caller matches 'P' slots exactly, and also slots stored with a
                    // leading 1, so a stored "15551234567" matches "5551234567".
                    sql = "Select Top 1 id, firstName, lastName, company, suite, building, floor From Names Where (phone1 = @callNumber And button1Type = 'P') Or (phone2 = @callNumber And button2Type = 'P') Or (phone3 = @callNumber And button3Type = 'P')";
                    // This also checks for ones with a leading 1
                    sql += " Or (phone1 = '1' + @callNumber And button1Type = 'P') Or (phone2 = '1' + @callNumber And button2Type = 'P') Or (phone3 = '1' + @callNumber And button3Type = 'P')";
                    if (settings.localAreaCode != "") {
                        // With a local area code, a stored local number matches when code plus
                        // number equals the caller: code "555" and phone1 "1234567" match
                        // "5551234567".
                        sql += " Or (@localAreaCode + phone1 = @callNumber And button1Type = 'P') Or (@localAreaCode + phone2 = @callNumber And button2Type = 'P') Or (@localAreaCode + phone3 = @callNumber And button3Type = 'P')";
                    }
                }

                // If every identifying field is empty, no query is built and the code goes
                // straight to the not-found handling.
                if (sql != "") {
                    SqlCommand cmd = new SqlCommand(sql, cn);
                    // Both parameters are added for every query, and the null coalescing keeps
                    // AddWithValue from receiving null.
                    cmd.Parameters.AddWithValue("@callNumber", qwikID.callNumber ?? "");
                    cmd.Parameters.AddWithValue("@localAreaCode", settings.localAreaCode ?? "");
                    SqlDataReader dr = cmd.ExecuteReader();
                    if (dr.Read()) {
                        foundCaller = true;

                        // The TTE33-2 query returns a literal 0 here, so resId becomes 0 and
                        // DisplayPhotoT later skips the stored photo for that caller.
                        long id = dr.GetInt32(0);
                        // These columns are read without null checks; a null value throws to the
                        // catch, which also skips the not-found handling below.
                        string firstName = dr.GetString(1);
                        string lastName = dr.GetString(2);
                        string company = dr.GetString(3);
                        string suite = dr.GetString(4);
                        int building = 0;
                        if (!dr.IsDBNull(5)) {
                            // A NULL building, which the TTE33-2 query always returns, stays 0, so
                            // no building name is added.
                            building = dr.GetInt16(5);
                        }

                        string floor = dr.GetString(6);

                        qwikID.resId = id;
                        // The display name is the company if there is one, else "last, first",
                        // else whichever name part exists. For example, "Lee" and "Ann" with no
                        // company give "Lee, Ann". With dName off, displayName is left unchanged.
                        if (settings.dName) {
                            if (company != "") {
                                qwikID.displayName = company;
                            } else if (lastName != "" && firstName != "") {
                                qwikID.displayName = lastName + ", " + firstName;
                            } else if (lastName != "") {
                                qwikID.displayName = lastName;
                            } else if (firstName != "") {
                                qwikID.displayName = firstName;
                            }
                        }

                        // The location is built up in steps: suite, then " / " plus floorLabel and
                        // floor, then a newline and the building name. Each part is added only
                        // when its setting is on and its value is present.
                        if (suite != "" && settings.dSuite) {
                            qwikID.suite = suite;
                            qwikID.location = suite;
                        }

                        if (floor != "" && settings.dFloor) {
                            if (qwikID.location != "") {
                                qwikID.location += " / " + floorLabel + floor;
                            } else {
                                qwikID.location = floorLabel + floor;
                            }
                        }

                        if (building > 0 && settings.dBuilding) {
                            // The building id is looked up in the in-memory entries list; if no
                            // entry matches, nothing is added.
                            Entry en = entries.Find(delegate(Entry e) { return e.id == building; });
                            if (en != null) {
                                qwikID.building = en.name;
                                if (qwikID.location != "") {
                                    qwikID.location += "\n" + qwikID.building;
                                } else {
                                    qwikID.location = qwikID.building;
                                }
                            }
                        }

                        // After the swap, a forwarded call with location "210" shows "Call to 210"
                        // as its name, with the resident's name as its location.
                        if (qwikID.forwardedCallLogId > 0)
                        {
                            // <summary>
                            // This is a call forwarded from someone, swap the name and location
                            // </summary>
                            string tmp = qwikID.location;
                            qwikID.location = qwikID.displayName;
                            qwikID.displayName = "Call to " + tmp;
                        }

                        // <summary>
                        // Log it if this is new information
                        // </summary>
                        if (logCall) {
                            // <summary>
                            // figure out what type of call this was
                            // </summary>
                            if (qwikID.strCallAddr1 != "" && qwikID.strCallAddr2 != "") {
                                // The log type follows the lookup priority. Forwarded and POTS
                                // calls without a VoIP id are logged as "QwikID".
                                DBLog(id, "STR Call Down", qwikID.displayName, true);
                            } else if (qwikID.strTT33Id > 0) {
                                DBLog(id, "STR Call Down", qwikID.displayName, true);
                            } else if (qwikID.voipCallId != "") {
                                DBLog(id, "VoIP Call Down", qwikID.displayName, true);
                            } else {
                                DBLog(id, "QwikID", qwikID.displayName, true);
                            }
                        }

                        // A forwarded call's photo is read from the Logs row; any other call uses
                        // the resident, and logCall is passed on as logIfIPCam.
                        if (showPhoto) {
                            if (qwikID.forwardedCallLogId > 0) {
                                DisplayQwikIDPhoto(qwikID.forwardedCallLogId, true, false, qwikID.strTT33Id);
                            } else {
                                DisplayQwikIDPhoto(qwikID.resId, false, logCall, qwikID.strTT33Id);
                            }
                        }
                    }
                    // The reader is closed whether or not a row matched.
                    dr.Close(); 
                    dr.Dispose();
                    cmd.Dispose();
                }
                
                // <summary>
                // We didn't find it, display what we know about it
                // </summary>
                if (!foundCaller) {
                    // An unmatched VoIP call needs both a number and a VoIP id. It is always
                    // logged and the photo closed, whatever logCall and showPhoto are.
                    if (qwikID.callNumber != "" && qwikID.voipCallId != "") {
                        qwikID.displayName = "Unknown VoIP Caller " + qwikID.callNumber;
                        DBLog(0, "VoIP Call Down", "Unknown VoIP Device " + qwikID.callNumber, true);
                        ClosePhoto();
                    } else if (qwikID.callNumber != "" || qwikID.callName != "") {
                        // <summary>
                        // POTS calls go here
                        // </summary>
                        // Only a number that parses is formatted; other text is shown as it came.
                        double numValue;
                        // Examples: "5551234567" becomes "(555) 123-4567" and "1234567" becomes
                        // "123-4567".
                        bool isNumber = double.TryParse(qwikID.callNumber, out numValue);
                        if (qwikID.callNumber.Length == 10 && isNumber) {
                            qwikID.callNumber = string.Format("{0:(###) ###-####}", numValue);
                        } else if (qwikID.callNumber.Length == 7 && isNumber) {
                            qwikID.callNumber = string.Format("{0:###-####}", numValue);
                        } else if (qwikID.callNumber.Length == dongleValue && isNumber) {
                            qwikID.callNumber = string.Format("{0:# (###) ###-####}", numValue);
                        }

                        if (qwikID.callName != "") {
                            // The name goes on the first line and the formatted number on the
                            // second.
                            qwikID.displayName = qwikID.callName + "\n" + qwikID.callNumber;
                        } else {
                            qwikID.displayName = qwikID.callNumber;
                        }

                        if (logCall) {
                            // Logged under resident id 0 because no resident matched.
                            DBLog(0, "QwikID", "Name: " + qwikID.callName + ", Number: " + qwikID.callNumber, true);
                        }

                        // Unlike the other not-found branches, a POTS caller closes the photo only
                        // when showPhoto is set, and does it through Invoke.
                        if (showPhoto) {
                            Invoke(new EventHandler(delegate {
                                ClosePhoto();
                            }));
                        }
                    } else if (qwikID.strCallAddr1 != "" && qwikID.strCallAddr2 != "") {
                        qwikID.displayName = "Unknown STR Caller";
                        DBLog(0, "STR Call Down", "Unknown STR Device " + qwikID.strCallAddr1 + ", " + qwikID.strCallAddr2, true);
                        ClosePhoto();
                    } else if (qwikID.strTT33Id > 0) {
                        qwikID.displayName = "Unknown STR TTE33-2";
                        DBLog(0, "STR Call Down", "Unknown STR TTE33-2 " + qwikID.strTT33Id.ToString(), true);
                        ClosePhoto();
                    }
                }
                // The return is inside the try, so the finally still disposes the connection.
                return;
            } catch (Exception ex) {
                GlobalClass.Log("ProcessQwikID Error - " + ex.Message);
            } finally {
                cn.Dispose();
            }
        }

        #endregion
        #region QwikID panel events

        /// <summary>
        /// Draws caller ID panel
        /// </summary>
        private void picCallerID_Paint(object sender, PaintEventArgs e)
        {
            // <summary>
            // Draw each caller
            // </summary>
            DrawQwikID(e);
        }

        /// <summary>
        /// Set the callerID index based on the contact name
        /// </summary>
        private void SetCQwikIDIndex()
        {
            // Maps the pressed Y position to a row index. Rows are stepped 51 pixels apart here,
            // with a 56-pixel hit band, so bands overlap and the later row wins. For example, Y =
            // 53 falls in row 0 (0 to 56) and row 1 (51 to 107), giving index 1. A Y of 0 selects
            // nothing.
            try {
				int curY = 0;
				for (int i = 0; i < callers.Count; i++) {
					if (qwikIDSelY > 0 && qwikIDSelY > curY && qwikIDSelY < curY + 56)
					{
						cQwikIDIndex = i;
					}
					curY += 51;
				}
            } catch {
            }
        }


		/// <summary>
		/// Actually display all of the caller ID announcements
		/// </summary>
		private void DrawQwikID(PaintEventArgs e)
		{
			RectangleF rect;
			// Text is left-aligned and vertically centred in each rectangle.
			StringFormat sf = new StringFormat();
			sf.Alignment = StringAlignment.Near;
			sf.LineAlignment = StringAlignment.Center;

			try {
				int curY = 0;
				Font textFont = new Font("Arial", 16f);
				Font textFont13 = new Font("Arial", 13f);
				Pen pen = new Pen(Color.FromArgb(224, 224, 224), 1);
				SolidBrush b = new SolidBrush(Color.FromArgb(162, 0, 0)); 
				SolidBrush bh = new SolidBrush(Color.Orange);
				SolidBrush bb = new SolidBrush(Color.Blue);
				SolidBrush bback = new SolidBrush(Color.FromArgb(255, 255, 204));
				SolidBrush bborder = new SolidBrush(Color.Black);
				SolidBrush bd = new SolidBrush(Color.White);

				// A light grey line is drawn across the top before the first row.
				e.Graphics.DrawLine(pen, 0, 0, picCallerID.Width, 0);
                for (int i = 0; i < callers.Count; i++) {
					SolidBrush bc = bback;
					// Each drawn row takes 56 pixels (5 + 51), so these bands do not overlap. This
					// test also sets cQwikIDIndex, so a repaint after MouseDown moves the index to
					// the highlighted row.
					if (qwikIDSelY > 0 && qwikIDSelY > curY && qwikIDSelY < curY + 56) {
						// <summary>
						// Setting Highlight color
						// </summary>
						e.Graphics.FillRectangle(bh, 0, curY + 1, picCallerID.Width, 56 + 0);
						cQwikIDIndex = i;
						// Colour rules: the selected row is orange with black text, a returned
						// call blue with white text, odd rows dark red, and other rows pale yellow
						// text on the panel background.
						bc = bborder;
					} else if (callers[i].callReturned != "") {
						e.Graphics.FillRectangle(bb, 0, curY + 1, picCallerID.Width, 56 + 0);
						bc = bd;
					} else if (i % 2 == 1) {
						e.Graphics.FillRectangle(b, 0, curY + 1, picCallerID.Width, 56 + 0);
					}

					// 5 pixels of padding above the 46-pixel icons and text.
					curY += 5;

					if ((callers[i].strCallAddr1 != "" && callers[i].strCallAddr2 != "") || callers[i].strTT33Id > 0) {
						// The active STR call addresses are formatted as uppercase hex with no
						// padding, e.g. 26 gives "1A", so stored text matches only in that same
						// form.
						string s1 = strActiveCallAddr1.ToString("X");
						string s2 = strActiveCallAddr2.ToString("X");
						if (callers[i].strCallAddr1 == s1 && callers[i].strCallAddr2 == s2) {
							// The transfer icon marks the caller who is on the active STR call;
							// other STR callers get the STR call icon.
							e.Graphics.DrawImage(Properties.Resources.qwikIDTransfer_45x46, 2, curY);
						} else {
							e.Graphics.DrawImage(Properties.Resources.qwikIDSTRCall_45x46, 2, curY);
						}
					} else {
						e.Graphics.DrawImage(Properties.Resources.qwikIDCall_45x46, 2, curY);
					}

					// Name
					rect = new RectangleF(50, curY, 282, 46);
					// The column layout sets the click zones: call icon at x 2 to 47, name at 50,
					// date at 335, location at 453, close icon at 623 to 668.
					e.Graphics.DrawString(callers[i].displayName, textFont, bc, rect, sf);

					// Date / Time
					rect = new RectangleF(335, curY, 115, 46);
					// The first line shows the short weekday, month and day; the second shows
					// 12-hour time with AM/PM.
					e.Graphics.DrawString(callers[i].callTime.ToString("ddd, MMM d") + "\n" + callers[i].callTime.ToString("h:mm tt"), textFont13, bc, rect, sf);

					// Location
					rect = new RectangleF(453, curY, 167, 46);
					e.Graphics.DrawString(callers[i].location, textFont13, bc, rect, sf);

					e.Graphics.DrawImage(Properties.Resources.qwikIDClose_45x46, 623, curY);
					curY += 51;
					e.Graphics.DrawLine(pen, 0, curY, picCallerID.Width, curY);
				}
				// While the tag is "W", an extra status row follows the callers, and its text
				// depends on whether lblReceive.Tag converts to 1.
				if (tmrPhoneRingTag == "W") {
					int phoneRinging = Convert.ToInt32(lblReceive.Tag);

					curY += 5;
					rect = new RectangleF(50, curY, 500, 46);
	                if (phoneRinging == 1)
	                {
						e.Graphics.DrawString(language.GetText(40), textFont, bback, rect, sf);
	                }
	                else
	                {
						e.Graphics.DrawString(language.GetText(41), textFont, bback, rect, sf);
	                }
					curY += 51;
					e.Graphics.DrawLine(pen, 0, curY, picCallerID.Width, curY);
				}

				// The picture box grows to fit its rows plus 1 pixel inside the background panel.
				// When it is taller than that panel, it is made 17 pixels narrower than the panel;
				// otherwise it matches the panel's width.
				picCallerID.Height = curY + 1;
				if (picCallerID.Height > pnlPicCallerIDBG.Height)
				{
					picCallerID.Width = pnlPicCallerIDBG.Width - 17;
				}
				else
				{
					picCallerID.Width = pnlPicCallerIDBG.Width;
				}
			}
			catch (Exception ex)
			{
				GlobalClass.Log("DrawQwikID Error - " + ex.Message);
			}
	    }

        /// <summary>
        /// Handles a mouse up in caller ID panel.
        /// Handle if the button is returned, close, or dont everything.
        /// </summary>
        private void picCallerID_MouseUp(object sender, MouseEventArgs e)
        {
            // -1 means the press landed on no row, so the release does nothing.
            if (cQwikIDIndex != -1)
            {
                // The X ranges match the 45-pixel call and close icons drawn at x 2 and x 623.
                if (qwikIDSelX >= 2 && qwikIDSelX <= 47)
                {
                    QwikIDCallButton(cQwikIDIndex);
                }
                else if (qwikIDSelX >= 623 && qwikIDSelX < 668)
                {
                    RemoveQwikID(cQwikIDIndex);
                }
                else
                {
                    // Select
                    if (settings.dName)
                    {
                        // A click elsewhere on the row copies the fields allowed by the display
                        // settings into the labels, then opens the contact with "R".
                        lblCallName.Text = callers[cQwikIDIndex].displayName;
                        lblName3.Visible = true;
                    }
                    else
                    {
                        lblCallName.Text = "";
                        lblName3.Visible = false;
                    }

                    if (settings.dSuite)
                    {
                        lblCallSuite.Text = callers[cQwikIDIndex].suite;
                        lblSuite.Visible = true;
                    }
                    else
                    {
                        lblCallSuite.Text = "";
                        lblSuite.Visible = false;
                    }

                    if (settings.dBuilding)
                    {
                        lblCallBuilding.Text = callers[cQwikIDIndex].building;
                    }
                    else
                    {
                        lblCallBuilding.Text = "";
                    }

                    ContactSelected(callers[cQwikIDIndex].resId, "R", true, false);
                }

                // <summary>
                // Stop call down sounds
                // </summary>
                tmrCallDownSound.Enabled = false;

                // <summary>
                // Reset for next call
                // </summary>
                cQwikIDIndex = -1;
                // Clearing the stored point stops DrawQwikID from highlighting a row on later
                // paints.
                qwikIDSelX = 0;
                qwikIDSelY = 0;
            }
        }


        /// <summary>
        /// Handles a mouse down in caller ID panel.
        /// Make note of where it happened
        /// </summary>
        private void picCallerID_MouseDown(object sender, MouseEventArgs e)
        {
            // The press point is stored for both the hit test and the highlight; the invalidate
            // lets DrawQwikID redraw the selection.
            cQwikIDIndex = -1;
            qwikIDSelX = e.X;
            qwikIDSelY = e.Y;

            SetCQwikIDIndex();
            picCallerID.Invalidate();
        }

        /// <summary>
        /// Remove qwikID, but really just mark as removed.
        /// </summary>
        /// <param name="index"></param>
        private void RemoveQwikID(int index)
        {
            // The selection is reset first, so the repaint after removal highlights nothing.
            cQwikIDIndex = -1;
            qwikIDSelX = 0;
            qwikIDSelY = 0;

            if (settings.usingSTR)
            {
                // Removing a caller that is on the active STR call and not yet returned also
                // cancels that call.
                if (callers[index].callReturned == "")
                {
                    string addr1 = strActiveCallAddr1.ToString("X");
                    string addr2 = strActiveCallAddr2.ToString("X");
                    if (callers[index].strCallAddr1 == addr1 && callers[index].strCallAddr2 == addr2)
                    {
                        STRCancelCall(true);
                    }
                }
            }

            if (settings.usingVoIP)
            {
                // "V" marks a VoIP call already accepted or dialled out, so only calls still
                // waiting are rejected.
                if (callers[index].callReturned == "" && callers[index].voipCallId != "" && callers[index].voipCallId != "V")
                {
                    VoIPRejectCallDown(callers[index].voipCallId);
                }
            }

            try
            {
                // Only a flag is set in the database, and LoadQwikIDs filters it out. If this
                // update throws, the row stays in the list.
                GlobalClass.SQLExecute("Update QwikID Set removed = 'True' Where id = " + callers[index].id.ToString());
                callers.RemoveAt(index);
                if (callers.Count == 0) {
                    // The panel hides when the last caller is removed; otherwise only the list is
                    // repainted.
                    pnlCallerID.Visible = false;
                }
                else {
                    picCallerID.Invalidate();
                }
                picDirHeader.Invalidate();
            } catch (Exception ex) {
                GlobalClass.Log("RemoveQwikID Error - " + ex.Message);
            }
            ClosePhoto();
        }


        /// <summary>
        /// Handles calling back.
        /// </summary>
        private void QwikIDCallButton(int index) {
            try {
                // DisplayPhotoT skips writing a cache file whose path equals lQwikIDPhoto, so
                // clearing it here means that check never matches.
                lQwikIDPhoto = "";
                residentId = callers[index].resId;
                if (callers[index].forwardedCallLogId > 0) {
                    // A forwarded caller shows the photo stored with the log row.
                    DisplayQwikIDPhoto(callers[index].forwardedCallLogId, true, false, callers[index].strTT33Id);
                }
                else {
                    DisplayQwikIDPhoto(residentId, false, false, 0);
                }
                
                // The call-back branches follow the same priority as ProcessQwikID. Only the VoIP
                // and POTS branches mark the row as returned.
                if (callers[index].strCallAddr1 != "" && callers[index].strCallAddr2 != "") {
                    // <summary>
                    // STR outgoing
                    // </summary>
                    if (settings.usingSTR) {
                        string sa1 = strActiveCallAddr1.ToString("X");
                        string sa2 = strActiveCallAddr2.ToString("X");
                        // When this caller is already on the active STR call, its addresses are
                        // kept for a transfer and no new call is placed.
                        if (callers[index].strCallAddr1 == sa1 && callers[index].strCallAddr2 == sa2) {
                            transferAddr1 = callers[index].strCallAddr1;
                            transferAddr2 = callers[index].strCallAddr2;
                            CloseWelcomeScreen();
                            return;
                        }

                        // A second STR call is refused with the invalid sound while one is active.
                        if (STRHasAnActiveCall()) {
                            PlaySound("invalid.wav", false);
                            return;
                        }

                        // Nothing is dialled unless this station's own STR addresses are
                        // configured.
                        if (settings.strAddr1 != "" && settings.strAddr2 != "") {
                            SetupCall();
                            cCall = "S";
                            drResCall = 0;
                            // openVoice is 1 unless STROpenVoiceOnCall returns true for this
                            // resident and address pair, which makes it 2.
                            int openVoice = 1; // default to auto open voice on connect
                            if (STROpenVoiceOnCall(residentId, 0, Convert.ToInt32(callers[index].strCallAddr1, 16), Convert.ToInt32(callers[index].strCallAddr2, 16))) {
                                openVoice = 2; // new calls button
                            }

                            // Both this station's addresses and the caller's are parsed from hex
                            // text.
                            STRMakeCall(Convert.ToInt32(settings.strAddr1, 16), Convert.ToInt32(settings.strAddr2, 16), Convert.ToInt32(callers[index].strCallAddr1, 16), Convert.ToInt32(callers[index].strCallAddr2, 16), openVoice, false, 0);
                            DBLog(residentId, "STR Call Back", callers[index].displayName, true);
                        }
                    }
                } else if (callers[index].strTT33Id > 0) {
                // <summary>
                // STR TTE33-2 outgoing
                // </summary>
                if (settings.usingSTR) {
                    if (STRHasAnActiveCall()) {
                        PlaySound("invalid.wav", false);
                        return;
                    }

                    if (settings.strAddr1 != "" && settings.strAddr2 != "") {
                        SetupCall();
                        cCall = "S";
                        drResCall = 0;

                        int s = GetTT33Station(callers[index].strTT33Id);
                        STRMakePanelCall(s - 1, Convert.ToInt32(settings.strAddr1, 16), Convert.ToInt32(settings.strAddr2, 16), false, false, 0);
                        DBLog(residentId, "STR Call Back", callers[index].displayName, true);
                    }
                }
                } else if (callers[index].callNumber != "" && callers[index].voipCallId != "") {
                    // <summary>
                    // VoIP Outgoing
                    // </summary>
                    if (settings.usingVoIP) {
                        // A VoIP call back is refused with the invalid sound while another VoIP
                        // call is active.
                        if (VoIPHasAnActiveCall()) {
                            PlaySound("invalid.wav", false);
                            return;
                        }

                        SetupCall();
                        cCall = "V";
                        drResCall = 0;

                        // "V" means the call was already answered or dialled out, so the number is
                        // dialled. Otherwise the waiting call is accepted, and the row is marked
                        // "V" in memory and in the table, so a later press dials out.
                        if (callers[index].voipCallId == "V") {
                            VoIPMakeCall(callers[index].callNumber, false);
                            DBLog(residentId, "VoIP Call Back", callers[index].displayName, true);
                        } else {
                            VoIPAcceptCall(callers[index].voipCallId);
                            callers[index].voipCallId = "V";
                            lblReceive.Text = "QwikID - Recent calls received";
                            lblReceive.ForeColor = Color.Black;
                            lblReceive.Tag = "";
                            GlobalClass.SQLExecute("Update QwikID Set voipCallId = 'V' Where id = " + callers[index].id.ToString());
                        }

                        // Mark that it has been returned.
                        GlobalClass.SQLExecute("Update QwikID Set callReturned = GetDate() Where id = " + callers[index].id.ToString() + " And callReturned Is Null");
                        callers[index].callReturned = DateTime.Now.ToString();
                        picCallerID.Invalidate();
                    }
                } else if (callers[index].callNumber != "") {
                    // <summary>
                    // POTS Outgoing
                    // </summary>
                    SetupCall();
                    // No setting and no active-call check gate a POTS call back.
                    cCall = "P";
                    drResCall = 0;

                    DBLog(residentId, language.GetText(43), callers[index].displayName, true);
                    DialPhone(callers[index].callNumber, false, null);

                    // Mark that it has been returned.
                    GlobalClass.SQLExecute("Update QwikID Set callReturned = GetDate() Where id = " + callers[index].id.ToString() + " And callReturned Is Null");
                    callers[index].callReturned = DateTime.Now.ToString();
                    picCallerID.Invalidate();
                }
            } catch (Exception ex) {
                GlobalClass.Log("QwikIDCallButton Error - " + ex.Message);
            }
        }
        #endregion

        #region CallerIDPanelGrey Panel Events

        /// <summary>
        /// A click on the background clears the selection, and the repaint removes the highlight.
        /// </summary>
        private void pnlPicCallerIDBG_MouseDown(object sender, MouseEventArgs e)
        {
            cQwikIDIndex = -1;
            qwikIDSelX = 0;
            qwikIDSelY = 0;
            picCallerID.Invalidate();
        }
        #endregion

        #region Photo

        /// <summary>
        /// Does nothing when photo display is off. Otherwise it closes any open photo, then shows a
        /// camera stream if one is set up, or else the stored photo.
        /// </summary>
        private void DisplayQwikIDPhoto(long resId, bool fromLogs, bool logIfIPCam, long strTT33Id) {
            if (!settings.displayPhoto) {
                return;
            }
            // <summary>
            // Close any current displays if somebody calls when the photo is currently popped up
            // </summary>
            Invoke(new EventHandler(delegate {
                ClosePhoto();
            }));

            string ipCamURL = "";
            // For forwarded calls, resId is a Logs id, so no camera lookup is made.
            if (!fromLogs) {
                // A TTE33-2 caller uses its entry's camera; other callers use the resident's
                // camera.
                if (strTT33Id > 0) {
                    ipCamURL = GetEntryIPCamURL(strTT33Id);
                } else {
                    ipCamURL = GetIPCamURL(resId);
                }
            }

            // <summary>
            //  Display a cam associated with this resident
            // </summary>
            if (ipCamURL != "") {
                // The still-photo state is cleared because the camera stream replaces it.
                tQwikIDPhoto = null;
                lQwikIDPhoto = "";
                logIPCamImageResId = resId;
                m_mjpeg.ParseStream(new Uri(ipCamURL));
                Invoke(new EventHandler(delegate {
                    // The panel is 320 by 240 pixels plus a 13-pixel label strip, placed against
                    // the window's right edge, 85 pixels from the top.
                    picPhoto.Width = 320;
                    picPhoto.Height = 240;
                    picPhoto.Left = 0;
                    picPhoto.Top = 13;
                    pnlPhoto.Width = picPhoto.Width;
                    pnlPhoto.Height = 13 + picPhoto.Height;
                    pnlPhoto.Left = WindowWidth() - pnlPhoto.Width;
                    pnlPhoto.Top = 85;
                    lblPhoto.Text = "Click video to close";
                    lblPhoto.Left = pnlPhoto.Width - lblPhoto.Width - 3;
                    pnlPhoto.Visible = true;
                    pnlPhoto.BringToFront();
                }));
            } else
            {
                // <summary>
                // No cam, just a photo. Display it.
                // </summary>
                string t = "Names";
                // The photo comes from the Logs row for forwarded calls and from Names otherwise.
                if (fromLogs) {
                    t = "Logs";
                }

                // The database read and file write run on a thread-pool thread; DisplayPhotoT uses
                // Invoke for every UI change.
                ThreadPool.QueueUserWorkItem(o => DisplayPhotoT(resId, t, true, false, false));
            }
        }

        /// <summary>
        /// Copies a stored photo to a cache file under appDataPath\photos unless the file already
        /// exists. It then either shows the photo (QwikID or input-call photos) or shows the photo
        /// indicator (call-box photos).
        /// </summary>
        private void DisplayPhotoT(long id, string fromTable, bool qwikIDPhoto, bool callBoxPhoto, bool inputCallPhoto) {
            // An id of 0 means there is no resident, as for unmatched and TTE33-2 callers, so
            // nothing is shown.
            if (id == 0)
            {
                return;
            }

            string sql = "";
            long fileSize;
            long bytesRead;
            int startIndex;
            int bufferSize;
            byte[] outByte;
            FileStream stream;
            BinaryWriter writer;

            int i = 0;
            // AdditionalPhotos can return several rows for one resident, and they are numbered
            // from 1; other tables return one row by id.
            if (fromTable == "AdditionalPhotos") {
                // <summary>
                // Extra photos
                // </summary>
                sql = "Select photo From " + fromTable + " Where resId = " + id.ToString();
            } else {
                sql = "Select photo From " + fromTable + " Where id = " + id.ToString() + " And photo Is Not Null";
            }
            DatabaseConnection db = new DatabaseConnection();
            SqlConnection cn = db.cn;
            try
            {
                SqlCommand cmd = new SqlCommand(sql, cn);
                // SequentialAccess streams the large photo column, so column 0 must be read in
                // order with GetBytes.
                SqlDataReader dr = cmd.ExecuteReader(CommandBehavior.SequentialAccess);
                while (dr.Read()) {
                    if (fromTable == "AdditionalPhotos") {
                        i += 1;
                    }
                    // The cache file is res{id}_{i}.jpg, or log{id}_{i}.jpg for Logs. i stays 0 for a
                    // single photo, so ids from Names and Logs keep separate file names.
                    string filePath = GlobalClass.appDataPath + "photos\\" + (fromTable == "Logs" ? "log" : "res") + id.ToString() + "_" + i.ToString() + ".jpg";
                    // An existing cache file is reused without reading the column's bytes.
                    if (!File.Exists(filePath)) {
                        bool savePhoto = false;
                        // savePhoto becomes true when the path equals the last path recorded for
                        // this kind of photo; in that case the write is skipped.
                        if (qwikIDPhoto && lQwikIDPhoto == filePath) {
                            savePhoto = true;
                        }
                        if (callBoxPhoto && lCallBoxPhoto == filePath) {
                            savePhoto = true;
                        }
                        if (inputCallPhoto && lInputCallPhoto == filePath) {
                            savePhoto = true;
                        }

                        if (!savePhoto) {
                            // <summary>
                            // save the photo
                            // </summary>
                            fileSize = 0;
                            startIndex = 0;
                            // The photo is copied in 100-byte chunks until a short read. A
                            // 250-byte photo reads 100, 100, then 50, writing 250 bytes; a
                            // 200-byte photo ends with a read of 0.
                            bufferSize = 100;
                            outByte = new byte[bufferSize];
                            // OpenOrCreate does not truncate, but the file was just checked not to
                            // exist, so the copy starts in an empty file.
                            stream = new FileStream(filePath, FileMode.OpenOrCreate, FileAccess.Write);
                            writer = new BinaryWriter(stream);

                            bytesRead = dr.GetBytes(0, fileSize, outByte, startIndex, bufferSize);
                            while (bytesRead == bufferSize) {
                                writer.Write(outByte);
                                writer.Flush();
                                fileSize += bufferSize;
                                bytesRead = dr.GetBytes(0, fileSize, outByte, startIndex, bufferSize);
                            }
                            writer.Write(outByte, 0, (int)bytesRead);
                            writer.Flush();
                            writer.Close();
                            writer.Dispose();
                            stream.Close();
                            stream.Dispose();
                        }
                    }

                    // The non-short-circuit | evaluates both flags; a call-box photo alone takes
                    // the indicator branch.
                    if (qwikIDPhoto | inputCallPhoto) {
                        Invoke(new EventHandler(delegate {
                            // filePath is declared inside the loop, so each Invoke uses the path
                            // of its own row, and Invoke waits for the resize to finish.
                            ResizePhoto(filePath, qwikIDPhoto, callBoxPhoto, inputCallPhoto);
                        }));
                    } else {
                        // <summary>
                        // Show the indicator that a photo has been uploaded
                        // </summary>
                        Invoke(new EventHandler(delegate {
                            // Only the contact indicator is shown; the photo itself is not
                            // displayed here.
                            picPhotoId.Image = Properties.Resources.contact_60x47;
                            picPhotoId.Visible = true;
                            picPhotoId.Tag = "";
                        }));
                    }
                }
                dr.Close();
                dr.Dispose();
                cmd.Dispose();
            } catch (Exception ex) {
                GlobalClass.Log("DisplayPhotoT Error - " + ex.Message);
            } finally {
                cn.Dispose();
            }
        }
        #endregion
    }
    #endregion
}
