/*
 * Registers the ValbeVio Windows service with installer tools. The constructor builds a process
 * installer that runs as LocalSystem and a service installer set to start automatically, then adds
 * both to Installers. After install it calls GlobalClass.CheckForSQLPasswordInRegistry.
 */
using System.ComponentModel;
using System.Configuration.Install;
using System.Data.SqlClient;
using System.ServiceProcess;

namespace ValbeVio
{
    [RunInstaller(true)]
    public class ProjectInstaller : Installer
    {
        public ProjectInstaller()
        {
            InitializeComponent();
        }

        #region Component Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.serviceProcessInstaller1 = new System.ServiceProcess.ServiceProcessInstaller();
            this.serviceInstaller1 = new ServiceInstaller();

            this.serviceProcessInstaller1.Account = ServiceAccount.LocalSystem;
            this.serviceProcessInstaller1.Password = null;
            this.serviceProcessInstaller1.Username = null;

            this.serviceInstaller1.Description = "Provides central communication between multiple PelviRio stations and STR Translator.";
            this.serviceInstaller1.DisplayName = "PelviRio Hub";
            this.serviceInstaller1.ServiceName = "ValbeVio";
            this.serviceInstaller1.StartType = System.ServiceProcess.ServiceStartMode.Automatic;

            this.serviceInstaller1.AfterInstall += serviceInstaller1_AfterInstall;

            // Above I have defined service installing credentials as LocalSystem.
            // Installed service will have full windows rights.

            // Add installers to collection.
            Installers.AddRange(new Installer[] { this.serviceProcessInstaller1, this.serviceInstaller1 });
        }

        /// <summary>
        /// Runs only after the service installer finishes, so the service is already registered
        /// when the registry check runs.
        /// </summary>
        private void serviceInstaller1_AfterInstall(object sender, InstallEventArgs e)
        {
            GlobalClass.CheckForSQLPasswordInRegistry();
        }

        private IContainer components;
        private ServiceProcessInstaller serviceProcessInstaller1;
        private ServiceInstaller serviceInstaller1;

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }

            base.Dispose(disposing);
        }

        #endregion
    }
}
