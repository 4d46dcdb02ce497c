/*
 * Adds VoIP call handling, a weather panel, a resident photo grid, directory scrolling,
 * screen-size helpers and email settings lookups to the main form. Each incoming call is saved as
 * a QwikID row and kept in the in-memory callers list. When ringing stops or the call is rejected,
 * VoIPCancelCallDown marks that entry "V" and stops the call-down sound timer. DrawWeatherForecast
 * paints from the weatherJSON and weatherTmp fields, and CheckWeatherButton hit-tests the same
 * layout. After its first tick, TimerWeather starts bgwWeather at most every 15 minutes. Resident
 * photos are read from res{id}_{n}.jpg files, and resPhotos and lblPhotos keep one entry per shown
 * picture, in the same order.
 */
using System.Timers;
using System;
using System.Windows.Forms;
using System.ComponentModel;
using System.IO;
using System.Data;
using System.Data.SqlClient;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Threading;
using AxVAXSIPUSERAGENTOCXLib;
using System.Runtime.InteropServices;
using Newtonsoft.Json;

namespace PelviRio
{
    public partial class frmMain : Form
    {
        #region "VoIP"

        /// <summary>
        /// Answers callId on the line returned by VoIPGetFreeLine, using the configured audio
        /// devices. A negative line result leaves the call unanswered. A false return from the
        /// control is logged through VoIPError. Device ids are -1 when no device name matches, and
        /// they are passed to the control unchanged.
        /// </summary>
        private void VoIPAcceptCall(string callId)
        {
            try
            {
                int freeLine = VoIPGetFreeLine();
                if (freeLine >= 0)
                {
                    int inputDeviceId = GetAudioInputDeviceId();
                    int outputDeviceId = GetAudioOutputDeviceId();
                    if (!vaxVoip.AcceptCall(freeLine, callId, inputDeviceId, outputDeviceId))
                    {
                        VoIPError();
                    }
                }
            }
            catch (Exception ex)
            {
                GlobalClass.Log("VoIPAcceptCall Error - " + ex.Message);
            }
        }

        /// <summary>
        /// Handles a ringing call: hides any open photo, plays the ring sound and saves the call.
        /// Only when the saved row has an id above zero does it show the caller box, set the label
        /// and start the call-down sound timer.
        /// </summary>
        private void VoIPCallerIDInfo(string extension, string callId)
        {
            ClosePhoto();
            PlaySound("call.wav", false);

            QwikID q = VoIPSaveQwikIDInfo(extension, callId);
            if (q.id > 0)
            {
                ShowCallerIDBox();
                ProcessQwikID(q, true, true);

                // Stops the other call-down and ring timers so they do not run alongside
                // tmrCallDownSound, which is started below for this call.
                tmrSTRCallDown.Enabled = false;
                tmrPhoneRing.Enabled = false;

                // The label says "Call Request" in blue when some line is already busy, and
                // "Receiving a Call" in red otherwise.
                if (VoIPHasAnActiveCall())
                {
                    lblReceive.Text = "Call Request from " + q.displayName;
                    lblReceive.ForeColor = Color.Blue;
                }
                else
                {
                    lblReceive.Text = "Receiving a Call from " + q.displayName;
                    lblReceive.ForeColor = Color.Red;
                }

                // Resets the tag and stores the new row id for tmrCallDownSound. That timer keeps
                // running until VoIPCancelCallDown disables it.
                tmrCallDownSoundTag = 0;
                tmrCallDownSoundId = q.id;
                tmrCallDownSound.Enabled = true;

                // Repaints the caller picture so it reflects the new caller.
                picCallerID.Invalidate();
            }
        }

        /// <summary>
        /// Inserts a QwikID row for the call and returns it, with the new identity stored in id. If
        /// the database step throws, the error is logged, the object is returned without an
        /// identity read from the insert, and it is not added to callers.
        /// </summary>
        private QwikID VoIPSaveQwikIDInfo(string extension, string callId)
        {
            QwikID q = new QwikID();

            // Caps the number at 50 characters before saving. For example, a 60-character string
            // keeps its first 50 characters and then has trailing spaces trimmed.
            if (extension.Length > 50)
            {
                extension = extension.Substring(0, 50).Trim();
            }

            q.callNumber = extension;
            q.callTime = System.DateTime.Now;
            q.voipCallId = callId;

            // The batch stamps the row with the server's GetDate(), not q.callTime. The trailing
            // SCOPE_IDENTITY select returns the new row's id so that ExecuteScalar can read it.
            string cnn = "Insert Into QwikID (entryId, callName, callNumber, callTime, voipCallId) Values (";
            cnn += "@entryId, ";
            cnn += "@callName, ";
            cnn += "@callNumber, ";
            cnn += "GetDate(), ";
            cnn += "@voipCallId); ";
            cnn += "Select Cast(SCOPE_IDENTITY() As int);";

            DatabaseConnection basDBconn = new DatabaseConnection();
            SqlConnection conn = basDBconn.cn;

            try
            {
                SqlCommand comm = new SqlCommand(cnn, conn);
                comm.Parameters.AddWithValue("@entryId", GlobalClass.entryId);
                comm.Parameters.AddWithValue("@callName", q.callName);
                comm.Parameters.AddWithValue("@callNumber", q.callNumber);
                comm.Parameters.AddWithValue("@voipCallId", q.voipCallId);
                // ExecuteScalar yields the first column of the final select. If that value cannot
                // be cast to int, the exception is logged by the catch below.
                q.id = (int)comm.ExecuteScalar();
                comm.Dispose();

                // Adds the call to the in-memory list that VoIPCancelCallDown searches by
                // voipCallId, then repaints the directory header.
                callers.Add(q);

                picDirHeader.Invalidate();
            }
            catch (Exception ex)
            {
                GlobalClass.Log("VoIPSaveQwikIDInfo Error - " + ex.Message);
            }
            finally
            {
                // Disposing in finally releases the connection whether or not the insert threw.
                conn.Dispose();
            }


            return q;
        }

        /// <summary>
        /// Returns true as soon as any line from 0 to voipLines-1 reports busy. It returns false
        /// when voipLines is zero or less, and also when the control throws, after logging the
        /// error.
        /// </summary>
        private bool VoIPHasAnActiveCall()
        {
            bool returnValue = false;
            try
            {
                for (int i = 0; i < voipLines; i++)
                {
                    if (vaxVoip.IsLineBusy(i))
                    {
                        returnValue = true;
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                GlobalClass.Log("VoIPHasAnActiveCall Error - " + ex.Message);
            }

            return returnValue;
        }

        /// <summary>
        /// Raised by the control when an incoming call stops ringing. It clears the call-down state
        /// for that call id.
        /// </summary>
        private void vaxVoip_OnIncomingCallRingingStop(object sender, _DVaxSIPUserAgentOCXEvents_OnIncomingCallRingingStopEvent e)
        {
            VoIPCancelCallDown(e.callId);
        }

        /// <summary>
        /// Rejects the call through the control and logs the control's error if it returns false.
        /// It then clears the call-down state, even if the reject threw.
        /// </summary>
        private void VoIPRejectCallDown(string callId)
        {
            try
            {
                if (!vaxVoip.RejectCall(callId))
                {
                    VoIPError();
                }
            }
            catch (Exception ex)
            {
                GlobalClass.Log("VoIPCancelCallDown Error - " + ex.Message);
            }

            VoIPCancelCallDown(callId);
        }

        /// <summary>
        /// Finds the first caller whose voipCallId matches; if none matches, nothing changes. The
        /// match is marked "V" both in memory and in its QwikID row, so later searches by this call
        /// id no longer find it. The label returns to the recent-calls text and the call-down sound
        /// stops.
        /// </summary>
        private void VoIPCancelCallDown(string callId)
        {
            try
            {
                QwikID q = callers.Find(delegate (QwikID tmpQ)
                {
                    return tmpQ.voipCallId == callId;
                });

                if (q != null)
                {
                    q.voipCallId = "V";

                    lblReceive.Text = "QwikID - Recent calls received";
                    lblReceive.ForeColor = Color.Black;
                    lblReceive.Tag = "";

                    GlobalClass.SQLExecute("Update QwikID Set voipCallId = 'V' Where id = " + q.id.ToString());

                    tmrCallDownSound.Enabled = false;
                }
            }
            catch (Exception ex)
            {
                GlobalClass.Log("VoIPCancelCallDown Error - " + ex.Message);
            }
        }
        #endregion


        #region "Weather Forcast"

        /// <summary>
        /// Paints the weather panel: a 710-wide header centred on picWelcome with current
        /// conditions, today's figures and two summaries, then five day cards below it. It draws
        /// only when weatherTmp is non-empty. Any exception, such as a missing JSON field or a
        /// short daily list, silently ends drawing for that paint.
        /// </summary>
        private void DrawWeatherForecast(PaintEventArgs e)
        {
            try
            {
                if (weatherTmp != "")
                {
                    int formWidth = picWelcome.Width;
                    RectangleF box;
                    StringFormat sf;

                    int formHeight = picWelcome.Height;

                    // Centres the header by offsetting 355 (half of 710) and 205 from the
                    // picture's midpoint. For example, a 1280x800 picture gives left 285 and top
                    // 195. CheckWeatherButton uses the same offsets for the close icon.
                    int left = (formWidth / 2) - 355;
                    int top = (formHeight / 2) - 205;


                    string weekSummary = "";
                    string currSummary = "";
                    string currTemp = "";
                    string currRainChance = "";
                    string currHumidity = "";
                    string currWind = "";
                    string currWindDir = "";
                    string sunRise = "";
                    string sunSet = "";
                    string todayHigh = "";
                    string todayLow = "";


                    weekSummary = weatherJSON.daily["summary"].ToString();

                    currSummary = weatherJSON.currently["summary"].ToString();

                    // Rounds the feels-like temperature to a whole degree. Convert.ToInt32 on a
                    // decimal rounds half to even, so 72.5 shows as 72°.
                    decimal tempTmp = Convert.ToDecimal(weatherJSON.currently["apparentTemperature"].ToString());
                    currTemp = Convert.ToInt32(tempTmp).ToString();
                    currTemp += "°";

                    tempTmp = Convert.ToDecimal(weatherJSON.currently["humidity"].ToString());
                    // Humidity arrives as a fraction, so 0.64 becomes 64%.
                    currHumidity = Convert.ToInt32(tempTmp * 100).ToString();
                    currHumidity += "%";

                    tempTmp = Convert.ToDecimal(weatherJSON.currently["windSpeed"].ToString());
                    // When wind speed is zero or less, the bearing is not read and the text shows
                    // "None". Otherwise a speed of 7.6 shows as "8 mph", followed by the compass
                    // text DegreesToCompass returns for windBearing.
                    if (tempTmp > 0)
                    {
                        currWind = Convert.ToInt32(tempTmp).ToString();
                        currWind += " mph";

                        tempTmp = Convert.ToDecimal(weatherJSON.currently["windBearing"].ToString());
                        currWindDir = DegreesToCompass((float)tempTmp);
                    }
                    else
                    {
                        currWind = "None";
                        currWindDir = "";
                    }


                    // Daily entry 0 supplies today's sunrise, sunset, high, low and the centred
                    // day summary.
                    JSON.WeatherDailyData dailyTmp = JsonConvert.DeserializeObject<JSON.WeatherDailyData>(weatherJSON.daily["data"][0].ToString());

                    DateTime dtTmp;
                    DateTime dtNow = DateTime.Now;

                    dtTmp = UnixTimeStampToDateTime(dailyTmp.sunriseTime);
                    // A time on today's day and month shows only the clock; any other day also
                    // shows month and day, for example "Mar 5 6:42 AM".
                    if (dtTmp.Day == dtNow.Day && dtTmp.Month == dtNow.Month)
                    {
                        sunRise = dtTmp.ToString("h:mm tt");
                    }
                    else
                    {
                        sunRise = dtTmp.ToString("MMM d h:mm tt");
                    }

                    dtTmp = UnixTimeStampToDateTime(dailyTmp.sunsetTime);
                    if (dtTmp.Day == dtNow.Day && dtTmp.Month == dtNow.Month)
                    {
                        sunSet = dtTmp.ToString("h:mm tt");
                    }
                    else
                    {
                        sunSet = dtTmp.ToString("MMM d h:mm tt");
                    }

                    todayHigh = Convert.ToInt16(dailyTmp.temperatureMax).ToString();
                    todayHigh += "°";

                    todayLow = Convert.ToInt16(dailyTmp.temperatureMin).ToString();
                    todayLow += "°";


                    // Draws the header background at the centred origin; every later position is
                    // an offset from left and top.
                    e.Graphics.DrawImage(Properties.Resources.weatherTop_710x150, left, top);
                    // Places the close icon 37 pixels in from the header's right edge and 5 pixels
                    // down. That is 710 - 37 = 673, the same box CheckWeatherButton tests.
                    e.Graphics.DrawImage(Properties.Resources.close_32x32, left + 710 - 37, top + 5);


                    e.Graphics.DrawImage(weatherImage, left + 13, top + 31 - 23);

                    string tmpCityState = "";
                    // The location suffix uses city and state when both are set, city alone when
                    // only the city is set, and nothing otherwise.
                    if (currentCity != "" && currentState != "")
                    {
                        tmpCityState = " in " + currentCity + " " + currentState;
                    }
                    else if (currentCity != "")
                    {
                        tmpCityState = " in " + currentCity;
                    }

                    e.Graphics.DrawString("Right Now" + tmpCityState, new Font("Arial", 16, FontStyle.Bold), Brushes.Yellow, new PointF(left + 137, top + 35 - 23));
                    // Draws weatherTmp as given in the large font. Its degree sign is drawn
                    // separately, after it is measured below.
                    e.Graphics.DrawString(weatherTmp, new Font("Arial", 46), Brushes.White, new PointF(left + 130, top + 55 - 23));

                    sf = new StringFormat();
                    sf.Trimming = StringTrimming.EllipsisCharacter;
                    sf.FormatFlags = StringFormatFlags.NoWrap;
                    box = new RectangleF(left + 137, top + 115 - 23, 130, 23);
                    e.Graphics.DrawString(currSummary, new Font("Arial", 12, FontStyle.Bold), Brushes.Yellow, box, sf);

                    // Places the degree sign after the large temperature by measuring weatherTmp
                    // in the same 46-point font on a temporary Graphics, which is disposed
                    // straight away.
                    float sizeTmp = 0;
                    Graphics g = this.CreateGraphics();
                    sizeTmp = g.MeasureString(weatherTmp, new Font("Arial", 46)).Width;
                    g.Dispose();
                    e.Graphics.DrawString("°", new Font("Arial", 20), Brushes.White, new PointF(left + 112 + sizeTmp, top + 62 - 23));


                    box = new RectangleF(left + 139, top + 120 - 23, 165, 23);
                    e.Graphics.DrawString(currRainChance, new Font("Arial", 12, FontStyle.Bold), Brushes.White, new PointF(left + 139, top + 120 - 23), sf);



                    // Labels are right-aligned in 100-wide boxes, so their right edges line up at
                    // left+330 and left+550, just before the values drawn at +335 and +555.
                    sf = new StringFormat();
                    sf.Alignment = StringAlignment.Far;
                    sf.LineAlignment = StringAlignment.Near;
                    box = new RectangleF(left + 230, top + 60 - 23, 100, 100);
                    e.Graphics.DrawString("Feels like:", new Font("Arial", 10, FontStyle.Bold), Brushes.Yellow, box, sf);

                    box = new RectangleF(left + 230, top + 77 - 23, 100, 100);
                    e.Graphics.DrawString("Wind:", new Font("Arial", 10, FontStyle.Bold), Brushes.Yellow, box, sf);

                    box = new RectangleF(left + 230, top + 94 - 23, 100, 100);
                    e.Graphics.DrawString("Humidity:", new Font("Arial", 10, FontStyle.Bold), Brushes.Yellow, box, sf);


                    e.Graphics.DrawString(currTemp, new Font("Arial", 10, FontStyle.Bold), Brushes.White, new PointF(left + 335, top + 60 - 23));
                    e.Graphics.DrawString(currWind + " " + currWindDir, new Font("Arial", 10, FontStyle.Bold), Brushes.White, new PointF(left + 335, top + 77 - 23));
                    e.Graphics.DrawString(currHumidity, new Font("Arial", 10, FontStyle.Bold), Brushes.White, new PointF(left + 335, top + 94 - 23));


                    box = new RectangleF(left + 450, top + 60 - 23, 100, 100);
                    e.Graphics.DrawString("Today:", new Font("Arial", 10, FontStyle.Bold), Brushes.Yellow, box, sf);

                    box = new RectangleF(left + 450, top + 77 - 23, 100, 100);
                    e.Graphics.DrawString("Sunrise:", new Font("Arial", 10, FontStyle.Bold), Brushes.Yellow, box, sf);

                    box = new RectangleF(left + 450, top + 94 - 23, 100, 100);
                    e.Graphics.DrawString("Sunset:", new Font("Arial", 10, FontStyle.Bold), Brushes.Yellow, box, sf);


                    e.Graphics.DrawString("H " + todayHigh + " / L " + todayLow, new Font("Arial", 10, FontStyle.Bold), Brushes.White, new PointF(left + 555, top + 60 - 23));
                    e.Graphics.DrawString(sunRise, new Font("Arial", 10, FontStyle.Bold), Brushes.White, new PointF(left + 555, top + 77 - 23));
                    e.Graphics.DrawString(sunSet, new Font("Arial", 10, FontStyle.Bold), Brushes.White, new PointF(left + 555, top + 94 - 23));

                    // The day summary and the week summary are centred on one line and cut with an
                    // ellipsis instead of wrapping.
                    sf = new StringFormat();
                    sf.Alignment = StringAlignment.Center;
                    sf.Trimming = StringTrimming.EllipsisCharacter;
                    sf.FormatFlags = StringFormatFlags.NoWrap;
                    box = new RectangleF(left + 270, top + 115 - 23, 440, 23);
                    e.Graphics.DrawString(dailyTmp.summary, new Font("Arial", 12), Brushes.White, box, sf);


                    // The week summary spans 694 of the header's 710 pixels, just below the header
                    // area.
                    box = new RectangleF(left + 8, top + 120, 694, 23);
                    e.Graphics.DrawString(weekSummary, new Font("Arial", 14), Brushes.White, box, sf);


                    sf = new StringFormat();
                    sf.LineAlignment = StringAlignment.Center;

                    StringFormat sfD = new StringFormat();
                    sfD.Trimming = StringTrimming.EllipsisCharacter;
                    sfD.Alignment = StringAlignment.Center;

                    // Day cards start 165 pixels below the header top. Each card is 145 pixels
                    // right of the previous one: a 130-wide card plus a 15-pixel gap.
                    top += 165;
                    // Uses daily entries 1 to 5, which follow today's entry 0. A shorter list
                    // throws at the missing index and leaves only the cards drawn so far.
                    for (int i = 1; i <= 5; i++)
                    {
                        JSON.WeatherDailyData daily = JsonConvert.DeserializeObject<JSON.WeatherDailyData>(weatherJSON.daily["data"][i].ToString());

                        // The day label is the upper-cased short weekday name from the entry's
                        // Unix time, for example "TUE".
                        string day = UnixTimeStampToDateTime(daily.time).ToString("ddd").ToUpper();
                        string image = GetWeatherImage(daily.icon);
                        string maxTemp = Convert.ToInt16(daily.temperatureMax).ToString();
                        string minTemp = Convert.ToInt16(daily.temperatureMin).ToString();

                        e.Graphics.DrawImage(Properties.Resources.weatherDay_130x245, left, top);

                        sf.Alignment = StringAlignment.Center;
                        box = new RectangleF(left, top, 130, 48);
                        e.Graphics.DrawString(day, new Font("Arial", 24), Brushes.White, box, sf);

                        // GetWeatherImage gives a file path. The icon is loaded and scaled to
                        // 64x64 on every paint, and the full-size bitmap is disposed once the copy
                        // is made.
                        Bitmap image2 = new Bitmap(image);
                        Bitmap image3 = new Bitmap(image2, new Size(64,64));
                        image2.Dispose();

                        e.Graphics.DrawImage(image3, left + 33, top + 60);

                        sf.Alignment = StringAlignment.Near;
                        box = new RectangleF(left + 20, top + 98, 90, 100);
                        e.Graphics.DrawString(maxTemp, new Font("Arial", 30), Brushes.Yellow, box, sf);

                        sf.Alignment = StringAlignment.Far;
                        box = new RectangleF(left + 20, top + 133, 90, 100);
                        e.Graphics.DrawString(minTemp, new Font("Arial", 30), Brushes.White, box, sf);

                        string tmpIcon = "";

                        tmpIcon = daily.summary;
                        box = new RectangleF(left + 5, top + 201, 120, 25);
                        e.Graphics.DrawString(tmpIcon, new Font("Arial", 8), Brushes.White, box, sfD);


                        // Adds a precipitation line only when the probability is positive; for
                        // example, 0.5 and "rain" shows "50% rain".
                        if (daily.precipProbability > 0)
                        {
                            tmpIcon = (daily.precipProbability * 100).ToString() + "% " + daily.precipType;
                            box = new RectangleF(left + 5, top + 225, 120, 15);
                            e.Graphics.DrawString(tmpIcon, new Font("Arial", 8), Brushes.White, box, sfD);
                        }

                        left += 145;
                    }
                }
            }
            catch
            { }
        }

        /// <summary>
        /// Hit-tests a click on picWelcome against the 82x40 weather button (left at width-230, top
        /// 23). While the panel is shown, it also tests the 32x32 close icon. It returns false
        /// whenever weatherTmp is empty or an exception occurs. Both comparisons are inclusive, so
        /// clicks on the edges count as hits.
        /// </summary>
        private bool CheckWeatherButton(int cX, int cY)
        {
            bool returnValue = false;

            try
            {
                if (weatherTmp != "")
                {
                    int formWidth = picWelcome.Width;
                    int formHeight = picWelcome.Height;

                    int btnWidth = 82;
                    int btnHeight = 40;

                    int btnLeft = formWidth - 230;
                    int btnTop = 23;

                    if (cX >= btnLeft && cX <= btnLeft + btnWidth &&
                    cY >= btnTop && cY <= btnTop + btnHeight)
                    {
                        returnValue = true;
                    }

                    // The close icon is tested only while the panel is open and the click missed
                    // the top-right button.
                    if (returnValue == false && showWeather == true)
                    {
                        btnWidth = 32;
                        btnHeight = 32;

                        // Uses the same origin as DrawWeatherForecast, plus 673 and 5: the spot
                        // where the close image is drawn.
                        btnLeft = (formWidth / 2) - 355;
                        btnTop = (formHeight / 2) - 205;

                        btnLeft += 673;
                        btnTop += 5;

                        if (cX >= btnLeft && cX <= btnLeft + btnWidth &&
                        cY >= btnTop && cY <= btnTop + btnHeight)
                        {
                            returnValue = true;
                        }
                    }
                }
            }
            catch
            { }

            return returnValue;
        }

        /// <summary>
        /// Toggles the panel and repaints picWelcome either way. Opening plays a tone and disables
        /// then re-enables tmrWeatherDisplayClose, which restarts its countdown from the full
        /// interval.
        /// </summary>
        private void DisplayWeather()
        {
            if (showWeather == false)
            {
                showWeather = true;
                PlaySound("tone.wav", false);

                tmrWeatherDisplayClose.Enabled = false;
                tmrWeatherDisplayClose.Enabled = true;
            }
            else
            {
                showWeather = false;
            }
            picWelcome.Invalidate();
        }

        /// <summary>
        /// Auto-closes the panel when the display timer fires. The handler disables the timer, so
        /// each opening gets only one close.
        /// </summary>
        private void TimerWeatherDisplayClose(object source, ElapsedEventArgs e)
        {
            try
            {
                tmrWeatherDisplayClose.Enabled = false;
                showWeather = false;
                picWelcome.Invalidate();
            }
            catch (Exception ex)
            {
                GlobalClass.Log("TimerWeatherDisplayClose Error - " + ex.Message);
            }
        }

        /// <summary>
        /// On each tick, sets the interval to 15 minutes if it is not already, so any other
        /// starting interval applies only to the first tick. A refresh is started on bgwWeather
        /// only when the previous run is not still busy.
        /// </summary>
        private void TimerWeather(object source, ElapsedEventArgs e)
        {
            int weatherInterval = 900000; //15 Minutes

            try
            {
                if (tmrWeather.Interval != weatherInterval)
                {
                    // Disabling before changing Interval and re-enabling afterwards restarts the
                    // countdown at the new value.
                    tmrWeather.Enabled = false;
                    tmrWeather.Interval = weatherInterval;
                    tmrWeather.Enabled = true;
                }

                if (!bgwWeather.IsBusy)
                {
                    bgwWeather.RunWorkerAsync();
                }
            }
            catch (Exception ex)
            {
                GlobalClass.Log("TimerWeather Error - " + ex.Message);
            }
        }
        #endregion


        #region "Resident Photos"

        /// <summary>
        /// Queues two thread-pool jobs that call DisplayPhotoT for the resident, one with "Names"
        /// and one with "AdditionalPhotos". They run in no fixed order, and this method returns
        /// before either finishes.
        /// </summary>
        private void LoadResidentPhotos(long resId)
        {
            ThreadPool.QueueUserWorkItem(new WaitCallback(delegate (System.Object o) {
                DisplayPhotoT(resId, "Names", false, true, false);
            }));

            ThreadPool.QueueUserWorkItem(new WaitCallback(delegate (System.Object o) {
                DisplayPhotoT(resId, "AdditionalPhotos", false, true, false);
            }));
        }

        /// <summary>
        /// Counts the resident's AdditionalPhotos rows. It returns 0 when there are none or the
        /// query fails, which DisplayResidentPhotos treats as the single-photo layout.
        /// </summary>
        private int AdditionalPhotosCount(long resId)
        {
            int returnValue = 0;

            DatabaseConnection basDBconn = new DatabaseConnection();
            SqlConnection conn = basDBconn.cn;

            try
            {
                SqlCommand comm = new SqlCommand("Select Count(id) From AdditionalPhotos Where resId = " + resId.ToString(), conn);
                SqlDataReader rdr = comm.ExecuteReader();

                if (rdr.Read())
                {
                    returnValue = rdr.GetInt32(0);
                }

                rdr.Close();
                rdr.Dispose();
                comm.Dispose();
            }
            catch (Exception ex)
            {
                GlobalClass.Log("AdditionalPhotosCount Error - " + ex.Message);
            }
            finally
            {
                conn.Dispose();
            }


            return returnValue;
        }

        /// <summary>
        /// Empties the photo grid, disposes each control and its image, and clears resPhotos and
        /// lblPhotos.
        /// </summary>
        private void ClearResidentPhotos()
        {
            try
            {
                // Copies the controls out before Clear so they can still be disposed afterwards;
                // Controls.Clear removes controls without disposing them.
                Control[] removed = new Control[tblContactPhoto.Controls.Count];
                tblContactPhoto.Controls.CopyTo(removed, 0);
                tblContactPhoto.Controls.Clear();
                foreach (Control c in removed)
                {
                    PictureBox p = c as PictureBox;
                    if (p != null && p.Image != null)
                    {
                        // Detaches the image before disposing it, so the PictureBox never holds a
                        // disposed bitmap.
                        Image img = p.Image;
                        p.Image = null;
                        img.Dispose();
                    }
                    c.Dispose();
                }
                // Clears both lists only after the controls are gone, so they do not keep pointing
                // at disposed pictures.
                resPhotos.Clear();
                lblPhotos.Clear();
            }
            catch (Exception ex)
            {
                GlobalClass.Log("ClearResidentPhotos Error - " + ex.Message);
            }
        }

        /// <summary>
        /// Rebuilds the grid for the main photo (index 0) plus addCount additional photos, with
        /// equal percentage columns and rows, adding one PictureBox per photo file found. With
        /// additional photos, each picture is clickable and gets a tooltip. With none, the single
        /// photo is shown straight away.
        /// </summary>
        private void DisplayResidentPhotos(long resId)
        {
            ClearResidentPhotos();

            int addCount = AdditionalPhotosCount(resId);

            try
            {
                int cnt;
                int rows;

                // Layouts: 0 extra photos gives 1x1; 1 extra gives 1 column by 2 rows; 2 or 3
                // extra give 2x2. With 4 or more, 3 columns hold addCount+1 photos. For example, 4
                // extra means 5 photos, 5/3 = 1 remainder 2, so 2 rows; 5 extra means 6 photos and
                // exactly 2 rows.
                if (addCount == 0)
                {
                    cnt = 1;
                    rows = 1;
                }
                else if (addCount == 1)
                {
                    cnt = 1;
                    rows = 2;
                }
                else if (addCount <= 3)
                {
                    cnt = 2;
                    rows = 2;
                }
                else
                {
                    cnt = 3;
                    if ((addCount + 1) % cnt == 0)
                    {
                        rows = (addCount + 1) / cnt;
                    }
                    else
                    {
                        rows = (addCount + 1) / cnt;
                        rows++;
                    }
                }

                // Each column and row gets an equal share, for example 33.33% each for 3 columns.
                float tmpPercent = 100 / Convert.ToSingle(cnt);
                float tmpPercentRows = 100 / Convert.ToSingle(rows);

                tblContactPhoto.ColumnCount = cnt;
                tblContactPhoto.RowCount = rows;
                tblContactPhoto.ColumnStyles.Clear();
                for (int i = 0; i < cnt; i++)
                {
                    tblContactPhoto.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, tmpPercent));
                }
                tblContactPhoto.RowStyles.Clear();
                for (int i = 0; i < rows; i++)
                {
                    tblContactPhoto.RowStyles.Add(new RowStyle(SizeType.Percent, tmpPercentRows));
                }

                // The label array has addCount+1 slots. Slot 0 is overwritten with the main
                // photo's description, and slots from 1 hold the additional labels.
                string[] addLbls = AdditionalPhotoLabels(resId, addCount);
                addLbls[0] = PhotoDescription(resId);

                // Index i maps to res{resId}_{i}.jpg. A missing file is skipped, so the grid,
                // resPhotos and lblPhotos hold only existing photos, while Tag keeps the file
                // index.
                for (int i = 0; i <= addCount; i++)
                {
                    string photoPath = GlobalClass.appDataPath + "photos\\res" + resId.ToString() + "_" + i.ToString() + ".jpg";
                    // Ignores the main photo file when PhotoExists returns false for the resident,
                    // even though the file is on disk.
                    if (i == 0 && File.Exists(photoPath) && !PhotoExists(resId))
                    {
                        photoPath = "";
                    }

                    if (File.Exists(photoPath))
                    {
                        PictureBox pic = new PictureBox();
                        pic.Dock = DockStyle.Fill;
                        pic.TabStop = false;
                        pic.SizeMode = PictureBoxSizeMode.Zoom;
                        // Reads the file into memory first, so the Bitmap does not hold the file
                        // open.
                        pic.Image = new Bitmap(new MemoryStream(File.ReadAllBytes(photoPath)));
                        pic.Tag = i.ToString();

                        if (addCount > 0)
                        {
                            pic.Click += new System.EventHandler(contactPhoto_Click);
                        }

                        tblContactPhoto.Controls.Add(pic);

                        resPhotos.Add(pic);

                        // A null label, such as when fewer label rows came back than addCount,
                        // becomes an empty string.
                        string tmpStr = addLbls[i];
                        if (tmpStr == null)
                        {
                            tmpStr = "";
                        }

                        lblPhotos.Add(tmpStr);

                        if (addCount > 0)
                        {
                            // Cuts tooltip titles longer than 99 characters. For example, a
                            // 120-character label becomes its first 96 characters, trimmed,
                            // followed by "...".
                            if (tmpStr.Length > 99)
                            {
                                tmpStr = tmpStr.Substring(0, 96).Trim() + "...";
                            }

                            ToolTip tTip = new ToolTip();
                            tTip.SetToolTip(pic, "Click to Enlarge or Shrink");
                            tTip.IsBalloon = true;
                            tTip.ToolTipTitle = tmpStr;
                            tTip.InitialDelay = 1;
                            // Each tooltip is disposed along with its picture, so
                            // ClearResidentPhotos releases both.
                            pic.Disposed += (s, a) => tTip.Dispose();
                        }
                        else
                        {
                            // With no additional photos, the lone photo is displayed directly
                            // instead of waiting for a click.
                            DisplayResidentPhoto(0);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                GlobalClass.Log("DisplayResidentPhotos Error - " + ex.Message);
            }
        }

        /// <summary>
        /// Tag holds the photo's file index as text, set in DisplayResidentPhotos. It is parsed
        /// back and passed to DisplayResidentPhoto.
        /// </summary>
        private void contactPhoto_Click(object sender, EventArgs e)
        {
            try
            {
                int tmpNum = Convert.ToInt32(((PictureBox)sender).Tag.ToString());

                DisplayResidentPhoto(tmpNum);
            }
            catch (Exception ex)
            {
                GlobalClass.Log("contactPhoto_Click Error - " + ex.Message);
            }
        }

        /// <summary>
        /// Returns count+1 slots, leaving index 0 null and filling labels from index 1 in reader
        /// order. If more rows arrive than count allows, the write past the end throws and is
        /// logged, and the labels read so far are kept.
        /// </summary>
        private string[] AdditionalPhotoLabels(long resId, int count)
        {
            string[] returnValue = new string[count + 1];

            int i = 0;

            SQLSelect qry = new SQLSelect("Select label From AdditionalPhotos Where resId = " + resId.ToString(), "AdditionalPhotoLabels");

            try
            {

                // Increments i before each write, so the first label lands in slot 1 and slot 0
                // stays free for the main photo.
                while (qry.rdr.Read())
                {
                    i++;
                    returnValue[i] = qry.rdr[0].ToString();
                }
            }
            catch (Exception ex)
            {
                GlobalClass.Log("AdditionalPhotoLabels Error - " + ex.Message);
            }

            qry.Close();

            return returnValue;
        }

        #endregion


        #region "Misc"

        /// <summary>
        /// Returns SQL Server's DB_ID() for the connection's current database, or 0 when no row
        /// comes back or the query fails.
        /// </summary>
        private long GetDatabaseID()
        {
            long returnValue = 0;

            SQLSelect qry = new SQLSelect("SELECT DB_ID() AS [Database ID]", "GetDatabaseID");

            try
            {

                if (qry.rdr.Read())
                {
                    returnValue = Convert.ToInt64(qry.rdr[0]);
                }
            }
            catch (Exception ex)
            {
                GlobalClass.Log("GetDatabaseID Error - " + ex.Message);
            }
            qry.Close();

            return returnValue;
        }

        /// <summary>
        /// One-shot hand-over: stops itself and starts tmrDirScroll for repeated scrolling.
        /// </summary>
        private void HoldButtonTimer(object source, ElapsedEventArgs e)
        {
            tmrHoldButton.Enabled = false;
            tmrDirScroll.Enabled = true;
        }

        /// <summary>
        /// Each tick scrolls the directory 60 pixels in the direction held in cKey, clamped between
        /// maxDrawingTop and 0. For example, from -30 an "up" tick gives +30, which is clamped to
        /// 0. Any other cKey value does nothing.
        /// </summary>
        private void DirScrollTimer(object source, ElapsedEventArgs e)
        {
            if (cKey == "up" || cKey == "down")
            {
                if (cKey == "up")
                {
                    startDrawingTop += 60;

                    if (startDrawingTop > 0)
                    {
                        startDrawingTop = 0;
                    }
                }
                else
                {
                    startDrawingTop -= 60;

                    if (startDrawingTop < maxDrawingTop)
                    {
                        startDrawingTop = maxDrawingTop;
                    }
                }

                picDirectory.Invalidate();
                // Every scroll step counts as activity and resets the welcome timer.
                ResetWelcomeTimer();
            }
        }

        /// <summary>
        /// One-shot: disables itself, then plays the urgent sound and sets errorSounded only when
        /// CheckForErrors returns more than 1.
        /// </summary>
        private void TimerUrgent(object source, ElapsedEventArgs e)
        {
            tmrUrgent.Enabled = false;

            if (CheckForErrors() > 1)
            {
                errorSounded = true;
                PlaySound("urgent.wav", false);
            }
        }
        #endregion


        #region "VoIP"

        /// <summary>
        /// Finds the first input device whose name exactly equals settings.voipAudioIn. It returns
        /// -1 when none matches or the control throws.
        /// </summary>
        private int GetAudioInputDeviceId()
        {
            int returnValue = -1;

            try
            {
                for (int i = 0; i < vaxVoip.GetAudioInDevTotal(); i++)
                {
                    if (vaxVoip.GetAudioInDevName(i) == settings.voipAudioIn)
                    {
                        returnValue = i;
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                GlobalClass.Log("GetAudioInputDeviceId Error - " + ex.Message);
            }

            return returnValue;
        }

        /// <summary>
        /// Output counterpart of GetAudioInputDeviceId, matching against settings.voipAudioOut with
        /// the same -1 result on no match or failure.
        /// </summary>
        private int GetAudioOutputDeviceId()
        {
            int returnValue = -1;

            try
            {
                for (int i = 0; i < vaxVoip.GetAudioOutDevTotal(); i++)
                {
                    if (vaxVoip.GetAudioOutDevName(i) == settings.voipAudioOut)
                    {
                        returnValue = i;
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                GlobalClass.Log("GetAudioOutputDeviceId Error - " + ex.Message);
            }

            return returnValue;
        }

        /// <summary>
        /// Reads the control's last error code, maps codes 10 to 39 to readable messages and logs
        /// the code with its message. A code outside that range is logged with an empty message.
        /// </summary>
        private void VoIPError()
        {
            int errorCode = vaxVoip.GetVaxObjectError();

            string errorDetails = "";

            switch (errorCode)
            {
                case 10:
                    errorDetails = "You are not Online, please click the 'Online' button first.";
                    break;

                case 11:
                    errorDetails = "Can't open local communication port. Another softphone (x-Ten, x-lite or skype etc) is already running. Please close it first.";
                    break;

                case 12:
                    errorDetails = "License Key is not valid.";
                    break;

                case 13:
                    errorDetails = "Fail to initialize VaxVoIP task window.";
                    break;

                case 14:
                    errorDetails = "Can't access Input/Mic device or device is already in use.";
                    break;

                case 15:
                    errorDetails = "Can't access Output/Speaker device or device is already in use.";
                    break;

                case 16:
                    errorDetails = "Input/Mic device is not open.";
                    break;

                case 17:
                    errorDetails = "Output/Speaker device is not open.";
                    break;

                case 18:
                    errorDetails = "Your sound device does not support mic volume.";
                    break;

                case 19:
                    errorDetails = "Your sound device does not support speaker volume.";
                    break;

                case 20:
                    errorDetails = "Recording media initialization fail.";
                    break;

                case 21:
                    errorDetails = "Can't open the wave file.";
                    break;

                case 22:
                    errorDetails = "Provided SIP URI is not valid.";
                    break;

                case 23:
                    errorDetails = "Codec is not supported.";
                    break;

                case 24:
                    errorDetails = "Error to create SDP (Session Description Protocol) request.";
                    break;

                case 25:
                    errorDetails = "Error to create CONNECTION request. Please check the provided SIP URI is valid.";
                    break;

                case 26:
                    errorDetails = "Error to create REGISTER request. Please check the provided SIP URI is valid.";
                    break;

                case 27:
                    errorDetails = "Error to create UN-REGISTER request. Please check the provided SIP URI is valid.";
                    break;

                case 28:
                    errorDetails = "Error to create DISCONNECT request.";
                    break;

                case 29:
                    errorDetails = "Line No is not valid.";
                    break;

                case 30:
                    errorDetails = "Line is already busy.";
                    break;

                case 31:
                    errorDetails = "Line is not open.";
                    break;

                case 32:
                    errorDetails = "Invalid Call-Id.";
                    break;

                case 33:
                    errorDetails = "Provided value is not valid.";
                    break;

                case 34:
                    errorDetails = "Selected line is not in voice session.";
                    break;

                case 35:
                    errorDetails = "Fail to read wave file.";
                    break;

                case 36:
                    errorDetails = "Fail to write wave file.";
                    break;

                case 37:
                    errorDetails = "Unsupported wave file format.";
                    break;

                case 38:
                    errorDetails = "Error to create CANCEL request.";
                    break;

                case 39:
                    errorDetails = "License limit exceeded.";
                    break;
            }

            GlobalClass.Log("VoIPError Error - " + errorCode.ToString() + " " + errorDetails);
        }
        #endregion

        #region "Window Sizing"
        /// <summary>
        /// Width of the screen holding the form. If that lookup throws, it falls back to the
        /// primary screen's working area, which excludes the taskbar.
        /// </summary>
        private int ScreenWidth()
        {
            int returnValue;
            try
            {
                returnValue = Screen.FromControl(this).Bounds.Width;
            }
            catch
            {
                returnValue = Screen.PrimaryScreen.WorkingArea.Width;
            }

            return returnValue;
        }

        /// <summary>
        /// Height counterpart of ScreenWidth, with the same fallback to the primary screen's
        /// working area.
        /// </summary>
        private int ScreenHeight()
        {
            int returnValue;
            try
            {
                returnValue = Screen.FromControl(this).Bounds.Height;
            }
            catch
            {
                returnValue = Screen.PrimaryScreen.WorkingArea.Height;
            }

            return returnValue;
        }

        /// <summary>
        /// Uses the client width except when the form is minimized, or borderless and maximized. In
        /// those cases it returns the width of the screen holding the form.
        /// </summary>
        private int WindowWidth()
        {
            int returnValue = ClientSize.Width;

            if (WindowState == FormWindowState.Minimized ||
                (FormBorderStyle == FormBorderStyle.None && WindowState == FormWindowState.Maximized))
            {
                returnValue = ScreenWidth();
            }

            return returnValue;
        }

        /// <summary>
        /// Height counterpart of WindowWidth, with the same rules.
        /// </summary>
        private int WindowHeight()
        {
            int returnValue = ClientSize.Height;

            if (WindowState == FormWindowState.Minimized ||
                (FormBorderStyle == FormBorderStyle.None && WindowState == FormWindowState.Maximized))
            {
                returnValue = ScreenHeight();
            }

            return returnValue;
        }
        #endregion

        #region "Email"

        /// <summary>
        /// Email counts as in use only when the first Settings row has a non-null, non-empty
        /// address and server. No row or any error returns false.
        /// </summary>
        private bool UsingEmail()
        {
            bool returnValue = false;

            string emailAddress = "";
            string emailServer = "";

            SQLSelect qry = new SQLSelect("Select emailAddress, emailServer From Settings", null);

            try
            {

                if (qry.rdr.Read())
                {
                    if (!qry.rdr.IsDBNull(0))
                    {
                        emailAddress = qry.rdr[0].ToString();
                    }

                    if (!qry.rdr.IsDBNull(1))
                    {
                        emailServer = qry.rdr[1].ToString();
                    }

                    if (emailAddress != "" && emailServer != "")
                    {
                        returnValue = true;
                    }
                }
            }
            catch { }

            qry.Close();

            return returnValue;
        }

        /// <summary>
        /// Returns emailMsg from the first Settings row, or an empty string when the value is null,
        /// there is no row or the query fails.
        /// </summary>
        private string EmailMsg()
        {
            string returnValue = "";

            SQLSelect qry = new SQLSelect("Select emailMsg From Settings", null);

            try
            {

                if (qry.rdr.Read())
                {
                    if (!qry.rdr.IsDBNull(0))
                    {
                        returnValue = qry.rdr[0].ToString();
                    }
                }
            }
            catch { }

            qry.Close();

            return returnValue;
        }
        #endregion

        private void picContactPhoto_Click(object sender, EventArgs e)
        {
            ContactPhotoClose();
        }

        private void lblContactPhoto_Click(object sender, EventArgs e)
        {
            ContactPhotoClose();
        }

        private void pnlContactPhoto_Click(object sender, EventArgs e)
        {
            ContactPhotoClose();
        }

        /// <summary>
        /// Hides the contact photo panel only when resPhotos holds more than one picture. With a
        /// single photo, clicks on the picture, label or panel leave it open.
        /// </summary>
        private void ContactPhotoClose()
        {
            if (resPhotos.Count > 1)
            {
                this.pnlContactPhoto.Visible = false;
            }
        }
    }
}
