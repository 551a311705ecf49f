/*
 * Code-behind for a WPF user control that exposes a ShakeItDeviceControlsSettings dependency
 * property. The device instance sets that property directly, and the XAML can bind to it.
 */
using SimHub.Plugins.DataPlugins.ShakeItV3.Settings;
using System.Windows;
using System.Windows.Controls;


namespace SimHub.Plugins.DataPlugins.ShakeItV3.Device.UI
{
    /// <summary>
    /// Logique d'interaction pour ShakeItDeviceControlsUI.xaml
    /// </summary>
    public partial class ShakeItDeviceControlsUI : UserControl
    {
        /// <summary>
        /// Registered without metadata, so the default value is null and no change callback runs.
        /// </summary>
        public static readonly DependencyProperty ShakeItDeviceControlsSettingsProperty = DependencyProperty.Register("ShakeItDeviceControlsSettings", typeof(ShakeItDeviceControlsSettings), typeof(ShakeItDeviceControlsUI));
        public ShakeItDeviceControlsUI()
        {
            InitializeComponent();
        }


        public ShakeItDeviceControlsSettings ShakeItDeviceControlsSettings
        {
            get => GetValue(ShakeItDeviceControlsSettingsProperty) as ShakeItDeviceControlsSettings;
            set => SetValue(ShakeItDeviceControlsSettingsProperty, value);
        }
    }
}
