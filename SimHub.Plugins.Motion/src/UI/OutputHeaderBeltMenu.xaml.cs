/*
 * Code-behind for a menu that sends its button clicks to the belt axis of the bound MotionDevice.
 * The buttons reset the axis offset, turn its KeepParked setting on or off, or start a calibration
 * that is awaited and given this control.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace SimHub.Plugins.Motion.UI
{
    /// <summary>
    /// Logique d'interaction pour OutputHeaderBeltMenu.xaml
    /// </summary>
    public partial class OutputHeaderBeltMenu : UserControl
    {
        /// <summary>
        /// Defaults to null, and the click handlers below read it, so a device must be bound before
        /// they run.
        /// </summary>
        public static readonly DependencyProperty MotionDeviceProperty = DependencyProperty.Register("MotionDevice", typeof(Simhub.Plugins.Motion.Settings.MotionDevice), typeof(OutputHeaderBeltMenu), new PropertyMetadata(null));
        public Simhub.Plugins.Motion.Settings.MotionDevice MotionDevice { get { return (Simhub.Plugins.Motion.Settings.MotionDevice)GetValue(MotionDeviceProperty); } set { SetValue(MotionDeviceProperty, value); } }
        public OutputHeaderBeltMenu()
        {
            InitializeComponent();
        }

        private void ResetCenter(object sender, RoutedEventArgs e)
        {
            MotionDevice.BeltAxis?.ResetOffset();
        }

        private void SHButtonChromeless_Click(object sender, RoutedEventArgs e)
        {

        }

        private void Activate(object sender, RoutedEventArgs e)
        {
            MotionDevice.BeltAxis.Settings.KeepParked = false;
        }

        private void KeepParked(object sender, RoutedEventArgs e)
        {
            MotionDevice.BeltAxis.Settings.KeepParked = true;
        }

        /// <summary>
        /// This is async void because it is an event handler. The axis is read once into a local,
        /// so the null check and the awaited call use the same instance.
        /// </summary>
        private async void Calibrate(object sender, RoutedEventArgs e)
        {
            var beltAxis = MotionDevice.BeltAxis;
            if (beltAxis != null)
                await beltAxis.Calibrate(this);
        }
    }
}
