/*
 * Code-behind for a panel bound to a SimNetPedalsSettings instance through a dependency property.
 */
using System.Windows;
using System.Windows.Controls;

namespace SimHub.Plugins.DataPlugins.ShakeItV3.Device.HapticDevices.UI
{
    /// <summary>
    /// Logique d'interaction pour SimNetMotorSettings.xaml
    /// </summary>
    public partial class SimNetMotorSettings : UserControl
    {



        /// <summary>
        /// Registered with SimNetMotorSettings as owner; the wrapper property below only forwards
        /// to GetValue and SetValue.
        /// </summary>
        public static readonly DependencyProperty SimNetPedalsSettingsProperty
            = DependencyProperty.Register(nameof(SimNetPedalsSettings), typeof(SimNetPedalsSettings), typeof(SimNetMotorSettings));

        public SimNetPedalsSettings SimNetPedalsSettings
        {
            get => (SimNetPedalsSettings)GetValue(SimNetPedalsSettingsProperty);
            set => SetValue(SimNetPedalsSettingsProperty, value);
        }


        public SimNetMotorSettings()
        {
            InitializeComponent();
        }
    }
}
