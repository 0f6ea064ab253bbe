using System;
using System.Reflection;
using System.ServiceProcess;
using System.Threading;

using FileExchangeService2015.Controls;

namespace FileExchangeService2015 {
    internal static class Program {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        private static void Main(string[] args) {
            // With a debugger attached the arguments are replaced by "-v", so a debug session
            // always opens the window.
            if (System.Diagnostics.Debugger.IsAttached) args = new string[] { "-v" };

            if ((args != null) && (args.Length > 0)) {
                // Options are matched without regard to case, and "-" and "/" prefixes are
                // equivalent. An unknown option does nothing and the process exits.
                switch (args[0].ToLower()) {
                    case "-single":                 //This instance of the service runs under Console with GUI, and just one sweep over directories is made
                    case "-singlerun":
                    case "-s":
                    case "-sr":
                    case "/single":
                    case "/singlerun":
                    case "/s":
                    case "/sr":
                        RunInSTAMode(new ThreadStart(ShowGUIRunOnce));
                        break;
                    case "-visible":                //This instance of the service runs under Console with GUI
                    case "/visible":
                    case "-v":
                    case "/v":
                    case "-gui":
                    case "/gui":
                    case "-g":
                    case "/g":
                        RunInSTAMode(new ThreadStart(ShowGUI));
                        break;
                    case "-config":                 //This instance shows the configuration, and offers to install, start or restart the service on close
                    case "/config":
                    case "-c":
                    case "/c":
                        RunInSTAMode(new ThreadStart(ShowConfig));
                        break;
                    case "-install":                //This instance of the service installs and runs as Windows service
                    case "/install":
                    case "-i":
                    case "/i":
                        // Installing or removing the service needs administrator rights. Without
                        // them only a console message is printed.
                        if (ServiceManagement.IsAdministrator()) {
                            ServiceManagement.InstallService(false, true);
                        } else { 
                            Console.WriteLine("Cannot install as service, when not in administrator mode!");
                        }
                        break;
                    case "-uninstall":              //This instance of the service uninstalls and removes itself from Windows services
                    case "/uninstall":
                    case "-u":
                    case "/u":
                        if (ServiceManagement.IsAdministrator()) {
                            ServiceManagement.InstallService(true, false);
                        } else { 
                            Console.WriteLine("Cannot uninstall as service, when not in administrator mode!");
                        }
                        break;
                }
            } else { 
                // When run under a debugger without arguments, OnStart is invoked through
                // reflection because it is protected, and the thread then idles forever to keep
                // the service alive. Outside a debugger control passes to the service control
                // manager.
                if (System.Diagnostics.Debugger.IsAttached) {      
                    Service svc = new Service();
                    MethodInfo mi = typeof(ServiceBase).GetMethod("OnStart", 
                        BindingFlags.Instance | BindingFlags.NonPublic);
                    mi.Invoke(svc, new object[] { new string[] { } });
                    while (true) {
                        Thread.Sleep(100);
                    }
                } else { 
                    ServiceBase[] ServicesToRun = new ServiceBase[] { new FileExchangeService2015.Service() };
                    ServiceBase.Run(ServicesToRun);
                }
            }
        }

        /// <summary>
        /// The WPF windows need an STA thread, which Main is not declared to be. The caller blocks
        /// until the window's thread ends.
        /// </summary>
        private static void RunInSTAMode(ThreadStart start) {
            Thread t = new Thread(start);
            t.SetApartmentState(ApartmentState.STA);
            t.Start();
            t.Join();
        }

        private static void ShowConfig() {
            frmConfiguration f = new frmConfiguration(frmConfiguration.StartupType.Console);
            f.ShowDialog();
        }

        private static void ShowGUI() {
            frmServiceGUI f = new frmServiceGUI(false);
            f.ShowDialog();
        }

        private static void ShowGUIRunOnce() {
            frmServiceGUI f = new frmServiceGUI(true);
            f.ShowDialog();
        }

        /// <summary>
        /// True when the file cannot be opened exclusively, because another process holds it open.
        /// </summary>
        public static bool IsLocked(this System.IO.FileInfo file) {
            try {
                using (file.Open(System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.None)) { }
            } catch (System.IO.IOException) {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Convert a TimeSpan to a Facebook-style relative date.
        /// </summary>
        public static string ToRelativeTimeSpan(this TimeSpan ts) {
            // The sign is taken first; the parts below are read from the span's length.
            string prefix = (ts.TotalSeconds < 0.0) ? "-" : "";
            double delta = Math.Abs(ts.TotalSeconds);
            ts = ts.Duration();

            if (delta < 60) {
                return prefix + (ts.Seconds == 1 ? "1 second" : ts.Seconds + " seconds");
            } else if (delta < 2 * 60) {
                return prefix + "1 minute";
            } else if (delta < 45 * 60) {
                return prefix + ts.Minutes + " minutes";
            } else if (delta < 90 * 60) {
                return prefix + "1 hour";
            } else if (delta < 24 * 60 * 60) {
                return prefix + ts.Hours + " hours";
            } else if (delta < 48 * 60 * 60) {
                return prefix + "24 hours";
            } else if (delta < 30 * 24 * 60 * 60) {
                return prefix + ts.Days + " days";
            } else if (delta < 12 * 30 * 24 * 60 * 60L) {
                // Months are taken as 30 days each, so 59 days gives 1, shown as "1 month", and 75
                // days gives "2 months".
                int months = Convert.ToInt32(Math.Floor((double)ts.Days / 30));
                return prefix + (months <= 1 ? "1 month" : months + " months");
            } else {
                // Years are taken as 365 days each. Because the bands overlap, 360 to 729 days all
                // show "1 year".
                int years = Convert.ToInt32(Math.Floor((double)ts.Days / 365));
                return prefix + (years <= 1 ? "1 year" : years + " years");
            }
        }
    }
}
