/*
 * Lets the operator enter the SQL Server login and pick the zone (an Entries row) that this
 * station serves. On Load the form fills the fields from GlobalClass and, unless initialLoad is
 * set, lists the zones at once. Connect copies the typed login back to GlobalClass before
 * LoadZones connects and lists the zones. OK saves the login again and, when a zone is chosen,
 * stores its id in GlobalClass.entryId and in the registry. The zones list and the combo box are
 * filled in the same order, so a combo index is also an index into zones.
 */
namespace PelviRio
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Data.SqlClient;
    using System.Drawing;
    using System.Windows.Forms;

    /// <summary>
    /// Database login and zone (entry) dialog. The server, port, user and password are stored
    /// through GlobalClass (registry) and tested with DatabaseConnection(true); the entry chosen
    /// from Entries becomes GlobalClass.entryId and the registry's entryId. initialLoad: shown at
    /// first start, before the settings exist, so the zones are listed only after Connect.
    /// </summary>
    class frmLoginZone : Form
    {
        public bool initialLoad = false;

        private readonly TextBox txtServer = new TextBox();
        private readonly TextBox txtPort = new TextBox();
        private readonly TextBox txtUser = new TextBox();
        private readonly TextBox txtPassword = new TextBox { UseSystemPasswordChar = true };
        private readonly ComboBox cboZone = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList };
        private readonly Label lblMessage = new Label { AutoSize = false };
        /// <summary>
        /// Kept parallel to cboZone.Items: LoadZones adds to both in one loop, and cmdOK_Click
        /// reads zones[cboZone.SelectedIndex].
        /// </summary>
        private readonly List<Entry> zones = new List<Entry>();

        public frmLoginZone()
        {
            Text = "PelviRio - Database Login / Zone";
            ClientSize = new Size(380, 270);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterScreen;
            MaximizeBox = false;
            MinimizeBox = false;
            TopMost = true;

            // Row i sits 32 pixels below row i-1, and each label starts 3 pixels lower than its
            // field so the text lines up. For example, Zone (i = 4) has its label at y 143 and the
            // combo at y 140.
            string[] captions = { "SQL Server", "Port", "User", "Password", "Zone" };
            Control[] fields = { txtServer, txtPort, txtUser, txtPassword, cboZone };
            for (int i = 0; i < fields.Length; i++)
            {
                Controls.Add(new Label { Text = captions[i], Location = new Point(12, 15 + i * 32), AutoSize = true });
                fields[i].Location = new Point(110, 12 + i * 32);
                fields[i].Width = 255;
                Controls.Add(fields[i]);
            }
            lblMessage.Location = new Point(12, 175);
            lblMessage.Size = new Size(355, 40);
            Controls.Add(lblMessage);

            Button cmdConnect = new Button { Text = "Connect", Location = new Point(75, 225), Size = new Size(90, 30) };
            Button cmdOK = new Button { Text = "OK", Location = new Point(175, 225), Size = new Size(90, 30) };
            Button cmdCancel = new Button { Text = "Cancel", Location = new Point(275, 225), Size = new Size(90, 30), DialogResult = DialogResult.Cancel };
            // SaveLogin runs first so GlobalClass holds the typed login before LoadZones opens its
            // connection. The boolean LoadZones returns is not needed here, because lblMessage
            // already reports the outcome.
            cmdConnect.Click += delegate { SaveLogin(); LoadZones(); };
            cmdOK.Click += cmdOK_Click;
            Controls.Add(cmdConnect);
            Controls.Add(cmdOK);
            Controls.Add(cmdCancel);
            // Enter triggers OK and Esc triggers Cancel. Cancel closes with DialogResult.Cancel
            // and saves nothing.
            AcceptButton = cmdOK;
            CancelButton = cmdCancel;

            Load += frmLoginZone_Load;
        }

        private void frmLoginZone_Load(object sender, EventArgs e)
        {
            txtServer.Text = GlobalClass.sqlServer;
            txtPort.Text = GlobalClass.sqlPort;
            txtUser.Text = GlobalClass.sqlUid;
            txtPassword.Text = GlobalClass.sqlPwd;
            // On first start there is no saved login to connect with, so the list waits for
            // Connect.
            if (!initialLoad)
                LoadZones();
        }

        private void SaveLogin()
        {
            GlobalClass.sqlServer = txtServer.Text.Trim();
            GlobalClass.sqlPort = txtPort.Text.Trim();
            GlobalClass.sqlUid = txtUser.Text.Trim();
            // The password is kept exactly as typed; only the other fields lose surrounding
            // spaces.
            GlobalClass.sqlPwd = txtPassword.Text;
        }

        /// <summary>
        /// Lists the entries of the database just logged in to, the current one selected. False
        /// when the database cannot be reached.
        /// </summary>
        private bool LoadZones()
        {
            zones.Clear();
            // Clearing the items also resets SelectedIndex to -1, so no zone stays selected when
            // the current entryId is not found or the connection fails.
            cboZone.Items.Clear();
            SqlConnection cn = new DatabaseConnection(true).cn;
            try
            {
                if (cn.State != ConnectionState.Open)
                {
                    lblMessage.Text = "Could not connect to the database.";
                    return false;
                }
                SqlCommand cmd = new SqlCommand("Select entryId, entryName From Entries Order By entryId", cn);
                SqlDataReader rdr = cmd.ExecuteReader();
                while (rdr.Read())
                {
                    // GetInt16 requires entryId to be a smallint column; any other type throws,
                    // and the exception's message ends up in lblMessage. A null entryName shows as
                    // "id - ".
                    Entry zone = new Entry { id = rdr.GetInt16(0), name = rdr.IsDBNull(1) ? "" : rdr.GetString(1) };
                    zones.Add(zone);
                    cboZone.Items.Add(zone.id.ToString() + " - " + zone.name);
                    // Selects the zone this station already uses, and leaves the combo empty when
                    // none matches.
                    if (zone.id == GlobalClass.entryId)
                        cboZone.SelectedIndex = cboZone.Items.Count - 1;
                }
                rdr.Close();
                cmd.Dispose();
                lblMessage.Text = zones.Count == 0 ? "Connected. There are no zones yet." : "Connected. Choose the zone of this station.";
                return true;
            }
            catch (Exception ex)
            {
                lblMessage.Text = ex.Message;
                GlobalClass.Log("frmLoginZone Error - " + ex.Message);
                return false;
            }
            finally
            {
                // Runs on every path, including the early return when the connection did not open.
                cn.Dispose();
            }
        }

        private void cmdOK_Click(object sender, EventArgs e)
        {
            SaveLogin();
            // With no zone selected, entryId and its registry value keep their previous value, but
            // the login is still saved.
            if (cboZone.SelectedIndex >= 0)
            {
                GlobalClass.entryId = zones[cboZone.SelectedIndex].id;
                WinRegistry.SetRegistryKey("entryId", GlobalClass.entryId.ToString());
            }
            DialogResult = DialogResult.OK;
            Close();
        }
    }
}
