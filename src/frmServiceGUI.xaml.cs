/*
 * Main window that manages file exchanges through a ServiceControllers object. On load, a worker
 * thread checks for administrator rights, stops the installed service if it is running, and runs
 * an update check. When that finishes, UpdateCheckCompleted hides the busy panel, starts the
 * controllers and enables the toolbar. The controller added, removed and updated events keep the
 * TSInstance panels, the single selection and the toolbar in step. Most public methods are reached
 * from worker threads, so they call themselves again through Dispatcher.Invoke. Closing the window
 * stops the controllers, then restarts the service if this window stopped it, or offers to start
 * it.
 */
using System;
using System.Threading;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;

using FileExchangeService2015.Controls;

namespace FileExchangeService2015
{
    /// <summary>
    /// Interaction logic for frmServiceGUI.xaml
    /// </summary>
    public partial class frmServiceGUI : Window
    {
        /// <summary>
        /// Single-run mode hides the toolbar, is passed to ServiceControllers, and suppresses the
        /// offer to start the service on close.
        /// </summary>
        private bool SingleRun = false;
        /// <summary>
        /// Set only by ExitForUpdate; it keeps the update thread from starting the controllers and
        /// keeps the close handler from offering to start the service.
        /// </summary>
        private bool shuttingDown = false;
        private ServiceControllers controllers = null;
        private ServiceManagement srvMan = new ServiceManagement();
        /// <summary>
        /// True when this window stopped a running service at start-up, so Window_Closed starts it
        /// again; both exit methods clear it.
        /// </summary>
        private bool ServiceWasRunning = false;
        /// <summary>
        /// At most one instance is kept selected; null when none is.
        /// </summary>
        private TSInstance SelectedInstance = null;

        public frmServiceGUI(bool singleRun)
        {
            SingleRun = singleRun;
            InitializeComponent();
            
            // With the toolbar gone, its shadow is hidden too and the list border gets an even
            // margin of 4.
            if (singleRun)
            {
                tlbTools.Visibility = Visibility.Collapsed;
                rectShadow.Visibility = Visibility.Collapsed;
                bdrItems.Margin = new Thickness(4);
            }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // The controllers are created only after the window has loaded, and they receive this
            // window.
            controllers = new ServiceControllers(SingleRun, this);
            controllers.ServiceControllerAdded += new ServiceControllers.ServiceControllerEvent(controllers_ServiceControllerAdded);
            controllers.ServiceControllerRemoved += new ServiceControllers.ServiceControllerEvent(controllers_ServiceControllerRemoved);
            controllers.ServiceControllerUpdated += new ServiceControllers.ServiceControllerEvent(controllers_ServiceControllerUpdated);
            ctrlUpdatingBusy.ShowBusy();

            // The service check and the update run off the GUI thread so the window can show its
            // busy panel meanwhile.
            Thread excludeServiceFromRunningTheApp = new Thread(CheckForServiceInstalled); //so we can get a up and running dialog while waiting for updates  
            
            excludeServiceFromRunningTheApp.Start();
        }

        /// <summary>
        /// Runs on a worker thread. Without administrator rights, no update is tried: a warning is
        /// shown and the controllers start at once. With rights, a running service is stopped and
        /// the update check runs on this same thread; otherwise the check runs on a further thread.
        /// </summary>
        private void CheckForServiceInstalled()
        {
            if (ServiceManagement.IsAdministrator())
            {
                if (srvMan.IsServiceInstalled() && srvMan.IsServiceRunning())
                {
                    ServiceWasRunning = true;
                    SetBusyTitleAndText("Stopping service", "Please wait while the service is stopping...");
                    ServiceManagement.Stop();
                    System.Threading.Thread.Sleep(1000);

                    SetBusyTitleAndText("Checking for updates...", "Please wait while FileExchange is checking for updates...");
                    CheckForUpdatesAtStartUp();
                }
                else
                {
                    SetBusyTitleAndText("Checking for updates...", "Please wait while FileExchange is checking for updates...");
                    Thread updateThread = new Thread(CheckForUpdatesAtStartUp); //so we can get a up and running dialog while waiting for updates  

                    updateThread.Start();
                }
            }
            else
            {
                System.Windows.Forms.MessageBox.Show("FileExchange is not running under administrator rights and cannot be updated!\r\n\r\nStart FileExchange with administrator privileges in order to perform an update!", "Cannot update!", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Warning);
                UpdateCheckCompleted();
            }
        }

        private void CheckForUpdatesAtStartUp()
        {
            // ExitForUpdate is passed as the callback that closes the window for an update. It
            // sets shuttingDown so the completion step below is skipped. A failed update, e.g. with
            // the update server out of reach, is shown and the exchanges start as they are.
            try { controllers.UpdateApplication(ExitForUpdate); }
            catch (Exception ex)
            {
                System.Windows.Forms.MessageBox.Show("FileExchange could not be updated!\r\n\r\n" + ex.Message, "Update failed!", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Warning);
            }
            System.Threading.Thread.Sleep(500);
            if (!shuttingDown) UpdateCheckCompleted();
        }

        /// <summary>
        /// Reached from worker threads, so it marshals to the GUI thread. The controllers are
        /// started only here, after the update step.
        /// </summary>
        private void UpdateCheckCompleted()
        {
            if (!this.Dispatcher.CheckAccess())
            {
                this.Dispatcher.Invoke(new Action(() =>
                {
                    UpdateCheckCompleted();
                }));
            }
            else
            {
                HideBusy();
                controllers.Start();
                RefreshToolbar();
            }
        }

        public void HideBusy()
        {
            if (!this.Dispatcher.CheckAccess())
            {
                this.Dispatcher.Invoke(new Action(() =>
                {
                    HideBusy();
                }));
            }
            else
            {   
                ctrlUpdatingBusy.HideBusy();
                ctrlCheckingForUpdates.Visibility = Visibility.Collapsed;
            }
        }

        public void ShowBusy()
        {
            if (!this.Dispatcher.CheckAccess())
            {
                this.Dispatcher.Invoke(new Action(() =>
                {
                    ShowBusy();
                }));
            }
            else
            {
                ctrlUpdatingBusy.ShowBusy();
                ctrlCheckingForUpdates.Visibility = Visibility.Visible;
            }
        }



        public void SetBusyTitleAndText(string Title, string Text)
        {
            if (!this.Dispatcher.CheckAccess())
            {
                this.Dispatcher.Invoke(new Action(() =>
                {
                    SetBusyTitleAndText(Title, Text);
                }));
            }
            else
            {
                lblBusyTitle.Text = Title;
                lblBusyText.Text = Text;
            }
        }

        public void RefreshToolbar()
        {
            RefreshToolbar(false);
        }

        public void RefreshToolbar(bool disableAll)
        {
            if (!this.Dispatcher.CheckAccess())
            {
                this.Dispatcher.Invoke(new Action(() =>
                {
                    RefreshToolbar(disableAll);
                }));
            }
            else
            {
                // With exactly one panel listed and none selected, that panel becomes the
                // selection, so Edit and Remove are enabled for it.
                if (SelectedInstance == null && pnlControllers.Children.Count == 1) SelectedInstance = pnlControllers.Children[0] as TSInstance;
                // Used while closing, after the controllers are stopped, so no command can be
                // started.
                if (disableAll)
                {
                    cmdAddFileExchange.Enabled = false;
                    cmdEditFileExchange.Enabled = false;
                    cmdRemoveFileExchange.Enabled = false;
                }
                else {                    
                    cmdAddFileExchange.Enabled = true;
                    cmdEditFileExchange.Enabled = (SelectedInstance != null);
                    // Remove follows Edit; both need a selected instance.
                    cmdRemoveFileExchange.Enabled = (cmdEditFileExchange.Enabled);
                }
            }
        }

        /// <summary>
        /// Routes a file status message from a sweeper to the panel whose controller has the
        /// sweeper's FEKey. Within that panel, the message goes to the send control whose setting
        /// Id matches. A message with no match is dropped.
        /// </summary>
        public void OnFileEvent(DirectorySweeper sender, FileInfo File, string Message)
        {
            if (!this.Dispatcher.CheckAccess()) //make sure the code runs in the hosting thread
            {
                this.Dispatcher.Invoke(new Action(() =>
                {
                    OnFileEvent(sender, File, Message);
                }));
            }
            else
            {
                foreach (TSInstance control in pnlControllers.Children)
                {
                    if (control.Controller.FEKey == sender.FEKey)
                    {
                        foreach (ActiveSendSetting innerControl in control.pnlSending.Children)
                        {
                            if (innerControl.Settings.Id == sender.Settings.Id)
                            {
                                innerControl.AddFileStatus(File, Message);
                            }
                        }
                    }
                }
            }
        }

        public void OnSendCompleted(DirectorySweeper sender)
        {
        }

        public void OnDownloadCompleted(FileDownloader sender)
        {
        }


        /// <summary>
        /// Keeps a single selection. When nothing or the same instance was selected, only
        /// SelectedInstance follows the sender's IsSelected; otherwise every other instance is
        /// deselected first. A sender that has just been deselected leaves no selection.
        /// </summary>
        public void InstanceSelected(TSInstance sender)
        {
            if (!this.Dispatcher.CheckAccess())
            {
                this.Dispatcher.Invoke(new Action(() =>
                {
                    InstanceSelected(sender);
                }));
            }
            else
            {

                if (SelectedInstance == null || SelectedInstance == sender)
                {
                    if (sender.IsSelected) SelectedInstance = sender;
                    else SelectedInstance = null;
                }
                else
                {
                    foreach (TSInstance instance in pnlControllers.Children)
                    {
                        if (instance != sender)
                        {
                            instance.IsSelected = false;
                        }
                    }
                    if (sender.IsSelected) SelectedInstance = sender;
                    else SelectedInstance = null;
                }

                RefreshToolbar();
            }
        }


        /// <summary>
        /// An update only needs the multiple-instance flag and the toolbar refreshed.
        /// </summary>
        private void controllers_ServiceControllerUpdated(ServiceController controller)
        {
            if (!this.Dispatcher.CheckAccess())
            {
                this.Dispatcher.Invoke(new Action(() =>
                {
                    controllers_ServiceControllerUpdated(controller);
                }));
            }
            else
            {
                RefreshInstanceCount();
                RefreshToolbar();
            }
        }

        private void controllers_ServiceControllerRemoved(ServiceController controller)
        {
            if (!this.Dispatcher.CheckAccess())
            {
                this.Dispatcher.Invoke(new Action(() =>
                {
                    controllers_ServiceControllerRemoved(controller);
                }));
            }
            else
            {
                if (controller != null && controller.GUIInstance != null)
                {
                    // The selection is cleared before the panel is removed, so the toolbar does
                    // not enable Edit for a panel that is gone.
                    if (SelectedInstance == controller.GUIInstance) SelectedInstance = null;

                    pnlControllers.Children.Remove(controller.GUIInstance);
                }

                RefreshInstanceCount();
                RefreshToolbar();
            }
        }

        private void controllers_ServiceControllerAdded(ServiceController controller)
        {
            if (!this.Dispatcher.CheckAccess())
            {
                this.Dispatcher.Invoke(new Action(() =>
                {
                    controllers_ServiceControllerAdded(controller);
                }));
            }
            else
            {
                // A newly added controller becomes the selection: the previous one is deselected
                // and laid out again, then the new GUI instance is selected.
                RefreshInstanceCount();
                if (SelectedInstance != null)
                {
                    SelectedInstance.IsSelected = false;
                    SelectedInstance.RefreshLayout(); 
                }
                
                SelectedInstance = controller.GUIInstance;
                SelectedInstance.IsSelected = true;

                RefreshToolbar(); 
            }
        }

        private void RefreshInstanceCount()
        {
            // True only with two or more panels; e.g. removing the second of two panels sets it
            // back to false on the one that remains.
            bool ActAsWithMultipleInstances = (pnlControllers.Children.Count > 1);

            foreach (TSInstance control in pnlControllers.Children)
            {
                control.ActAsWithMultipleInstances = ActAsWithMultipleInstances;
            }
        }

        /// <summary>
        /// Clearing ServiceWasRunning keeps Window_Closed from restarting the service, and
        /// shuttingDown keeps it from asking the user whether to start it.
        /// </summary>
        public void ExitForUpdate()
        {
            if (!this.Dispatcher.CheckAccess())
            {
                this.Dispatcher.Invoke(new Action(() =>
                {
                    ExitForUpdate();
                }));
            }
            else
            {
                shuttingDown = true;
                ServiceWasRunning = false;
                this.Close();
            }
        }

        public void ExitForSingleRunCompleted()
        {
            if (!this.Dispatcher.CheckAccess())
            {
                this.Dispatcher.Invoke(new Action(() =>
                {
                    ExitForSingleRunCompleted();
                }));
            }
            else
            {
                ServiceWasRunning = false; // When run in single file exchange mode, don't restart the service OnClose();
                this.Close();
            }
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
        }

        /// <summary>
        /// Stops the controllers first, then disables the toolbar. If this window stopped the
        /// service, the service is restarted without asking. Otherwise the user is asked, but only
        /// when the service is installed and the window is neither in single-run mode nor closing
        /// for an update.
        /// </summary>
        private void Window_Closed(object sender, EventArgs e)
        {
            controllers.Stop();

            RefreshToolbar(true);

            if (ServiceWasRunning && srvMan.IsServiceInstalled())
            {
                SetBusyTitleAndText("Starting service", "Please wait while the service is starting...");
                ShowBusy();
                ServiceManagement.Start();
            }
            else if (!ServiceWasRunning && srvMan.IsServiceInstalled() && !SingleRun && !shuttingDown)
            {
                if (System.Windows.Forms.MessageBox.Show("Do you want to start the FileExchange System Service?", "Start FileExchange Service?", System.Windows.Forms.MessageBoxButtons.YesNo, System.Windows.Forms.MessageBoxIcon.Question) == System.Windows.Forms.DialogResult.Yes)
                {
                    SetBusyTitleAndText("Starting service", "Please wait while the service is starting...");
                    ShowBusy();
                    ServiceManagement.Start();
                }
            }
        }

        public void RemoveSendSetting(FileExchangeService2015.FES.TransferSetting setting)
        {
            if (!this.Dispatcher.CheckAccess()) //make sure the code runs in the hosting thread
            {
                this.Dispatcher.Invoke(new Action(() =>
                {
                    RemoveSendSetting(setting);
                }));
            }
            else
            {
            }
        }

        public void RefreshListBackgroundColors()
        {
            if (!this.Dispatcher.CheckAccess()) //make sure the code runs in the hosting thread
            {
                this.Dispatcher.Invoke(new Action(() =>
                {
                    RefreshListBackgroundColors();   
                }));
            }
        }

        private void cmdAddFileExchange_Click(object sender, EventArgs e)
        {
            frmConfiguration frmConfig = new frmConfiguration(frmConfiguration.StartupType.GUI, "");
            // The dialog is modal, so the configuration is reloaded only after it closes, picking
            // up what was changed there.
            frmConfig.ShowDialog();

            controllers.ReloadConfiguration();
        }

        private void cmdEditFileExchange_Click(object sender, EventArgs e)
        {
            if (SelectedInstance != null)
            {
                // The dialog is given the selected controller's FEKey.
                frmConfiguration frmConfig = new frmConfiguration(frmConfiguration.StartupType.GUI, SelectedInstance.Controller.FEKey);
                frmConfig.ShowDialog();

                controllers.ReloadConfiguration();
            }
        }

        private void cmdRemoveFileExchange_Click(object sender, EventArgs e)
        {
            if (SelectedInstance != null)
            {
                // Only Yes removes; No and Cancel both leave the configuration as it is.
                if (System.Windows.Forms.MessageBox.Show("Are you sure, you want to remove the selected FileExchange Configuration?", "Remove FileExchange Configuration?", MessageBoxButtons.YesNoCancel, MessageBoxIcon.Warning) == System.Windows.Forms.DialogResult.Yes)
                {
                    // The panel is dimmed and its controller stopped before its FEKey entry is
                    // removed from the stored settings; the configuration is then reloaded.
                    SelectedInstance.Opacity = 0.5;
                    SelectedInstance.Controller.Stop();
                    Settings.RemoveSettingArray("FEKey", SelectedInstance.Controller.FEKey, ',', true);

                    controllers.ReloadConfiguration();
                }
            }
        }
    }
}
