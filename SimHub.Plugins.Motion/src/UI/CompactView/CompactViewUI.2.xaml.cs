/*
 * A user control bound to a MotionDevice through a dependency property, with one handler that
 * turns off isolation on every effect of that device's current profile.
 */
using Simhub.Plugins.Motion.Settings;
using System.Windows;
using System.Windows.Controls;

namespace SimHub.Plugins.Motion.UI.CompactView
{
    /// <summary>
    /// Logique d'interaction pour CompactViewUI.xaml
    /// </summary>
    public partial class CompactViewUI : UserControl
    {
        /// <summary>
        /// Defaults to null until a MotionDevice is assigned or bound.
        /// </summary>
        public static readonly DependencyProperty MotionDeviceProperty =
          DependencyProperty.Register("MotionDevice", typeof(MotionDevice), typeof(CompactViewUI),
          new PropertyMetadata(null));

        public CompactViewUI()
        {
            this.InitializeComponent();
        }

        public MotionDevice MotionDevice
        {
            get { return (MotionDevice)GetValue(MotionDeviceProperty); }
            set { SetValue(MotionDeviceProperty, value); }
        }

        /// <summary>
        /// Clears IsIsolated on each effect of the current profile; MotionDevice and its
        /// CurrentProfile must be set, or this throws NullReferenceException.
        /// </summary>
        private void DisableAllIsolations(object sender, RoutedEventArgs e)
        {
            foreach (var effect in this.MotionDevice.CurrentProfile.Effects)
            {
                effect.SettingsBase.IsIsolated = false;
            }
        }
    }
}
