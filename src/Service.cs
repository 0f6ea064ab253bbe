using System.ServiceProcess;

namespace FileExchangeService2015
{
    /// <summary>
    /// The Windows service: one ServiceController per key in the FEKey setting, run without a
    /// window.
    /// </summary>
    public class Service : ServiceBase
    {
        private ServiceControllers controllers = null;

        public Service()
        {
            ServiceName = ServiceInstaller.ServiceInstallName;
        }

        /// <summary>
        /// StartAsync, because Start would block the service manager's call without a window.
        /// </summary>
        protected override void OnStart(string[] args)
        {
            controllers = new ServiceControllers(false);
            controllers.StartAsync();
        }

        protected override void OnStop()
        {
            if (controllers != null) controllers.Stop();
        }
    }
}
