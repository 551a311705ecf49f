/*
 * Provides the code-behind for the device's "Controls" page. It exposes the settings through a
 * dependency property so the XAML can bind to them; DashMonitorDevice sets the property when it
 * builds the page.
 */
using System.Windows;
using System.Windows.Controls;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash.MonitorDevice
{
    /// <summary>
    /// Interaction logic for DashMonitorDeviceControls.xaml
    /// </summary>
    public partial class DashMonitorDeviceControls : UserControl
    {
        /// <summary>
        /// Registered with empty metadata, so the default is null until the device assigns
        /// settings.
        /// </summary>
        public static readonly DependencyProperty DashMonitorSettingsProperty =
            DependencyProperty.Register("DashMonitorSettings", typeof(DashMonitorSettings), typeof(DashMonitorDeviceControls), new
                PropertyMetadata());

        public DashMonitorDeviceControls()
        {
            InitializeComponent();
        }

        public DashMonitorSettings DashMonitorSettings
        {
            get { return (DashMonitorSettings)GetValue(DashMonitorSettingsProperty); }
            set { SetValue(DashMonitorSettingsProperty, value); }
        }
    }
}
