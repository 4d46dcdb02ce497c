/*
 * Builds and drives four screens of the main form: the comm port setup, the list of door devices,
 * the tag search and the database login. Each Build method lays out its panel once, and each Show
 * method refills that panel before showing it. A device is programmed in two steps. StartProg
 * starts a programming run, and AddDevice or SetDoor later writes the STRCardAccess row from the
 * addresses the hardware answered with. SetDoor reads the relay, seconds and row id that
 * ProgramDoor left in the door fields. The hub is told about changes with HubSend only while
 * hubLoggedIn is true.
 */
using System;
using System.Data;
using System.Windows.Forms;

namespace QwikAccessEditor
{
    public partial class frmMain
    {
        internal NumericUpDown numCommPort;
        internal ListView lvDevices;
        internal TextBox txtSearch, txtServer, txtPort, txtUser, txtPwd;
        internal Label lblSearchPerson, lblSearchDescr;
        /// <summary>
        /// Relay, seconds and row id chosen in ProgramDoor are held here until SetDoor writes them.
        /// Every ProgramDoor call that passes its checks overwrites them, so only the latest choice
        /// is ever saved.
        /// </summary>
        int doorRelay, doorSeconds;
        long doorId;

        #region Setup: the STR Translator comm port
        void BuildSetup()
        {
            pnlSetup = Screen(2);
            Lbl(pnlSetup, T(8), 20, 50, 800, 40);
            Lbl(pnlSetup, T(9), 20, 95, 800, 40);
            Lbl(pnlSetup, T(10), 20, 150, 250, 24);
            // The range 0 to 255 fits the byte that SaveSetup casts the value to, so the cast
            // cannot overflow; 0 stands for no port.
            numCommPort = Add(pnlSetup, new NumericUpDown { Minimum = 0, Maximum = 255 }, 280, 148, 80, 24);
            Btn(pnlSetup, T(7), 20, 200, 100, (s, e) => SaveSetup());
            Btn(pnlSetup, T(44), 130, 200, 100, (s, e) => ShowMain());
        }

        /// <summary>
        /// Settings is read with no Where clause, so every row sets the box in turn and the last
        /// one wins. With no rows at all, the box keeps whatever it showed before.
        /// </summary>
        void ShowSetup()
        {
            // strCommPort is a tinyint: 0 or NULL is none, n is COMn on the hub's machine.
            foreach (object[] r in Select("Select strCommPort From Settings", "ShowSetup"))
                numCommPort.Value = r[0] == DBNull.Value ? 0 : Convert.ToInt32(r[0]);
            ShowPanel(pnlSetup);
        }

        internal void SaveSetup()
        {
            // A null result from Exec is taken as failure: nothing is sent to the hub and the
            // setup screen stays open. The Update has no Where clause, so every Settings row gets
            // the same port.
            if (Exec("Update Settings Set strCommPort = @port", "@port", (byte)numCommPort.Value) == null)
                return;
            // The hub reloads its settings and reopens the port.
            if (hubLoggedIn)
                HubSend("UPDH");
            else
                Msg(T(76));
            ShowMain();
        }
        #endregion

        #region Door Devices: tag readers and keypads, each with its door opener
        void BuildDevices()
        {
            pnlDevices = Screen(3);
            Lbl(pnlDevices, T(11), 20, 45, 860, 40);
            lvDevices = Add(pnlDevices, new ListView { View = View.Details, FullRowSelect = true, MultiSelect = false, HideSelection = false }, 20, 90, 860, 380);
            // The six header ids give one column per string that LoadDevices builds for a row.
            // Only the first column, the location, is 250 pixels wide; the others are 120.
            foreach (int c in new[] { 20, 21, 28, 22, 23, 24 })
                lvDevices.Columns.Add(T(c), c == 20 ? 250 : 120);
            Btn(pnlDevices, T(16), 20, 480, 200, (s, e) => StartProg("device", 13));
            Btn(pnlDevices, T(19), 230, 480, 200, (s, e) => ProgramDoor());
            Btn(pnlDevices, T(18), 440, 480, 200, (s, e) => RenameDevice());
            Btn(pnlDevices, T(17), 650, 480, 200, (s, e) => RemoveDevice());
            Btn(pnlDevices, T(7), 20, 530, 100, (s, e) => ShowMain());
        }

        internal void ShowDevices()
        {
            // The list is read again on each opening, so rows added or changed since the last
            // visit show up.
            LoadDevices();
            ShowPanel(pnlDevices);
        }

        void LoadDevices()
        {
            lvDevices.Items.Clear();
            // Rows come in location order. Each item's Tag keeps the whole row, so the indexes
            // used later (d[0] id, d[1] location, d[8] relay, d[9] doorSeconds) follow this Select
            // list.
            foreach (object[] r in Select("Select id, location, deviceType, strAddr1, strAddr2, doorType, strDoorAddr1, strDoorAddr2, relay, doorSeconds From STRCardAccess Order By location", "LoadDevices"))
            {
                // A deviceType of "0" shows as EAM333 and "3" as COM333; any other value shows as
                // its raw text.
                string t = Str(r[2]) == "0" ? "EAM333" : Str(r[2]) == "3" ? "COM333" : Str(r[2]);
                // Only a door of type 'S', which SetDoor writes, shows its address, relay and
                // seconds. For any other doorType all three door columns stay blank, even when
                // relay already holds the 1 that AddDevice wrote.
                string door = Str(r[5]) == "S" ? "SM333 " + Str(r[6]) + "," + Str(r[7]) : "";
                ListViewItem it = new ListViewItem(new[] { Str(r[1]), t, Str(r[3]) + "," + Str(r[4]), door, door == "" ? "" : Str(r[8]), door == "" ? "" : Str(r[9]) });
                it.Tag = r;
                lvDevices.Items.Add(it);
            }
        }

        /// <summary>
        /// Returns null when no row is selected, and every caller returns early in that case.
        /// </summary>
        object[] SelectedDevice()
        {
            return lvDevices.SelectedItems.Count == 0 ? null : (object[])lvDevices.SelectedItems[0].Tag;
        }

        /// <summary>
        /// False, after saying so, when another device (not id) already has this location name.
        /// </summary>
        bool LocationFree(string name, long id)
        {
            // The id filter leaves out the row being checked, so a device may keep its own name.
            // AddDevice passes 0, which only leaves out a row whose id is 0.
            if (Query("Select id From STRCardAccess Where location = @loc And id <> @id", "@loc", name, "@id", id).Count == 0)
                return true;
            Msg(T(74) + " '" + name + "' " + T(75));
            return false;
        }

        /// <summary>
        /// A new EAM333 reader or COM333 keypad answered: it becomes a location.
        /// </summary>
        internal void AddDevice(long type, long addr1, long addr2)
        {
            // An empty or cancelled (null) answer ends here, and the device that answered gets no
            // row.
            string name = Prompt(T(70), "");
            if (string.IsNullOrEmpty(name) || !LocationFree(name, 0))
                return;
            // Both addresses go through Hex, and relay starts at 1. doorType and the door
            // addresses are left out of the Insert, so the list shows no door until SetDoor runs.
            Insert("STRCardAccess", new[] { "location", "deviceType", "strAddr1", "strAddr2", "relay" },
                new object[] { name, type.ToString(), Hex(addr1), Hex(addr2), (short)1 });
            LoadDevices();
        }

        internal void ProgramDoor()
        {
            object[] d = SelectedDevice();
            if (d == null)
                return;
            int relay, seconds;
            // Each prompt shows the stored value, or 1 for relay and 5 for seconds when the column
            // is NULL. Cancel, text that is not a number, or a value below 1 ends the run
            // silently.
            string s = Prompt(T(72), d[8] == DBNull.Value ? "1" : Str(d[8]));
            if (s == null || !int.TryParse(s, out relay) || relay < 1)
                return;
            s = Prompt(T(71), d[9] == DBNull.Value ? "5" : Str(d[9]));
            if (s == null || !int.TryParse(s, out seconds) || seconds < 1)
                return;
            // The hub sends seconds (+128 for relays past 1) in one byte.
            if (seconds > 127)
            {
                // The largest value that still fits is 127 + 128 = 255; 128 seconds with the relay
                // flag would need 256.
                Msg(T(77));
                return;
            }
            // Nothing is written yet. The choices wait in the door fields, and if the run never
            // gets an answer the row stays as it was.
            doorId = Convert.ToInt64(d[0]);
            doorRelay = relay;
            doorSeconds = seconds;
            StartProg("door", 13);
        }

        /// <summary>
        /// The SM333 answered: the selected location releases that door ('S').
        /// </summary>
        internal void SetDoor(long addr1, long addr2)
        {
            // The door type, the opener's address and the pending relay and seconds go onto the
            // row that ProgramDoor picked. If that row was deleted in between, no row matches and
            // nothing changes.
            Exec("Update STRCardAccess Set doorType = 'S', strDoorAddr1 = @a1, strDoorAddr2 = @a2, relay = @relay, doorSeconds = @sec Where id = @id",
                "@a1", Hex(addr1), "@a2", Hex(addr2), "@relay", (short)doorRelay, "@sec", (short)doorSeconds, "@id", doorId);
            LoadDevices();
        }

        void RenameDevice()
        {
            object[] d = SelectedDevice();
            if (d == null)
                return;
            string name = Prompt(T(73), Str(d[1]));
            // The device's own id is passed, so entering its current name again passes the check.
            if (string.IsNullOrEmpty(name) || !LocationFree(name, Convert.ToInt64(d[0])))
                return;
            Exec("Update STRCardAccess Set location = @loc Where id = @id", "@loc", name, "@id", d[0]);
            LoadDevices();
        }

        void RemoveDevice()
        {
            object[] d = SelectedDevice();
            if (d == null || MessageBox.Show(this, Str(d[1]), T(17), MessageBoxButtons.YesNo) != DialogResult.Yes)
                return;
            // The device's tag-location links are deleted first, in the same batch, so no
            // STRCardAccessTagLocations row is left pointing at a location that no longer exists.
            Exec("Delete From STRCardAccessTagLocations Where locId = @id; Delete From STRCardAccess Where id = @id", "@id", d[0]);
            LoadDevices();
        }
        #endregion

        #region Search: who owns a tag
        void BuildSearch()
        {
            pnlSearch = Screen(14);
            Lbl(pnlSearch, T(25), 20, 50, 800, 40);
            Lbl(pnlSearch, T(85), 20, 105, 150, 24);
            // Ten characters fit a ten-digit tag number such as the tests' 0093257983.
            txtSearch = Add(pnlSearch, new TextBox { MaxLength = 10 }, 180, 102, 150, 24);
            Btn(pnlSearch, T(14), 340, 100, 100, (s, e) => DoSearch());
            Lbl(pnlSearch, T(86), 20, 150, 150, 24);
            lblSearchPerson = Lbl(pnlSearch, "", 180, 150, 500, 24);
            Lbl(pnlSearch, T(27), 20, 180, 150, 24);
            lblSearchDescr = Lbl(pnlSearch, "", 180, 180, 500, 24);
            Btn(pnlSearch, T(7), 20, 230, 100, (s, e) => ShowMain());
        }

        internal void ShowSearch()
        {
            // All three fields are cleared on each opening, so an earlier result never shows
            // beside a new search.
            txtSearch.Text = lblSearchPerson.Text = lblSearchDescr.Text = "";
            ShowPanel(pnlSearch);
            // Every tag read at a reader is sent here (SERC) until SERD.
            if (hubLoggedIn)
                HubSend("SERC");
        }

        internal void DoSearch()
        {
            // TagHex gives the four hex parts matched against addr2 to addr5, or null when the
            // text is not a valid tag number. On null, the person label keeps the text set just
            // below.
            string[] h = TagHex(txtSearch.Text);
            lblSearchPerson.Text = T(29);
            lblSearchDescr.Text = "";
            if (h == null)
                return;
            // The box is rewritten from the hex parts, so the number shows in TagNumber's form,
            // with its leading zeros.
            txtSearch.Text = TagNumber(h);
            foreach (object[] r in Query("Select Names.firstName, Names.lastName, Names.company, STRCardAccessTags.descr From STRCardAccessTags Left Join Names On Names.id = STRCardAccessTags.resId " +
                "Where STRCardAccessTags.addr2 = @a2 And STRCardAccessTags.addr3 = @a3 And STRCardAccessTags.addr4 = @a4 And STRCardAccessTags.addr5 = @a5", "@a2", h[0], "@a3", h[1], "@a4", h[2], "@a5", h[3]))
            {
                lblSearchPerson.Text = PersonName(r[0], r[1], r[2]);
                lblSearchDescr.Text = Str(r[3]);
                // Only the first matching tag is shown. The Left Join still returns a tag that has
                // no matching Names row, so its description shows anyway.
                break;
            }
        }
        #endregion

        #region Change Database
        void BuildDb()
        {
            pnlDb = Screen(30);
            int y = 60;
            // The ids 33, 34, 31 and 32 become the server, port, user and password boxes in that
            // order, 35 pixels apart. Only the password box hides its text.
            foreach (int c in new[] { 33, 34, 31, 32 })
            {
                Lbl(pnlDb, T(c), 20, y + 3, 150, 24);
                TextBox t = Add(pnlDb, new TextBox(), 180, y, 250, 24);
                if (c == 33) txtServer = t;
                else if (c == 34) txtPort = t;
                else if (c == 31) txtUser = t;
                else { txtPwd = t; t.PasswordChar = '*'; }
                y += 35;
            }
            Btn(pnlDb, T(35), 20, y + 10, 200, (s, e) => SaveDb());
            Btn(pnlDb, T(44), 230, y + 10, 100, (s, e) => ShowMain());
        }

        void ShowDb()
        {
            // An empty saved server shows defaultSQLServer; the other three boxes show the saved
            // values unchanged.
            txtServer.Text = GlobalClass.sqlServer == "" ? GlobalClass.defaultSQLServer : GlobalClass.sqlServer;
            txtPort.Text = GlobalClass.sqlPort;
            txtUser.Text = GlobalClass.sqlUid;
            txtPwd.Text = GlobalClass.sqlPwd;
            ShowPanel(pnlDb);
        }

        internal bool SaveDb()
        {
            // The current login is copied first because SetLogin overwrites it before the trial
            // connection is made.
            string[] saved = { GlobalClass.sqlServer, GlobalClass.sqlPort, GlobalClass.sqlUid, GlobalClass.sqlPwd };
            SetLogin(txtServer.Text.Trim(), txtPort.Text.Trim(), txtUser.Text.Trim(), txtPwd.Text);
            DatabaseConnection dc = new DatabaseConnection();
            // The trial connection only tests the login, and it is disposed at once whatever the
            // result.
            bool ok = dc.cn.State == ConnectionState.Open;
            dc.cn.Dispose();
            if (!ok)
            {
                // A refused login is not kept: the saved one stays.
                SetLogin(saved[0], saved[1], saved[2], saved[3]);
                Msg(GlobalClass.lastDBConnectionError);
                return false;
            }
            // The hub runs beside the database and checks the same password: log in again.
            HubClose();
            // The whole interface is rebuilt after the hub connection is closed, so every screen
            // starts over with the new login.
            BuildUI();
            return true;
        }

        /// <summary>
        /// Only the four GlobalClass login fields are written. SaveDb trims the first three but
        /// passes the password exactly as typed.
        /// </summary>
        static void SetLogin(string server, string port, string uid, string pwd)
        {
            GlobalClass.sqlServer = server;
            GlobalClass.sqlPort = port;
            GlobalClass.sqlUid = uid;
            GlobalClass.sqlPwd = pwd;
        }
        #endregion
    }
}
