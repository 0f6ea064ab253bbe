/*
 * A TextBox that grades its text against an optional regular-expression Filter and an IsRequired
 * flag, and can also demand a confirmation through ValidationRequired and Validated. RefreshLayout
 * turns that state into outer, inner and background brushes exposed as dependency properties, the
 * visibility of a template part named PART_VerifyContent, and an error tooltip. Text changes,
 * focus changes, Loaded and most setters call RefreshLayout, so the look follows the state.
 * Clicking PART_VerifyContent sets Validated, and passing text confirms itself in OnTextChanged
 * while confirmation is required.
 */
using System;
using System.Diagnostics;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace FileExchangeService2015.Controls {
    public class pTextBox : TextBox {
        //Valid Functions
        private string _ToolTipText = "";

        /// <summary>
        /// Raised with null args after Validated accepts a value, and only while ValidationRequired
        /// is true.
        /// </summary>
        public event EventHandler ValidationChanged;

        /// <summary>
        /// NoContent means the text is empty or whitespace only; FilterOkay takes the value 2
        /// implicitly.
        /// </summary>
        public enum FilterMatch {
            NoContent = 0,
            FilterFailed = 1,
            FilterOkay
        }
        public bool Validated {
            get { return (bool)GetValue(ValidatedProperty); }
            set {
                // The new value is stored only when the content passes, or when the box is
                // required and the filter has not failed. A required box with blank text passes
                // the second test, while text failing the filter is refused with only a debug
                // message. The layout refreshes either way.
                if (IsContentOkay || (IsRequired && FilterRequirementsMet != FilterMatch.FilterFailed)) {
                    SetValue(ValidatedProperty, value);
                    //Validated
                    if (ValidationChanged != null && ValidationRequired) ValidationChanged(this, null);
                } else { Debug.Write("Content is not valid!"); }
                RefreshLayout();
            }
        }

        public bool ValidationRequired {
            get { return (bool)GetValue(ValidationRequiredProperty); }
            set {
                SetValue(ValidationRequiredProperty, value);
                // Turning confirmation on resets Validated through its setter, so the reset obeys
                // that setter's guard and may raise ValidationChanged.
                if (value) Validated = false;
                RefreshLayout();
            }
        }

        private bool _IsRequired = false;
        public bool IsRequired {
            get { return _IsRequired; }
            set { _IsRequired = value; RefreshLayout(); }
        }

        public FilterMatch FilterRequirementsMet {
            get {
                // A null, empty or malformed Filter means no filter, so any non-blank text counts
                // as FilterOkay. Otherwise IsMatch looks for a match anywhere in the untrimmed
                // text, so the filter \d+ accepts "a1" unless anchored as ^\d+$.
                if (IsValidRegex(Filter)) {
                    if (Text.Trim() != "") {
                        return System.Text.RegularExpressions.Regex.IsMatch(Text, Filter) ? FilterMatch.FilterOkay : FilterMatch.FilterFailed;
                    } else
                        return FilterMatch.NoContent;
                } else
                    return Text.Trim() != "" ? FilterMatch.FilterOkay : FilterMatch.NoContent;
            }
        }

        private static bool IsValidRegex(string pattern) {
            if (string.IsNullOrEmpty(pattern)) return false;
            try {
                // Matching against the empty string is enough to parse the pattern; an
                // ArgumentException from the parser marks it invalid.
                Regex.Match("", pattern, RegexOptions.IgnoreCase | RegexOptions.Multiline | RegexOptions.Singleline | RegexOptions.CultureInvariant);
            } catch (ArgumentException) { return false; }
            return true;
        }

        //Valid Properties
        public new string Text {
            // Setting through this property refreshes at once; typed edits reach RefreshLayout
            // through the TextChanged handler instead.
            get { return base.Text; }
            set { base.Text = value; RefreshLayout(); }
        }

        public new bool IsEnabled {
            // A change made through this property restyles the box, and RefreshLayout switches to
            // the neutral disabled look.
            get { return base.IsEnabled; }
            set { base.IsEnabled = value; RefreshLayout(); }
        }

        public bool IsContentOkay {
            get {
                // A disabled box always counts as passing.
                if (!IsEnabled) return true;
                FilterMatch f = FilterRequirementsMet;
                // Empty is acceptable only when the box is not required.
                return (f == FilterMatch.FilterOkay || (f == FilterMatch.NoContent && !IsRequired));
            }
        }

        public string Filter {
            // Registered without metadata, so it starts null, which FilterRequirementsMet treats
            // as no filter.
            get { return (string)GetValue(FilterProperty); }
            set { SetValue(FilterProperty, value); RefreshLayout(); }
        }

        private String _filterErrorMessage;
        /// <summary>
        /// The tooltip text RefreshLayout shows for failing or required-empty input; when it is
        /// null or empty, the tooltip is hidden instead.
        /// </summary>
        public string FilterErrorMessage { get => _filterErrorMessage; set => _filterErrorMessage = value; }
        /// <summary>
        /// These three brushes carry no logic here; RefreshLayout assigns them new instances on
        /// every call.
        /// </summary>
        public System.Windows.Media.Brush OuterBorderBrush {
            get { return (System.Windows.Media.Brush)GetValue(OuterBorderBrushProperty); }
            set { SetValue(OuterBorderBrushProperty, value); }
        }

        public System.Windows.Media.Brush InnerBorderBrush {
            get { return (System.Windows.Media.Brush)GetValue(InnerBorderBrushProperty); }
            set { SetValue(InnerBorderBrushProperty, value); }
        }

        public System.Windows.Media.Brush TextBoxBackgroundBrush {
            get { return (System.Windows.Media.Brush)GetValue(TextBoxBackgroundBrushProperty); }
            set { SetValue(TextBoxBackgroundBrushProperty, value); }
        }

        //Valid Dependency Properties
        public static readonly DependencyProperty OuterBorderBrushProperty = DependencyProperty.Register("OuterBorderBrush", typeof(System.Windows.Media.Brush), typeof(pTextBox), null);
        public static readonly DependencyProperty InnerBorderBrushProperty = DependencyProperty.Register("InnerBorderBrush", typeof(System.Windows.Media.Brush), typeof(pTextBox), null);
        public static readonly DependencyProperty TextBoxBackgroundBrushProperty = DependencyProperty.Register("TextBoxBackgroundBrush", typeof(System.Windows.Media.Brush), typeof(pTextBox), null);
        public static readonly DependencyProperty FilterProperty = DependencyProperty.Register("Filter", typeof(string), typeof(pTextBox), null);
        /// <summary>
        /// Registered without metadata, so both bool properties start false.
        /// </summary>
        public static readonly DependencyProperty ValidationRequiredProperty = DependencyProperty.Register("ValidationRequired", typeof(bool), typeof(pTextBox), null);
        public static readonly DependencyProperty ValidatedProperty = DependencyProperty.Register("Validated", typeof(bool), typeof(pTextBox), null);

        //Valid Functions
        public pTextBox() {
            // Focus changes must refresh because the required-but-empty tooltip appears only while
            // the box has keyboard focus.
            TextChanged += new TextChangedEventHandler(OnTextChanged);
            Loaded += new RoutedEventHandler(pTextBox_Loaded);
            GotFocus += new RoutedEventHandler(pTextBox_FocusChanged);
            LostFocus += new RoutedEventHandler(pTextBox_FocusChanged);
        }

        private void pTextBox_Loaded(object sender, EventArgs e) {
            if (this.Template != null) {
                // The confirmation border only exists once the template is applied, so it is
                // looked up on Loaded, not in the constructor. A reload must not add the handler twice.
                Border b = Template.FindName("PART_VerifyContent", this) as Border;
                if (b != null) { b.MouseDown -= b_MouseDown; b.MouseDown += b_MouseDown; }
            }
            // Refreshing here covers values set before the template existed, when the part lookup
            // could find nothing.
            RefreshLayout(); 
        }

        private void b_MouseDown(object sender, MouseButtonEventArgs e) {
            // Clicking the confirmation part asks for Validated = true, which the setter still
            // refuses for text that fails the filter.
            Validated = true;
        }

        private void pTextBox_FocusChanged(object s, RoutedEventArgs e) {
            RefreshLayout();
        }

        public void RefreshLayout() {
            if (this.IsEnabled) {
                if (this.Template != null) {
                    Border b = Template.FindName("PART_VerifyContent", this) as Border;
                    // The confirmation part shows only while confirmation is required, not yet
                    // given, and the box holds some non-blank text.
                    if (b != null) b.Visibility = ((Validated || !ValidationRequired || FilterRequirementsMet == FilterMatch.NoContent) ? Visibility.Collapsed : Visibility.Visible);
                }

                FilterMatch f = FilterRequirementsMet;

                OuterBorderBrush = new SolidColorBrush(System.Windows.Media.Color.FromArgb(180, 255, 255, 255));
                TextBoxBackgroundBrush = new SolidColorBrush(System.Windows.Media.Colors.White);

                // The tooltip appears for text that fails the filter, or for a required box that
                // is empty and focused.
                if (f == FilterMatch.FilterFailed || ((f == FilterMatch.NoContent) && IsRequired && this.IsKeyboardFocused)) {
                    ShowToolTip(FilterErrorMessage);
                } else
                    HideToolTip();

                bool valid;
                // Valid means optional or holding passing text, never a failed filter, and under
                // ValidationRequired only once Validated is true. Example: required, filter ^\d+$,
                // text "12a" gives FilterFailed, so valid is false, the inner border turns red and
                // the tooltip shows.
                if ((!IsRequired || f == FilterMatch.FilterOkay) && f != FilterMatch.FilterFailed) {
                    valid = !ValidationRequired || Validated;
                } else
                    valid = false;

                if (!valid) {
                    InnerBorderBrush = System.Windows.Media.Brushes.Red;
                } else if (IsContentOkay && IsRequired) {
                    InnerBorderBrush = new SolidColorBrush(System.Windows.Media.Color.FromArgb(255, 0, 190, 0));
                } else
                    InnerBorderBrush = new SolidColorBrush(System.Windows.Media.Color.FromArgb(69, 0, 0, 0));
            } else {
                // Disabled: hide the confirmation part and tooltip and use neutral brushes
                // whatever the content.
                if (this.Template != null) {
                    Border b = Template.FindName("PART_VerifyContent", this) as Border;
                    if (b != null) b.Visibility = Visibility.Collapsed;
                }

                OuterBorderBrush = new SolidColorBrush(System.Windows.Media.Color.FromArgb(180, 255, 255, 255));
                InnerBorderBrush = new SolidColorBrush(System.Windows.Media.Color.FromArgb(69, 0, 0, 0));
                TextBoxBackgroundBrush = new SolidColorBrush(System.Windows.Media.Colors.White);
                HideToolTip();
            }
        }

        private void OnTextChanged(object sender, EventArgs e) {
            // While confirmation is required, passing text sets Validated itself, so after an edit
            // to passing text the confirmation part hides without a click.
            if (IsContentOkay && ValidationRequired) Validated = true;
            RefreshLayout();
        }

        private void ShowToolTip(string Text) {
            // A null or empty message closes any open tooltip instead of showing a blank one.
            if (Text == "" || Text == null) {
                this.HideToolTip();
                return;
            }
            // A plain text tooltip gives way to a ToolTip object that can hold the message.
            if (!(this.ToolTip is ToolTip)) {
                this.ToolTip = new ToolTip();
            }
            ToolTip t = this.ToolTip as ToolTip;
            // The tooltip opens below the box at once, not on hover.
            t.PlacementTarget = this;
            t.Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom;
            t.IsOpen = true;
            t.Content = Text;
            _ToolTipText = Text;
        }

        private void HideToolTip() {
            // A plain text tooltip has nothing to close.
            if (!(this.ToolTip is ToolTip))
                return;
            ToolTip t = this.ToolTip as ToolTip;
            // The tooltip is closed but kept, so ShowToolTip reuses the same object next time.
            t.IsOpen = false;
        }
    }
}
