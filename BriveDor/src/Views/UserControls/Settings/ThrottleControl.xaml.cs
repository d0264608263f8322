/*
 * Code-behind for the throttle sliders that makes each of the four sliders step by exactly 1 per
 * mouse-wheel event. It also gives the CPU slider keyboard focus after a left-button release.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace BriveDor.Views.UserControls.Settings
{

    public partial class ThrottleControl : UserControl
    {
        public ThrottleControl()
        {
            InitializeComponent();
        }

        private void cpuThrottleSlider_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            // Only the sign of Delta counts: a +120 notch adds 1, and a zero or negative Delta
            // subtracts 1; the slider keeps the value within its Minimum and Maximum.
            if (e.Delta > 0)
                this.cpuThrottleSlider.Value += 1;
            else
                this.cpuThrottleSlider.Value -= 1;
        }

        private void pcNotInUseSlider_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            if (e.Delta > 0)
                this.pcNotInUseSlider.Value += 1;
            else
                this.pcNotInUseSlider.Value -= 1;
        }

        private void bandwidthThrottleSlider_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            if (e.Delta > 0)
                this.bandwidthThrottleSlider.Value += 1;
            else
                this.bandwidthThrottleSlider.Value -= 1;
        }

        private void pcInUseSlider_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            if (e.Delta > 0)
                this.pcInUseSlider.Value += 1;
            else
                this.pcInUseSlider.Value -= 1;
        }

        private void cpuThrottleSlider_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Focusing the slider after release lets arrow keys adjust it next.
            Keyboard.Focus(sender as Slider);
        }
    }
}
