/*
 * Code-behind for a WPF user control that loads its XAML layout and exposes a
 * BluetoothHeartRateSettings dependency property, so the markup can bind to the settings object's
 * device and last measurement.
 */
using System.Windows;
using System.Windows.Controls;

namespace SimHub.Plugins.OutputPlugins.BluetoothHeartRate
{
    /// <summary>
    /// Logique d'interaction pour BluetoothHeartRateDeviceControl.xaml
    /// </summary>
    public partial class BluetoothHeartRateDeviceControl : UserControl
    {
        public BluetoothHeartRateDeviceControl()
        {
            InitializeComponent();
        }

        public BluetoothHeartRateSettings BluetoothHeartRateSettings
        {
            get { return (BluetoothHeartRateSettings)GetValue(BluetoothHeartRateSettingsProperty); }
            set { SetValue(BluetoothHeartRateSettingsProperty, value); }
        }

        /// <summary>
        /// Registered with a null default, so the property stays null until a settings object is
        /// assigned or bound.
        /// </summary>
        public static readonly DependencyProperty BluetoothHeartRateSettingsProperty =
            DependencyProperty.Register("BluetoothHeartRateSettings", typeof(BluetoothHeartRateSettings), typeof(BluetoothHeartRateDeviceControl), new PropertyMetadata(null));
    }
}
