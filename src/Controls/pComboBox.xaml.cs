/*
 * A WPF combo box that checks its content against a regular expression and an optional required
 * flag, and can ask the user to confirm the value before it counts as validated. Almost every
 * setter, input event and focus change ends in RefreshLayout. RefreshLayout reads the current
 * content through contentData, classifies it with FilterRequirementsMet and IsContentOkay, and
 * repaints the border brushes, the PART_VerifyContent marker and an error tool tip. Validated
 * accepts a new value only while the content is okay, and raises ValidationChanged when validation
 * is required. Template parts are looked up by name each time, and every step skips them when they
 * are absent.
 */
using System;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace FileExchangeService2015.Controls
{
    public class pComboBox : System.Windows.Controls.ComboBox
    {
        /// <summary>
        /// Backing delegate for ValidationChanged; it is raised only from the Validated setter,
        /// with null event args.
        /// </summary>
        private EventHandler _ValidationChanged;
        public event EventHandler ValidationChanged { 
            add { _ValidationChanged += value; } 
            remove { _ValidationChanged -= value; } 
        }

        /// <summary>
        /// These are registered without metadata, so the bool properties start as false and the
        /// others as null. XAML markup, styles and bindings set dependency properties through
        /// SetValue, which skips the extra work the CLR wrappers below do.
        /// </summary>
        public static readonly DependencyProperty OuterBorderBrushProperty =
        DependencyProperty.Register("OuterBorderBrush", typeof(Brush), typeof(pComboBox), null);
        public static readonly DependencyProperty InnerBorderBrushProperty =
        DependencyProperty.Register("InnerBorderBrush", typeof(Brush), typeof(pComboBox), null);
        public static readonly DependencyProperty FilterProperty =
        DependencyProperty.Register("Filter", typeof(string), typeof(pComboBox), null);
        public static readonly DependencyProperty ValidationRequiredProperty =
        DependencyProperty.Register("ValidationRequired", typeof(bool), typeof(pComboBox), null);
        public static readonly DependencyProperty ValidatedProperty =
        DependencyProperty.Register(
            "Validated",
            typeof(bool),
            typeof(pComboBox),
            null);

        /// <summary>
        /// Declared with new, so this setter runs only through a pComboBox reference. Selections
        /// made any other way still repaint through the SelectionChanged handler.
        /// </summary>
        new public int SelectedIndex
        {
            get
            {
                return base.SelectedIndex;
            }
            set
            {
                base.SelectedIndex = value;
                RefreshLayout();
            }
        }
        public bool Validated
        {
            get
            {
                return (bool)GetValue(ValidatedProperty);
            }
            set
            {
                // The value is stored only while the content passes IsContentOkay. Otherwise the
                // call changes nothing and only writes a debug message, so even setting false on
                // bad content is ignored.
                if (IsContentOkay == true)
                {
                    SetValue(ValidatedProperty, value);
                    if (Template != null)
                    {
                        Border partVerify = Template.FindName("PART_VerifyContent", this) as Border;
                        // The marker stays visible only while the value is unconfirmed, validation
                        // is required and the control is enabled.
                        if (partVerify != null)
                            partVerify.Visibility = (value || ValidationRequired == false || IsEnabled == false) ? Visibility.Collapsed : Visibility.Visible;
                    }
                    // Listeners are told only when validation is required, and this happens before
                    // the borders are repainted.
                    if (_ValidationChanged != null && ValidationRequired)
                        _ValidationChanged(this, null);
                    RefreshLayout();
                }
                else
                {
                    System.Diagnostics.Debug.Write("Content is not valid!");
                }
            }
        }
        public bool ValidationRequired
        {
            get
            {
                return (bool)GetValue(ValidationRequiredProperty);
            }
            set
            {
                SetValue(ValidationRequiredProperty, value);
                // Turning the requirement on resets confirmation through the Validated setter, so
                // the reset is dropped when the current content fails IsContentOkay; turning it
                // off leaves Validated as it was.
                if (value == true)
                    Validated = false;
                if (Template != null)
                {
                    Border partVerify = Template.FindName("PART_VerifyContent", this) as Border;
                    if (partVerify != null)
                        partVerify.Visibility = (value == true && IsEnabled == true) ? Visibility.Visible : Visibility.Collapsed;


                }
                RefreshLayout();

            }
        }
        public string Filter
        {
            get
            {
                return (string)GetValue(FilterProperty);
            }
            set
            {
                SetValue(FilterProperty, value);
                RefreshLayout();
            }
        }
        private string _ToolTipText = "";
        private bool _IsRequired = false;
        public string FilterErrorMessage { get; set; }
        /// <summary>
        /// The text the filter is tested against. An editable box prefers typed Text and falls back
        /// to the selected item; a non-editable box uses only the selected item. A ComboBoxItem
        /// contributes its Content as a string, other items their ToString, and no selection gives
        /// an empty string.
        /// </summary>
        private string contentData
        {
            get
            {
                if (this.IsEditable)
                {
                    if (Text != "") return Text;
                    else if (SelectedItem != null)
                    {
                        if (SelectedItem is ComboBoxItem)
                            return ((ComboBoxItem)SelectedItem).Content.ToString();
                        else
                            return SelectedItem.ToString();
                    }
                    else
                        return "";
                }
                else
                {
                    if (SelectedIndex < 0) return "";
                    else if (SelectedItem != null)
                    {
                        if (SelectedItem is ComboBoxItem)
                            return ((ComboBoxItem)SelectedItem).Content.ToString();
                        else
                            return SelectedItem.ToString();

                    }
                    else
                        return "";
                }

            }
        }

        /// <summary>
        /// With a usable Filter, blank content is NoContent and otherwise the pattern decides: with
        /// ^\d+$, the content 42 gives FilterOkay and 4a gives FilterFailed. Blankness is judged
        /// after trimming, but the match runs on the untrimmed text. An empty or unparsable Filter
        /// reduces the check to a non-blank test.
        /// </summary>
        public FilterMatch FilterRequirementsMet
        {
            get
            {
                if (IsValidRegex(Filter))
                {
                    if (contentData.Trim() != "")
                    {
                        return System.Text.RegularExpressions.Regex.IsMatch(contentData, Filter) ? FilterMatch.FilterOkay
                                                                                                         : FilterMatch.FilterFailed;
                    }
                    else return FilterMatch.NoContent;
                }
                else
                    return (contentData.Trim() != "") ? FilterMatch.FilterOkay : FilterMatch.NoContent;
            }
        }

        /// <summary>
        /// Runs the pattern once against an empty string and treats the ArgumentException that an
        /// unparsable pattern raises as invalid; null or empty patterns are also invalid.
        /// </summary>
        private static bool IsValidRegex(string pattern)
        {
            if (string.IsNullOrEmpty(pattern))
                return false;

            try
            {
                Regex.Match(string.Empty, pattern, RegexOptions.IgnoreCase | RegexOptions.Multiline | RegexOptions.Singleline | RegexOptions.CultureInvariant);
            }
            catch (ArgumentException)
            {
                return false;
            }

            return true;
        }
        public enum FilterMatch
        {
            NoContent = 0,
            FilterFailed = 1,
            FilterOkay = 2
        }
        new public string Text
        {
            get
            {
                return base.Text;
            }
            set
            { 
                base.Text = value; 
                RefreshLayout(); 
            }
        }
        /// <summary>
        /// A disabled box always passes. Otherwise FilterOkay passes, FilterFailed fails, and
        /// NoContent passes only when IsRequired is false, so an empty required box fails.
        /// </summary>
        public bool IsContentOkay
        {
            get
            {
                if (IsEnabled == false) return true;
                FilterMatch filterResult = FilterRequirementsMet;
                return filterResult == FilterMatch.FilterOkay || (filterResult == FilterMatch.NoContent && IsRequired == false);
            }
        }

        public Brush OuterBorderBrush
        {
            get { return (Brush)GetValue(OuterBorderBrushProperty); }
            set 
            { 
                SetValue(OuterBorderBrushProperty, value); 
            }
        }
        public Brush InnerBorderBrush
        {
            get { return (Brush)GetValue(InnerBorderBrushProperty); }
            set
            {
                SetValue(InnerBorderBrushProperty, value);
            }
        }

        /// <summary>
        /// As with SelectedIndex and Text, this setter's repaint happens only through a pComboBox
        /// reference.
        /// </summary>
        new public bool IsEnabled
        {
            get 
            { 
                return base.IsEnabled; 
            }
            set 
            {
                base.IsEnabled = value; 
                RefreshLayout(); 
            }
        }
        /// <summary>
        /// A plain field rather than a dependency property, so it cannot be a binding target; the
        /// setter repaints immediately.
        /// </summary>
        public bool IsRequired
        {
            get { return _IsRequired; }
            set 
            { 
                _IsRequired = value; 
                RefreshLayout();
            }
        }

        /// <summary>
        /// Typed text and selection changes go through OnTextChanged, which may confirm the value.
        /// Key presses go through pComboBox_KeyDown on both down and up. Focus and mouse capture
        /// changes only repaint.
        /// </summary>
        public pComboBox()
        {
            TextInput += new System.Windows.Input.TextCompositionEventHandler(OnTextChanged);
            KeyDown += new System.Windows.Input.KeyEventHandler(pComboBox_KeyDown);
            KeyUp += new System.Windows.Input.KeyEventHandler(pComboBox_KeyDown);
            SelectionChanged += new SelectionChangedEventHandler(OnTextChanged);
            Loaded += new RoutedEventHandler(pComboBox_Loaded);
            GotFocus += new RoutedEventHandler(pComboBox_FocusChanged);
            LostFocus += new RoutedEventHandler(pComboBox_FocusChanged);
            GotKeyboardFocus += new System.Windows.Input.KeyboardFocusChangedEventHandler(pComboBox_FocusChanged);
            LostKeyboardFocus += new System.Windows.Input.KeyboardFocusChangedEventHandler(pComboBox_FocusChanged);
            GotMouseCapture += new System.Windows.Input.MouseEventHandler(pComboBox_FocusChanged);
            LostMouseCapture += new System.Windows.Input.MouseEventHandler(pComboBox_FocusChanged);
        }

        /// <summary>
        /// Template parts can only be found once the template is applied, so the verify click and
        /// the inner text box hooks are attached here. Each is removed first, so a second Loaded
        /// event leaves one of each.
        /// </summary>
        private void pComboBox_Loaded(object sender, EventArgs e)
        {
            if (Template != null)
            {
                Border partVerify = Template.FindName("PART_VerifyContent", this) as Border;
                if (partVerify != null)
                {
                    partVerify.MouseDown -= b_MouseDown;
                    partVerify.MouseDown += new System.Windows.Input.MouseButtonEventHandler(b_MouseDown);
                }
                TextBox partEditableText = Template.FindName("PART_EditableTextBox", this) as TextBox;
                if (partEditableText != null)
                {
                    partEditableText.TextChanged -= OnTextChanged;
                    partEditableText.TextChanged += new TextChangedEventHandler(OnTextChanged);
                }
            }
            RefreshLayout();
        }

        /// <summary>
        /// A click on the verify marker confirms the value, which the Validated setter ignores
        /// while the content fails IsContentOkay.
        /// </summary>
        void b_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            Validated = true;
        }
        /// <summary>
        /// Handles both KeyDown and KeyUp. In a non-editable box keys do nothing here; in an
        /// editable box, valid content is confirmed automatically when validation is required.
        /// </summary>
        void pComboBox_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (IsEditable == true)
            {
                if (IsContentOkay && ValidationRequired)
                    Validated = true;
                RefreshLayout();
            }
        }

        void pComboBox_FocusChanged(object sender, RoutedEventArgs e)
        {
            RefreshLayout();
        }


        /// <summary>
        /// Repaints from the current state without setting any validation state, so the setters
        /// that call it do not call themselves again through it.
        /// </summary>
        public void RefreshLayout()
        {
            if (IsEnabled == true)
            {
                if (Template != null)
                {
                    Border partVerify = Template.FindName("PART_VerifyContent", this) as Border;
                    if (partVerify != null)
                        partVerify.Visibility = (Validated || ValidationRequired == false) ? Visibility.Collapsed : Visibility.Visible;
                }
                FilterMatch filter = this.FilterRequirementsMet;
                OuterBorderBrush = new SolidColorBrush(Color.FromArgb(180, 255, 255, 255));
                // A filter failure always shows the message; an empty required box shows it only
                // while it has focus or the mouse is over it.
                if (filter == FilterMatch.FilterFailed || (filter == FilterMatch.NoContent && IsRequired == true && (IsKeyboardFocused || IsFocused || IsMouseOver)))
                {
                    ShowToolTip(FilterErrorMessage);
                }
                else
                    HideToolTip();
                // Red for failing content or a pending confirmation, an opaque green for a
                // required box whose content passes, and a faint translucent black otherwise.
                if ((IsContentOkay == false) || (ValidationRequired && Validated == false))
                {
                    InnerBorderBrush = System.Windows.Media.Brushes.Red;
                }else if (IsContentOkay == true && IsRequired == true)
                {
                    InnerBorderBrush = new SolidColorBrush(Color.FromArgb(255, 0, 190, 0));
                }
                else
                    InnerBorderBrush = new SolidColorBrush(Color.FromArgb(69, 0, 0, 0));
            }
            else
            {
                // A disabled box hides the marker and the tool tip and uses the neutral brushes
                // whatever its content, matching IsContentOkay returning true when disabled.
                if (Template != null)
                {
                    Border partVerify = Template.FindName("PART_VerifyContent", this) as Border;
                    if (partVerify != null)
                        partVerify.Visibility = Visibility.Collapsed;
                }
                OuterBorderBrush = new SolidColorBrush(Color.FromArgb(180, 255, 255, 255));
                InnerBorderBrush = new SolidColorBrush(Color.FromArgb(69, 0, 0, 0));
                HideToolTip();
            }
        }


        private void ShowToolTip(string Text)
        {
            // A null or empty message closes any open tool tip instead of showing a blank one;
            // RefreshLayout passes FilterErrorMessage, which may never have been set.
            if (Text == "" || Text == null)
            {
                HideToolTip();
                return;
            }
            // A plain text tool tip gives way to a ToolTip object that can hold the message.
            if (!(ToolTip is ToolTip))
            {
                ToolTip = new ToolTip();
          
            }
            // The same instance is reused on later calls and opened at once below the control,
            // without waiting for hover.
            var tool = ToolTip as ToolTip;
            tool.PlacementTarget = this;
            tool.Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom;
            tool.IsOpen = true;
            tool.Content = Text;
            this._ToolTipText = Text;
        }

        private void HideToolTip()
        {
            // A plain text tool tip has nothing to close.
            if (!(this.ToolTip is ToolTip)) return;
            var tool = ToolTip as ToolTip;

            tool.IsOpen = false;
        }

        /// <summary>
        /// Shared handler for text input, selection changes and edits in the template text box.
        /// Valid content is confirmed automatically when validation is required, and the final
        /// RefreshLayout also repaints when nothing was set.
        /// </summary>
        void OnTextChanged(object sender, EventArgs e)
        {
            if (IsContentOkay && ValidationRequired)
                Validated = true;
            RefreshLayout();
        }

    }

}
