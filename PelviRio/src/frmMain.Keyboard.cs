/*
 * Draws an on-screen keyboard onto picKeyboard and maps pointer positions back to key strings, in
 * two styles: one built from button bitmaps and one from flat colour bars. SetCurrentKey uses the
 * flat-style hit tests. Each Draw method has a Get method that recomputes the same geometry, so a
 * layout change has to be made in both. They share cKey, the key string currently highlighted,
 * along with rOffset, the x/y offsets, spacings and settings. A press runs the letter, number and
 * control hit tests in turn, stores the result in cKey and repaints; a release stops the timers
 * and calls KeyPressed.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Xml.Serialization;
using PelviRio.Properties;
using System.Media;

namespace PelviRio
{
    public partial class frmMain : Form
    {
        #region Methods

        /// <summary>
        /// Paints the three letter rows from letters in flat style. Each key is a pen stroke as
        /// thick as the key is tall, drawn across its vertical middle, which fills the key
        /// rectangle. The key equal to cKey uses the lighter fillPen. While notes are being edited,
        /// keys shrink from 61 to 54 pixels high and an extra bottom row of space and punctuation
        /// is added. GetLetter2 repeats this geometry for hit testing.
        /// </summary>
        private void DrawKeyboard2(PaintEventArgs e) {
            try {
                float fSize = 20;
                Font myFont = new Font("Arial", fSize);
                SolidBrush sbrush = new SolidBrush(Color.White);
                StringFormat stringFormat = new StringFormat();
                stringFormat.Alignment = StringAlignment.Near;
                stringFormat.LineAlignment = StringAlignment.Near;

                StringFormat stringFormatN = new StringFormat();
                stringFormatN.Alignment = StringAlignment.Center;
                stringFormatN.LineAlignment = StringAlignment.Far;

                StringFormat stringFormatR = new StringFormat();
                stringFormatR.Alignment = StringAlignment.Center;
                stringFormatR.LineAlignment = StringAlignment.Center;

                // Sixteen key slots span the width, or fourteen for the "A" layout, which has no
                // numeric keypad. For example, a 1280-pixel box gives 80 or 91 pixels per key
                // after integer division.
                int keyWidth = picKeyboard.Width / 16;
                if (settings.keyboardType == "A") {
                    keyWidth = picKeyboard.Width / 14;
                }
                // The key height is also the pen width below, and it must match the value in
                // DrawKeypad2, DrawControls2 and the Get*2 methods, or the hit areas drift from
                // what is drawn.
                int vKeySize = 61;
                if (settings.editNotes && notesHasFocus) { vKeySize = 54; }
                // blankPen colours idle keys and fillPen colours the key matching cKey; both are
                // as wide as a key is tall.
                System.Drawing.Pen blankPen = new System.Drawing.Pen(Color.FromArgb(52, 73, 94), vKeySize);
                System.Drawing.Pen fillPen = new System.Drawing.Pen(Color.FromArgb(52, 152, 219), vKeySize);

                int left;
                int top;
                string cur = "";

                // While editing, the letter block uses yOffsetEdit, whereas the keypad and control
                // column use yOffsetEditC, so the two parts can sit at different heights.
                int tmpYofset = yOffset;
                if (settings.editNotes && notesHasFocus) { tmpYofset = yOffsetEdit; }

                for (int i = 0; i < 3; i++) {
                    top = i * (vKeySize + vSpacing) + tmpYofset;
                    // The "Q" layout staggers rows: row 1 shifts half a key pitch and row 2 a full
                    // pitch, which is 42 and 84 pixels for keyWidth 80 and hSpacing 4. rOffset is
                    // a field, and GetLetter and GetLetter2 overwrite it with the same values.
                    if (settings.keyboardType == "Q") {
                        if (i == 1) {
                            rOffset = (keyWidth + hSpacing) / 2;
                        } else if (i == 2) {
                            rOffset = keyWidth + hSpacing;
                        } else {
                            rOffset = 0;
                        }
                    } else {
                        rOffset = 0;
                    }
                    for (int j = 0; j < letters[i].Length; j++) {
                        cur = letters[i].Substring(j, 1);
                        // Key j starts j pitches of keyWidth + hSpacing right of xOffset, plus the
                        // row's stagger. For example, j = 2 in a "Q" row 1 with keyWidth 80 and
                        // hSpacing 4 gives 168 + 42 + xOffset.
                        left = (j * (keyWidth + hSpacing)) + rOffset + xOffset;

                        RectangleF rectf = new RectangleF(left, top, keyWidth, vKeySize);
                        // The stroke runs through top + vKeySize / 2, so a pen of width vKeySize
                        // covers top to top + vKeySize.
                        if (cKey == cur) {
                            e.Graphics.DrawLine(fillPen, left, top + vKeySize / 2, left + keyWidth, top + vKeySize / 2);
                        } else {
                            e.Graphics.DrawLine(blankPen, left, top + vKeySize / 2, left + keyWidth, top + vKeySize / 2);
                        }
                        // Letters sit at the top-left of the key through the Near/Near format;
                        // symbol keys use the centred stringFormatR.
                        e.Graphics.DrawString(cur, myFont, sbrush, rectf, stringFormat);
                        if (settings.keyboardType == "Q") {
                            // In "Q" mode while editing, backspace takes the slot just past row
                            // 0's last letter and Enter the slot past row 2's last letter, so
                            // these checks match only the last index j.
                            if (i == 0 && j == letters[i].Length - 1 && settings.editNotes && notesHasFocus) { // backspace
                                cur = "«";
                                // Backspace is one slot after the last letter and has normal key
                                // width.
                                left = ((j + 1) * (keyWidth + hSpacing)) + rOffset + xOffset;
                                int longKeyWidth = keyWidth;

                                rectf = new RectangleF(left, top, longKeyWidth, vKeySize);
                                if (cKey == cur) {
                                    e.Graphics.DrawLine(fillPen, left, top + vKeySize / 2, left + longKeyWidth, top + vKeySize / 2);
                                } else {
                                    e.Graphics.DrawLine(blankPen, left, top + vKeySize / 2, left + longKeyWidth, top + vKeySize / 2);
                                }
                                e.Graphics.DrawString(cur, myFont, sbrush, rectf, stringFormatR);

                            } else if (i == 2 && j == letters[i].Length - 1 && settings.editNotes && notesHasFocus) {
                                cur = "Enter"; // enter
                                left = ((j + 1) * (keyWidth + hSpacing)) + rOffset + xOffset;
                                // Enter is one and a half keys plus half a gap wide: 80 + 2 + 40 =
                                // 122 pixels for keyWidth 80 and hSpacing 4.
                                int longKeyWidth = keyWidth + hSpacing / 2 + keyWidth / 2;

                                rectf = new RectangleF(left, top, longKeyWidth, vKeySize);
                                if (cKey == cur) {
                                    e.Graphics.DrawLine(fillPen, left, top + vKeySize / 2, left + longKeyWidth, top + vKeySize / 2);
                                } else {
                                    e.Graphics.DrawLine(blankPen, left, top + vKeySize / 2, left + longKeyWidth, top + vKeySize / 2);
                                }
                                // The word is drawn at size 12 instead of 20 so it fits on the
                                // key.
                                e.Graphics.DrawString(cur, new Font("Arial", 12), sbrush, rectf, stringFormat);
                            }
                        }
                    }
                }
                // The fourth row is drawn only while notes are edited.
                if (settings.editNotes && notesHasFocus) {
                    top = 3 * (vKeySize + vSpacing) + tmpYofset;
                    if (settings.keyboardType == "Q") {
                        // In "Q" mode this row's offset is one and a half pitches, and the space
                        // bar starts one more pitch in, so it begins 2.5 pitches from xOffset.
                        // Other layouts start the space one pitch in.
                        rOffset = (keyWidth + hSpacing) / 2;
                        rOffset += keyWidth + hSpacing;
                    } else {
                        rOffset = 0;
                    }
                    cur = " ";
                    left = (keyWidth + hSpacing) + rOffset + xOffset;
                    // The space bar spans four key slots including the three gaps between them: 4
                    // * 84 - 4 = 332 pixels for keyWidth 80 and hSpacing 4. No label is drawn on
                    // it.
                    int spaceWidth = ((keyWidth + hSpacing) * 4) - hSpacing;

                    if (cKey == cur) {
                        e.Graphics.DrawLine(fillPen, left, top + vKeySize / 2, left + spaceWidth, top + vKeySize / 2);
                    } else {
                        e.Graphics.DrawLine(blankPen, left, top + vKeySize / 2, left + spaceWidth, top + vKeySize / 2);
                    }
                    // Comma, period and question mark each follow one gap after the previous key
                    // and have normal width.
                    cur = ",";
                    left += spaceWidth + hSpacing;

                    RectangleF rect = new RectangleF(left, top, keyWidth, vKeySize);
                    if (cKey == cur) {
                        e.Graphics.DrawLine(fillPen, left, top + vKeySize / 2, left + keyWidth, top + vKeySize / 2);
                    } else {
                        e.Graphics.DrawLine(blankPen, left, top + vKeySize / 2, left + keyWidth, top + vKeySize / 2);
                    }
                    e.Graphics.DrawString(cur, myFont, sbrush, rect, stringFormatR);
                    cur = ".";
                    left += keyWidth + hSpacing;
                    rect = new RectangleF(left, top, keyWidth, vKeySize);
                    if (cKey == cur) {
                        e.Graphics.DrawLine(fillPen, left, top + vKeySize / 2, left + keyWidth, top + vKeySize / 2);
                    } else {
                        e.Graphics.DrawLine(blankPen, left, top + vKeySize / 2, left + keyWidth, top + vKeySize / 2);
                    }
                    e.Graphics.DrawString(cur, myFont, sbrush, rect, stringFormatR);
                    cur = "?";
                    left += keyWidth + hSpacing;
                    rect = new RectangleF(left, top, keyWidth, vKeySize);
                    if (cKey == cur) {
                        e.Graphics.DrawLine(fillPen, left, top + vKeySize / 2, left + keyWidth, top + vKeySize / 2);
                    } else {
                        e.Graphics.DrawLine(blankPen, left, top + vKeySize / 2, left + keyWidth, top + vKeySize / 2);
                    }
                    e.Graphics.DrawString(cur, myFont, sbrush, rect, stringFormatR);

                    // Only layouts other than "Q" put Enter and backspace on this row, because "Q"
                    // mode already placed them at the ends of rows 0 and 2.
                    if (settings.keyboardType != "Q") {
                        // Enter
                        cur = "Enter";
                        left += keyWidth + hSpacing;
                        // Enter spans two slots: 2 * 84 - 4 = 164 pixels with the example sizes.
                        int longKeyWidth = ((keyWidth + hSpacing) * 2) - hSpacing;
                        rect = new RectangleF(left, top, longKeyWidth, vKeySize);
                        if (cKey == cur) {
                            e.Graphics.DrawLine(fillPen, left, top + vKeySize / 2, left + longKeyWidth, top + vKeySize / 2);
                        } else {
                            e.Graphics.DrawLine(blankPen, left, top + vKeySize / 2, left + longKeyWidth, top + vKeySize / 2);
                        }
                        e.Graphics.DrawString(cur, new Font("Arial", 12), sbrush, rect, stringFormat);
                        // Backspace
                        cur = "«";
                        // Backspace follows Enter after one gap.
                        left += longKeyWidth + hSpacing;
                        longKeyWidth = keyWidth;
                        rect = new RectangleF(left, top, longKeyWidth, vKeySize);
                        if (cKey == cur) {
                            e.Graphics.DrawLine(fillPen, left, top + vKeySize / 2, left + longKeyWidth, top + vKeySize / 2);
                        } else {
                            e.Graphics.DrawLine(blankPen, left, top + vKeySize / 2, left + longKeyWidth, top + vKeySize / 2);
                        }
                        e.Graphics.DrawString(cur, myFont, sbrush, rect, stringFormatR);
                    }
                }
            } catch (Exception err) {
                // Any drawing error is logged and the rest of this method's painting is skipped;
                // no exception leaves the method.
                GlobalClass.Log("DrawKeyboard2 Error - " + err.Message);
            }
        }


        /// <summary>
        /// Paints the digit keypad in bitmap-button style, between the letters and the control
        /// column. The "A" layout draws no keypad, and GetNumber likewise returns nothing for it.
        /// </summary>
        private void DrawKeypad(PaintEventArgs e) {
            if (settings.keyboardType == "A") {
                return;
            }
            try {
                float fSize = 26;
                // Digit labels drop from 26 to 20 points when picKeyboardBG is narrower than 800
                // pixels.
                if (picKeyboardBG.Width < 800) {
                    fSize = 20;
                }
                Font myFont = new Font("Arial", fSize);
                SolidBrush sbrush = new SolidBrush(Color.White);
                StringFormat stringFormat = new StringFormat();
                stringFormat.Alignment = StringAlignment.Center;
                stringFormat.LineAlignment = StringAlignment.Center;

                // The key size comes from the button bitmap. keyWidthDef keeps the bitmap width,
                // so the space reserved for the control column stays the same even when keys
                // shrink to keyboardWidth / 16.
                int keyWidth = Properties.Resources.keyboardButton_61x63.Width;
                int keyHeight = Properties.Resources.keyboardButton_61x63.Height;
                int keyWidthDef = keyWidth;
                if (keyboardWidth < defaultKeyboardWidth) {
                    keyWidth = keyboardWidth / 16;
                }

                int left;
                int top;
                string cur;
                int col = 0;
                int row = 0;

                // Digits are placed from 9 downward, right to left. col counts slots from the
                // right and wraps after three keys, but only for the first two rows. The rows
                // therefore read 7 8 9, 4 5 6 and 0 1 2 3, with 0 in col 4 of row 2 because row is
                // no longer below 2.
                for (int i = 9; i >= 0; i--) {
                    cur = i.ToString(); // digit;
                    if (col == 3 && row < 2) {
                        col = 0;
                        row++;
                    }
                    col++;
                    top = row * (keyHeight + vSpacing) + yOffset;
                    // Column 1 sits just left of the control column, which takes keyWidthDef plus
                    // hSpacing from the right edge.
                    left = picKeyboard.Width - keyWidthDef - hSpacing - (col * (keyWidth + hSpacing));

                    // The pressed key is drawn in orange, 5 pixels larger on every side and raised
                    // 5 pixels, with its label moved up to match and drawn in black.
                    if (cKey == cur) {
                        RectangleF rectf = new RectangleF(left, top - 5, keyWidth, keyHeight);
                        e.Graphics.DrawImage(Resources.keyboardButtonOrange_61x63, left - 5, top - 10, keyWidth + 10, keyHeight + 10);

                        e.Graphics.DrawString(cur, myFont, new SolidBrush(Color.Black), rectf, stringFormat);
                    } else {
                        RectangleF rectf = new RectangleF(left, top, keyWidth, keyHeight);
                        e.Graphics.DrawImage(Resources.keyboardButton_61x63, left, top, keyWidth, keyHeight);

                        e.Graphics.DrawString(cur, myFont, sbrush, rectf, stringFormat);
                    }
                }
            } catch (Exception err) {
                GlobalClass.Log("DrawKeypad Error - " + err.Message);
            }
        }

        /// <summary>
        /// Flat-colour version of the keypad. It uses the same right-to-left digit order as
        /// DrawKeypad, but takes its sizes from picKeyboard.Width and the 61/54 key height. While
        /// editing, it uses yOffsetEditC, the same offset as the control column; GetNumber2 mirrors
        /// this geometry.
        /// </summary>
        private void DrawKeypad2(PaintEventArgs e) {
            if (settings.keyboardType == "A") {
                return;
            }
            try {
                float fSize = 20;
                Font myFont = new Font("Arial", fSize);
                SolidBrush sbrush = new SolidBrush(Color.White);
                StringFormat stringFormat = new StringFormat();
                stringFormat.Alignment = StringAlignment.Near;
                stringFormat.LineAlignment = StringAlignment.Near;

                int keyWidth = picKeyboard.Width / 16;
                if (settings.keyboardType == "A") {
                    keyWidth = picKeyboard.Width / 14;
                }
                int vKeySize = 61;
                if (settings.editNotes && notesHasFocus) { vKeySize = 54; }
                System.Drawing.Pen blankPen = new System.Drawing.Pen(Color.FromArgb(52, 73, 94), vKeySize);
                System.Drawing.Pen fillPen = new System.Drawing.Pen(Color.FromArgb(52, 152, 219), vKeySize);
                
                // Here keyWidthDef equals keyWidth, so the reserved control column is exactly one
                // key wide.
                int keyWidthDef = keyWidth;

                int left;
                int top;
                string cur;
                int col = 0;
                int row = 0;

                int tmpYofset = yOffset;
                if (settings.editNotes && notesHasFocus) { tmpYofset = yOffsetEditC; }

                for (int i = 9; i >= 0; i--) {
                    cur = i.ToString(); // digit;
                    if (col == 3 && row < 2) {
                        col = 0;
                        row++;
                    }
                    col++;
                    top = row * (vKeySize + vSpacing) + tmpYofset;
                    left = picKeyboard.Width - keyWidthDef - hSpacing - (col * (keyWidth + hSpacing));

                    RectangleF rectf = new RectangleF(left, top, keyWidth, vKeySize);
                    if (cKey == cur) {
                        e.Graphics.DrawLine(fillPen, left, top + vKeySize / 2, left + keyWidth, top + vKeySize / 2);
                    } else {
                        e.Graphics.DrawLine(blankPen, left, top + vKeySize / 2, left + keyWidth, top + vKeySize / 2);
                    }
                    e.Graphics.DrawString(cur, myFont, sbrush, rectf, stringFormat);

                }
            } catch (Exception err) {
                GlobalClass.Log("DrawKeypad2 Error - " + err.Message);
            }
        }

        /// <summary>
        /// Paints the right-hand control column in bitmap style: up arrow in row 0, down arrow in
        /// row 1 and close in row 2. The arrows appear only under the same startDrawingTop
        /// conditions that GetControl tests, so a hidden arrow cannot be hit.
        /// </summary>
        private void DrawControls(PaintEventArgs e) {
            try {
                SolidBrush sbrush = new SolidBrush(Color.White);
                StringFormat stringFormat = new StringFormat();
                stringFormat.Alignment = StringAlignment.Center;
                stringFormat.LineAlignment = StringAlignment.Center;
                // A long closeButtonText is cut with an ellipsis instead of spilling past the key.
                stringFormat.Trimming = StringTrimming.EllipsisCharacter;

                int keyWidth = Properties.Resources.keyboardButton_61x63.Width;
                int keyHeight = Properties.Resources.keyboardButton_61x63.Height;

                int left;
                int top;
                int row = 0;
                // Up is shown only while startDrawingTop is negative.
                if (startDrawingTop < 0) {
                    row = 0;
                    top = row * (keyHeight + vSpacing) + yOffset;
                    left = picKeyboard.Width - keyWidth - hSpacing;

                    if (cKey == "up") {
                        RectangleF rectf = new RectangleF(left, top - 5, keyWidth, keyHeight);
                        e.Graphics.DrawImage(Resources.keyboardButtonOrange_61x63, left - 5, top - 10, keyWidth + 10, keyHeight + 10);

                        e.Graphics.DrawString("↑", new Font("Arial", 28), new SolidBrush(Color.Black), rectf, stringFormat);
                    } else {
                        RectangleF rectf = new RectangleF(left, top, keyWidth, keyHeight);
                        e.Graphics.DrawImage(Resources.keyboardButtonGreen_61x63, left, top, keyWidth, keyHeight);

                        e.Graphics.DrawString("↑", new Font("Arial", 28), sbrush, rectf, stringFormat);
                    }
                }
                // Down is shown only while startDrawingTop exceeds maxDrawingTop. The rows are
                // fixed, so a hidden arrow leaves an empty slot instead of moving the buttons
                // below it.
                if (startDrawingTop > maxDrawingTop) {
                    row = 1;
                    top = row * (keyHeight + vSpacing) + yOffset;
                    left = picKeyboard.Width - keyWidth - hSpacing;

                    if (cKey == "down") {
                        RectangleF rectf = new RectangleF(left, top - 5, keyWidth, keyHeight);
                        e.Graphics.DrawImage(Resources.keyboardButtonOrange_61x63, left - 5, top - 10, keyWidth + 10, keyHeight + 10);

                        e.Graphics.DrawString("↓", new Font("Arial", 28), new SolidBrush(Color.Black), rectf, stringFormat);
                    } else {
                        RectangleF rectf = new RectangleF(left, top, keyWidth, keyHeight);
                        e.Graphics.DrawImage(Resources.keyboardButtonGreen_61x63, left, top, keyWidth, keyHeight);

                        e.Graphics.DrawString("↓", new Font("Arial", 28), sbrush, rectf, stringFormat);
                    }
                }

                // Close is drawn in row 2 whichever arrows are shown.
                row = 2;
                top = row * (keyHeight + vSpacing) + yOffset;
                left = picKeyboard.Width - keyWidth - hSpacing;
                if (cKey == "close") {
                    RectangleF rectf = new RectangleF(left, top - 5, keyWidth, keyHeight);
                    e.Graphics.DrawImage(Resources.keyboardButtonOrange_61x63, left - 5, top - 10, keyWidth + 10, keyHeight + 10);

                    e.Graphics.DrawString(closeButtonText, new Font("Arial", 12), new SolidBrush(Color.Black), rectf, stringFormat);
                } else {
                    RectangleF rectf = new RectangleF(left, top, keyWidth, keyHeight);
                    e.Graphics.DrawImage(Resources.keyboardButtonRed_61x63, left, top, keyWidth, keyHeight);

                    e.Graphics.DrawString(closeButtonText, new Font("Arial", 12), sbrush, rectf, stringFormat);
                }
            } catch (Exception err) {
                GlobalClass.Log("DrawControls Error - " + err.Message);
            }
        }

        /// <summary>
        /// Flat-colour control column. Idle arrows are green and idle close is red, and whichever
        /// one matches cKey turns the same blue used for pressed keys. Positions follow the 61/54
        /// key height and yOffsetEditC, as in GetControl2.
        /// </summary>
        private void DrawControls2(PaintEventArgs e) {
            try {
                SolidBrush sbrush = new SolidBrush(Color.White);
                StringFormat stringFormat = new StringFormat();
                stringFormat.Alignment = StringAlignment.Center;
                stringFormat.LineAlignment = StringAlignment.Center;
                stringFormat.Trimming = StringTrimming.EllipsisCharacter;

                int keyWidth = picKeyboard.Width / 16;
                if (settings.keyboardType == "A") {
                    keyWidth = picKeyboard.Width / 14;
                }
                int vKeySize = 61;
                if (settings.editNotes && notesHasFocus) { vKeySize = 54; }

                int left;
                int top;
                int row = 0;

                int tmpYofset = yOffset;
                // The control column uses the same edit offset as the keypad, not the letters'
                // yOffsetEdit.
                if (settings.editNotes && notesHasFocus) { tmpYofset = yOffsetEditC; }

                if (startDrawingTop < 0) {
                    row = 0;
                    top = row * (vKeySize + vSpacing) + tmpYofset;
                    // Controls take the rightmost key slot, one hSpacing in from the edge.
                    left = picKeyboard.Width - keyWidth - hSpacing;

                    RectangleF rectf = new RectangleF(left, top, keyWidth, vKeySize);

                    System.Drawing.Pen fPen;
                    if (cKey == "up") {
                        fPen = new System.Drawing.Pen(Color.FromArgb(52, 152, 219), vKeySize);
                    } else {
                        fPen = new System.Drawing.Pen(Color.FromArgb(46, 204, 113), vKeySize);
                    }
                    e.Graphics.DrawLine(fPen, left, top + vKeySize / 2, left + keyWidth, top + vKeySize / 2);
                    e.Graphics.DrawString("▲", new Font("Arial", 20), sbrush, rectf, stringFormat);
                }
                if (startDrawingTop > maxDrawingTop) {
                    row = 1;
                    top = row * (vKeySize + vSpacing) + tmpYofset;
                    left = picKeyboard.Width - keyWidth - hSpacing;

                    RectangleF rectf = new RectangleF(left, top, keyWidth, vKeySize);

                    System.Drawing.Pen fPen;
                    if (cKey == "down") {
                        fPen = new System.Drawing.Pen(Color.FromArgb(52, 152, 219), vKeySize);
                    } else {
                        fPen = new System.Drawing.Pen(Color.FromArgb(46, 204, 113), vKeySize);
                    }
                    e.Graphics.DrawLine(fPen, left, top + vKeySize / 2, left + keyWidth, top + vKeySize / 2);
                    e.Graphics.DrawString("▼", new Font("Arial", 20), sbrush, rectf, stringFormat);
                }

                row = 2;
                top = row * (vKeySize + vSpacing) + tmpYofset;
                left = picKeyboard.Width - keyWidth - hSpacing;

                RectangleF rectf2 = new RectangleF(left, top, keyWidth, vKeySize);

                System.Drawing.Pen fPen2;
                if (cKey == "close") {
                    fPen2 = new System.Drawing.Pen(Color.FromArgb(52, 152, 219), vKeySize);
                } else {
                    fPen2 = new System.Drawing.Pen(Color.FromArgb(231, 76, 60), vKeySize);
                }
                e.Graphics.DrawLine(fPen2, left, top + vKeySize / 2, left + keyWidth, top + vKeySize / 2);
                e.Graphics.DrawString(closeButtonText, new Font("Arial", 11), sbrush, rectf2, stringFormat);
            } catch (Exception err) {
                GlobalClass.Log("DrawControls2 Error - " + err.Message);
            }
        }

        /// <summary>
        /// A press selects and highlights the key under the pointer and plays the tick.
        /// tmrHoldButton starts only for the arrow keys, and picKeyboard_MouseUp stops it.
        /// </summary>
        private void picKeyboard_MouseDown(object sender, MouseEventArgs e) {
            kbMouseDown = true;
            SetCurrentKey(e.X, e.Y, true);
            if (cKey == "up" || cKey == "down") {
                tmrHoldButton.Enabled = true;
            }
        }

        /// <summary>
        /// Finds the key under (cX, cY) by trying letters, then digits, then controls, keeping the
        /// first non-empty answer. cKey and the repaint change only when the result differs from
        /// cKey. Repeated calls over the same key therefore do nothing, and moving onto empty space
        /// clears the highlight without a sound.
        /// </summary>
        private void SetCurrentKey(int cX, int cY, bool playSound) {
            string lastkey = "";

            lastkey = GetLetter2(cX, cY);
            if (lastkey == "") {
                lastkey = GetNumber2(cX, cY);
            }
            if (lastkey == "") {
                lastkey = GetControl2(cX, cY);
            }
            if (cKey != lastkey) {
                cKey = lastkey;
                picKeyboard.Invalidate();
                // The tick plays only when a real key was reached and the caller asked for sound.
                if (lastkey != "" & playSound) {
                    PlaySound("tick.wav", false);
                }
            }
        }

        /// <summary>
        /// Bitmap-style hit test for the three letter rows. It uses the button bitmap's size and
        /// the same row stagger as the drawing code. It returns the first key whose hit box holds
        /// the point, or an empty string on a miss or after a logged error.
        /// </summary>
        private string GetLetter(int cX, int cY) {
            string key = "";

            try {
                int keyWidth = Properties.Resources.keyboardButton_61x63.Width;
                int keyHeight = Properties.Resources.keyboardButton_61x63.Height;
                if (keyboardWidth < defaultKeyboardWidth) {
                    keyWidth = keyboardWidth / 16;
                }

                int left;
                int top;
                for (int i = 0; i < 3; i++) {
                    top = i * (keyHeight + vSpacing) + yOffset;
                    if (settings.keyboardType == "Q") {
                        if (i == 1) {
                            rOffset = (keyWidth + hSpacing) / 2;
                        } else if (i == 2) {
                            rOffset = keyWidth + hSpacing;
                        } else {
                            rOffset = 0;
                        }
                    } else {
                        rOffset = 0;
                    }
                    for (int j = 0; j < letters[i].Length; j++) {
                        left = (j * (keyWidth + hSpacing)) + rOffset + xOffset;
                        // The hit box is inset from the key: x runs from left + 2 up to but not
                        // including left + keyWidth - 1, and y from top - 1 up to top + keyHeight
                        // - 6. For a key at left 100 and width 61, x 102 to 159 hits, while 101 or
                        // 160 misses.
                        if (cX >= (left + 2) && cY >= (top - 1) && cX < (left + keyWidth - 1) && cY < (top + keyHeight - 6)) {
                            key = letters[i].Substring(j, 1);
                            return key;
                        }
                    }
                }
            } catch (Exception err) {
                GlobalClass.Log("GetLetter Error - " + err.Message);
            }
            return key;
        }

        /// <summary>
        /// Flat-style hit test matching DrawKeyboard2 key for key. It returns the letter, "«" for
        /// backspace, "enter" in lower case for Enter, " " for space, or the punctuation character.
        /// </summary>
        private string GetLetter2(int cX, int cY) {
            string key = "";

            try {
                int keyWidth = picKeyboard.Width / 16;
                if (settings.keyboardType == "A") {
                    keyWidth = picKeyboard.Width / 14;
                }
                int vKeySize = 61;
                if (settings.editNotes && notesHasFocus) { vKeySize = 54; }

                int left;
                int top;
                int tmpYofset = yOffset;
                if (settings.editNotes && notesHasFocus) { tmpYofset = yOffsetEdit; }

                for (int i = 0; i < 3; i++) {
                    top = i * (vKeySize + vSpacing) + tmpYofset;
                    if (settings.keyboardType == "Q") {
                        if (i == 1) {
                            rOffset = (keyWidth + hSpacing) / 2;
                        } else if (i == 2) {
                            rOffset = keyWidth + hSpacing;
                        } else {
                            rOffset = 0;
                        }
                    } else {
                        rOffset = 0;
                    }
                    for (int j = 0; j < letters[i].Length; j++) {
                        left = (j * (keyWidth + hSpacing)) + rOffset + xOffset;
                        // Vertically the box runs from top - 1 to just below top + vKeySize, the
                        // full key height; horizontally it is inset as in GetLetter.
                        if (cX >= (left + 2) && cY >= (top - 1) && cX < (left + keyWidth - 1) && cY < (top + vKeySize)) {
                            key = letters[i].Substring(j, 1);
                            return key;
                        }
                        if (settings.keyboardType == "Q") {
                            if (i == 0 && j == letters[i].Length - 1 && settings.editNotes && notesHasFocus) { // backspace
                                // Backspace and Enter are tested right after the last letter of
                                // their row, at the same positions DrawKeyboard2 uses.
                                left = ((j + 1) * (keyWidth + hSpacing)) + rOffset + xOffset;
                                int longKeyWidth = keyWidth;
                                if (cX >= (left + 2) && cY >= (top - 1) && cX < (left + longKeyWidth - 1) && cY < (top + vKeySize)) {
                                    key = "«";
                                    return key;
                                }
                            } else if (i == 2 && j == letters[i].Length - 1 && settings.editNotes && notesHasFocus) {
                                left = ((j + 1) * (keyWidth + hSpacing)) + rOffset + xOffset;
                                int longKeyWidth = keyWidth + hSpacing / 2 + keyWidth / 2;
                                if (cX >= (left + 2) && cY >= (top - 1) && cX < (left + longKeyWidth - 1) && cY < (top + vKeySize)) {
                                    key = "enter";
                                    return key;
                                }
                            }
                        }
                    }

                    // The bottom-row tests sit inside the row loop, so they run after each letter
                    // row. rOffset is set again at the start of every row, so changing it here
                    // does not shift the next row.
                    if (settings.editNotes && notesHasFocus) {
                        top = 3 * (vKeySize + vSpacing) + tmpYofset;
                        if (settings.keyboardType == "Q") {
                            rOffset = (keyWidth + hSpacing) / 2;
                            rOffset += keyWidth + hSpacing;
                        } else {
                            rOffset = 0;
                        }

                        // These positions repeat DrawKeyboard2's bottom row: the space four slots
                        // wide, then comma, period and question mark. For layouts other than "Q",
                        // Enter two slots wide and backspace follow.
                        left = (keyWidth + hSpacing) + rOffset + xOffset;
                        int spaceWidth = ((keyWidth + hSpacing) * 4) - hSpacing;
                        if (cX >= (left + 2) && cY >= (top - 1) && cX < (left + spaceWidth - 1) && cY < (top + vKeySize)) {
                            key = " ";
                            return key;
                        }

                        left += spaceWidth + hSpacing;
                        if (cX >= (left + 2) && cY >= (top - 1) && cX < (left + keyWidth - 1) && cY < (top + vKeySize)) {
                            key = ",";
                            return key;
                        }

                        left += keyWidth + hSpacing;
                        if (cX >= (left + 2) && cY >= (top - 1) && cX < (left + keyWidth - 1) && cY < (top + vKeySize)) {
                            key = ".";
                            return key;
                        }

                        left += keyWidth + hSpacing;
                        if (cX >= (left + 2) && cY >= (top - 1) && cX < (left + keyWidth - 1) && cY < (top + vKeySize)) {
                            key = "?";
                            return key;
                        }
                        if (settings.keyboardType != "Q") {
                            left += keyWidth + hSpacing;
                            int longKeyWidth = ((keyWidth + hSpacing) * 2) - hSpacing;
                            if (cX >= (left + 2) && cY >= (top - 1) && cX < (left + longKeyWidth - 1) && cY < (top + vKeySize)) {
                                key = "enter";
                                return key;
                            }

                            left += longKeyWidth + hSpacing;
                            longKeyWidth = keyWidth;
                            if (cX >= (left + 2) && cY >= (top - 1) && cX < (left + longKeyWidth - 1) && cY < (top + vKeySize)) {
                                key = "«";
                                return key;
                            }

                        }
                    }
                }
            } catch (Exception err) {
                GlobalClass.Log("GetLetter2 Error - " + err.Message);
            }
            // An empty string means the point is on no letter, so SetCurrentKey goes on to the
            // digits.
            return key;
        }

        /// <summary>
        /// Bitmap-style keypad hit test repeating DrawKeypad's placement. It returns the digit as a
        /// string, or empty for the "A" layout or a miss.
        /// </summary>
        private string GetNumber(int cX, int cY) {
            if (settings.keyboardType == "A") { return ""; }
            string key = "";
            try {
                int keyWidth = Properties.Resources.keyboardButton_61x63.Width;
                int keyHeight = Properties.Resources.keyboardButton_61x63.Height;
                int keyWidthDef = keyWidth;
                if (keyboardWidth < defaultKeyboardWidth) {
                    keyWidth = keyboardWidth / 16;
                }

                int left;
                int top;
                int row = 0;
                int col = 0;

                // This is the same walk as in DrawKeypad, so each digit keeps its slot: 9 at row 0
                // col 1, through 0 at row 2 col 4.
                for (int i = 9; i >= 0; i--) {
                    if (col == 3 && row < 2) {
                        col = 0;
                        row++;
                    }
                    col++;
                    top = row * (keyHeight + vSpacing) + yOffset;
                    left = picKeyboard.Width - keyWidthDef - hSpacing - (col * (keyWidth + hSpacing));
                    // The hit box uses the same insets as GetLetter, with the possibly shrunken
                    // keyWidth but the bitmap's full keyHeight.
                    if (cX >= (left + 2) && cY >= (top - 1) && cX < (left + keyWidth - 1) && cY < (top + keyHeight - 6)) {
                        key = i.ToString();
                        return key;
                    }
                }
            } catch (Exception err) {
                GlobalClass.Log("GetNumber Error - " + err.Message);
            }
            return key;
        }

        /// <summary>
        /// Flat-style keypad hit test matching DrawKeypad2, including yOffsetEditC while editing.
        /// </summary>
        private string GetNumber2(int cX, int cY) {
            if (settings.keyboardType == "A") { return ""; }
            string key = "";
            try {
                int keyWidth = picKeyboard.Width / 16;
                if (settings.keyboardType == "A") {
                    keyWidth = picKeyboard.Width / 14;
                }
                int vKeySize = 61;
                if (settings.editNotes && notesHasFocus) { vKeySize = 54; }
                int keyWidthDef = keyWidth;

                int left;
                int top;
                int row = 0;
                int col = 0;
                int tmpYofset = yOffset;
                if (settings.editNotes && notesHasFocus) { tmpYofset = yOffsetEditC; }

                // Digits map to slots as in DrawKeypad2, so the returned digit is the one drawn
                // under the point.
                for (int i = 9; i >= 0; i--) {
                    if (col == 3 && row < 2) {
                        col = 0;
                        row++;
                    }
                    col++;
                    top = row * (vKeySize + vSpacing) + tmpYofset;
                    left = picKeyboard.Width - keyWidthDef - hSpacing - (col * (keyWidth + hSpacing));
                    if (cX >= (left + 2) && cY >= (top - 1) && cX < (left + keyWidth - 1) && cY < (top + vKeySize)) {
                        key = i.ToString();
                        return key;
                    }
                }
            } catch (Exception err) {
                GlobalClass.Log("GetNumber2 Error - " + err.Message);
            }
            return key;
        }

        /// <summary>
        /// Bitmap-style hit test for the control column. It returns "up", "down" or "close", the
        /// values DrawControls compares cKey against.
        /// </summary>
        private string GetControl(int cX, int cY) {
            string key = "";

            try {
                int keyWidth = Properties.Resources.keyboardButton_61x63.Width;
                int keyHeight = Properties.Resources.keyboardButton_61x63.Height;

                int left;
                int top;
                int row = 0;

                // Arrows are tested only under the conditions in which DrawControls shows them.
                if (startDrawingTop < 0) {
                    row = 0;
                    top = row * (keyHeight + vSpacing) + yOffset;
                    left = picKeyboard.Width - keyWidth - hSpacing;

                    if (cX >= (left + 2) && cY >= (top - 1) && cX < (left + keyWidth - 1) && cY < (top + keyHeight - 6)) {
                        key = "up";
                        return key;
                    }
                }
                if (startDrawingTop > maxDrawingTop) {
                    row = 1;
                    top = row * (keyHeight + vSpacing) + yOffset;
                    left = picKeyboard.Width - keyWidth - hSpacing;

                    if (cX >= (left + 2) && cY >= (top - 1) && cX < (left + keyWidth - 1) && cY < (top + keyHeight - 6)) {
                        key = "down";
                        return key;
                    }
                }
                row = 2;
                top = row * (keyHeight + vSpacing) + yOffset;
                left = picKeyboard.Width - keyWidth - hSpacing;
                if (cX >= (left + 2) && cY >= (top - 1) && cX < (left + keyWidth - 1) && cY < (top + keyHeight - 6)) {
                    key = "close";
                    return key;
                }

            } catch (Exception err) {
                GlobalClass.Log("GetControl Error - " + err.Message);
            }
            return key;
        }

        /// <summary>
        /// Flat-style control hit test matching DrawControls2's rows, key height and yOffsetEditC.
        /// </summary>
        private string GetControl2(int cX, int cY) {
            string key = "";

            try {
                int keyWidth = picKeyboard.Width / 16;
                if (settings.keyboardType == "A") {
                    keyWidth = picKeyboard.Width / 14;
                }
                int vKeySize = 61;
                if (settings.editNotes && notesHasFocus) { vKeySize = 54; }

                int left;
                int top;
                int row = 0;
                int tmpYofset = yOffset;
                if (settings.editNotes && notesHasFocus) { tmpYofset = yOffsetEditC; }

                if (startDrawingTop < 0) {
                    row = 0;
                    top = row * (vKeySize + vSpacing) + tmpYofset;
                    left = picKeyboard.Width - keyWidth - hSpacing;

                    if (cX >= (left + 2) && cY >= (top - 1) && cX < (left + keyWidth - 1) && cY < (top + vKeySize)) {
                        key = "up";
                        return key;
                    }
                }
                if (startDrawingTop > maxDrawingTop) {
                    row = 1;
                    top = row * (vKeySize + vSpacing) + tmpYofset;
                    left = picKeyboard.Width - keyWidth - hSpacing;

                    if (cX >= (left + 2) && cY >= (top - 1) && cX < (left + keyWidth - 1) && cY < (top + vKeySize)) {
                        key = "down";
                        return key;
                    }
                }
                // Close is tested last and unconditionally, matching DrawControls2.
                row = 2;
                top = row * (vKeySize + vSpacing) + tmpYofset;
                left = picKeyboard.Width - keyWidth - hSpacing;
                if (cX >= (left + 2) && cY >= (top - 1) && cX < (left + keyWidth - 1) && cY < (top + vKeySize)) {
                    key = "close";
                    return key;
                }

            } catch (Exception err) {
                GlobalClass.Log("GetControl2 Error - " + err.Message);
            }
            return key;
        }

        /// <summary>
        /// Plays a wave file from the sounds folder under AppLocation(), optionally from a
        /// subfolder named by language.currentLang. For "tick.wav" without a language, the path is
        /// AppLocation() followed by sounds\tick.wav. SoundPlayer.Play plays asynchronously, so the
        /// call returns at once. A failure is logged with the path as built up to that point.
        /// </summary>
        private void PlaySound(string filename, bool useCurrentLang) {
            try {
                if (useCurrentLang) {
                    // With a language, the file is looked up as sounds\<currentLang>\filename.
                    filename = language.currentLang + "\\" + filename;
                }
                filename = AppLocation() + "sounds\\" + filename;
                // sPlayer is reused; its location is reset before each Play so every call plays
                // the requested file.
                sPlayer.SoundLocation = filename;

                sPlayer.Play();
            } catch (Exception err) {
                GlobalClass.Log("PlaySound Error - " + err.Message + " - filename:" + filename);
            }
        }

        /// <summary>
        /// Release ends the press: kbMouseDown is cleared, tmrHoldButton and tmrDirScroll are
        /// stopped, and KeyPressed(false) is called. MouseDown only selects a key; KeyPressed runs
        /// from here.
        /// </summary>
        private void picKeyboard_MouseUp(object sender, MouseEventArgs e) {
            kbMouseDown = false;
            tmrHoldButton.Enabled = false;
            tmrDirScroll.Enabled = false;
            KeyPressed(false);
        }

        #endregion
    }
}
