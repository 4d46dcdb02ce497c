/*
 * Drives the main form's directory screen. It covers a background weather lookup for the welcome
 * picture, a touch-scrolled list of names painted by hand onto picDirectory, the layout of the
 * on-screen keyboard, and the database query that fills the list. LoadNames rebuilds the shared
 * names list, resets startDrawingTop and invalidates picDirectory. Its Paint handler first lays
 * out the directory, keyboard and instruction controls, then draws the rows and records
 * drawingHeight and maxDrawingTop. The mouse handlers and both directory timers use those limits
 * to clamp dragging, wheel scrolling and flinging. A tap is resolved to cNameIndex on the 60-pixel
 * row grid, and the release passes that resident to ContactSelected.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using System.Data.SqlClient;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using PelviRio.JSON;

namespace PelviRio
{
	public partial class frmMain : Form
	{
		/// <summary>
		/// Turns the configured zip code into coordinates with the Google geocoding service, then
		/// asks the forecast.io service for current conditions. It stores the rounded temperature,
		/// an icon path and a bitmap in form fields for the welcome picture. An empty zip, a failed
		/// geocode or a failed forecast ends with weatherTmp and weatherIcon set to empty strings;
		/// a failed bitmap load is only logged. currentCity and currentState change only when
		/// geocoding actually runs.
		/// </summary>
		private void GetWeatherData()
		{
			string zip = GlobalClass.ReadSettingS("zip");

			string latitude = "";
			string longitude = "";

			// Coordinates from the previous successful run are reused when the zip is unchanged,
			// so geocoding happens only when the zip differs from the cached one or no coordinates
			// were cached.
			if (zip == lastZip)
			{
				latitude = lastLatitude;
				longitude = lastLongitude;
			}

			if (zip != "")
			{
				if (latitude == "" || longitude == "")
				{
					//GOOGLE MAPS GEOCODING
					string apiKey = "YOUR_GOOGLE_MAPS_API_KEY";
					string mapUrl = "https://maps.googleapis.com/maps/api/geocode/json?address=" + zip + "&key=" + apiKey;
					

					try
					{
						var mapjson = JsonConvert.DeserializeObject<JSON.GoogleMaps>(GlobalClass.GetPageSource(mapUrl));

						// Only the first result is read. An empty results array or a missing field
						// throws, and the catch clears the coordinates so no forecast is
						// requested.
						latitude = mapjson.results[0]["geometry"]["location"]["lat"].ToString();
						longitude = mapjson.results[0]["geometry"]["location"]["lng"].ToString();

                        // City and state are cleared first, so a result without those components
                        // leaves them empty instead of keeping the previous zip's values.
                        currentCity = "";
                        currentState = "";
                        JArray addrArr = JArray.Parse(mapjson.results[0]["address_components"].ToString());
                        for (int i = 0; i < addrArr.Count; i++)
						{
                            // Each address component is matched only on the first entry of its
                            // types array; if several components match, the last one wins.
                            if (addrArr[i]["types"][0].ToString() == "locality")
							{
                                currentCity = addrArr[i]["short_name"].ToString();
							}
                            if (addrArr[i]["types"][0].ToString() == "administrative_area_level_1")
							{
                                currentState = addrArr[i]["short_name"].ToString();
							}
						}

                    }
					catch (Exception ex)
					{
						GlobalClass.Log("GetWeatherData Lat/Lng Error - " + ex.Message);
						latitude = "";
						longitude = "";
					}
				}
			}

			
			if (zip != "" && latitude != "" && longitude != "")
			{
				// The cache is written before the forecast request, so a forecast failure does not
				// make the next run geocode the same zip again.
				lastZip = zip;
				lastLatitude = latitude;
				lastLongitude = longitude;

				string apiKey = "YOUR_FORECAST_API_KEY";
				string url = "https://api.forecast.io/forecast/" + apiKey + "/" + latitude + "," + longitude;

				try
				{
					string weather = GlobalClass.GetPageSource(url);
					weatherJSON = JsonConvert.DeserializeObject<JSON.Weather>(weather);

					// Convert.ToInt32 on a decimal rounds to the nearest whole number, with ties
					// going to the even one: 72.4 gives "72", 72.5 gives "72", 73.5 gives "74" and
					// -3.6 gives "-4".
					decimal tmp = Convert.ToDecimal(weatherJSON.currently["temperature"].ToString());
					weatherTmp = Convert.ToInt32(tmp).ToString();

					string icon = weatherJSON.currently["icon"].ToString();
					weatherIcon = GetWeatherImage(icon);

					// A separate try keeps a bad image from discarding the temperature just
					// parsed. When GetWeatherImage returned an empty path or the file cannot be
					// read, the Bitmap constructor throws, the error is logged and weatherImage
					// keeps its earlier bitmap.
					try
					{
						weatherImage = new Bitmap(weatherIcon);
					}
					catch (Exception ex)
					{
						GlobalClass.Log("SetWeatherImage Error - " + ex.Message + " - weatherIcon:" + weatherIcon);
					}

					// Invalidates the welcome picture so it is repainted with the new values.
					picWelcome.Invalidate();
				}
				catch (Exception ex)
				{
					GlobalClass.Log("GetWeatherData Forecast Error - " + ex.Message);
					// A failed download or parse blanks the temperature and icon path, but
					// weatherImage is left as it was.
					weatherTmp = "";
					weatherIcon = "";
				}
			}
			else
			{
				// Reached with an empty zip or when geocoding produced no coordinates; the cached
				// zip and coordinates are left unchanged.
				weatherTmp = "";
				weatherIcon = "";
			}
		}

		/// <summary>
		/// Maps a forecast icon name to a PNG file, named by a number, in the weather folder beside
		/// the executable; for example "rain" becomes &lt;exe folder&gt;\weather\12.png. A name not
		/// in the switch returns an empty string, which GetWeatherData stores as weatherIcon and
		/// which makes its Bitmap load fail and be logged.
		/// </summary>
		private string GetWeatherImage(string icon)
		{
			string retVal = "";
			switch (icon)
			{
				case "clear-day":
					retVal = "32";
					break;
				case "clear-night":
					retVal = "31";
					break;
				case "rain":
					retVal = "12";
					break;
				case "snow":
					retVal = "15";
					break;
				case "sleet":
					retVal = "5";
					break;
				case "wind":
					retVal = "23";
					break;
				case "fog":
					retVal = "20";
					break;
				case "cloudy":
					retVal = "26";
					break;
				case "partly-cloudy-day":
					retVal = "30";
					break;
				case "partly-cloudy-night":
					retVal = "29";
					break;
				case "hail":
					retVal = "6";
					break;
				case "thunderstorm":
					retVal = "38";
					break;
			}

			if (retVal != "")
			{
				retVal = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(Application.ExecutablePath), "weather", retVal + ".png");
			}

			return retVal;
		}

		/// <summary>
		/// Runs GetWeatherData on the BackgroundWorker's thread so the two web requests do not
		/// stall the form.
		/// </summary>
		private void bgwWeather_DoWork(object sender, DoWorkEventArgs e)
		{
			GetWeatherData();
		}

        /// <summary>
        /// Layout is redone on every paint, before drawing, because DrawDirectory and the scroll
        /// limits it computes depend on the picDirectory.Height that this sets from the window size
        /// and keyboard state.
        /// </summary>
        private void picDirectory_Paint(object sender, PaintEventArgs e)
        {
            SetPicDirectoryDimensions();
            DrawDirectory(e);
        }

        /// <summary>
        /// Sizes and stacks, from the top of picDirectory to the bottom of the window, the
        /// directory picture, the optional instruction label and the keyboard strip. It picks one
        /// of three arrangements from the hide-keyboard and notes-editing settings, then centres
        /// the call panel vertically on the directory. Errors are logged, and whatever was already
        /// applied stays in place.
        /// </summary>
        private void SetPicDirectoryDimensions()
        {
            try
            {
                picDirHeader.Width = WindowWidth();
                
                picDirectory.Width = WindowWidth();
                picDirHeader.Invalidate();
                
                picKeyboardBG.Left = 0;
                picKeyboardBG.Width = WindowWidth();

                // Collapsed mode: until a key button is pressed, only a 40-pixel strip stays at
                // the bottom (DrawKeyboard2's background step puts the keyboard icon there), and
                // the directory takes the rest of the height.
                if (settings.hideKeyboard && keyButPressed == false)
                {
                    picKeyboard.Visible = false;
                    lblInstructions.Visible = false;
                    picKeyboardBG.Height = 40;
                    picDirectory.Height = WindowHeight() - picKeyboardBG.Height - picDirectory.Top;
                    picKeyboardBG.Top = WindowHeight() - picKeyboardBG.Height;
                }
                else
                {
                    picKeyboard.Visible = true;
                    lblInstructions.Visible = true;

                    // While notes are being edited, the keyboard grows by 30 pixels and takes the
                    // instruction label's place, so the directory gives up no extra height for the
                    // label.
                    if (settings.editNotes && notesHasFocus == true)
                    {
                        picKeyboardBG.Height = keyboardHeight + 30;
                        lblInstructions.Visible = false;
                        picDirectory.Height = WindowHeight() - picKeyboardBG.Height - picDirectory.Top;
                        picKeyboardBG.Top = WindowHeight() - picKeyboardBG.Height;
                    }
                    else
                    {
                        picKeyboardBG.Height = keyboardHeight;
                        lblInstructions.Height = 30;
                        lblInstructions.Width = WindowWidth();
                        lblInstructions.Visible = true;
                        // Label mode stacks directory, 30-pixel label and keyboard. With a 1080
                        // window, directory top 100 and keyboardHeight 300, the directory is 1080
                        // - 300 - 100 - 30 = 650 high, the label sits at 750 and the keyboard at
                        // 780.
                        picDirectory.Height = WindowHeight() - picKeyboardBG.Height - picDirectory.Top - lblInstructions.Height;
                        picKeyboardBG.Top = WindowHeight() - picKeyboardBG.Height;
                    }

                    picKeyboard.Width = picKeyboardBG.Width;
                    picKeyboard.Height = picKeyboardBG.Height;
                    // Centres the keyboard horizontally within pnlDirectory; because its width
                    // equals the strip's, its left edge is 0 only when pnlDirectory is as wide as
                    // the window.
                    picKeyboard.Left = pnlDirectory.Width / 2 - picKeyboard.Width / 2;
                    picKeyboard.Top = picKeyboardBG.Top;

                    lblInstructions.Left = 0;
                    lblInstructions.Top = picDirectory.Top + picDirectory.Height;
                    
                    picKeyboard.Invalidate();
                }

                picKeyboardBG.Invalidate();

                // Puts the call panel's centre on the directory's vertical centre; for example top
                // 100, height 650 and panel height 200 give a panel top of 100 + 325 - 100 = 325.
                pnlCall.Top = picDirectory.Top + picDirectory.Height / 2 - pnlCall.Height / 2;
            }
            catch (Exception ex)
            {
                GlobalClass.Log("SetPicDirectoryDimensions Error - " + ex.Message);
            }
        }

		/// <summary>
		/// Finds the row under the press point selectLineY, using the same 60-pixel row grid and
		/// visibility test as DrawDirectory, so the selection is known before the next paint. It
		/// sets cNameIndex to that row's index and raises packageIconClicked when the press hit
		/// that row's package icon. If no row matches, both keep the values the caller set. Any
		/// exception is ignored.
		/// </summary>
		private void SetCNameIndex()
		{
			try
			{
				int drawingTop = startDrawingTop;
				for (int x = 0; x < names.Count; x++)
				{
					if (drawingTop > -60 && drawingTop < picDirectory.Height)
					{
						// A selectLineY of -1 means no active press and fails the first test. A
						// row covers drawingTop to drawingTop + 60, with both ends excluded. With
						// startDrawingTop -90 and a press at 100, rows start at -90 (skipped as
						// hidden), -30, 30 and 90, so index 3 is chosen.
						if (selectLineY > 0 && selectLineY > drawingTop && selectLineY < (drawingTop + (60)))
						{
							cNameIndex = x;

                            // The package icon occupies the rightmost 52 pixels of a row. It
                            // counts only when icons are enabled and this resident has a package.
                            if (selectLineX >= (picDirectory.Width - (52)) && settings.displayPackageIcon == true && names[x].package == true)
                            {
                                packageIconClicked = true;
                            }
							break;
						}
					}

					drawingTop = drawingTop + 60;

				}
			}
			catch { }
		}

        /// <summary>
        /// Paints the whole directory. It fills the background in the current resType's colour
        /// scheme and draws one 60-pixel row per entry in names, starting at startDrawingTop, with
        /// name, suite/floor and building columns and a package icon as the display settings allow.
        /// It then draws a top border with a gap under the active tab and a bottom border. It also
        /// records the selected row in cNameIndex and updates drawingHeight and maxDrawingTop, the
        /// limits the scroll handlers use.
        /// </summary>
        private void DrawDirectory(PaintEventArgs e)
        {
            RectangleF ClientRectangle;
            StringFormat format = new StringFormat();
            format.Alignment = StringAlignment.Near;
            format.LineAlignment = StringAlignment.Center;
            // Keeps text on one line, left-aligned and vertically centred in each column
            // rectangle; text that is too long is cut at the rectangle's edge.
            format.FormatFlags = StringFormatFlags.NoWrap;

            try
            {
                int drawingTop = startDrawingTop;
                float nameFontSize = 24;
                float infoFontSize = 18;

                // Views narrower than 800 pixels use 18/12-point fonts instead of 24/18.
                if (picDirectory.Width < 800)
                {
                    nameFontSize = 18;
                    infoFontSize = 12;
                }

                Font nameFont = new Font("Arial", nameFontSize);
                Font infoFont = new Font("Arial", infoFontSize);
                
                Pen borderPen = new Pen(Color.Black, 1);
                Font sFont;

                Pen linePen;
                string sTemp;
                SolidBrush redBrush;
                SolidBrush darkRedBrush;
                SolidBrush yellowBrush;
                SolidBrush blackBrush;

                // The brushes play fixed roles whatever their names: redBrush fills the
                // background, darkRedBrush shades odd rows, yellowBrush writes ordinary names,
                // blackBrush writes company and priority names, and linePen draws separators. Only
                // "E" is red with yellow; "O" is pale yellow with blue names, "S" light grey with
                // blue names, and any other type blue with white names and yellow company names.
                if (resType == "E")
                {
                    redBrush = new SolidBrush(Color.FromArgb(192, 0, 0));
                    darkRedBrush = new SolidBrush(Color.FromArgb(162, 0, 0));
                    yellowBrush = new SolidBrush(Color.FromArgb(255, 255, 0));
                    blackBrush = new SolidBrush(Color.Black);
                    linePen = new Pen(Color.FromArgb(224, 224, 224), 1);
                }
                else if (resType == "O")
                {
                    redBrush = new SolidBrush(Color.FromArgb(255, 255, 192));
                    darkRedBrush = new SolidBrush(Color.FromArgb(255, 255, 162));
                    yellowBrush = new SolidBrush(Color.Blue);
                    blackBrush = new SolidBrush(Color.Black);
                    linePen = new Pen(Color.FromArgb(224, 224, 224), 1);
                }
                else if (resType == "S")
                {
                    redBrush = new SolidBrush(Color.FromArgb(231, 231, 231));
                    darkRedBrush = new SolidBrush(Color.FromArgb(224, 224, 224));
                    yellowBrush = new SolidBrush(Color.Blue);
                    blackBrush = new SolidBrush(Color.Black);
                    linePen = new Pen(Color.FromArgb(255, 255, 255), 1);
                }
                else
                {
                    redBrush = new SolidBrush(Color.FromArgb(0, 0, 192));
                    darkRedBrush = new SolidBrush(Color.FromArgb(0, 0, 162));
                    yellowBrush = new SolidBrush(Color.White);
                    blackBrush = new SolidBrush(Color.Yellow);
                    linePen = new Pen(Color.FromArgb(224, 224, 224), 1);
                }

                e.Graphics.FillRectangle(redBrush, 0, 0, picDirectory.Width, picDirectory.Height);

                for (int x = 0; x < names.Count; x++)
                {
                    // Rows wholly above or below the view are not drawn but still advance
                    // drawingTop by 60, so drawingTop ends at startDrawingTop + 60 × names.Count.
                    if (drawingTop > -60 && drawingTop < picDirectory.Height)
                    {
                        // The row under an active press is filled orange and becomes cNameIndex.
                        // Otherwise priority rows get a black fill and odd-indexed rows the darker
                        // shade, which gives alternating stripes.
                        if (selectLineY > 0 && selectLineY > drawingTop && selectLineY < (drawingTop + (60)))
                        {
                            SolidBrush solidBrush2 = new SolidBrush(Color.Orange);
                            e.Graphics.FillRectangle(solidBrush2, 0, (drawingTop + 1), picDirectory.Width, 60);

                            cNameIndex = x;

                            if (selectLineX >= (picDirectory.Width - (52)) && settings.displayPackageIcon == true && names[x].package == true)
                            {
                                packageIconClicked = true;
                            }
                        }
                        else
                        {
                            if (names[x].priority == true)
                            {
                                SolidBrush priBrush2 = new SolidBrush(Color.Black);
                                e.Graphics.FillRectangle(priBrush2, 0, (drawingTop + 1), picDirectory.Width, 60);
                            }
                            else
                            {
                                if (x % 2 == 1)
                                {
                                    e.Graphics.FillRectangle(darkRedBrush, 0, (drawingTop + 1), picDirectory.Width, 60);
                                }
                            }
                        }

                        // Text and icons start 10 pixels into the row; together with the 50 added
                        // after drawing, each row still advances 60.
                        drawingTop += (10);
                        
                        SolidBrush nameBrush = yellowBrush;
                        if (names[x].nameType == "C" || names[x].priority == true)
                        {
                            nameBrush = blackBrush;
                        }

                        if (settings.dName == true)
                        {
                            // The name column gives up 400 pixels when both building and
                            // suite/floor show, 200 when one of them shows, and 52 for the package
                            // icon when neither shows, plus a 6-pixel margin. A width of 1000 with
                            // building and suite shown leaves 1000 - 406 = 594 pixels for the
                            // name.
                            if (settings.dBuilding == true && (settings.dSuite == true || settings.dFloor == true))
                            {
                                ClientRectangle = new RectangleF(4, drawingTop, picDirectory.Width - (400 + 6), (40));
                            }
                            else if (settings.dBuilding == true || settings.dSuite == true || settings.dFloor == true)
                            {
                                ClientRectangle = new RectangleF(4, drawingTop, picDirectory.Width - (200 + 6), (40));
                            }
                            else
                            {
                                if (settings.displayPackageIcon == true)
                                {
                                    ClientRectangle = new RectangleF(4, drawingTop, picDirectory.Width - (52 + 6), (40));
                                }
                                else
                                {
                                    ClientRectangle = new RectangleF(4, drawingTop, picDirectory.Width - (6), (40));
                                }
                            }

                            e.Graphics.DrawString(names[x].name, nameFont, nameBrush, ClientRectangle, format);
                        }

                        if (settings.dSuite == true || settings.dFloor == true)
                        {
                            // Builds the suite/floor text: suite alone, floor alone, or, when both
                            // exist, the suite followed by a second line of floorLabel plus floor.
                            // The two-line form uses the smaller font so both lines fit the
                            // 58-pixel box.
                            sTemp = "";
                            sFont = nameFont;

                            if (settings.dSuite == true)
                            {
                                if (names[x].suite != "")
                                {
                                    sTemp = names[x].suite;
                                }
                            }

                            if (settings.dFloor == true)
                            {
                                if (names[x].floor != "")
                                {
                                    if (sTemp != "")
                                    {
                                        sTemp = sTemp + Environment.NewLine + floorLabel + names[x].floor;
                                        sFont = infoFont;
                                    }
                                    else
                                    {
                                        sTemp = names[x].floor;
                                    }
                                }
                            }

                            if (sTemp != "")
                            {
                                // The suite/floor box starts 204 pixels from the right edge when
                                // names are shown, or at the left margin when they are not.
                                // Starting 9 pixels above the text line with height 58, it spans
                                // from row top + 1 to row top + 59.
                                if (settings.dName == true)
                                {
                                    if (settings.displayPackageIcon == true)
                                    {
                                        ClientRectangle = new RectangleF(picDirectory.Width - (200 + 4), drawingTop - (9), 200 + 46, 58);
                                    }
                                    else
                                    {
                                        ClientRectangle = new RectangleF(picDirectory.Width - (200 + 4), drawingTop - (9), 200 + 48, 58);
                                    }
                                }
                                else
                                {
                                    if (settings.displayPackageIcon == true)
                                    {
                                        ClientRectangle = new RectangleF(4, drawingTop - (9), 200 + 46, 58);
                                    }
                                    else
                                    {
                                        ClientRectangle = new RectangleF(4, drawingTop - (9), 200 + 48, 58);
                                    }
                                }

                                e.Graphics.DrawString(sTemp, sFont, nameBrush, ClientRectangle, format);
                            }
                        }

                        if (settings.dBuilding == true && names[x].building != "")
                        {
                            // When the suite/floor column is shown, the building column sits 404
                            // pixels from the right edge, just left of it. Otherwise it takes the
                            // 204-pixel slot at the right edge.
                            if (settings.dSuite == true || settings.dFloor == true)
                            {
                                ClientRectangle = new RectangleF(picDirectory.Width - ((200 + 200) + 4), drawingTop - (9), 200 + 46, 58);
                            }
                            else
                            {
                                if (settings.displayPackageIcon == true)
                                {
                                    ClientRectangle = new RectangleF(picDirectory.Width - (200 + 4), drawingTop - (9), 200 + 46, 58);
                                }
                                else
                                {
                                    ClientRectangle = new RectangleF(picDirectory.Width - (200 + 4), drawingTop - (9), 200 + 48, 58);
                                }
                            }
                            e.Graphics.DrawString(names[x].building, infoFont, nameBrush, ClientRectangle, format);
                        }

                        if (settings.displayPackageIcon == true)
                        {
                            if (names[x].package == true)
                            {
                                // Draws the icon at its resource size in the rightmost 52 pixels,
                                // the same area that the press test treats as the icon's hit zone.
                                e.Graphics.DrawImage(Properties.Resources.package_50x43, picDirectory.Width - (52), drawingTop);
                            }
                        }

                        // Moves drawingTop to the next row's top and draws the separator line
                        // there.
                        drawingTop += (50);
                        e.Graphics.DrawLine(linePen, 0, drawingTop, picDirectory.Width, drawingTop);
                    }
                    else
                    {
                        drawingTop += (60);
                    }

                }

                // With tabs or the staff tab enabled, the top border is drawn in two pieces that
                // leave a 150-pixel gap under the current resType's tab. Tabs are 150 wide, 5
                // apart and start at 10. With a staff tab the slots are: any other type, then S,
                // E, O, so "E" starts at 10 + 2 × 155 = 320 and the gap runs from 320 to 470.
                // Without a staff tab, "E" is second (165) and "O" third (320).
                if (settings.displayTabs == 1 || settings.displayStaff == true)
                {
                    int tabStart = 10;
                    int tabWidth = 150;
                    int tabSpace = 5;

                    if (settings.displayStaff == true)
                    {
                        if (resType == "S")
                        {
                            tabStart = (tabWidth + tabSpace) + tabStart;
                        }
                        if (resType == "E")
                        {
                            tabStart = ((tabWidth + tabSpace) * 2) + tabStart;
                        }
                        if (resType == "O")
                        {
                            tabStart = ((tabWidth + tabSpace) * 3) + tabStart;
                        }
                    }
                    else
                    {
                        if (resType == "E")
                        {
                            tabStart = (tabWidth + tabSpace) + tabStart;
                        }
                        if (resType == "O")
                        {
                            tabStart = ((tabWidth + tabSpace) * 2) + tabStart;
                        }
                    }

                    e.Graphics.DrawLine(linePen, 0, 0, tabStart, 0);
                    e.Graphics.DrawLine(linePen, tabStart + tabWidth, 0, picDirectory.Width, 0);
                }
                else
                {
                    e.Graphics.DrawLine(linePen, 0, 0, picDirectory.Width, 0);
                }

                e.Graphics.DrawLine(linePen, 0, picDirectory.Height - 1, picDirectory.Width, picDirectory.Height - 1);

                // drawingHeight is where the list ends relative to the view. maxDrawingTop is the
                // most negative startDrawingTop that still keeps the last row at the bottom, that
                // is view height - 60 × rows. With 20 rows in a 650-high view it is 650 - 1200 =
                // -550. With 5 rows, 650 - 300 = 350 is clamped to 0, so short lists cannot
                // scroll.
                drawingHeight = drawingTop;
                maxDrawingTop = (picDirectory.Height + startDrawingTop) - drawingHeight;

                if (maxDrawingTop > 0)
                {
                    maxDrawingTop = 0;
                }
            }
            catch (Exception ex)
            {
                GlobalClass.Log("DrawDirectory Error - " + ex.Message);
            }
        }

        /// <summary>
        /// Starts a press. It records where the press landed for the drag, tap and fling
        /// calculations, stops any running fling, resolves the row under the finger at once and
        /// repaints to show the highlight. Presses are ignored while the call panel is open.
        /// </summary>
        private void picDirectory_MouseDown(object sender, MouseEventArgs e)
        {
            if (pnlCall.Visible) { return; }

            mouseDown = true;
            mouseMove = false;

            // tmrDirMoveReset keeps moving the fling measurement start forward while the finger is
            // held, so only the latest stretch of a drag counts toward fling speed.
            tmrDirMoveReset.Enabled = true;
            tmrDirMove.Enabled = false;

            mouseStart = e.Y;

            selectLineX = e.X;
            selectLineY = e.Y;
            cNameIndex = -1;
            packageIconClicked = false;

            //save these for the end of release calc
            picTopStart = startDrawingTop;
            mouseDownTime = DateTime.Now;
            
            SetCNameIndex();
            picDirectory.Invalidate();

            // Touching the list stops the pending contact and welcome playback timers.
            tmrPlayContact.Enabled = false;
            tmrPlayWelcome.Enabled = false;
        }

        /// <summary>
        /// Scrolls the list with the finger once a press has moved more than 5 pixels; from then on
        /// every move is applied. The first real move clears the selection, so releasing after a
        /// drag selects nothing.
        /// </summary>
        private void picDirectory_MouseMove(object sender, MouseEventArgs e)
        {
            if (pnlCall.Visible) { return; }

            if (mouseDown == true)
            {
                int tmpValue = e.Y - mouseStart;
                if ((tmpValue > 5 || tmpValue < -5) || mouseMove == true)
                {
                    mouseMove = true;
                    // startDrawingTop follows the finger freely here, even past either end of the
                    // list; MouseUp snaps it back.
                    startDrawingTop = startDrawingTop + tmpValue;
                    mouseStart = e.Y;
                    selectLineX = -1;
                    selectLineY = -1;
                    cNameIndex = -1;
                    packageIconClicked = false;
                    picDirectory.Invalidate();
                }
            }
            else
            {
                // Moving over the list without pressing only restarts the welcome timer.
                ResetWelcomeTimer();
            }
        }

        /// <summary>
        /// Ends a press. A tap on a row fills the call panel labels and calls ContactSelected. The
        /// list then either snaps back inside its limits or gets a fling through tmrDirMove. After
        /// any drag, cNameIndex is -1 because MouseMove cleared it.
        /// </summary>
        private void picDirectory_MouseUp(object sender, MouseEventArgs e)
        {
            if (pnlCall.Visible) { return; }

            tmrPlayContact.Enabled = false;
            tmrPlayWelcome.Enabled = false;
            pnlSwitches.Visible = false;
            CloseQwikCams();

            // A tap opens a contact only when at least one of these settings is on; otherwise the
            // release just ends the press.
            if (settings.usingModem == true || settings.usingSerialCommPort == true || settings.usingSTR == true || settings.displayNotes == true || settings.displayPhoto == true || settings.canEditMailRoom == true || settings.usingMessaging == true)
            {
                //we pressed a button so there is no move
                if (cNameIndex != -1)
                {
                    try
                    {
                        if (settings.dName == true)
                        {
                            lblCallName.Text = names[cNameIndex].name;
                            lblName3.Visible = true;
                        }
                        else
                        {
                            lblCallName.Text = "";
                            lblName3.Visible = false;
                        }
 
                        if (settings.dSuite == true)
                        {
                            lblCallSuite.Text = names[cNameIndex].suite;
                            lblSuite.Visible = true;
                        }
                        else
                        {
                            lblCallSuite.Text = "";
                            lblSuite.Visible = false;
                        }

                        if (settings.dBuilding == true)
                        {
                            lblCallBuilding.Text = names[cNameIndex].building;
                        }
                        else
                        {
                            lblCallBuilding.Text = "";
                        }

                        ContactSelected(names[cNameIndex].resId, resType, true, false);
                    }
                    catch (Exception ex)
                    {
                        GlobalClass.Log("picDirectory_MouseUp Error - " + ex.Message);
                    }
                }
            }

            mouseDown = false;
            mouseMove = false;

            tmrDirMoveReset.Enabled = false;

            selectLineX = -1;
            selectLineY = -1;


            // A list scrolled past the top snaps to 0. A list whose end is above the view's bottom
            // (a short list, or one scrolled past its end) snaps to maxDrawingTop. Only a list
            // that fills the view gets a fling.
            if (startDrawingTop > 0)
            {
                startDrawingTop = 0;
                picDirectory.Invalidate();
            }
            else if (drawingHeight < picDirectory.Height)
            {
                startDrawingTop = maxDrawingTop;
                picDirectory.Invalidate();
            }
            else
            {
                // Fling speed is the drag since the press or the last tmrDirMoveReset tick, scaled
                // to pixels per 50 ms tick; 300 pixels upward in 250 ms gives 50 × -300 / 250 =
                // -60 per tick.
                int Distance = startDrawingTop - picTopStart;
                int Duration = (DateTime.Now - mouseDownTime).Milliseconds;
                if (Duration > 0)
                {
                    Distance = (50 * Distance) / Duration;
                    Duration = 50;

                    // Any nonzero speed is raised to at least 30 pixels per tick in its direction,
                    // so -12 becomes -30. A speed of zero stays zero, and the timer stops on its
                    // first tick.
                    if (Distance > 0 && Distance < 30)
                    {
                        Distance = 30;
                    }

                    if (Distance < 0 && Distance > -30)
                    {
                        Distance = -30;
                    }

                    // The per-tick distance is carried as text in the timer's Tag, where
                    // tmrDirMove_Tick reads and decays it.
                    tmrDirMove.Tag = Distance.ToString();
                    tmrDirMove.Interval = Duration;
                    tmrDirMove.Enabled = true;
                }
            }

            ResetWelcomeTimer();
        }

        /// <summary>
        /// Wheel scrolling moves the list by the raw wheel delta (120 per notch on standard mice);
        /// a positive delta moves the content down. The result is clamped at once to the range
        /// maxDrawingTop to 0.
        /// </summary>
        private void picDirectory_MouseWheel(object sender, MouseEventArgs e)
        {
            int delta = e.Delta;
            if (delta != 0)
            {
                startDrawingTop = startDrawingTop + delta;
                if (startDrawingTop > 0)
                {
                    startDrawingTop = 0;
                }
                else if (startDrawingTop < maxDrawingTop)
                {
                    startDrawingTop = maxDrawingTop;
                }

                picDirectory.Invalidate();
            }

            ResetWelcomeTimer();
        }

        /// <summary>
        /// Focusing picDirectory on entry lets it receive wheel events, which go to the focused
        /// control.
        /// </summary>
        private void picDirectory_MouseEnter(object sender, EventArgs e)
        {
            if (pnlCall.Visible) { return; }
            picDirectory.Focus();
        }

        /// <summary>
        /// While a press is held, moves the fling start point and start time to the present moment.
        /// </summary>
        private void tmrDirMoveReset_Tick(object sender, EventArgs e)
        {
            picTopStart = startDrawingTop;
            mouseDownTime = DateTime.Now;
        }

        /// <summary>
        /// Runs one fling step. It adds the stored distance and stops with a snap at either end;
        /// otherwise it shrinks the distance by 10% for the next tick until it reaches 0. The end
        /// check uses drawingHeight from the previous paint.
        /// </summary>
        private void tmrDirMove_Tick(object sender, EventArgs e)
        {
            int moveDistance = Convert.ToInt32(tmrDirMove.Tag);

            startDrawingTop = startDrawingTop + moveDistance;

            if (startDrawingTop > 0)
            {
                tmrDirMove.Enabled = false;
                startDrawingTop = 0;
            }
            else if (drawingHeight < picDirectory.Height)
            {
                tmrDirMove.Enabled = false;
                startDrawingTop = maxDrawingTop;
            }
            else
            {
                // The cast truncates toward zero, so speeds go -60, -54, -48, -43, -38 and so on
                // and always reach 0; for example 1 × 0.9 becomes 0.
                moveDistance = (int)(moveDistance * 0.9);
                tmrDirMove.Tag = moveDistance.ToString();

                if (moveDistance == 0)
                {
                    tmrDirMove.Enabled = false;
                }
            }

            picDirectory.Invalidate();
        }

        /// <summary>
        /// Rebuilds names from the Names table for the current resType, filtered by the typed
        /// letters in letterStr, and scrolls back to the top. Types R and S get zone, letter,
        /// blank-on-load and transfer filters plus package flags; E and O get a plain company list;
        /// any other resType leaves names empty. It also sets the instruction text, may start the
        /// welcome voice timer, and clears letterStr when nothing matched.
        /// </summary>
        private void LoadNames(bool initialLoad, bool showPackageList)
        {
            SqlDataReader rdr;
            string nameStr1 = "";
            string nameStr2 = "";
            SqlConnection cn = new DatabaseConnection().cn;
            // The instruction text and close-button caption depend on whether a letter filter is
            // active; the numbers are keys into the language text table.
            if (letterStr == "")
            {
                lblInstructions.Text = language.GetText(3);
                lblInstructions.BackColor = Color.Transparent;
                lblInstructions.ForeColor = Color.White;
                closeButtonText = language.GetText(4);
            }
            else
            {
                lblInstructions.Text = language.GetText(52);
                lblInstructions.BackColor = Color.Transparent;
                lblInstructions.ForeColor = Color.Cyan;
                closeButtonText = language.GetText(51);
            }

            // The old list is dropped and any fling stopped before the query, so a failed query
            // leaves an empty directory scrolled to the top.
            names.Clear();

            tmrDirMove.Enabled = false;
            startDrawingTop = 0;

            SqlCommand cmd;
            int namesLoaded = 0;

            try
            {
                if (resType == "R" || resType == "S")
                {
                    long rId;
                    string entryStr = "";
                    string orderStr = "";
                    
                    if (settings.voicePrompts == true && initialLoad == true)
                    {
                        PlaySound("01.wav", true);
                    }

                    // Packages are reloaded only on the initial load; later loads reuse the
                    // existing packages list for the icon flags and the package-only view.
                    if (settings.displayPackageIcon == true && initialLoad == true)
                    {
                        LoadPackages();
                    }

                    // With several entries, only names whose inZone list contains the current
                    // entry id are shown. The pattern '%,id,%' needs the stored list wrapped in
                    // commas: ",1,3," matches entry 3 but not entry 13.
                    if (entries.Count > 1)
                    {
                        entryStr = "And Names.inZone Like '%," + GlobalClass.entryId.ToString() + ",%' ";
                    }

                    if (letterStr != "")
                    {
                        // Typed letters match names by sortField prefix, and optionally anywhere
                        // in firstName. They match suites by prefix, either as stored or with
                        // dashes or spaces removed, so typing 12A finds "12-A" and "12 A". With
                        // names and suites both hidden, no letter filter is added.
                        if (settings.dName == true || settings.dSuite == true)
                        {
                            nameStr1 = "And (";
                            if (settings.dName == true && settings.firstNameSearch == true)
                            {
                                nameStr1 = nameStr1 + "firstName Like '%' + @letterStr + '%' Or ";
                            }

                            if (settings.dName == true && settings.dSuite == true)
                            {
                                nameStr1 = nameStr1 + "sortField Like @letterStr + '%' Or suite Like @letterStr + '%' Or Replace(suite, '-', '') Like @letterStr + '%' Or Replace(suite, ' ', '') Like @letterStr + '%') ";
                            }
                            else if (settings.dName == true)
                            {
                                nameStr1 = nameStr1 + "sortField Like @letterStr + '%') ";
                            }
                            else
                            {
                                nameStr1 = nameStr1 + "suite Like @letterStr + '%' Or Replace(suite, '-', '') Like @letterStr + '%' Or Replace(suite, ' ', '') Like @letterStr + '%') ";
                            }
                        }
                    }

                    // On the first load with blankDirOnLoad, this keeps only rows with resType 'X'
                    // or priority set. The query also requires resType to be R or S here, so only
                    // priority rows appear.
                    if (initialLoad == true && settings.blankDirOnLoad == true)
                    {
                        nameStr1 += "And (resType = 'X' Or priority = 'true') ";
                    }

                    // When both transfer addresses are set, only names that have an 'S' type on
                    // any of their three buttons are listed.
                    if (transferAddr1 != "" && transferAddr2 != "")
                    {
                        nameStr2 = "And (button1Type = 'S' Or button2Type = 'S' Or button3Type = 'S') ";
                    }
                    
                    // Priority rows always come first. Sorting by suite puts numeric suites (IsNum
                    // 0) ahead of the others and orders them by length and then text, so "9",
                    // "10", "B2" come out in that order rather than the text order "10", "9",
                    // "B2".
                    if (settings.sortBySuite == true)
                    {
                        orderStr = "IsNum, Len(suite), suite, sortField";
                    }
                    else
                    {
                        orderStr = "sortField, IsNum, Len(suite), suite";
                    }
                    
                    // The typed letters and resType are passed as parameters; the other fragments
                    // are built above from settings and the entry id.
                    cmd = new SqlCommand("Select id, company, firstName, lastName, priority, suite, floor, building, (Case When IsNumeric(Names.suite) = 1 Then 0 Else 1 End) As IsNum From Names Where resType = @resType And hide = 'False' " + entryStr + nameStr1 + nameStr2 + "Order By priority Desc, " + orderStr, cn);
                    cmd.Parameters.AddWithValue("@resType", resType ?? "");
                    cmd.Parameters.AddWithValue("@letterStr", letterStr ?? "");
                    rdr = cmd.ExecuteReader();
                    
                    while (rdr.Read())
                    {
                        bool addName = true;

                        rId = rdr.GetInt32(0);

                        if (showPackageList == true)
                        {
                            // packages holds resident ids, and Find returns 0 when an id is
                            // absent. In package-list mode this skips rows without a package.
                            if (packages.Find(p => p == rId) == default(long))
                            {
                                addName = false;
                            }
                        }

                        if (addName == true)
                        {
                            namesLoaded += 1;
                            Resident r = new Resident(rId);

                            // These columns are read with GetString, so a NULL in any of them
                            // throws; the catch then ends the load, keeping the rows already
                            // added.
                            string cmp = rdr.GetString(1);
                            string first = rdr.GetString(2);
                            string last = rdr.GetString(3);

                            // A company name wins and marks the row "C". Otherwise the name is
                            // "Last, First", or whichever part exists, marked "P". With all three
                            // empty, the Resident keeps its default name.
                            if (cmp != "")
                            {
                                r.name = cmp;
                                r.nameType = "C";
                            }
                            else if (last != "" && first != "")
                            {
                                r.name = last + ", " + first;
                                r.nameType = "P";
                            }
                            else if (last != "")
                            {
                                r.name = last;
                                r.nameType = "P";
                            }
                            else if (first != "")
                            {
                                r.name = first;
                                r.nameType = "P";
                            }

                            r.priority = rdr.GetBoolean(4);
                            r.suite = rdr.GetString(5);
                            r.floor = rdr.GetString(6);

                            if (!rdr.IsDBNull(7))
                            {
                                // Column 7 holds an entry id, and the building shown is that
                                // entry's name; an id with no matching entry leaves building at
                                // the Resident's default.
                                Entry en = entries.Find(x => x.id == rdr.GetInt16(7));
                                if (en != null)
                                {
                                    r.building = en.name;
                                }
                            }

                            // In package-list mode every listed row already has a package.
                            // Otherwise the icon flag is set only when icons are shown and the id
                            // is in packages.
                            if (showPackageList == true)
                            {
                                r.package = true;
                            }
                            else if (settings.displayPackageIcon == true)
                            {
                                if (packages.Find(p => p == rId) > 0)
                                {
                                    r.package = true;
                                }
                            }

                            names.Add(r);
                        }
                    }

                    rdr.Close();
                    rdr.Dispose();
                    cmd.Dispose();
                }
                else if (resType == "E" || resType == "O")
                {
                    // E and O types are listed by company only, ordered by sortField. An empty
                    // letterStr turns the pattern into '%', which matches every row that has a
                    // sortField.
                    nameStr1 = "And (sortField Like @letterStr + '%') ";
                    cmd = new SqlCommand("Select id, company From Names Where resType = @resType " + nameStr1 + "Order By sortField", cn);
                    cmd.Parameters.AddWithValue("@resType", resType);
                    cmd.Parameters.AddWithValue("@letterStr", letterStr ?? "");
                    rdr = cmd.ExecuteReader();
                    while (rdr.Read())
                    {
                        namesLoaded += 1;
                        Resident r = new Resident((long)rdr.GetInt32(0), rdr.GetString(1));

                        names.Add(r);
                    }

                    rdr.Close();
                    rdr.Dispose();
                    cmd.Dispose();
                }

                // When nothing matched: on a blank first load the welcome prompt may still start,
                // on a plain first load the instructions are cleared, and on later loads language
                // text 53 is shown. In every case letterStr is cleared so the next load is
                // unfiltered.
                if (namesLoaded == 0)
                {
                    if (initialLoad == true && settings.blankDirOnLoad == true)
                    {
                        if (settings.voicePrompts == true && resType == "R")
                        {
                            tmrPlayWelcome.Enabled = true;
                        }
                    }
                    else if (initialLoad == true)
                    {
                        lblInstructions.Text = "";
                    }
                    else
                    {
                        lblInstructions.Text = language.GetText(53);
                    }

                    lblInstructions.BackColor = Color.Transparent;
                    lblInstructions.ForeColor = Color.White;
                    letterStr = "";
                }
                else
                {
                    // The welcome prompt timer starts only for type R, on the first load, with
                    // voice prompts enabled.
                    if (settings.voicePrompts == true && initialLoad == true)
                    {
                        if (resType == "R")
                        {
                            tmrPlayWelcome.Enabled = true;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                GlobalClass.Log("LoadNames Error - " + ex.Message);
            }
            finally
            {
                // The connection is disposed whether or not the query failed.
                cn.Dispose();
            }

            // Repaints even after an error so that the cleared list is shown.
            picDirectory.Invalidate();

        }
        
        /// <summary>
        /// Fills the three letter rows the keyboard draws. Type "A" gives 12 keys per row in
        /// alphabetical order, followed by digits. Any other type gives QWERTY rows of 10, 9 and 7
        /// letters, with Y and Z swapped when the current language is German.
        /// </summary>
        private void LoadKeyboardSettings()
        {
            if (settings.keyboardType == "A")
            {
                letters[0] = "ABCDEFGHIJKL";
                letters[1] = "MNOPQRSTUVWX";
                letters[2] = "YZ1234567890";
            }
            else
            {
                if (language.currentLang.ToUpper() == "GERMAN")
                {
                    letters[0] = "QWERTZUIOP";
                    letters[1] = "ASDFGHJKL";
                    letters[2] = "YXCVBNM";
                }
                else
                {
                    letters[0] = "QWERTYUIOP";
                    letters[1] = "ASDFGHJKL";
                    letters[2] = "ZXCVBNM";
                }
            }
        }

        /// <summary>
        /// Draw order matters, because each later layer is painted over the earlier ones.
        /// </summary>
        private void picKeyboard_Paint(object sender, PaintEventArgs e)
        {
            DrawKeyboardBackground2(e);
            DrawKeyboard2(e);
            DrawKeypad2(e);
            DrawControls2(e);
        }

        /// <summary>
        /// In collapsed mode, draws the 117×33 keyboard icon near the right edge, vertically
        /// centred in the strip; in the 40-pixel strip its top is 20 - 16 = 4.
        /// </summary>
        private void DrawKeyboardBackground2(PaintEventArgs e)
        {
            if (settings.hideKeyboard && keyButPressed == false)
            {
                e.Graphics.DrawImage(Properties.Resources.keyboardIcon_117x33,
                    picKeyboardBG.Width - 120,
                    (picKeyboardBG.Height / 2) - (33 / 2),
                    117,
                    33);
            }
        }

        /// <summary>
        /// Draws the three letter rows from letters as button images with centred labels. Positions
        /// come from the key size, the spacing fields and xOffset/yOffset, and the key named by
        /// cKey is drawn larger with the orange image. An error is logged, and the rest of the
        /// keyboard is not drawn.
        /// </summary>
        private void DrawKeyboard(PaintEventArgs e)
        {
            try
            {
                float fontSize = 26;

                if (picKeyboardBG.Width < 800)
                {
                    fontSize = 20;
                }

                Font letterFont = new Font("Arial", fontSize);
                SolidBrush letterBrush = new SolidBrush(Color.White);
                StringFormat stringFormat = new StringFormat();
                stringFormat.Alignment = StringAlignment.Center;
                stringFormat.LineAlignment = StringAlignment.Center;
                
                int kWidth = Properties.Resources.keyboardButton_61x63.Width;
                int kHeight = Properties.Resources.keyboardButton_61x63.Height;

                // When the keyboard is narrower than the default, keys shrink to a sixteenth of
                // its width; the key height always stays the image's height.
                if (keyboardWidth < defaultKeyboardWidth)
                {
                    kWidth = keyboardWidth / 16;
                }

                int tPos;
                int lPos;
                string tLetter;

                //Rows
                for (int x = 0; x < 3; x++)
                {
                    lPos = (x * (kHeight + vSpacing)) + yOffset;

                    // QWERTY rows are staggered: the second row starts half a key step to the
                    // right and the third a full step. The alphabetical layout has no stagger.
                    // rOffset is a form field rather than a local.
                    if (settings.keyboardType == "Q")
                    {
                        if (x == 1)
                        {
                            rOffset = (kWidth + hSpacing) / 2;
                        }
                        else if (x == 2)
                        {
                            rOffset = kWidth + hSpacing;
                        }
                        else
                        {
                            rOffset = 0;
                        }
                    }
                    else
                    {
                        rOffset = 0;
                    }

                    //Letters
                    for (int y = 0; y < letters[x].Length; y++)
                    {
                        tLetter = letters[x].Substring(y, 1);
                        // Gives each key's x position; with kWidth 61, hSpacing 4 and xOffset 10,
                        // the fourth key (y = 3) of the third QWERTY row sits at 3 × 65 + 65 + 10
                        // = 270.
                        tPos = (y * (kWidth + hSpacing)) + rOffset + xOffset;

                        // The pressed key's image grows by 5 pixels on each side and moves 10 up,
                        // and its black label moves 5 up, so the key appears raised above its row.
                        if (cKey == tLetter)
                        {
                            RectangleF rectangle2 = new RectangleF(tPos, lPos - (5), kWidth, kHeight);
                            e.Graphics.DrawImage(Properties.Resources.keyboardButtonOrange_61x63, tPos - (5), lPos - (10), kWidth + (10), kHeight + (10));
                            e.Graphics.DrawString(tLetter, letterFont, new SolidBrush(Color.Black), rectangle2, stringFormat);
                        }
                        else
                        {
                            RectangleF rectangle2 = new RectangleF(tPos, lPos, kWidth, kHeight);
                            e.Graphics.DrawImage(Properties.Resources.keyboardButton_61x63, tPos, lPos, kWidth, kHeight);
                            e.Graphics.DrawString(tLetter, letterFont, letterBrush, rectangle2, stringFormat);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                GlobalClass.Log("DrawKeyboard Error - " + ex.Message);
            }
        }
    }
}
