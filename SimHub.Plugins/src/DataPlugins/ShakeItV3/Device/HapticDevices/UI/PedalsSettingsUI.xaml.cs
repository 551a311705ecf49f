/*
 * Code-behind for a pedal settings panel that exposes a PedalSettings dependency property and
 * starts a pedal test on request.
 */
using System.Windows;
using System.Windows.Controls;

namespace SimHub.Plugins.DataPlugins.ShakeItV3.Device.HapticDevices.UI
{
    /// <summary>
    /// Logique d'interaction pour PedalsSettingsUI.xaml
    /// </summary>
    public partial class PedalsSettingsUI : UserControl
    {
        /// <summary>
        /// Registered with PedalsSettingsUI as owner so the XAML can bind the panel to its
        /// settings.
        /// </summary>
        public static readonly DependencyProperty PedalSettingsProperty
            = DependencyProperty.Register(nameof(PedalSettings), typeof(PedalSettings), typeof(PedalsSettingsUI));

        public PedalSettings PedalSettings
        {
            get => (PedalSettings)GetValue(PedalSettingsProperty);
            set => SetValue(PedalSettingsProperty, value);
        }

        public PedalsSettingsUI()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Calls StartTest on the bound settings, so PedalSettings must be assigned before this
        /// handler runs.
        /// </summary>
        private void TestNow(object sender, RoutedEventArgs e)
        {
            PedalSettings.StartTest();
        }
    }
}
