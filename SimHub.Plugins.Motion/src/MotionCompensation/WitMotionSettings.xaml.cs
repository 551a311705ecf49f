/*
 * WPF control that exposes a WitMotionManager dependency property for bindings. Its calibrate
 * button forwards to WitMotionManager.Calibrate, and its how-to button opens the sensor's help
 * page.
 */
using System.Windows;
using System.Windows.Controls;
using SimHub.Plugins.Styles;

namespace SimHub.Plugins.Motion.MotionCompensation
{
    public partial class WitMotionSettings : UserControl
    {
        /// <summary>
        /// Registered so XAML can bind the manager. It defaults to null, and in that case a
        /// calibrate click does nothing.
        /// </summary>
        public static readonly DependencyProperty WitMotionManagerProperty =
        DependencyProperty.Register("WitMotionManager", typeof(WitMotionManager), typeof(WitMotionSettings), new PropertyMetadata(null));
        public WitMotionSettings()
        {
            InitializeComponent();
        }

        public WitMotionManager WitMotionManager
        {
            get { return (WitMotionManager)GetValue(WitMotionManagerProperty); }
            set { SetValue(WitMotionManagerProperty, value); }
        }
        private void calibrate_Click(object sender, RoutedEventArgs e)
        {
            WitMotionManager?.Calibrate();
        }

        private void Howto_Click(object sender, RoutedEventArgs e)
        {
            System.Diagnostics.Process.Start("https://manual.example/motion-addon/witmotion-sensor-for-motion-compensation");
        }
    }
}
