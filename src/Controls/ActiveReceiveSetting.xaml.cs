namespace FileExchangeService2015.Controls
{
    using System;
    using System.Windows.Controls;
    using System.Windows;

    /// <summary>
    /// Represents an active receive setting
    /// </summary>
    public partial class ActiveReceiveSetting : UserControl
    {
        /// <summary>
        /// The transfer setting current displayed
        /// </summary>
        public FileExchangeService2015.FES.TransferSetting Settings { get; internal set; }
        // ============================= FIELDS AND VARIABLES ============================= //
        bool _ActAsWithMultipleInstances = true;
        // ============================= PROPERTIES ============================= //
        public bool ActAsWithMultipleInstances { get { return _ActAsWithMultipleInstances; } 
        // bdrContent exists only after InitializeComponent, so this setter must not be used from
        // field initializers; with a single instance, the left and bottom separator lines are
        // dropped.
        set { _ActAsWithMultipleInstances = value; bdrContent.BorderThickness = _ActAsWithMultipleInstances ? new Thickness(1, 0, 0, 1) : new Thickness(0); }
        }
        // ============================= CONSTRUCTOR ============================= //
        /// <summary>
        /// Create new instance of an active receive setting
        /// </summary>
        public ActiveReceiveSetting() {
            // Required to initialize variables
            InitializeComponent();
        }
        // ============================= PUBLIC FUNCTIONS ============================= //
        /// <summary>
        /// Refreshes the content - ensures that THIS is executed on the UI thread
        /// </summary>
        /// <param name="settings">Settings</param>
        /// <param name="secondsTillNextDownload">Seconds until next download</param>
        public void RefreshContent(FileExchangeService2015.FES.TransferSetting settings, int secondsTillNextDownload) {
            // Invoke is synchronous, so the calling worker thread blocks until the UI thread has
            // applied the values; if the UI thread is itself waiting on that worker, this
            // deadlocks.
            if(!Dispatcher.CheckAccess()) Dispatcher.Invoke((Action)(() => { // Check if this is the UI thread - if not, invoke to UI thread (and wait for completion)
                RefreshContent(settings, secondsTillNextDownload);      // Call refresh method again, this time it should pass since this will be the UI thread
            }));                                                    // End of invoke and delegate
            else {                                                  // Else, this IS the UI thread
                Settings = settings;                                    // Store settings
                // settings must not be null; the null reference exception would surface on the UI
                // thread, and through Invoke back to the caller.
                lblPath.Text = settings.Path;                           // Update path details
                lblMessageType.Text = settings.MessageType;             // Update message type
                // The count is shown as given; 90 renders as "90 second(s)", with no conversion to
                // minutes.
                lblSweepingIn.Text = secondsTillNextDownload + " second(s)"; // Update sweeping interval
            }                                                       // END IF THIS IS THE UI THREAD
        }
        /// <summary>
        /// Mark the settings as okay
        /// </summary>
        public void MarkAsOkay() {
            // Once shown, the image is never hidden again by this control, so a later failure has
            // to be shown some other way.
            if(!Dispatcher.CheckAccess()) Dispatcher.Invoke((Action)(() => { // Check if this is the UI thread - if not, invoke to UI thread (and wait for completion)
                MarkAsOkay();                                           // Call MarkAsOkay method again, this time it should pass since this will be the UI thread
            }));                                                    // End of invoke and delegate
            else imgOkay.Visibility = System.Windows.Visibility.Visible; // Show "okay" image
        }
    }
}
