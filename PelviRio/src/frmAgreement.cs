namespace PelviRio
{
    using System;
    using System.Drawing;
    using System.IO;
    using System.Windows.Forms;

    /// <summary>
    /// Shown at start until the agreement is accepted. The text is agreement.txt beside the
    /// program. Agree stores agreementAccept in the registry; Disagree or closing the window
    /// leaves notAgreed true, and the program does not start.
    /// </summary>
    partial class frmAgreement : Form
    {
        public bool notAgreed = true;

        public frmAgreement()
        {
            Text = "PelviRio - Agreement";
            ClientSize = new Size(600, 460);
            StartPosition = FormStartPosition.CenterScreen;
            TopMost = true;

            TextBox txtAgreement = new TextBox { Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Vertical, Location = new Point(10, 10), Size = new Size(580, 390) };
            string file = Path.Combine(Application.StartupPath, "agreement.txt");
            txtAgreement.Text = File.Exists(file) ? File.ReadAllText(file) : "Please read the licence agreement that came with PelviRio before using it.";

            Button cmdAgree = new Button { Text = "I Agree", Location = new Point(380, 415), Size = new Size(100, 32) };
            Button cmdDisagree = new Button { Text = "I Disagree", Location = new Point(490, 415), Size = new Size(100, 32) };
            cmdAgree.Click += delegate
            {
                notAgreed = false;
                WinRegistry.SetRegistryKey("agreementAccept", "True");
                Close();
            };
            cmdDisagree.Click += delegate { Close(); };

            Controls.Add(txtAgreement);
            Controls.Add(cmdAgree);
            Controls.Add(cmdDisagree);
            AcceptButton = cmdAgree;
            CancelButton = cmdDisagree;
        }
    }
}
