/*
 * Shows one transfer setting in a panel: its path, its message type, a countdown to the next
 * sweep, and one status line per file. RefreshContent and MarkAsOkay can be called from any thread
 * because they re-run themselves on the UI thread. AddFileStatus changes the panel directly, so it
 * has to be called on the UI thread. The file list is cleared whenever the countdown passed in
 * reaches one second.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using FileExchangeService2015.FES;

namespace FileExchangeService2015.Controls
{
    /// <summary>
    /// Interaction logic for ActiveSendSetting.xaml
    /// </summary>
    public partial class ActiveSendSetting : UserControl
    {
        /// <summary>
        /// Holds the setting last passed to RefreshContent, and is null until the first refresh.
        /// </summary>
        public FES.TransferSetting Settings { get; internal set; }

        public bool ActAsWithMultipleInstances
        {
            get { return _ActAsWithMultipleInstances; }
            set
            {
                _ActAsWithMultipleInstances = value;

                // True gives a border of 1 on the left and bottom edges; false removes the border.
                this.bdrContent.BorderThickness = _ActAsWithMultipleInstances
                    ? new Thickness(1, 0, 0, 1)
                    : new Thickness(0, 0, 0, 0);
            }
        }
        /// <summary>
        /// The initializer does not run the setter, so the border stays as the XAML sets it until
        /// this property is assigned.
        /// </summary>
        private bool _ActAsWithMultipleInstances = true;

        public ActiveSendSetting()
        {
            InitializeComponent();
        }

        public void AddFileStatus(System.IO.FileInfo File, string Status)
        {
            TextBlock lblStatus = null;
            foreach (TextBlock lbl in this.pnlFilesHandled.Children)
            {
                // Each file keeps a single line, found by its "name: " prefix. For example,
                // "a.txt: detected" followed by status "sent" rewrites that same TextBlock to
                // "a.txt: sent" instead of adding a second line.
                if (lbl.Text.StartsWith(File.Name + ": "))
                {
                    lblStatus = lbl;
                    break;
                }
            }

            if (lblStatus == null)
            {
                lblStatus = new TextBlock();
                this.pnlFilesHandled.Children.Add(lblStatus);
            }

            // Only the exact lowercase strings "sent" and "detected" are shown green; any other
            // status, including a different case, is red.
            lblStatus.Foreground = (Status == "sent" || Status == "detected")
                ? Brushes.Green
                : Brushes.Red;
            lblStatus.Text = File.Name + ": " + Status;
        }

        public void RefreshContent(FES.TransferSetting settings, int secondsTillNextSweep)
        {
            if (this.Dispatcher.CheckAccess()) // called on UI thread
            {
                this.Settings = settings;

                this.lblPath.Text = settings.Path;
                this.lblMessageType.Text = settings.MessageType;
                this.lblSweepingIn.Text = secondsTillNextSweep.ToString() + " second(s)";
                // Clearing at one second means the list only holds the files reported during the
                // current sweep cycle.
                if (secondsTillNextSweep == 1) this.pnlFilesHandled.Children.Clear();
            }
            else
            {
                // Invoke is synchronous, so the calling thread waits until the UI thread has
                // applied the values.
                this.Dispatcher.Invoke(
                    new System.Action(() => RefreshContent(settings, secondsTillNextSweep)));
            }
        }

        public void MarkAsOkay()
        {
            if (this.Dispatcher.CheckAccess()) // called on UI thread
            {
                this.imgOkay.Visibility = Visibility.Visible;
            }
            else
            {
                this.Dispatcher.Invoke(
                    new System.Action(() => MarkAsOkay()));
            }
        }
    }
}
