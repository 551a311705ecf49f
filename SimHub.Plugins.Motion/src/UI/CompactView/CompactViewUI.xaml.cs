/*
 * Code-behind for a user control that exposes the motion device as a bindable dependency property.
 * It also offers a handler that turns off isolation on every effect of the device's current
 * profile.
 */
using System.Windows;
using System.Windows.Controls;

namespace SimHub.Plugins.Motion.UI.CompactView
{
    /// <summary>
    /// Logica di interazione per CompactViewUI.xaml
    /// </summary>
    public partial class CompactViewUI : UserControl
    {
        /// <summary>
        /// Defaults to null until the host sets or binds a device.
        /// </summary>
        public static readonly DependencyProperty MotionDeviceProperty = DependencyProperty.Register(
            "MotionDevice", typeof(Simhub.Plugins.Motion.Settings.MotionDevice), typeof(CompactViewUI), new PropertyMetadata(null));
        public CompactViewUI()
        {
            InitializeComponent();
        }

        public Simhub.Plugins.Motion.Settings.MotionDevice MotionDevice
        {
            get => (Simhub.Plugins.Motion.Settings.MotionDevice)GetValue(MotionDeviceProperty);
            set => SetValue(MotionDeviceProperty, value);
        }

        /// <summary>
        /// Expects MotionDevice and its CurrentProfile to be set. It clears IsIsolated on each
        /// effect and leaves every other effect setting untouched.
        /// </summary>
        private void DisableAllIsolations(object sender, RoutedEventArgs e)
        {
            foreach(var effect in MotionDevice.CurrentProfile.Effects)
            {
                effect.SettingsBase.IsIsolated = false;
            }
        }
    }
}
