/*
 * Edits one transfer setting in place: the control holds a FES.TransferSetting, shows its path,
 * message type, minimum file age and sweep interval, and writes each valid edit back into it.
 * Every edit handler ends in AttemptSave, which sends the whole setting under FEKey once all four
 * inputs report valid content. The reply goes to TransferSettingsSaved, which copies the returned
 * Id. RefreshLayout redraws everything from the held setting and reruns whenever Selected or Data
 * changes. Clicking the border marks the control selected and raises OnTransferSettingSelected.
 */
using System;
using System.IO;
using System.ServiceProcess;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;

namespace FileExchangeService2015.Controls
{
    /// <summary>
    /// Interaction logic for TransferSetting.xaml
    /// </summary>
    public partial class TransferSetting : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// Only affects the border and background colours chosen in RefreshLayout.
        /// </summary>
        private bool _selected = false;
        private FES.TransferSetting _ts = null;

        /// <summary>
        /// Creates a new setting with only Mode set; FEKey and _ts are assigned before
        /// InitializeComponent, so _ts is already non-null by the time the XAML is loaded.
        /// </summary>
        public TransferSetting(String feKey, String mode, String[] messageTypes)
        {
            FEKey = feKey;
            _ts = new FES.TransferSetting();
            _ts.Mode = mode;

            InitializeComponent();

            PopulateMessageTypes(messageTypes);
        }

        public TransferSetting(FES.TransferSetting ts, String feKey, String[] messageTypes)
        {
            FEKey = feKey;
            _ts = ts;

            InitializeComponent();

            PopulateMessageTypes(messageTypes);
        }

        public delegate void TransferSettingSelected(TransferSetting sender);
        public event TransferSettingSelected OnTransferSettingSelected;

        #region UI Interaction

        /// <summary>
        /// Rebuilds the items from scratch; null or empty input leaves the box empty, so
        /// RefreshLayout then selects nothing.
        /// </summary>
        private void PopulateMessageTypes(String[] messageTypes)
        {
            this.selMessageType.Items.Clear();

            if (messageTypes != null && messageTypes.Length > 0)
            {
                foreach (String msgType in messageTypes)
                {
                    ComboBoxItem item = new ComboBoxItem();
                    item.Content = msgType;
                    this.selMessageType.Items.Add(item);
                }
            }
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            txtPath.Filter = "^(?:[a-zA-Z]\\:(\\\\|\\/)|file\\:\\/\\/|\\\\\\\\|\\.(\\/|\\\\))([^\\\\\\/\\:\\*\\?\\<\\>\\\"\\|]+(\\\\|\\/){0,1})+$";
            RefreshLayout();
        }

        private void bdrContent_MouseDown(object sender, MouseButtonEventArgs e)
        {
            this.Selected = true;
            if (OnTransferSettingSelected != null) OnTransferSettingSelected(this);                
        }

        public void RefreshLayout()
        {
            // The comparison is case-sensitive: only exactly RECEIVE hides the file age fields and
            // shrinks the last grid column to zero; any other Mode, null included, shows them with
            // a 70-wide column.
            if (_ts.Mode == "RECEIVE")
            {
                txtMinFileAge.Visibility = System.Windows.Visibility.Collapsed;
                lblFileAge.Visibility = System.Windows.Visibility.Collapsed;
                this.gridContent.ColumnDefinitions[this.gridContent.ColumnDefinitions.Count - 1].Width = new GridLength(0);

                lblInterval.Text = "Interval:";
            }            
            else
            {
                txtMinFileAge.Visibility = System.Windows.Visibility.Visible;
                lblFileAge.Visibility = System.Windows.Visibility.Visible;
                this.gridContent.ColumnDefinitions[this.gridContent.ColumnDefinitions.Count - 1].Width = new GridLength(70);

                lblInterval.Text = "Sweep interval:";
            }

            txtPath.Text = _ts.Path;            
            txtMinFileAge.Text = _ts.MinimumFileAgeMS.ToString();
            txtSweepInterval.Text = _ts.SweepIntervalMS.ToString();

            // Selects the first item whose text matches MessageType ignoring case, with a null
            // MessageType compared as the empty string; if nothing matches, the previous selection
            // stays.
            foreach (ComboBoxItem i in this.selMessageType.Items)
            {
                if (i.Content.ToString().ToLower() == (_ts.MessageType == null ? "" : _ts.MessageType.ToLower()))
                {
                    this.selMessageType.SelectedItem = i;
                    break;
                }
            }

            if (_selected)
            {
                this.bdrContent.BorderBrush = Brushes.CornflowerBlue;
                this.bdrContent.Background = Brushes.AliceBlue;
            }
            else
            {
                this.bdrContent.BorderBrush = Brushes.White;
                this.bdrContent.Background = Brushes.White;
            }
        }

        private void txtPath_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            if (txtPath.IsContentOkay)
            {
                // The resolved UNC form is written back to the box before being stored, so
                // Data.Path holds the resolved text.
                txtPath.Text = MappedDriveResolver.ResolveToUNC(txtPath.Text);
                this.Data.Path = txtPath.Text;
            }

            // Runs even when this box is invalid; AttemptSave then sends nothing because it checks
            // all four inputs itself.
            AttemptSave();
        }

        private void selMessageType_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            if (selMessageType.IsContentOkay && selMessageType.SelectedItem != null)
            {
                this.Data.MessageType = (selMessageType.SelectedItem == null ? "" : ((ComboBoxItem)selMessageType.SelectedItem).Content.ToString());
            }

            AttemptSave();
        }

        private void txtSweepInterval_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            // int.Parse is reached only when the box reports valid content.
            if(txtSweepInterval.IsContentOkay)
                this.Data.SweepIntervalMS = int.Parse(txtSweepInterval.Text);
            
            AttemptSave();
        }

        private void txtMinFileAge_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            if (txtMinFileAge.IsContentOkay)
                this.Data.MinimumFileAgeMS = int.Parse(txtMinFileAge.Text);

            AttemptSave();
        }

        #endregion

        public void AttemptSave()
        {
            // Every save sends the whole Data object, not just the changed field, through a newly
            // created FileExchangeService.
            if(txtPath.IsContentOkay &&
                selMessageType.IsContentOkay &&
                txtMinFileAge.IsContentOkay &&
                txtSweepInterval.IsContentOkay)
            {
                FileExchangeService service = new FileExchangeService();
                service.UpdateTransferSetting(FEKey, this.Data, TransferSettingsSaved);
            }
        }

        /// <summary>
        /// The save callback may arrive off the UI thread, so doit runs this method again on the
        /// dispatcher. On error, Data is left unchanged and the user is told.
        /// </summary>
        private void TransferSettingsSaved(FES.TransferSetting setting, Exception error)
        {
            System.Action doit = () => TransferSettingsSaved(setting, error);

            if (!this.Dispatcher.CheckAccess())
            {
                this.Dispatcher.Invoke(doit);
            }
            else
            {
                if (error == null)
                {
                    // Only the Id is taken from the returned setting, so later saves of this Data
                    // carry that Id.
                    this.Data.Id = setting.Id;
                }
                else
                {
                    System.Windows.Forms.MessageBox.Show(
                        "The setting could not be saved!\r\n\r\n" + error.Message,
                        "Not saved!",
                        System.Windows.Forms.MessageBoxButtons.OK,
                        System.Windows.Forms.MessageBoxIcon.Error);
                }
            }
        }

        #region Properties

        /// <summary>
        /// Setting it redraws the control, which switches the border and background colours.
        /// </summary>
        public bool Selected
        {
            get { return this._selected; }
            set 
            {
                this._selected = value;
                RefreshLayout();
            }
        }

        public string FEKey { get; set; }

        /// <summary>
        /// Replacing the setting redraws every field from it; the value must not be null because
        /// RefreshLayout reads its Mode and other fields.
        /// </summary>
        public FES.TransferSetting Data
        {
            get
            {
                return this._ts;
            }
            set
            {
                this._ts = value;
                RefreshLayout();
            }
        }

        #endregion

        private void cmdPathBrowse_Click(object sender, EventArgs e)
        {
            System.Windows.Forms.FolderBrowserDialog dlg = new System.Windows.Forms.FolderBrowserDialog();

            // Any exception from presetting the start folder is ignored, and the dialog still
            // opens.
            try { dlg.SelectedPath = txtPath.Text; }
            catch { }

            System.Windows.Forms.DialogResult result = dlg.ShowDialog();

            if (result == System.Windows.Forms.DialogResult.OK)
            {
                // Setting the box text fires txtPath_TextChanged, which validates, stores and
                // tries to save the chosen folder.
                String path = MappedDriveResolver.ResolveToUNC(dlg.SelectedPath);
                this.txtPath.Text = path;
            }

            dlg.Dispose();
        }
    }
}
