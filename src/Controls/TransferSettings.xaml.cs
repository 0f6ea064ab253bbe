/*
 * Shows one row control per transfer setting and keeps track of which row is selected. Populate
 * rebuilds the rows from a list. The add button appends a row built from the current key, mode and
 * message types. The remove button asks the exchange service to delete the selected row's setting.
 * Each row raises a selection event, which clears the other rows and records the sender in
 * _selected. The delete callback runs on the dispatcher thread before it removes the matching row,
 * because it can arrive on another thread. FEKey and MessageTypes must be set before Populate or
 * an add, since every new row is built from them.
 */
using System;
using System.Collections.Generic;
using System.Windows.Controls;

namespace FileExchangeService2015.Controls
{
    /// <summary>
    /// Lists the transfer settings of one mode ("SEND" or "RECEIVE") for one key, one
    /// TransferSetting row each. Rows save themselves; this control adds and removes them.
    /// </summary>
    public partial class TransferSettings : UserControl
    {
        private string _mode;
        /// <summary>
        /// The row that last reported itself selected, and the only one the remove button acts on.
        /// It is reset when the rows are rebuilt or when its own row is removed.
        /// </summary>
        private TransferSetting _selected = null;

        public TransferSettings()
        {
            InitializeComponent();
        }

        public string FEKey { get; set; }
        public string[] MessageTypes { get; set; }

        public string Mode
        {
            get { return _mode; }
            set
            {
                _mode = value;
                // Any value other than "SEND", null included, gives the receive header.
                lblHeader.Text = (_mode == "SEND" ? "Send settings" : "Receive settings");
            }
        }

        public bool Enabled
        {
            get { return IsEnabled; }
            set { IsEnabled = value; }
        }

        /// <summary>
        /// Shows one row per setting; null clears the list.
        /// </summary>
        public void Populate(List<FES.TransferSetting> settings)
        {
            pnlSettings.Children.Clear();
            _selected = null;
            if (settings != null)
            {
                // Rows for stored settings get the key and types but not this control's Mode; the
                // setting carries its own.
                foreach (FES.TransferSetting ts in settings) AddRow(new TransferSetting(ts, FEKey, MessageTypes));
            }
        }

        private void AddRow(TransferSetting row)
        {
            // The handler is attached to loaded and added rows alike, so every row takes part in
            // the single selection.
            row.OnTransferSettingSelected += new TransferSetting.TransferSettingSelected(row_OnTransferSettingSelected);
            pnlSettings.Children.Add(row);
        }

        private void row_OnTransferSettingSelected(TransferSetting sender)
        {
            foreach (TransferSetting row in pnlSettings.Children)
            {
                // Only the other rows are cleared; the sender's own Selected state is left to the
                // row itself.
                if (row != sender && row.Selected) row.Selected = false;
            }
            _selected = sender;
        }

        private void cmdAdd_Click(object sender, EventArgs e)
        {
            AddRow(new TransferSetting(FEKey, Mode, MessageTypes));
        }

        private void cmdRemove_Click(object sender, EventArgs e)
        {
            // With nothing selected the button does nothing, and no service call is made.
            if (_selected == null) return;
            FileExchangeService service = new FileExchangeService();
            service.DeleteTransferSetting(FEKey, _selected.Data, TransferSettingDeleted);
        }

        /// <summary>
        /// The row goes only once the exchange service has removed its setting.
        /// </summary>
        private void TransferSettingDeleted(FES.TransferSetting setting, bool success, Exception error)
        {
            if (!this.Dispatcher.CheckAccess())
            {
                // Invoke blocks this thread until the dispatcher has run the same method again,
                // where CheckAccess is true and the removal goes ahead.
                this.Dispatcher.Invoke((Action)delegate { this.TransferSettingDeleted(setting, success, error); });
                return;
            }

            if (!success) return;
            foreach (TransferSetting row in pnlSettings.Children)
            {
                // A row is found only if its Data is the same setting that the callback reports.
                if (row.Data == setting)
                {
                    // Clearing the selection keeps a later remove from sending a setting whose row
                    // is already gone.
                    if (row == _selected) _selected = null;
                    pnlSettings.Children.Remove(row);
                    // Leaving the loop at once matters, because Children has just changed under
                    // the running foreach.
                    break;
                }
            }
        }
    }
}
