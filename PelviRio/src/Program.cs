/*
 * Sets up Windows Forms and then runs the main form unless the agreement check reports that the
 * user declined. CheckForAgreement reads two registry flags through WinRegistry. It shows
 * frmAgreement only when showAgreement is true and agreementAccept is not.
 */
namespace PelviRio
{
    using System;
    using System.Windows.Forms;

    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);

            // True only when the agreement dialog was shown and then closed without agreeing.
            if (!CheckForAgreement())
                Application.Run(new frmMain());
        }

        private static bool CheckForAgreement()
        {
            bool notAgreed = false;

            // Errors while reading the registry or showing the dialog are swallowed, and the
            // result stays false unless the dialog had already set it.
            try
            {
                bool showAgreement = false;
                bool agreementAccept = false;
                object showAgreementObj = WinRegistry.GetRegistryKey("showAgreement");
                // A missing value counts as false; Convert.ToBoolean also accepts stored strings
                // such as "True".
                if (showAgreementObj != null) { showAgreement = Convert.ToBoolean(showAgreementObj); }
                showAgreementObj = WinRegistry.GetRegistryKey("agreementAccept");
                if (showAgreementObj != null) { agreementAccept = Convert.ToBoolean(showAgreementObj); }

                if ((showAgreement) && (!agreementAccept))
                {
                    frmAgreement f = new frmAgreement();
                    f.ShowDialog();
                    // Stays true if the dialog is closed without agreeing.
                    notAgreed = f.notAgreed;
                    f.Dispose();
                }
            }
            catch
            { }

            return notAgreed;
        }
    }
}
