/*
 * Shows one service controller as a WPF control: its account name, plus the active send and
 * receive setting rows held in pnlSending and pnlReceiving, with an optional selection highlight.
 * RefreshLayout copies state from the controller and from the ActAsWithMultipleInstances flag into
 * the label, the child rows and the selection border. RefreshLayout and RemoveSetting can be
 * called from any thread because each first re-invokes itself on the dispatcher. A left click
 * toggles IsSelected, which repaints through RefreshLayout and then raises OnSelectionChanged.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace FileExchangeService2015.Controls
{
    public partial class TSInstance : UserControl
    {
        public delegate void SelectionChanged(TSInstance sender);
        public event SelectionChanged OnSelectionChanged;

        ServiceController _Controller;
        System.Windows.Media.SolidColorBrush SelectedBackground = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(218, 242, 255));
        System.Windows.Media.SolidColorBrush SelectedBorder = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(127, 203, 242));

        bool _IsSelected = false;
        public bool IsSelected
        {
            get { return _IsSelected; }
            // Every assignment repaints, even when the value is unchanged.
            set { _IsSelected = value; RefreshLayout(); }
        }

        public ServiceController Controller
        {
            get { return _Controller; }
            // Unlike IsSelected, setting the controller does not refresh the control; call
            // RefreshLayout afterwards for the label to update.
            set { _Controller = value; }
        }

        public bool ActAsWithMultipleInstances
        {
            // Has no backing field: the visibility of cmdDetails is the flag, and setting it does
            // not repaint or update child rows until RefreshLayout runs.
            get { return cmdDetails.Visibility == Visibility.Visible; }
            set { cmdDetails.Visibility = (value ? Visibility.Visible : Visibility.Collapsed); }
        }

        public TSInstance()
        {
            this.InitializeComponent();
            RefreshLayout();
        }
        public TSInstance(ServiceController controller)
        {
            this.InitializeComponent();
            this.Controller = controller;
            RefreshLayout();
        }

        public void RefreshLayout()
        {
            // Invoke blocks until the UI thread has run the call, so callers on other threads see
            // the updated control on return.
            if (!this.Dispatcher.CheckAccess())
            {
                this.Dispatcher.Invoke((Action)delegate { this.RefreshLayout(); });
                return;
            }

            if (Controller != null)
            {
                // A null or empty AccountName falls back to the key, for example AccountName ""
                // with FEKey "K1" shows "K1".
                lblAccountName.Text = (Controller.AccountName == "" || Controller.AccountName == null ? Controller.FEKey : Controller.AccountName);

                // The foreach variable is typed, so each panel must hold only rows of the matching
                // type or the cast throws.
                foreach (ActiveSendSetting s in pnlSending.Children)
                    s.ActAsWithMultipleInstances = ActAsWithMultipleInstances;

                foreach (ActiveReceiveSetting s in pnlReceiving.Children)
                    s.ActAsWithMultipleInstances = ActAsWithMultipleInstances;
            }


            // The highlight appears only in multi-instance mode; in single mode the border is
            // cleared but the background is left as it was.
            if (ActAsWithMultipleInstances)
            {
                bdrSelection.Background = (IsSelected ? SelectedBackground : System.Windows.Media.Brushes.Transparent);
                if (IsSelected)
                {
                    bdrSelection.BorderBrush = SelectedBorder;
                    bdrSelection.CornerRadius = new CornerRadius(3);
                }
                else
                {
                    bdrSelection.BorderBrush = System.Windows.Media.Brushes.Transparent;
                    bdrSelection.CornerRadius = new CornerRadius(0);
                }
            }
            else
            {
                bdrSelection.BorderBrush = System.Windows.Media.Brushes.Transparent;
                bdrSelection.CornerRadius = new CornerRadius(0);
            }
        }
        public void RefreshListBackgroundColors()
        {

        }
        public void ExitForUpdate()
        {

        }

        public void RemoveSetting(FES.TransferSetting setting)
        {
            if (!this.Dispatcher.CheckAccess())
            {
                this.Dispatcher.Invoke((Action)delegate { this.RemoveSetting(setting); });
                return;
            }

            // Removal happens inside the loop, so the break is needed to stop enumerating a
            // collection that just changed; only the first row with a matching Id in each panel is
            // removed.
            foreach (ActiveSendSetting row in pnlSending.Children)
            {
                if (row.Settings.Id == setting.Id)
                {
                    pnlSending.Children.Remove(row);
                    break;
                }
            }
            foreach (ActiveReceiveSetting row in pnlReceiving.Children)
            {
                if (row.Settings.Id == setting.Id)
                {
                    pnlReceiving.Children.Remove(row);
                    break;
                }
            }
        }


        private void cmdDetails_Expanded(object sender, RoutedEventArgs e)
        {
            // Skipped while gridContents is still null.
            if (gridContents != null)
                gridContents.Visibility = Visibility.Visible;
        }
        private void cmdDetails_Collapsed(object sender, RoutedEventArgs e)
        {
            if (gridContents != null)
                gridContents.Visibility = Visibility.Collapsed;
        }

        private void UserControl_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            IsSelected = !IsSelected;
            // Raised after the new selection state is set and painted, so handlers can read
            // sender.IsSelected.
            if (OnSelectionChanged != null)
                OnSelectionChanged(this);
        }
    }
}
