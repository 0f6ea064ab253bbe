/*
 * Registers the program as a Windows service when the .NET install tools run the assembly, which
 * find this class through its RunInstaller attribute.
 */
using System.ComponentModel;
using System.Configuration.Install;
using System.ServiceProcess;

namespace FileExchangeService2015
{
    [RunInstaller(true)]
    public class ServiceInstaller : Installer
    {
        /// <summary>
        /// The same name is used as both the display name and the service name.
        /// </summary>
        public static string ServiceInstallName = "FileExchangeService";

        public ServiceInstaller()
        {
            InitializeComponent();
        }

        private ServiceProcessInstaller serviceProcessInstaller1;
        private System.ServiceProcess.ServiceInstaller serviceInstaller1;
        private System.ComponentModel.IContainer components = null;

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary>
        /// The service runs as LocalSystem, so no user name or password is set, and it starts
        /// automatically.
        /// </summary>
        private void InitializeComponent()
        {
            this.serviceProcessInstaller1 = new ServiceProcessInstaller();
            this.serviceInstaller1 = new System.ServiceProcess.ServiceInstaller();

            // 
            // serviceProcessInstaller1
            // 
            this.serviceProcessInstaller1.Account = System.ServiceProcess.ServiceAccount.LocalSystem;
            this.serviceProcessInstaller1.Password = null;
            this.serviceProcessInstaller1.Username = null;
            // 
            // serviceInstaller1
            // 
            this.serviceInstaller1.DisplayName = ServiceInstaller.ServiceInstallName;
            this.serviceInstaller1.ServiceName = ServiceInstaller.ServiceInstallName;
            this.serviceInstaller1.StartType = System.ServiceProcess.ServiceStartMode.Automatic;
            // 
            // FileExchange_Service_Installer
            // 
            this.Installers.AddRange(new Installer[] {
            this.serviceProcessInstaller1,
            this.serviceInstaller1});
        }

        #endregion
    }
}
