/*
 * Code-behind for an LED settings panel whose bindable property carries a
 * SimNetMotorsSettingsProvider rather than a separate LED settings object.
 */
using System.Windows;
using System.Windows.Controls;

namespace SimHub.Plugins.DataPlugins.ShakeItV3.Device.HapticDevices.UI
{
    /// <summary>
    /// Logique d'interaction pour SimnetLedSettings.xaml
    /// </summary>
    public partial class SimnetLedSettings : UserControl
    {
        /// <summary>
        /// Registered with SimnetLedSettings as owner so the XAML can bind the whole provider.
        /// </summary>
        public static readonly DependencyProperty SimNetMotorsSettingsProviderProperty
            = DependencyProperty.Register(nameof(SimNetMotorsSettingsProvider), typeof(SimNetMotorsSettingsProvider), typeof(SimnetLedSettings));
        
        public SimNetMotorsSettingsProvider SimNetMotorsSettingsProvider
        {
            get => (SimNetMotorsSettingsProvider)GetValue(SimNetMotorsSettingsProviderProperty);
            set => SetValue(SimNetMotorsSettingsProviderProperty, value);
        }


        public SimnetLedSettings()
        {
            InitializeComponent();
        }
    }
}
