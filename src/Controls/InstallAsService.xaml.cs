/*
 * Lets the user install, uninstall, start, stop and restart the service, and shows its current
 * state. On load it asks ServiceManagement, asynchronously, whether the service is installed. If
 * it is, that callback asks whether the service is running, and the second callback sets the
 * status text and enables the matching buttons. Each button first checks for administrator rights;
 * start, stop and restart also refuse while StartedFromGUI is true. It then disables every button,
 * runs the action on a new thread, and re-enters the same callback chain, which moves itself onto
 * the UI thread.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Threading;
using System.Windows.Threading;

namespace FileExchangeService2015.Controls
{
    /// <summary>
    /// Interaction logic for InstallAsService.xaml
    /// </summary>
    public partial class InstallAsService : UserControl
    {
        /// <summary>
        /// When true, start, stop and restart show a message and do nothing; install and uninstall
        /// still run.
        /// </summary>
        private bool _StartedFromGUI = false;
        public bool StartedFromGUI
        {
            get { return _StartedFromGUI; }
            set { _StartedFromGUI = value; }
        }

        /// <summary>
        /// This instance answers the status queries; the actions themselves go through static
        /// ServiceManagement members.
        /// </summary>
        ServiceManagement servMan = new ServiceManagement();

        public InstallAsService()
        {
            InitializeComponent();

            // Every button starts disabled, so none can be clicked before the first status query
            // has answered.
            DisableControls();
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // The query starts on Loaded rather than in the constructor, and its answer arrives in
            // IsServiceInstalledCallback, possibly on another thread.
            servMan.IsServiceInstalledAsync(IsServiceInstalledCallback);
        }

        /// <summary>
        /// First stage of the status chain; it can be called from the UI thread or from a worker
        /// thread.
        /// </summary>
        private void IsServiceInstalledCallback(bool result)
        {
            if (this.Dispatcher.CheckAccess()) // called on UI thread
            {
                if (result)
                {
                    // The button states wait for the running query. After an action they stay
                    // disabled until IsServiceRunningCallback runs.
                    servMan.IsServiceRunningAsync(IsServiceRunningCallback);
                }
                else
                {
                    lblServiceStatus.Text = "Service is NOT installed";

                    // When the service is not installed, only Install can be used.
                    cmdInstall.IsEnabled = true;
                    cmdRestart.IsEnabled = false;
                    cmdStart.IsEnabled = false;
                    cmdStop.IsEnabled = false;
                    cmdUnInstall.IsEnabled = false;
                }
            }
            else
            {
                // Invoke is synchronous: a worker thread waits here until the UI thread has
                // handled the result, which can include starting the running query.
                this.Dispatcher.Invoke(
                    new System.Action(() => IsServiceInstalledCallback(result)));
            }
        }

        /// <summary>
        /// Last stage of the chain; every installed-service result ends here and decides the final
        /// button set.
        /// </summary>
        private void IsServiceRunningCallback(bool result)
        {
            if (this.Dispatcher.CheckAccess()) // called on UI thread
            {
                if (result)
                {
                    lblServiceStatus.Text = "Service is RUNNING";

                    // While running, Install and Start are off, and Restart, Stop and Uninstall
                    // are on.
                    cmdInstall.IsEnabled = false;
                    cmdRestart.IsEnabled = true;
                    cmdStart.IsEnabled = false;
                    cmdStop.IsEnabled = true;
                    cmdUnInstall.IsEnabled = true;
                }
                else
                {
                    lblServiceStatus.Text = "Service is STOPPED";

                    // While stopped, Start and Uninstall are usable; Restart and Stop need a
                    // running service.
                    cmdInstall.IsEnabled = false;
                    cmdRestart.IsEnabled = false;
                    cmdStart.IsEnabled = true;
                    cmdStop.IsEnabled = false;
                    cmdUnInstall.IsEnabled = true;
                }
            }
            else
            {
                this.Dispatcher.Invoke(
                    new System.Action(() => IsServiceRunningCallback(result)));
            }
        }

        /// <summary>
        /// Called before each action so a second action cannot start while one is in progress; the
        /// callback chain later re-enables the right buttons.
        /// </summary>
        private void DisableControls()
        {
            cmdInstall.IsEnabled = false;
            cmdRestart.IsEnabled = false;
            cmdStart.IsEnabled = false;
            cmdStop.IsEnabled = false;
            cmdUnInstall.IsEnabled = false;
        }

        private void cmdInstall_Click(object sender, EventArgs e)
        {
            // The rights check runs on the UI thread before anything is disabled, so a refusal
            // leaves the buttons as they were.
            if (!ServiceManagement.IsAdministrator())
            {
                System.Windows.Forms.MessageBox.Show(
                        "Cannot modify a service, when not running as administrator!",
                        "Not administrator!",
                        System.Windows.Forms.MessageBoxButtons.OK,
                        System.Windows.Forms.MessageBoxIcon.Error);
            }
            else
            {
                DisableControls();
                // The action runs on its own thread to keep the window responsive. The status
                // query that follows runs synchronously on that thread, and the callback moves the
                // result back to the UI thread.
                System.Threading.Thread t = new System.Threading.Thread(
                    new ThreadStart(() =>
                    {
                        ServiceManagement.Install(false);

                        // Fire callback
                        IsServiceInstalledCallback(servMan.IsServiceInstalled());
                    }));
                t.Start();
            }
        }

        private void cmdUnInstall_Click(object sender, EventArgs e)
        {
            // Same rights check as install; a refusal changes no button.
            if (!ServiceManagement.IsAdministrator())
            {
                System.Windows.Forms.MessageBox.Show(
                        "Cannot modify a service, when not running as administrator!",
                        "Not administrator!",
                        System.Windows.Forms.MessageBoxButtons.OK,
                        System.Windows.Forms.MessageBoxIcon.Error);
            }
            else
            {
                DisableControls();
                System.Threading.Thread t = new System.Threading.Thread(
                    new ThreadStart(() =>
                    {
                        ServiceManagement.UnInstall(false);

                        // Fire callback
                        IsServiceInstalledCallback(servMan.IsServiceInstalled());
                    }));
                t.Start();
            }
        }

        private void cmdStart_Click(object sender, EventArgs e)
        {
            if (!ServiceManagement.IsAdministrator())
            {
                System.Windows.Forms.MessageBox.Show(
                        "Cannot modify a service, when not running as administrator!",
                        "Not administrator!",
                        System.Windows.Forms.MessageBoxButtons.OK,
                        System.Windows.Forms.MessageBoxIcon.Error);
            }
            else if (StartedFromGUI)
            {
                // In this mode the request is refused and the buttons keep their current states.
                System.Windows.Forms.MessageBox.Show(
                        "You cannot start the service, while in Visual mode!",
                        "Error, cannot start service!",
                        System.Windows.Forms.MessageBoxButtons.OK,
                        System.Windows.Forms.MessageBoxIcon.Exclamation);
            }
            else
            {
                DisableControls();
                System.Threading.Thread t = new System.Threading.Thread(
                    new ThreadStart(() =>
                    {
                        // After starting, the chain begins again from the installed check, so the
                        // status shown comes from a fresh query rather than from an assumption.
                        ServiceManagement.Start();

                        // Fire callback
                        IsServiceInstalledCallback(servMan.IsServiceInstalled());
                    }));
                t.Start();
            }
        }

        private void cmdStop_Click(object sender, EventArgs e)
        {
            if (!ServiceManagement.IsAdministrator())
            {
                System.Windows.Forms.MessageBox.Show(
                        "Cannot modify a service, when not running as administrator!",
                        "Not administrator!",
                        System.Windows.Forms.MessageBoxButtons.OK,
                        System.Windows.Forms.MessageBoxIcon.Error);
            }
            else if (StartedFromGUI)
            {
                System.Windows.Forms.MessageBox.Show(
                        "You cannot stop the service, while in Visual mode!",
                        "Error, cannot stop service!",
                        System.Windows.Forms.MessageBoxButtons.OK,
                        System.Windows.Forms.MessageBoxIcon.Exclamation);
            }
            else
            {
                DisableControls();
                System.Threading.Thread t = new System.Threading.Thread(
                    new ThreadStart(() =>
                    {
                        // As with the other actions, the outcome shown is whatever the fresh query
                        // reports after this call returns.
                        ServiceManagement.Stop();

                        // Fire callback
                        IsServiceInstalledCallback(servMan.IsServiceInstalled());
                    }));
                t.Start();
            }
        }

        private void cmdRestart_Click(object sender, EventArgs e)
        {
            if (!ServiceManagement.IsAdministrator())
            {
                System.Windows.Forms.MessageBox.Show(
                        "Cannot modify a service, when not running as administrator!",
                        "Not administrator!",
                        System.Windows.Forms.MessageBoxButtons.OK,
                        System.Windows.Forms.MessageBoxIcon.Error);
            }
            else if (StartedFromGUI)
            {
                System.Windows.Forms.MessageBox.Show(
                        "You cannot restart the service, while in Visual mode!",
                        "Error, cannot restart service!",
                        System.Windows.Forms.MessageBoxButtons.OK,
                        System.Windows.Forms.MessageBoxIcon.Exclamation);
            }
            else
            {
                DisableControls();
                System.Threading.Thread t = new System.Threading.Thread(
                    new ThreadStart(() =>
                    {
                        // Restart ends in the same two-stage refresh as the other actions.
                        ServiceManagement.Restart();

                        // Fire callback
                        IsServiceInstalledCallback(servMan.IsServiceInstalled());
                    }));
                t.Start();
            }
        }
    }
}
