/*
 * A user control that wraps an inner element, grdButton, holding a text label and an optional
 * icon. It colors that element from one of several color layouts and forwards the inner click as
 * its own Click event. All coloring goes through UpdateAnimation, which the constructor, the
 * Layout, Flashing and Enabled setters, and the mouse enter and leave handlers call. It keeps a
 * border brush and a background brush in fields, and either replaces them or animates their Color
 * in place. Construction calls UpdateAnimation once, after InitializeComponent, because that
 * method reads and writes the elements named in the XAML.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace FileExchangeService2015.Controls
{
    /// <summary>
    /// Interaction logic for Button.xaml
    /// </summary>
    public partial class Button : UserControl
    {
        /// <summary>
        /// Click is raised from grdButton_Click with the inner element as sender and the routed
        /// event args, which subscribers see as plain EventArgs.
        /// </summary>
        public delegate void ButtonClick(object sender, EventArgs e);
        public event ButtonClick Click;

        /// <summary>
        /// Reads and writes the inner element's font size, so a value set through this type only
        /// affects grdButton.
        /// </summary>
        public double FontSize
        {
            get { return grdButton.FontSize; }
            set { grdButton.FontSize = value; }
        }

        /// <summary>
        /// Layout picks one of the color sets in UpdateAnimation. Gray has no case there, so it
        /// keeps the default colors set at the top of that method, the same ones the disabled look
        /// uses.
        /// </summary>
        public enum ColorLayout { Green, Red, Yellow, Gray, Blue, Transparent }
        public enum Position { Top, Bottom, Left, Right }

        private bool _flashing = false;
        public bool Flashing
        {
            get { return _flashing; }
            set
            {
                // Only a real change restarts the animation, so setting the same value again
                // leaves a running flash or hover animation untouched.
                if (_flashing != value)
                {
                    _flashing = value;
                    UpdateAnimation();
                }
            }
        }

        /// <summary>
        /// Border and background brushes owned by this control. UpdateAnimation swaps them for new
        /// instances when the colors change and otherwise animates their Color property in place.
        /// </summary>
        SolidColorBrush _bdrBrush;
        SolidColorBrush _grdBrush;

        ColorLayout _layout = ColorLayout.Green;
        public ColorLayout Layout
        {
            get { return _layout; }
            set
            {
                // A new layout goes through the ColorHasChanged path, so both brushes are
                // recreated in the new colors.
                if (_layout != value)
                {
                    _layout = value;
                    UpdateAnimation();
                }
            }
        }

        public string Text
        {
            get { return lblButtonText.Text; }
            set { lblButtonText.Text = value; }
        }

        public ImageSource Icon
        {
            get { return imgButtonImage.Source; }
            set
            {
                // Stretch None and an explicit size taken from the source keep the icon at its own
                // size instead of scaling to its layout slot. A null source collapses the image so
                // it takes no space.
                imgButtonImage.Source = value;
                imgButtonImage.Stretch = Stretch.None;

                if (imgButtonImage.Source != null)
                {
                    imgButtonImage.Width = imgButtonImage.Source.Width;
                    imgButtonImage.Height = imgButtonImage.Source.Height;
                    imgButtonImage.Visibility = Visibility.Visible;
                }
                else
                {
                    imgButtonImage.Visibility = Visibility.Collapsed;
                }
            }
        }

        Position _iconPosition = Position.Left;

        public Position IconPosition
        {
            get { return _iconPosition; }
            set
            {
                _iconPosition = value;

                // Top and Bottom stack the panel's children vertically, while Left and Right lay
                // them out horizontally, with RightToLeft reversing the horizontal order for
                // Right. Top uses a negative bottom margin to shrink the gap below the image; the
                // other cases use a 2-unit margin all round.
                switch (_iconPosition)
                {
                    case Position.Top:
                        pnlButtonContentOrientation.Orientation = Orientation.Vertical;
                        pnlButtonContentOrientation.FlowDirection = FlowDirection.LeftToRight;
                        imgButtonImage.Margin = new Thickness(0, 0, 0, -2);
                        break;
                    case Position.Bottom:
                        pnlButtonContentOrientation.Orientation = Orientation.Vertical;
                        pnlButtonContentOrientation.FlowDirection = FlowDirection.RightToLeft;
                        imgButtonImage.Margin = new Thickness(2);
                        break;
                    case Position.Left:
                        pnlButtonContentOrientation.Orientation = Orientation.Horizontal;
                        pnlButtonContentOrientation.FlowDirection = FlowDirection.LeftToRight;
                        imgButtonImage.Margin = new Thickness(2);
                        break;
                    case Position.Right:
                        pnlButtonContentOrientation.Orientation = Orientation.Horizontal;
                        pnlButtonContentOrientation.FlowDirection = FlowDirection.RightToLeft;
                        imgButtonImage.Margin = new Thickness(2);
                        break;
                }
            }
        }

        /// <summary>
        /// Both properties read the inner element's state, and IsEnabled simply forwards a write to
        /// Enabled.
        /// </summary>
        public bool IsEnabled
        {
            get { return grdButton.IsEnabled; }
            set { Enabled = value; }
        }

        public bool Enabled
        {
            get { return grdButton.IsEnabled; }
            set
            { 
                // Every set, even to the same value, rebuilds the brushes: disabled gives the grey
                // look, and enabled reapplies the layout colors.
                grdButton.IsEnabled = value;
                UpdateAnimation(false, true);
            }
        }
        public Button()
        {
            InitializeComponent();
            UpdateAnimation();
        }

        private void UpdateAnimation()
        {
            UpdateAnimation(false, true);
        }

        /// <summary>
        /// Starts from a default color set. For an enabled control it overrides that set per layout
        /// and then picks one of three animations: hover when IsMouseOver is true, an endless flash
        /// when Flashing is true, or a fade back to the resting colors. When ColorHasChanged is
        /// true or a brush is still null, fresh brushes in the resting colors (border
        /// Normal_Background_Down, background Normal_Border) are assigned first. That also leaves
        /// any animation bound to the old brushes behind.
        /// </summary>
        private void UpdateAnimation(bool MouseIsOver, bool ColorHasChanged)
        {
            Color Normal_Border = Color.FromRgb(225, 229, 234);
            Color Normal_Background = Normal_Border;

            Color MouseOver_Border = Color.FromRgb(209, 234, 240);
            Color Normal_Background_Down = Color.FromRgb(161, 190, 204);

            Color Normal_Border_Down = Normal_Background_Down;
            Color MouseOver_Background = Color.FromRgb(141, 166, 179);

            // Disabled: stop the animations on the current brushes, then install fixed brushes,
            // dark grey text and a half-transparent icon. With the defaults, the border is
            // (161,190,204) and the background (225,229,234).
            if (!grdButton.IsEnabled)
            {
                _bdrBrush.BeginAnimation(SolidColorBrush.ColorProperty, null);
                _grdBrush.BeginAnimation(SolidColorBrush.ColorProperty, null);

                _bdrBrush = new SolidColorBrush(Normal_Background_Down);
                _grdBrush = new SolidColorBrush(Normal_Border);

                grdButton.BorderBrush = _bdrBrush;
                grdButton.Background = _grdBrush;
                grdButton.Foreground = new SolidColorBrush(Colors.DarkGray);
                imgButtonImage.Opacity = 0.5;
            }
            else
            {
                grdButton.Foreground = new SolidColorBrush(Colors.Black);
                imgButtonImage.Opacity = 1;

                // Each case sets six colors, but Normal_Background and Normal_Border_Down just
                // copy their partners, so only four values per layout differ. Transparent makes
                // the resting background fully clear and both Down colors black at alpha 69 of
                // 255.
                switch (_layout)
                {
                    case ColorLayout.Blue:
                        Normal_Border = Color.FromRgb(209, 234, 240);
                        Normal_Background = Normal_Border;
                        MouseOver_Border = Color.FromRgb(181, 243, 255);
                        Normal_Background_Down = Color.FromRgb(141, 166, 179);
                        Normal_Border_Down = Normal_Background_Down;
                        MouseOver_Background = Color.FromRgb(161, 190, 204);
                        break;
                    case ColorLayout.Green:
                        Normal_Border = Color.FromRgb(198, 255, 181);
                        Normal_Background = Normal_Border;
                        MouseOver_Border = Color.FromRgb(216, 240, 209);
                        Normal_Background_Down = Color.FromRgb(165, 204, 161);
                        Normal_Border_Down = Normal_Background_Down;
                        MouseOver_Background = Color.FromRgb(145, 179, 141);
                        break;
                    case ColorLayout.Yellow:
                        Normal_Border = Color.FromRgb(240, 225, 209);
                        Normal_Background = Normal_Border;
                        MouseOver_Border = Color.FromRgb(255, 220, 181);
                        Normal_Background_Down = Color.FromRgb(179, 166, 141);
                        Normal_Border_Down = Normal_Background_Down;
                        MouseOver_Background = Color.FromRgb(204, 190, 161);
                        break;
                    case ColorLayout.Red:
                        Normal_Border = Color.FromRgb(240, 209, 214);
                        Normal_Background = Normal_Border;
                        MouseOver_Border = Color.FromRgb(255, 181, 193);
                        Normal_Background_Down = Color.FromRgb(179, 141, 142);
                        Normal_Border_Down = Normal_Background_Down;
                        MouseOver_Background = Color.FromRgb(204, 161, 162);
                        break;
                    case ColorLayout.Transparent:
                        Normal_Border = Colors.Transparent;
                        Normal_Background = Normal_Border;
                        MouseOver_Border = Color.FromRgb(209, 234, 240);
                        Normal_Background_Down = Color.FromArgb(69, 0, 0, 0);
                        Normal_Border_Down = Normal_Background_Down;
                        MouseOver_Background = Color.FromRgb(141, 166, 179);
                        break;
                }

                if (ColorHasChanged || _bdrBrush == null || _grdBrush == null)
                {
                    _bdrBrush = new SolidColorBrush(Normal_Background_Down);
                    _grdBrush = new SolidColorBrush(Normal_Border);

                    grdButton.BorderBrush = _bdrBrush;
                    grdButton.Background = _grdBrush;
                }


                // Hover: over 500 ms the background goes from Normal_Border to MouseOver_Border
                // and the border from Normal_Border_Down to MouseOver_Background. For Green that
                // is (198,255,181) to (216,240,209) and (165,204,161) to (145,179,141).
                if (this.IsMouseOver == true)
                {
                    ColorAnimation Normal_Border_AnimationOut = new ColorAnimation(Normal_Border, MouseOver_Border, new Duration(TimeSpan.FromMilliseconds(500)));
                    ColorAnimation MouseOver_Border_AnimationOut = new ColorAnimation(Normal_Border_Down, MouseOver_Background, new Duration(TimeSpan.FromMilliseconds(500)));

                    _bdrBrush.BeginAnimation(SolidColorBrush.ColorProperty, MouseOver_Border_AnimationOut);
                    _grdBrush.BeginAnimation(SolidColorBrush.ColorProperty, Normal_Border_AnimationOut);
                }
                else if (Flashing)
                {
                    ColorAnimation Normal_Border_AnimationOut = new ColorAnimation(Normal_Border, MouseOver_Border, new Duration(TimeSpan.FromMilliseconds(500)));
                    ColorAnimation MouseOver_Border_AnimationOut = new ColorAnimation(Normal_Border_Down, MouseOver_Background, new Duration(TimeSpan.FromMilliseconds(500)));

                    // These are the same two animations as hover, but AutoReverse with Forever
                    // makes each cycle last 1000 ms, swinging there and back until another
                    // UpdateAnimation call replaces them.
                    Normal_Border_AnimationOut.AutoReverse = true;
                    Normal_Border_AnimationOut.RepeatBehavior = RepeatBehavior.Forever;
                    MouseOver_Border_AnimationOut.AutoReverse = true;
                    MouseOver_Border_AnimationOut.RepeatBehavior = RepeatBehavior.Forever;

                    _bdrBrush.BeginAnimation(SolidColorBrush.ColorProperty, MouseOver_Border_AnimationOut);
                    _grdBrush.BeginAnimation(SolidColorBrush.ColorProperty, Normal_Border_AnimationOut);
                }
                else
                {
                    // GetValue returns the brush's current, possibly mid-animation color. Leaving
                    // partway through the hover therefore fades back to the resting colors over
                    // 250 ms from wherever the animation had reached.
                    ColorAnimation Normal_Border_AnimationIn = new ColorAnimation((Color)(_grdBrush).GetValue(SolidColorBrush.ColorProperty), Normal_Background, new Duration(TimeSpan.FromMilliseconds(250)));
                    ColorAnimation MouseOver_Border_AnimationIn = new ColorAnimation((Color)(_bdrBrush).GetValue(SolidColorBrush.ColorProperty), Normal_Border_Down, new Duration(TimeSpan.FromMilliseconds(250)));

                    _bdrBrush.BeginAnimation(SolidColorBrush.ColorProperty, MouseOver_Border_AnimationIn);
                    _grdBrush.BeginAnimation(SolidColorBrush.ColorProperty, Normal_Border_AnimationIn);
                }
            }
        }


        private void grdButton_Click(object sender, RoutedEventArgs e)
        {
            // The event is raised only when at least one handler is attached.
            if (Click != null) Click(sender, e);
        }

        private void grdButton_MouseEnter(object sender, MouseEventArgs e)
        {
            // Hover handlers do nothing while disabled, so the fixed grey brushes stay. Passing
            // ColorHasChanged as false keeps the existing brushes, so each new animation runs on
            // the same brush objects.
            if (this.Enabled == true)
            {
                UpdateAnimation(true, false);
            }
        }

        private void grdButton_MouseLeave(object sender, MouseEventArgs e)
        {
            if (this.Enabled == true)
            {
                UpdateAnimation(false, false);
            }
        }
    }
}
