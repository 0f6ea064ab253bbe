/*
 * A DatePicker that colours its inner border to show whether a date is missing, still waiting for
 * confirmation, or acceptable. It shows a template part named PART_VerifyContent while
 * confirmation is pending. Setting Validated, ValidationRequired, IsRequired or IsEnabled updates
 * that part or the brushes. Selecting a date, typing, or clicking the part marks the value
 * confirmed when the content is acceptable, and RefreshLayout then recolours the borders.
 * ValidationChanged is raised only while ValidationRequired is true.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Input;
using System.Diagnostics;

namespace FileExchangeService2015.Controls
{
    public class pDatePicker : DatePicker
    {
        #region DependencyProperty Definitions
        /// <summary>
        /// These are registered without metadata, so the brushes default to null and the bool
        /// properties to false.
        /// </summary>
        public static readonly DependencyProperty OuterBorderBrushProperty =
            DependencyProperty.Register(
                "OuterBorderBrush", typeof(Brush), typeof(pDatePicker), null);
        public static readonly DependencyProperty InnerBorderBrushProperty =
            DependencyProperty.Register(
                "InnerBorderBrush", typeof(Brush), typeof(pDatePicker), null);
        public static readonly DependencyProperty FilterProperty =
            DependencyProperty.Register(
                "Filter", typeof(string), typeof(pDatePicker), null);
        public static readonly DependencyProperty ValidationRequiredProperty =
            DependencyProperty.Register(
                "ValidationRequired", typeof(bool), typeof(pDatePicker), null);
        public static readonly DependencyProperty ValidatedProperty =
            DependencyProperty.Register(
                "Validated", typeof(bool), typeof(pDatePicker), null);
        #endregion

        #region Properties
        #region Events
        public event EventHandler ValidationChanged;
        #endregion

        #region Does wrapping
        /// <summary>
        /// While IsContentOkay is false the setter stores nothing, touches no part and raises no
        /// event; it only writes a debug message.
        /// </summary>
        public bool Validated
        {
            get { return (bool)GetValue(ValidatedProperty); }
            set
            {
                if (IsContentOkay)
                {
                    SetValue(ValidatedProperty, value);
                    if (Template != null)
                    {
                        Border b = this.Template.FindName("PART_VerifyContent", this) as Border;
                        // The part is visible only when the value is false, validation is required
                        // and the control is enabled.
                        if (b != null) b.Visibility = !(value || !ValidationRequired || !IsEnabled) ? Visibility.Visible : Visibility.Collapsed;
                    }
                    // The event is raised on every accepted assignment, even one that does not
                    // change the value, and it carries null event arguments.
                    if (ValidationChanged != null && ValidationRequired) ValidationChanged(this, null);
                }
                else Debug.Write("Content is not valid!");
            }
        }
        public bool ValidationRequired
        {
            get { return (bool)GetValue(ValidationRequiredProperty); }
            set
            {
                SetValue(ValidationRequiredProperty, value);
                // A new requirement resets confirmation, but only if the content is acceptable.
                // For example, with IsRequired set and no date, Validated keeps its old value.
                if (value) Validated = false;
                if (Template != null)
                {
                    Border b = this.Template.FindName("PART_VerifyContent", this) as Border;
                    if (b != null) b.Visibility = value && IsEnabled ? Visibility.Visible : Visibility.Collapsed;
                }
            }
        }
        /// <summary>
        /// False only when IsRequired is true and no date is selected.
        /// </summary>
        public bool IsContentOkay
        {
            get { return (SelectedDate != null || (SelectedDate == null && !IsRequired)); }
        }
        public Brush OuterBorderBrush
        {
            get { return (Brush)GetValue(OuterBorderBrushProperty); }
            set { SetValue(OuterBorderBrushProperty, value); }
        }
        public Brush InnerBorderBrush
        {
            get { return (Brush)GetValue(InnerBorderBrushProperty); }
            set { SetValue(InnerBorderBrushProperty, value); }
        }
        #endregion

        #region Does not wrap
        /// <summary>
        /// Hides the base member with new. Only assignments through a pDatePicker-typed reference
        /// run RefreshLayout; assignments through a DatePicker reference go straight to
        /// base.IsEnabled.
        /// </summary>
        public new bool IsEnabled
        {
            get { return base.IsEnabled; }
            set { base.IsEnabled = value; RefreshLayout(); }
        }
        bool _IsRequired = false;
        /// <summary>
        /// Not a dependency property, so it cannot be bound or styled; setting it recolours the
        /// borders straight away.
        /// </summary>
        public bool IsRequired
        {
            get { return _IsRequired; }
            set { _IsRequired = value; RefreshLayout(); }
        }
        #endregion
        #endregion

        #region Constructor
        public pDatePicker() : base()
        {
            this.TextInput += new TextCompositionEventHandler(OnTextChanged);
            SelectedDateChanged += new EventHandler<SelectionChangedEventArgs>(pDatePicker_SelectedDateChanged);
            this.Loaded += new RoutedEventHandler(pDatePicker_Loaded);
        }
        #endregion

        #region Events
        /// <summary>
        /// Template parts exist only once the template is applied, so the click handler is hooked
        /// here rather than in the constructor; it is removed first, so a reload adds it only once.
        /// </summary>
        private void pDatePicker_Loaded(object sender, EventArgs e)
        {
            if (Template != null)
            {
                Border b = this.Template.FindName("PART_VerifyContent", this) as Border;
                if (b != null) { b.MouseDown -= b_MouseDown; b.MouseDown += new MouseButtonEventHandler(b_MouseDown); }
            }

            // Brushes are null until this runs, because the dependency properties have no default
            // brush.
            RefreshLayout();
        }

        private void b_MouseDown(object sender, MouseButtonEventArgs e)
        {
            Validated = true;
            RefreshLayout();
        }

        /// <summary>
        /// The checks are ordered so that red takes precedence. For example, with IsRequired true
        /// and no date, IsContentOkay is false and the border is red. After a date is chosen and
        /// confirmed, the border turns green. With neither IsRequired nor ValidationRequired set,
        /// it uses the faint default.
        /// </summary>
        public void RefreshLayout()
        {
            if (IsEnabled)
            {
                if (Template != null)
                {
                    Border b = this.Template.FindName("PART_VerifyContent", this) as Border;
                    // Uses the stored Validated value; unlike the Validated setter, it does not
                    // look at IsEnabled here because this branch runs only when enabled.
                    if (b != null) b.Visibility = !Validated && ValidationRequired ? Visibility.Visible : Visibility.Collapsed;
                }

                this.OuterBorderBrush = new SolidColorBrush(Color.FromArgb(180, 255, 255, 255));
                // Red means either no date where one is required, or confirmation still pending.
                if (!IsContentOkay || (ValidationRequired && !Validated))
                {
                    this.InnerBorderBrush = Brushes.Red;
                }
                else if (IsContentOkay && IsRequired)
                {
                    // Opaque green appears only on required fields that are filled and confirmed.
                    this.InnerBorderBrush = new SolidColorBrush(Color.FromArgb(255, 0, 190, 0));
                }
                else this.InnerBorderBrush = new SolidColorBrush(Color.FromArgb(69, 0, 0, 0));
            }
            else
            {
                // A disabled picker always uses the neutral brushes, whatever its content or
                // confirmation state.
                this.OuterBorderBrush = new SolidColorBrush(Color.FromArgb(180, 255, 255, 255));
                this.InnerBorderBrush = new SolidColorBrush(Color.FromArgb(69, 0, 0, 0));
            }
        }

        private void OnTextChanged(object sender, EventArgs e)
        {
            // Input counts as confirmation only when confirmation is required and the content is
            // acceptable; otherwise only the colours are refreshed.
            if (IsContentOkay && ValidationRequired) Validated = true;
            RefreshLayout();
        }

        private void pDatePicker_SelectedDateChanged(object sender, SelectionChangedEventArgs e)
        {
            // Reacts to selection the same way as typing, so choosing a date can confirm it in one
            // step.
            if (IsContentOkay && ValidationRequired) Validated = true;
            RefreshLayout();
        }
        #endregion
    }
}
