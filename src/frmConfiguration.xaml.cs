/*
 * Lets the user enter a security key, checks it with FileExchangeService, and on success loads the
 * key's transfer settings and message types into the send and receive setting controls. The work
 * is a chain of asynchronous callbacks: ValidateSecurityKey(string) starts the check, the (bool,
 * string) overload shows the result and calls LoadCurrentSettingsFromServer,
 * TransferSettingsLoaded stores loadedSettings and requests message types, and MessageTypesGot
 * enables and fills both controls. Each callback re-invokes itself on the dispatcher before
 * touching controls. loadedSettings is the state shared between the last two steps. When the
 * window closes after a console start, the user is offered to restart, start or install the
 * service.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace FileExchangeService2015
{
    public partial class frmConfiguration : Window
    {
        public enum StartupType
        {
            GUI,
            Console,
        }

        /// <summary>
        /// Read only in Window_Closed to decide whether to offer service actions.
        /// </summary>
        StartupType startedFrom;

        public frmConfiguration(StartupType StartedFrom)
        {
            this.startedFrom = StartedFrom;
            InitializeComponent();
            this.txtSecurityKey.Text = "NOT IMPLEMENTED!";

        }
        public frmConfiguration(StartupType StartedFrom, string FEKey)
        {
            this.startedFrom = StartedFrom;
            InitializeComponent();
            this.txtSecurityKey.Text = FEKey;
        }

        TransferSettings loadedSettings;

        #region GUI Events
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            ctrlSendSettings.Enabled = false;
            ctrlReceiveSettings.Enabled = false;

            // Validation starts by itself on load when the text box already holds acceptable
            // content, such as a key passed to the second constructor.
            if (txtSecurityKey.IsContentOkay)
                ValidateSecurityKey(txtSecurityKey.Text);
        }

        private void txtSecurityKey_KeyUp(object sender, KeyEventArgs e)
        {
            // The validate button is re-evaluated on every key release, so it stays disabled while
            // the content is not acceptable.
            cmdValidateSecurityKey.Enabled = txtSecurityKey.IsContentOkay;
        }
        private void cmdValidateSecurityKey_Click(object sender, EventArgs e)
        {
            ValidateSecurityKey(txtSecurityKey.Text);
        }
        private void cmdClose_Click(object sender, EventArgs e)
        {
            this.Close();
        }
        #endregion GUI Events

        #region Async service methods
        private void ValidateSecurityKey(string key)
        {
            // The old result and both settings controls are cleared before the request, so nothing
            // from a previous key stays visible or editable while the check is pending.
            lblKeyValid.Visibility = Visibility.Collapsed;
            lblKeyInvalid.Visibility = Visibility.Collapsed;
            ctrlSendSettings.Enabled = false;
            ctrlReceiveSettings.Enabled = false;

            txtSecurityKey.IsEnabled = false;
            cmdValidateSecurityKey.Enabled = false;
            ctrlValidateSecurityKeyBusy.ShowBusy();

            FileExchangeService fes = new FileExchangeService();
            // The callback can run off the UI thread; the account name is fetched only for a valid
            // key, and the overload below moves the work to the dispatcher.
            fes.ValidateSecurityKeyAsync(key, delegate(bool success) 
                {
                if (success)
                {
                    ValidateSecurityKey(success, fes.GetAccountNameFromFEKey(key));
                }
                else
                    ValidateSecurityKey(success, null);
                });
        }
        private void ValidateSecurityKey(bool success, string name)
        {
            if (!this.Dispatcher.CheckAccess())
            {
                this.Dispatcher.Invoke((Action)delegate { this.ValidateSecurityKey(success, name); });
                return;
            }

            ctrlValidateSecurityKeyBusy.HideBusy();
            
            // Key entry is unlocked again whatever the outcome; on success the settings controls
            // stay disabled until MessageTypesGot enables them.
            txtSecurityKey.IsEnabled = true;
            cmdValidateSecurityKey.Enabled = true;

            if (success)
            {
                lblKeyValid.Text = "The security key is valid! (" + name + ")";
                lblKeyValid.Visibility = Visibility.Visible;
                lblKeyInvalid.Visibility = Visibility.Collapsed;

                LoadCurrentSettingsFromServer();
            }



            else
            {
                lblKeyValid.Visibility = Visibility.Collapsed;
                lblKeyInvalid.Visibility = Visibility.Visible;
                // On failure both settings controls are given null and disabled, so they cannot be
                // edited against a key that failed.
                ctrlSendSettings.Populate(null);
                ctrlReceiveSettings.Populate(null);
                ctrlSendSettings.Enabled = false;
                ctrlReceiveSettings.Enabled = false;
            }
        }


        private void LoadCurrentSettingsFromServer()
        {
            FileExchangeService fes = new FileExchangeService();
            // Reads the key from the text box, which at this point still holds the key just
            // validated, since this runs in the same UI call as the result.
            fes.LoadTransferSetting(txtSecurityKey.Text, TransferSettingsLoaded);
        }
        private void TransferSettingsLoaded(TransferSettings setting, Exception error)
        {
            if (!this.Dispatcher.CheckAccess())
            {
                this.Dispatcher.Invoke((Action)delegate { this.TransferSettingsLoaded(setting, error); });
                return;
            }
            
            // With an error or no settings nothing changes, so the settings controls stay disabled
            // and no message is shown.
            if (error == null && setting != null)
            {
                Settings.AddSettingArray("FEKey", setting.FEKey, ',', true);
                // Kept for MessageTypesGot, which reads FEKey and both setting lists from it; this
                // must be assigned before the message type request completes.
                loadedSettings = setting;

                FileExchangeService fes = new FileExchangeService();
                fes.MessageTypes_Get(setting.FEKey, this.MessageTypesGot);
            }

        }


        public void MessageTypesGot(string[] messageTypes, bool success, Exception error)
        {
            if (!this.Dispatcher.CheckAccess())
            {
                this.Dispatcher.Invoke((Action)delegate { this.MessageTypesGot(messageTypes, success, error); });
                return;
            }

            // On failure the controls stay disabled as ValidateSecurityKey left them.
            if (success)
            {
                ctrlSendSettings.Enabled = true;
                ctrlReceiveSettings.Enabled = true;

                // FEKey and MessageTypes are set on each control before Populate runs for that
                // control.
                ctrlSendSettings.FEKey = loadedSettings.FEKey;
                ctrlReceiveSettings.FEKey = loadedSettings.FEKey;
                ctrlSendSettings.MessageTypes = messageTypes;
                ctrlReceiveSettings.MessageTypes = messageTypes;
                ctrlSendSettings.Populate(loadedSettings.SendSettings);
                ctrlReceiveSettings.Populate(loadedSettings.ReceiveSettings);
            }
        }
        #endregion Async


        private void Window_Closed(object sender, EventArgs e)
        {
            // Only a console start leads to service prompts; a GUI start, and any other value,
            // only marks ctrlInstallService as started from the GUI.
            switch (startedFrom)
            {
                case StartupType.Console:
                    ServiceManagement sm = new ServiceManagement();
                    // Three cases: installed and running offers a restart, installed but stopped
                    // offers a start, not installed offers an install; each action runs only when
                    // the user answers Yes.
                    if (sm.IsServiceInstalled())
                    {
                        if (sm.IsServiceRunning())
                        {
                            if (System.Windows.Forms.MessageBox.Show("The service automatically reloads settings every hour.\r\n\r\nYou can restart the service now, for instantly reload of configuration.\r\n\r\nDo you want to restart the service now?", "Restart service?", System.Windows.Forms.MessageBoxButtons.YesNo, System.Windows.Forms.MessageBoxIcon.Question) == System.Windows.Forms.DialogResult.Yes)
                            {
                                ServiceManagement.Restart();
                            }
                        }
                        else
                        {
                            if (System.Windows.Forms.MessageBox.Show("The service is not started!\r\nDo you want to start the service now?", "Start service?", System.Windows.Forms.MessageBoxButtons.YesNo, System.Windows.Forms.MessageBoxIcon.Question) == System.Windows.Forms.DialogResult.Yes)
                            {
                                ServiceManagement.Start();
                            }
                        }
                    }
                    else
                    {
                        if (System.Windows.Forms.MessageBox.Show("The service is not installed.\r\n\r\nDo you want to install the service now?", "Install service?", System.Windows.Forms.MessageBoxButtons.YesNo, System.Windows.Forms.MessageBoxIcon.Question) == System.Windows.Forms.DialogResult.Yes)
                        {
                            // Passes false to Install.
                            ServiceManagement.Install(false);
                        }
                    }
                    break;

                default:
                    ctrlInstallService.StartedFromGUI = true;
                    break;
            }
        }
    }
}
