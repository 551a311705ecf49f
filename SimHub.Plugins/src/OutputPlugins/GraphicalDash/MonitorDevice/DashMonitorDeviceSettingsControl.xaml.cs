/*
 * Provides the code-behind for the device's main "Dash" settings page. Its buttons forward to the
 * DashMonitorSettings bound through the dependency property, and to that object's playlist
 * manager. The settings must be assigned before any button is used, because the handlers
 * dereference them directly. DashMonitorDevice fills both properties when it builds the page.
 */
using System.Windows;
using System.Windows.Controls;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash.MonitorDevice
{
    /// <summary>
    /// Interaction logic for DashMonitorDeviceSettingsControl.xaml
    /// </summary>
    public partial class DashMonitorDeviceSettingsControl : UserControl
    {
        public static readonly DependencyProperty DashMonitorSettingsProperty =
            DependencyProperty.Register("DashMonitorSettings", typeof(DashMonitorSettings), typeof(DashMonitorDeviceSettingsControl), new
                PropertyMetadata());

        public DashMonitorDeviceSettingsControl()
        {
            InitializeComponent();
        }
        internal DashMonitorDevice DashMonitorDevice { get; set; }

        public DashMonitorSettings DashMonitorSettings
        {
            get { return (DashMonitorSettings)GetValue(DashMonitorSettingsProperty); }
            set { SetValue(DashMonitorSettingsProperty, value); }
        }

        private void SaveTargetCoordinates_Click(object sender, RoutedEventArgs e)
        {
            this.DashMonitorSettings.SaveCoordinates();
        }

        private void ReOpenDashboard_Click(object sender, RoutedEventArgs e)
        {
            this.DashMonitorSettings.ReOpen();
        }

        /// <summary>
        /// Makes the same ReOpen call as the re-open button first, then asks for a forced open. The
        /// device handles these by clearing the recorded close and by setting its force flag.
        /// </summary>
        private void ForceOpenDashboard_Click(object sender, RoutedEventArgs e)
        {
            this.DashMonitorSettings.ReOpen();
            this.DashMonitorSettings.ForceOpen();
        }

        /// <summary>
        /// Passes this control to the playlist editor.
        /// </summary>
        private void editPlaylist(object sender, RoutedEventArgs e)
        {
            this.DashMonitorSettings.DashPlaylistManager.EditDefaultPlaylist(this);
        }

        /// <summary>
        /// Only sets the flag; any bound view reacts to it.
        /// </summary>
        private void expandDashPlaylistManager_Click(object sender, RoutedEventArgs e)
        {
            this.DashMonitorSettings.DashPlaylistManager.DashPlaylistSettings.IsExpanded = true;
        }
    }
}
