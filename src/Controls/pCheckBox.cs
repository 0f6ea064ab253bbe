namespace FileExchangeService2015.Controls
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media;
    using System.Windows.Input;

    /// <summary>
    /// A checkbox with extended functionality
    /// </summary>
    public class pCheckBox : CheckBox
    {
        // ================================ EVENTS ================================ //
        public event EventHandler ValidationChanged;
        // ============================= DEPENDENCY PROPERTIES ============================= //
        // Both callbacks run however the value is set (code, binding, style or markup), so each
        // change refreshes the layout.
        public static readonly DependencyProperty ValidationRequiredProperty = DependencyProperty.Register("ValidationRequired", typeof(bool), typeof(pCheckBox), new PropertyMetadata(false, OnValidationRequiredChanged));
        /// <summary>
        /// Validated only gates the "Verify" border and the red highlight while ValidationRequired
        /// is true; once required, the user must either toggle the box or click the border before
        /// it clears.
        /// </summary>
        public static readonly DependencyProperty ValidatedProperty = DependencyProperty.Register("Validated", typeof(bool), typeof(pCheckBox), new PropertyMetadata(false, OnValidatedChanged));
        public static readonly DependencyProperty InnerBorderBrushProperty = DependencyProperty.Register("InnerBorderBrush", typeof(Brush), typeof(pCheckBox));
        // ============================= PUBLIC PROPERTIES ============================= //
        // ========================= IS CHECKED ========================= //
        public new bool? IsChecked { get { return base.IsChecked; } 
        // Hides CheckBox.IsChecked so code setting it through this type refreshes at once; a set
        // made through a CheckBox reference or a binding skips this setter, and only the
        // Checked/Unchecked handlers refresh then.
        set { base.IsChecked = value; RefreshLayout(); }
        }
        // ========================= VALIDATED ========================= //
        public bool Validated {
            get { return (bool)GetValue(ValidatedProperty); }
            set { SetValue(ValidatedProperty, value); }
        }
        private static void OnValidatedChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) {
            pCheckBox box = (pCheckBox)d;
            // Raised on every change, but only while validation is required; the EventArgs passed
            // is null, so handlers must not read it.
            if(box.ValidationRequired && box.ValidationChanged != null) box.ValidationChanged(box, null);
            box.RefreshLayout();
        }
        // ========================= CONTENT OKAY ========================= //
        public bool IsContentOkay {
            get {
                // A disabled box never blocks validation of its form, whatever its checked state.
                if(!IsEnabled) return true;                                 // If the control is not enabled, set as okay
                if(IsRequired) {                                            // If a value is required from the checkbox
                    // Only true passes; null (indeterminate) counts the same as false.
                    return IsChecked == true;                                   // Return true if the checkbox has been checked
                }                                                           // End of check
                else return true;                                           // If a value is not required from the checkbox, set as okay
            }
        }
        // ========================= IS REQUIRED ========================= //
        private bool _IsRequired = false;       // Local variable to store _IsRequired state
        /// <summary>
        /// Gets or sets if the control requires the checkbox to be checked for IsContentOkay
        /// </summary>
        public bool IsRequired {
            get { return _IsRequired; }
            // Plain field rather than a dependency property, so it cannot be bound or styled; the
            // refresh shows the red border straight away when the box is left unchecked.
            set { _IsRequired = value; RefreshLayout(); }
        }
        // ========================= VALIDATIONREQUIRED ========================= //
        public bool ValidationRequired {
            get { return (bool)GetValue(ValidationRequiredProperty); }
            set { SetValue(ValidationRequiredProperty, value); }
        }
        private static void OnValidationRequiredChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) {
            pCheckBox box = (pCheckBox)d;
            // Switching validation on always resets it to not validated, even if it was
            // validated before; switching it off keeps the old Validated value.
            if((bool)e.NewValue == true)        // If validation is requried..
            box.Validated = false;              // Set as not validated..
            box.RefreshLayout();
        }
        // ========================= INNER BORDER BRUSH ========================= //
        public Brush InnerBorderBrush {
            get { return (Brush)GetValue(InnerBorderBrushProperty); }
            set { SetValue(InnerBorderBrushProperty, value); }
        }
        // ============================= CONSTRUCTOR ============================= //
        /// <summary>
        /// Create new extended checkbox control
        /// </summary>
        public pCheckBox() {
            // Template parts only exist after the template is applied, so the border hookup waits
            // for Loaded.
            this.Loaded += new RoutedEventHandler(pCheckBox_Loaded);            // Add loaded handler
            this.Checked += new RoutedEventHandler(pCheckBox_CheckedChanged);   // Add checked handler
            this.Unchecked += new RoutedEventHandler(pCheckBox_CheckedChanged); // Add unchecked handler
        }
        // ============================= PRIVATE FUNCTIONS ============================= //
        private void pCheckBox_CheckedChanged(object sender, RoutedEventArgs e) {
            // Any check or uncheck by the user counts as validation, so a required box needs no
            // separate confirm click.
            if(ValidationRequired)              // If validation is requried..
            Validated = true;                   // Set as validated..
            RefreshLayout();                    // Refresh layout
        }
        // ========================= ON CONTROL LOADED ========================= //
        /// <summary>
        /// Event handler called when the control is loaded
        /// </summary>
        private void pCheckBox_Loaded(object sender, EventArgs e) {
            if(Template != null) {              // If there is a template to search within
                Border bdr = Template.FindName("PART_VerifyContent", this) as Border; // Find the border representing the action
                // Loaded can fire more than once, for example when the control is re-parented, so
                // the handler is removed before it is added and the border holds it only once.
                if(bdr != null) { bdr.MouseDown -= b_MouseDown; bdr.MouseDown += new MouseButtonEventHandler(b_MouseDown); } // Add mouse down event handler
            }                                   // End of template
            RefreshLayout();                    // Refresh layout
        }
        // ========================= ON MOUSE DOWN ========================= //
        /// <summary>
        /// Event handler called when the user clicks on the box holding the "Verify" text
        /// </summary>
        private void b_MouseDown(object sender, MouseButtonEventArgs e) {
            Validated = true;                   // Take action
            // Stops the click from bubbling to the CheckBox, so clicking "Verify" does not also
            // toggle the check state.
            e.Handled = true;                   // Mark event as handled
            RefreshLayout();                    // Refresh layout
        }
        // ========================= REFRESH LAYOUT ========================= //
        /// <summary>
        /// Will refresh the layout based on the state of the checkbox
        /// </summary>
        public void RefreshLayout() {
            if(IsEnabled) {                                         // If the control is enabled
                {                                                       // Take required action
                    if(Template != null) {                                  // If there is a template to search within
                        // Returns null before the template is applied or when a custom template
                        // has no PART_VerifyContent border, in which case only the inner brush
                        // changes.
                        Border bdr = Template.FindName("PART_VerifyContent", this) as Border; // Find the border representing the action
                        if(bdr != null)                 // If the border was found..
                        bdr.Visibility = !Validated && ValidationRequired ? Visibility.Visible : Visibility.Collapsed; // Show / hide border
                    }                                       // End of template
                    // IsRequired wins over validation: an unchecked required box stays red even
                    // after it is validated.
                    if(IsRequired && IsChecked != true) InnerBorderBrush = Brushes.Red; // Highlight check box
                    else if(ValidationRequired && !Validated) InnerBorderBrush = Brushes.Red; // Highlight check box
                    else InnerBorderBrush = new SolidColorBrush(Color.FromArgb(69, 0, 0, 0)); // Hide special border
                }                                                       // End of take required action block
            }                                                       // End of enabled
            else InnerBorderBrush = new SolidColorBrush(Color.FromArgb(69, 0, 0, 0));       // If the control is not enabled, hide special border
        }                                                       // End of function
    }
}
