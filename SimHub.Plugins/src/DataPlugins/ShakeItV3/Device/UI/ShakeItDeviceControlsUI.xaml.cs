/*
 * WPF control for a device's controls settings, which StandardProtocolMotorsDeviceExtension
 * assigns when building its Controls tab. The value lives in a dependency property registered
 * without metadata, so it has no default and no change callback.
 */
using System.Windows;
using System.Windows.Controls;
using SimHub.Plugins.DataPlugins.ShakeItV3.Settings;

namespace SimHub.Plugins.DataPlugins.ShakeItV3.Device.UI
{
    public partial class ShakeItDeviceControlsUI : UserControl
    {
        public static readonly DependencyProperty ShakeItDeviceControlsSettingsProperty = DependencyProperty.Register(nameof(ShakeItDeviceControlsSettings), typeof(ShakeItDeviceControlsSettings), typeof(ShakeItDeviceControlsUI));

        public ShakeItDeviceControlsUI()
        {
            InitializeComponent();
        }

        public ShakeItDeviceControlsSettings ShakeItDeviceControlsSettings
        {
            get { return (ShakeItDeviceControlsSettings)GetValue(ShakeItDeviceControlsSettingsProperty); }
            set { SetValue(ShakeItDeviceControlsSettingsProperty, value); }
        }
    }
}
