/*
 * Fades a busy indicator in and out over 250 ms. On Windows with a major version of 6 or higher it
 * also spins the indicator image; older versions show a separate image with no spin. ShowBusy and
 * HideBusy may be called from any thread, because each re-invokes itself on the dispatcher. The
 * spin started by ShowBusy is stopped only in HideCompleted, which runs when HideBusy's fade ends.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace FileExchangeService2015.Controls
{
    /// <summary>
    /// Interaction logic for Busy.xaml
    /// </summary>
    public partial class Busy : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// One transform shared by ShowBusy, which attaches and animates it, and HideCompleted,
        /// which removes its animation.
        /// </summary>
        private RotateTransform rt = new RotateTransform();

        public Busy()
        {
            InitializeComponent();

            // Starts fully transparent, so the first ShowBusy fades in from 0.
            this.Opacity = 0;

            if (Environment.OSVersion.Version.Major < 6)
            {
                imgBusyXP.Visibility = Visibility.Visible;
                imgBusy.Visibility = Visibility.Collapsed;
            }
        }

        public void ShowBusy()
        {
            if (!this.Dispatcher.CheckAccess())
            {
                this.Dispatcher.Invoke(new Action(() => ShowBusy()));
            }
            else
            {
                if (Environment.OSVersion.Version.Major >= 6)
                {
                    DoubleAnimation rtAnim = new DoubleAnimation();
                    // Turns from 360 to 0 degrees every second and repeats until HideCompleted
                    // removes the animation.
                    rtAnim.FillBehavior = FillBehavior.Stop;
                    rtAnim.From = 360;
                    rtAnim.To = 0;
                    rtAnim.Duration = new Duration(new TimeSpan(0, 0, 0, 0, 1000));
                    rtAnim.RepeatBehavior = RepeatBehavior.Forever;

                    this.imgBusy.RenderTransformOrigin = new Point(0.5, 0.5);
                    this.imgBusy.RenderTransform = rt;
                    rt.BeginAnimation(RotateTransform.AngleProperty, rtAnim);
                }

                // Reads the effective, possibly animated, opacity, so showing during a fade-out
                // continues from the current value instead of jumping.
                double opacity = (double)this.GetValue(UserControl.OpacityProperty);
                DoubleAnimation showAnim = new DoubleAnimation(opacity, 1, TimeSpan.FromMilliseconds(250));

                this.Opacity = opacity;
                this.Visibility = Visibility.Visible;
                this.BeginAnimation(UserControl.OpacityProperty, showAnim);
            }
        }

        public void HideBusy()
        {
            if (!this.Dispatcher.CheckAccess())
            {
                this.Dispatcher.Invoke(new Action(() => HideBusy()));
            }
            else
            {
                // An already collapsed control gets no fade, so HideCompleted does not run.
                if (this.Visibility != System.Windows.Visibility.Collapsed)
                {
                    double opacity = (double)this.GetValue(UserControl.OpacityProperty);
                    DoubleAnimation fadeAnim = new DoubleAnimation(opacity, 0, TimeSpan.FromMilliseconds(250));
                    fadeAnim.Completed += new EventHandler(HideCompleted);

                    this.BeginAnimation(UserControl.OpacityProperty, fadeAnim);
                }
            }
        }

        private void HideCompleted(Object sender, EventArgs e)
        {
            // Passing null stops the spin, and the base opacity is reset to 0 before collapsing.
            rt.BeginAnimation(RotateTransform.AngleProperty, null);
            this.Opacity = 0;
            this.Visibility = System.Windows.Visibility.Collapsed;
        }
    }
}
