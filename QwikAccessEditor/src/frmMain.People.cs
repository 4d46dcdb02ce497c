/*
 * Runs the People screen: a filtered list of people of type 'R' or 'S', a form for adding one, and
 * two tabs for the selected person's tags and keypad codes. Selecting a person reloads both tabs
 * from STRCardAccessTags and TenantAccess. Selecting a tag loads the location list and every
 * stored location schedule into locSched. Every schedule is 14 values (three switches, two dates,
 * two times, seven days), and SchedValues, ShowSched, Cols and Vals all index them the same way so
 * screen, rows and columns line up. Tag schedules are edited one location at a time and kept in
 * memory until SaveTag writes them all.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace QwikAccessEditor
{
    public partial class frmMain
    {
        /// <summary>
        /// When a tag or code works: the Dates, Days and Times checks with their values.
        /// </summary>
        internal class Sched
        {
            public CheckBox dates, days, times;
            public DateTimePicker sd, ed, st, et;
            /// <summary>
            /// day[0] to day[6] run Monday to Sunday, the same order as Mon to Sun in schedCols.
            /// </summary>
            public CheckBox[] day = new CheckBox[7];
        }

        // The column names after the "tag" or "code" prefix, in the order the hub reads them.
        static readonly string[] schedCols = { "Dates", "Days", "Times", "StartDate", "EndDate", "StartTime", "EndTime", "Mon", "Tue", "Wed", "Thr", "Fri", "Sat", "Sun" };

        internal RadioButton rbResidents, rbResidential;
        internal TextBox txtFilter, txtFirst, txtLast, txtSuite, txtCompany, txtTagDescr, txtCode, txtCodeDescr;
        internal ListBox lstPeople;
        internal ListView lvTags, lvCodes;
        internal CheckedListBox clbLoc;
        internal CheckBox chkTagDisabled;
        internal Panel pnlNew;
        internal Sched schedTag, schedCode;
        Label lblCount;
        /// <summary>
        /// Holds every person of the chosen type as LoadPeople read it. FilterPeople narrows
        /// lstPeople from this list without running a query.
        /// </summary>
        List<ListItem> people = new List<ListItem>();
        // The schedule of each location of the selected tag, by location id.
        Dictionary<long, object[]> locSched = new Dictionary<long, object[]>();
        /// <summary>
        /// Holds the location id whose schedule is on screen, or -1 when there is none.
        /// KeepLocSched stores only when this is 0 or more.
        /// </summary>
        long shownLoc = -1;

        void BuildPeople()
        {
            pnlPeople = Screen(4);
            rbResidents = Add(pnlPeople, new RadioButton { Text = T(36), Checked = true }, 10, 45, 140, 24);
            Add(pnlPeople, new RadioButton { Text = T(37) }, 150, 45, 140, 24);
            // Only rbResidents has a handler, but checking the other button unchecks this one, so
            // either choice reloads the list.
            rbResidents.CheckedChanged += (s, e) => LoadPeople();
            Lbl(pnlPeople, T(40), 10, 78, 110, 24);
            txtFilter = Add(pnlPeople, new TextBox(), 120, 75, 170, 24);
            txtFilter.TextChanged += (s, e) => FilterPeople();
            lstPeople = Add(pnlPeople, new ListBox(), 10, 105, 280, 400);
            lstPeople.SelectedIndexChanged += (s, e) => LoadPerson();
            lblCount = Lbl(pnlPeople, "", 10, 510, 150, 24);
            // The new-person panel sits over the list at the same place and size (10,105, 280 by
            // 400), hiding the list while it is open.
            Btn(pnlPeople, T(41), 190, 505, 100, (s, e) => { pnlNew.Visible = true; pnlNew.BringToFront(); });
            Btn(pnlPeople, T(7), 10, 560, 100, (s, e) => ShowMain());

            pnlNew = Add(pnlPeople, new Panel { Visible = false, BorderStyle = BorderStyle.FixedSingle }, 10, 105, 280, 400);
            rbResidential = Add(pnlNew, new RadioButton { Text = T(45), Checked = true }, 10, 10, 120, 24);
            Add(pnlNew, new RadioButton { Text = T(46) }, 140, 10, 120, 24);
            int y = 45;
            // The ids 47, 48, 50 and 49 become first name, last name, company and suite, each
            // label-and-box pair 55 pixels below the last.
            foreach (int c in new[] { 47, 48, 50, 49 })
            {
                Lbl(pnlNew, T(c), 10, y, 250, 20);
                TextBox t = Add(pnlNew, new TextBox(), 10, y + 20, 255, 24);
                if (c == 47) txtFirst = t;
                else if (c == 48) txtLast = t;
                else if (c == 50) txtCompany = t;
                else txtSuite = t;
                y += 55;
            }
            Btn(pnlNew, T(42), 10, y, 100, (s, e) => AddPerson());
            Btn(pnlNew, T(44), 120, y, 100, (s, e) => pnlNew.Visible = false);

            TabControl tc = Add(pnlPeople, new TabControl(), 300, 45, 590, 550);
            TabPage tp = new TabPage(T(53));
            tc.TabPages.Add(tp);
            Lbl(tp, T(52), 5, 5, 570, 34);
            lvTags = Add(tp, new ListView { View = View.Details, FullRowSelect = true, MultiSelect = false, HideSelection = false }, 5, 40, 400, 95);
            lvTags.Columns.Add(T(85), 120);
            lvTags.Columns.Add(T(56), 250);
            lvTags.SelectedIndexChanged += (s, e) => LoadTag();
            // Programming starts only when PersonId is above 0, which means a person is selected
            // and the new-person form is closed.
            Btn(tp, T(55), 410, 40, 165, (s, e) => { if (PersonId() > 0) StartProg("tag", 84); });
            Btn(tp, T(43), 410, 75, 165, (s, e) => RemoveTag());
            Lbl(tp, T(27), 5, 143, 90, 24);
            txtTagDescr = Add(tp, new TextBox { MaxLength = 50 }, 95, 140, 250, 24);
            chkTagDisabled = Add(tp, new CheckBox { Text = T(83) }, 360, 140, 200, 24);
            Lbl(tp, T(54), 5, 170, 250, 20);
            clbLoc = Add(tp, new CheckedListBox { CheckOnClick = true }, 5, 190, 250, 160);
            clbLoc.SelectedIndexChanged += (s, e) => ShowLocSched();
            Lbl(tp, T(57), 265, 170, 310, 34);
            schedTag = BuildSched(tp, 265, 205);
            Btn(tp, T(7), 5, 360, 100, (s, e) => SaveTag());

            tp = new TabPage(T(51));
            tc.TabPages.Add(tp);
            lvCodes = Add(tp, new ListView { View = View.Details, FullRowSelect = true, MultiSelect = false, HideSelection = false }, 5, 5, 400, 150);
            lvCodes.Columns.Add(T(51), 120);
            lvCodes.Columns.Add(T(56), 250);
            lvCodes.SelectedIndexChanged += (s, e) => LoadCode();
            txtCode = Add(tp, new TextBox { MaxLength = 10 }, 5, 165, 120, 24);
            // COM333 keypads send digits only.
            txtCode.KeyPress += (s, e) => e.Handled = !char.IsDigit(e.KeyChar) && !char.IsControl(e.KeyChar);
            Lbl(tp, T(27), 135, 168, 90, 24);
            txtCodeDescr = Add(tp, new TextBox { MaxLength = 50 }, 225, 165, 180, 24);
            schedCode = BuildSched(tp, 5, 200);
            Btn(tp, T(42), 5, 360, 100, (s, e) => SaveCode());
            Btn(tp, T(43), 115, 360, 100, (s, e) => RemoveCode());
        }

        Sched BuildSched(Control p, int x, int y)
        {
            Sched s = new Sched();
            s.dates = Add(p, new CheckBox { Text = T(58) }, x, y, 80, 24);
            s.sd = Add(p, new DateTimePicker { Format = DateTimePickerFormat.Short }, x + 85, y, 105, 24);
            s.ed = Add(p, new DateTimePicker { Format = DateTimePickerFormat.Short }, x + 195, y, 105, 24);
            s.times = Add(p, new CheckBox { Text = T(60) }, x, y + 30, 80, 24);
            s.st = Add(p, new DateTimePicker { Format = DateTimePickerFormat.Time, ShowUpDown = true }, x + 85, y + 30, 105, 24);
            s.et = Add(p, new DateTimePicker { Format = DateTimePickerFormat.Time, ShowUpDown = true }, x + 195, y + 30, 105, 24);
            s.days = Add(p, new CheckBox { Text = T(59) }, x, y + 60, 80, 24);
            for (int i = 0; i < 7; i++)
                s.day[i] = Add(p, new CheckBox { Text = T(61 + i) }, x + 85 + (i % 4) * 55, y + 60 + (i / 4) * 25, 55, 24);
            Btn(p, T(68), x, y + 115, 145, (a, e) => { foreach (CheckBox c in s.day) c.Checked = true; });
            Btn(p, T(69), x + 155, y + 115, 145, (a, e) => { foreach (CheckBox c in s.day) c.Checked = false; });
            return s;
        }

        /// <summary>
        /// The 14 schedule values of the screen, never null; times are kept on today's date.
        /// </summary>
        static object[] SchedValues(Sched s)
        {
            // The order must match schedCols: switches at 0 to 2, dates at 3 and 4, times at 5 and
            // 6, days at 7 to 13. Dates drop their time, and times keep only hour and minute on
            // today's date, so 9:30:45 becomes today at 9:30.
            object[] v = { s.dates.Checked, s.days.Checked, s.times.Checked, s.sd.Value.Date, s.ed.Value.Date,
                DateTime.Today + new TimeSpan(s.st.Value.Hour, s.st.Value.Minute, 0), DateTime.Today + new TimeSpan(s.et.Value.Hour, s.et.Value.Minute, 0),
                false, false, false, false, false, false, false };
            for (int i = 0; i < 7; i++)
                v[7 + i] = s.day[i].Checked;
            return v;
        }

        /// <summary>
        /// Shows stored schedule values (null: none set yet; any day on, 8:00 to 17:00 today).
        /// </summary>
        static void ShowSched(Sched s, object[] v, int at)
        {
            // at is the index of the first schedule value in v: 1 for location rows, which start
            // with locId; 3 for TenantAccess rows, which start with id, code and descr; 0 for
            // NewSched. b reads NULL as off, and d uses the given default for NULL.
            Func<int, bool> b = i => v != null && v[at + i] != DBNull.Value && Convert.ToBoolean(v[at + i]);
            Func<int, DateTime, DateTime> d = (i, def) => v != null && v[at + i] != DBNull.Value ? Convert.ToDateTime(v[at + i]) : def;
            s.dates.Checked = b(0);
            s.days.Checked = b(1);
            s.times.Checked = b(2);
            s.sd.Value = d(3, DateTime.Today);
            s.ed.Value = d(4, DateTime.Today);
            // Only the stored time of day is used, moved onto today, so a time stored on any date
            // shows the same on the picker.
            s.st.Value = DateTime.Today + d(5, DateTime.Today.AddHours(8)).TimeOfDay;
            s.et.Value = DateTime.Today + d(6, DateTime.Today.AddHours(17)).TimeOfDay;
            for (int i = 0; i < 7; i++)
                s.day[i].Checked = v == null || b(7 + i);
        }

        /// <summary>
        /// Start no later than end, for dates and times that are switched on.
        /// </summary>
        bool SchedValid(object[] v)
        {
            // The dates may be equal, allowing a one-day range, but the times may not: a start and
            // end of 17:00 are refused, while the same start and end date pass.
            if ((bool)v[0] && (DateTime)v[3] > (DateTime)v[4])
            {
                Msg(T(79));
                return false;
            }
            if ((bool)v[2] && (DateTime)v[5] >= (DateTime)v[6])
            {
                Msg(T(81));
                return false;
            }
            return true;
        }

        /// <summary>
        /// Puts the given leading names first and then prefix plus each schedCols name. Cols("tag",
        /// "tagId") gives tagId, tagDates, tagDays and so on to tagSun.
        /// </summary>
        static string[] Cols(string prefix, params string[] first)
        {
            List<string> c = new List<string>(first);
            foreach (string s in schedCols)
                c.Add(prefix + s);
            return c.ToArray();
        }

        /// <summary>
        /// The leading values go before the 14 schedule values, although they are passed second.
        /// Vals(v, id) therefore lines up with Cols(prefix, "idColumn").
        /// </summary>
        static object[] Vals(object[] sched, params object[] first)
        {
            List<object> v = new List<object>(first);
            v.AddRange(sched);
            return v.ToArray();
        }

        static string PersonName(object first, object last, object company)
        {
            // A company name wins. Otherwise the name is "last, first" with stray commas and
            // spaces trimmed: a last name alone gives "X, ", which trims to "X"; neither name
            // gives "".
            string n = Str(company);
            if (n == "")
                n = (Str(last) + ", " + Str(first)).Trim(' ', ',');
            return n;
        }

        #region People
        internal void ShowPeople()
        {
            // The new-person form is closed first, so the list shows and PersonId does not refuse.
            pnlNew.Visible = false;
            LoadPeople();
            ShowPanel(pnlPeople);
        }

        void LoadPeople()
        {
            people.Clear();
            string type = rbResidents.Checked ? "R" : "S";
            foreach (object[] r in Select("Select id, firstName, lastName, company, suite From Names Where resType = '" + type + "' Order By company, lastName, firstName", "LoadPeople"))
            {
                string n = PersonName(r[1], r[2], r[3]);
                // A person with neither name nor company shows under a placeholder in brackets,
                // and a suite is added after the name as "  #suite".
                if (n == "")
                    n = "(" + T(39) + ")";
                if (Str(r[4]) != "")
                    n += "  #" + Str(r[4]);
                people.Add(new ListItem(n, Convert.ToInt32(r[0])));
            }
            FilterPeople();
        }

        void FilterPeople()
        {
            lstPeople.Items.Clear();
            foreach (ListItem p in people)
                if (p.text.IndexOf(txtFilter.Text.Trim(), StringComparison.OrdinalIgnoreCase) >= 0)
                    lstPeople.Items.Add(p);
            lblCount.Text = T(38) + ": " + lstPeople.Items.Count;
            // Refilling the list drops its selection, so the tabs reload for no person (id 0).
            LoadPerson();
        }

        /// <summary>
        /// The selected person's Names.id; 0 (after saying so while a new one is open) if none.
        /// </summary>
        int PersonId()
        {
            if (pnlNew.Visible)
            {
                Msg(T(78));
                return 0;
            }
            return lstPeople.SelectedItem == null ? 0 : ((ListItem)lstPeople.SelectedItem).id;
        }

        internal void AddPerson()
        {
            bool res = rbResidential.Checked;
            // A residential entry keeps first and last name and drops company; the other kind
            // keeps only company. When all three are empty, nothing is added.
            string first = res ? txtFirst.Text.Trim() : "", last = res ? txtLast.Text.Trim() : "", company = res ? "" : txtCompany.Text.Trim();
            if (first + last + company == "")
                return;
            // Columns the station reads without a NULL check get a value.
            long id = Insert("Names", new[] { "firstName", "lastName", "company", "suite", "floor", "priority", "hide", "resType", "sortField", "inZone" },
                new object[] { first, last, company, txtSuite.Text.Trim(), "", false, false, rbResidents.Checked ? "R" : "S", res ? (last + " " + first).Trim() : company, "" });
            // An id of 0 from Insert is taken as failure: the form stays open and keeps its text.
            // resType above comes from the list's radio button, and sortField is "last first"
            // trimmed, or the company.
            if (id == 0)
                return;
            pnlNew.Visible = false;
            foreach (TextBox t in new[] { txtFirst, txtLast, txtCompany, txtSuite })
                t.Text = "";
            // The stations reload their settings and lists.
            if (hubLoggedIn)
                HubSend("UPDA");
            // The filter is cleared before the reload so the new person is in the list and can be
            // selected by id below.
            txtFilter.Text = "";
            LoadPeople();
            foreach (ListItem p in lstPeople.Items)
                if (p.id == id)
                    lstPeople.SelectedItem = p;
        }

        void LoadPerson()
        {
            int id = lstPeople.SelectedItem == null ? 0 : ((ListItem)lstPeople.SelectedItem).id;
            lvTags.Items.Clear();
            // The whole row stays in each item's Tag, so later code reads id at 0, descr at 5,
            // disabled at 6 and resId at 7.
            foreach (object[] r in Query("Select id, addr2, addr3, addr4, addr5, descr, disabled, resId From STRCardAccessTags Where resId = @resId Order By id", "@resId", (long)id))
                lvTags.Items.Add(new ListViewItem(new[] { TagNumber(Str(r[1]), Str(r[2]), Str(r[3]), Str(r[4])), Str(r[5]) }) { Tag = r });
            LoadTag();
            lvCodes.Items.Clear();
            // Code rows are id, code and descr, then the 14 schedule columns, which is why
            // LoadCode reads them from index 3.
            foreach (object[] r in Query("Select id, code, descr, " + string.Join(", ", Cols("code")) + " From TenantAccess Where resId = @resId Order By code", "@resId", id))
                lvCodes.Items.Add(new ListViewItem(new[] { Str(r[1]), Str(r[2]) }) { Tag = r });
            LoadCode();
        }
        #endregion

        #region Tags
        /// <summary>
        /// A tag was swiped while programming: it becomes the selected person's, unless it is known.
        /// </summary>
        internal void AddTag(long[] a)
        {
            int resId = PersonId();
            if (resId == 0)
                return;
            // a holds five numbers that are turned into hex text; the tests' 1,18,52,171,120
            // becomes "1", "12", "34", "AB", "78". h[0] only fills addr1, because a tag is known
            // by addr2 to addr5 alone.
            string[] h = Array.ConvertAll(a, Hex);
            if (Query("Select id From STRCardAccessTags Where addr2 = @a2 And addr3 = @a3 And addr4 = @a4 And addr5 = @a5", "@a2", h[1], "@a3", h[2], "@a4", h[3], "@a5", h[4]).Count > 0)
            {
                Msg(T(85) + " " + TagNumber(h[1], h[2], h[3], h[4]) + " " + T(75));
                return;
            }
            long id = Insert("STRCardAccessTags", new[] { "resId", "addr1", "addr2", "addr3", "addr4", "addr5", "descr", "disabled" },
                new object[] { (long)resId, h[0], h[1], h[2], h[3], h[4], "", false });
            LoadPerson();
            // The new row is selected again by the id that Insert returned, so its details show.
            foreach (ListViewItem it in lvTags.Items)
                it.Selected = Convert.ToInt64(((object[])it.Tag)[0]) == id;
        }

        object[] SelectedTag()
        {
            return lvTags.SelectedItems.Count == 0 ? null : (object[])lvTags.SelectedItems[0].Tag;
        }

        void LoadTag()
        {
            object[] t = SelectedTag();
            txtTagDescr.Text = t == null ? "" : Str(t[5]);
            chkTagDisabled.Checked = t != null && t[6] != DBNull.Value && Convert.ToBoolean(t[6]);
            // The shown location is reset before the list is refilled, so KeepLocSched cannot
            // store the old tag's screen under a location of this tag.
            locSched.Clear();
            shownLoc = -1;
            clbLoc.Items.Clear();
            if (t != null)
            {
                // Each stored row is locId followed by the 14 tag columns, the same shape as a row
                // that KeepLocSched makes.
                foreach (object[] r in Query("Select locId, " + string.Join(", ", Cols("tag")) + " From STRCardAccessTagLocations Where tagId = @tagId", "@tagId", t[0]))
                    locSched[Convert.ToInt64(r[0])] = r;
                foreach (object[] r in Select("Select id, location From STRCardAccess Order By location", "LoadTag"))
                    clbLoc.Items.Add(new ListItem(Str(r[1]), Convert.ToInt32(r[0])));
                // Ticked once all are in: under Mono, Items.Add(item, true) leaves the last one added drawn unticked.
                for (int i = 0; i < clbLoc.Items.Count; i++)
                    clbLoc.SetItemChecked(i, locSched.ContainsKey(((ListItem)clbLoc.Items[i]).id));
            }
            // After a reload no location is selected, so the schedule box shows the defaults:
            // nothing switched on and every day ticked.
            ShowSched(schedTag, null, 1);
        }

        /// <summary>
        /// Keeps the schedule on screen for the location shown before and shows the selected one's.
        /// </summary>
        void ShowLocSched()
        {
            KeepLocSched();
            if (clbLoc.SelectedItem == null)
                return;
            shownLoc = ((ListItem)clbLoc.SelectedItem).id;
            object[] v;
            // When a location has neither a stored nor a kept schedule, TryGetValue leaves v null
            // and ShowSched shows the defaults.
            locSched.TryGetValue(shownLoc, out v);
            ShowSched(schedTag, v, 1);
        }

        void KeepLocSched()
        {
            if (shownLoc >= 0)
                locSched[shownLoc] = Vals(SchedValues(schedTag), shownLoc);
        }

        /// <summary>
        /// Saves the tag's description and Disabled, and one location row for each ticked location
        /// with every date, day and time column set.
        /// </summary>
        internal void SaveTag()
        {
            object[] t = SelectedTag();
            if (t == null)
                return;
            // The location still on screen is kept first; otherwise its latest edits would be
            // lost.
            KeepLocSched();
            List<object[]> rows = new List<object[]>();
            foreach (ListItem l in clbLoc.CheckedItems)
            {
                object[] v;
                locSched.TryGetValue(l.id, out v);
                // Each ticked location goes through a hidden Sched. ShowSched fills in defaults
                // where none were kept, and SchedValues returns the same typed 14 values. A
                // location that was ticked but never opened is saved with nothing switched on and
                // every day ticked.
                Sched s = NewSched();
                ShowSched(s, v, 1);
                v = SchedValues(s);
                // An invalid schedule stops the save before any write, so the tag keeps all its
                // old rows.
                if (!SchedValid(v))
                    return;
                // The leading values are tagId, locId, the tag's resId (t[7]) and enabled = true,
                // in the same order as the Cols call below.
                rows.Add(Vals(v, t[0], (long)l.id, t[7], true));
            }
            Exec("Update STRCardAccessTags Set descr = @descr, disabled = @dis Where id = @id", "@descr", txtTagDescr.Text.Trim(), "@dis", chkTagDisabled.Checked, "@id", t[0]);
            // The tag's location rows are replaced: all are deleted and one is inserted per ticked
            // location, so with none ticked the tag is left with no locations.
            Exec("Delete From STRCardAccessTagLocations Where tagId = @id", "@id", t[0]);
            foreach (object[] v in rows)
                Insert("STRCardAccessTagLocations", Cols("tag", "tagId", "locId", "resId", "enabled"), v);
            long id = Convert.ToInt64(t[0]);
            LoadPerson();
            foreach (ListViewItem it in lvTags.Items)
                it.Selected = Convert.ToInt64(((object[])it.Tag)[0]) == id;
        }

        Sched NewSched()
        {
            // These controls are never placed on a form; they only carry values from ShowSched to
            // SchedValues.
            Sched s = new Sched { dates = new CheckBox(), days = new CheckBox(), times = new CheckBox(), sd = new DateTimePicker(), ed = new DateTimePicker(), st = new DateTimePicker(), et = new DateTimePicker() };
            for (int i = 0; i < 7; i++)
                s.day[i] = new CheckBox();
            ShowSched(s, null, 0);
            return s;
        }

        void RemoveTag()
        {
            object[] t = SelectedTag();
            if (t == null)
                return;
            // The location rows are deleted before the tag, in one batch, so none is left for a
            // tag that no longer exists.
            Exec("Delete From STRCardAccessTagLocations Where tagId = @id; Delete From STRCardAccessTags Where id = @id", "@id", t[0]);
            LoadPerson();
        }
        #endregion

        #region Access codes
        void LoadCode()
        {
            object[] c = lvCodes.SelectedItems.Count == 0 ? null : (object[])lvCodes.SelectedItems[0].Tag;
            txtCode.Text = c == null ? "" : Str(c[1]);
            txtCodeDescr.Text = c == null ? "" : Str(c[2]);
            // With no code selected, c is null and the defaults show; otherwise the schedule
            // starts at index 3, after id, code and descr.
            ShowSched(schedCode, c, 3);
        }

        /// <summary>
        /// Adds the code for the selected person, or changes it where the person has it already.
        /// </summary>
        internal void SaveCode()
        {
            int resId = PersonId();
            string code = txtCode.Text.Trim();
            object[] v = SchedValues(schedCode);
            if (resId == 0 || code == "" || !SchedValid(v))
                return;
            // Each code belongs to one person, so a code held by someone else is refused. The
            // person's own row is deleted and inserted again with the new description and
            // schedule, so saving the same code twice changes it rather than adding a second row.
            List<object[]> have = Query("Select id, resId From TenantAccess Where code = @code", "@code", code);
            if (have.Count > 0 && Convert.ToInt32(have[0][1]) != resId)
            {
                Msg(T(51) + " " + code + " " + T(75));
                return;
            }
            if (have.Count > 0)
                Exec("Delete From TenantAccess Where id = @id", "@id", have[0][0]);
            // The station's PIN panel uses accessType0-5; these codes are for the keypads only.
            Insert("TenantAccess", Cols("code", "resId", "code", "descr", "numericalCode", "accessType0", "accessType1", "accessType2", "accessType3", "accessType4", "accessType5"),
                Vals(v, resId, code, txtCodeDescr.Text.Trim(), code, false, false, false, false, false, false));
            GlobalClass.UpdateQueue("TenantAccess", resId, 0);
            LoadPerson();
        }

        void RemoveCode()
        {
            if (lvCodes.SelectedItems.Count == 0)
                return;
            Exec("Delete From TenantAccess Where id = @id", "@id", ((object[])lvCodes.SelectedItems[0].Tag)[0]);
            GlobalClass.UpdateQueue("TenantAccess", PersonId(), 0);
            LoadPerson();
        }
        #endregion
    }
}
