/*
 * Installs, removes, starts and stops the Windows service through the .NET installer and service
 * controller classes, and finds it only by ServiceInstaller.ServiceInstallName. Install and
 * UnInstall both go through InstallService. On removal it stops a registered service first, and
 * after either step it starts the service when asked. Start and Stop wait for the target state,
 * and WaitForStatus throws if that state is not reached in time. The instance checks scan every
 * registered service. Their Async forms run the same check on a new thread and call back on that
 * thread, not the caller's.
 */
using System;
using System.Configuration.Install;
using System.Linq;
using System.Reflection;
using System.Security.Principal;
using System.ServiceProcess;

namespace FileExchangeService2015
{
    /// <summary>
    /// Installs, removes and drives the Windows service registered as
    /// ServiceInstaller.ServiceInstallName.
    /// </summary>
    public class ServiceManagement
    {
        public delegate void ServiceStateResult(bool result);

        /// <summary>
        /// Start and Stop each wait at most 30 seconds. A timeout exception from either, when
        /// called through InstallService, only reaches the console.
        /// </summary>
        private static readonly TimeSpan StatusTimeout = TimeSpan.FromSeconds(30);

        public static bool IsAdministrator()
        {
            return new WindowsPrincipal(WindowsIdentity.GetCurrent()).IsInRole(WindowsBuiltInRole.Administrator);
        }

        public static void Install(bool start)
        {
            InstallService(false, start);
        }

        public static void UnInstall(bool start)
        {
            InstallService(true, start);
        }

        /// <summary>
        /// Runs the [RunInstaller] ServiceInstaller of the entry executable. A running service is
        /// stopped before it is removed. A failure is written to the console.
        /// </summary>
        public static void InstallService(bool uninstall, bool start)
        {
            try
            {
                // The installers are looked up in the entry executable, so this must run inside
                // the program's own exe.
                string exe = Assembly.GetEntryAssembly().Location;
                if (uninstall)
                {
                    // The lookup comes first because reading Status on a service that is not
                    // registered throws.
                    if (FindService() != null) Stop();
                    // "/u" makes InstallHelper run the uninstall step of the installers; without
                    // it they install.
                    ManagedInstallerClass.InstallHelper(new string[] { "/u", exe });
                }
                else
                    ManagedInstallerClass.InstallHelper(new string[] { exe });

                if (start) Start();
            }
            catch (Exception ex)
            {
                // Callers get neither an exception nor a result here. A failed install, removal or
                // start shows only as a console line.
                Console.WriteLine(ex.Message);
            }
        }

        public static void Start()
        {
            using (System.ServiceProcess.ServiceController sc = new System.ServiceProcess.ServiceController(ServiceInstaller.ServiceInstallName))
            {
                // A service that is already Running is left alone, so a second Start returns
                // without waiting.
                if (sc.Status != ServiceControllerStatus.Running)
                {
                    sc.Start();
                    sc.WaitForStatus(ServiceControllerStatus.Running, StatusTimeout);
                }
            }
        }

        public static void Stop()
        {
            using (System.ServiceProcess.ServiceController sc = new System.ServiceProcess.ServiceController(ServiceInstaller.ServiceInstallName))
            {
                if (sc.Status != ServiceControllerStatus.Stopped)
                {
                    sc.Stop();
                    // Stop returns only once the service reports Stopped, or when the wait times
                    // out.
                    sc.WaitForStatus(ServiceControllerStatus.Stopped, StatusTimeout);
                }
            }
        }

        public static void Restart()
        {
            Stop();
            // Because Stop has already waited for Stopped, Start reads a stopped Status and issues
            // a fresh start.
            Start();
        }

        public bool IsServiceInstalled()
        {
            return FindService() != null;
        }

        public bool IsServiceRunning()
        {
            System.ServiceProcess.ServiceController sc = FindService();
            // A service that is not registered counts as not running instead of throwing.
            return sc != null && sc.Status == ServiceControllerStatus.Running;
        }

        public void IsServiceInstalledAsync(ServiceStateResult callback)
        {
            if (callback == null) throw new Exception("Callback must be specified");
            // The callback runs on this new thread, so a UI caller must marshal the result back to
            // its dispatcher itself.
            System.Threading.Thread t = new System.Threading.Thread(delegate() { callback(IsServiceInstalled()); });
            t.Start();
        }

        public void IsServiceRunningAsync(ServiceStateResult callback)
        {
            if (callback == null) throw new Exception("Callback must be specified");
            System.Threading.Thread t = new System.Threading.Thread(delegate() { callback(IsServiceRunning()); });
            t.Start();
        }

        private static System.ServiceProcess.ServiceController FindService()
        {
            // The match is exact and case-sensitive on ServiceName; null means no service with
            // that name is registered.
            return System.ServiceProcess.ServiceController.GetServices().FirstOrDefault(s => s.ServiceName == ServiceInstaller.ServiceInstallName);
        }
    }
}
