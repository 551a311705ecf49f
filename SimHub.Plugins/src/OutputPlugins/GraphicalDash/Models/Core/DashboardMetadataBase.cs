namespace SimHub.Plugins.OutputPlugins.GraphicalDash.Models
{
    /// <summary>
    /// What a dashboard file tells about itself (read without its screens for the dashboards list).
    /// </summary>
    public class DashboardMetadataBase
    {
        public bool IsOverlay { get; set; }

        public DashboardPreferredTouchMode PreferredTouchMode { get; set; }

        /// <summary>
        /// The devices the dashboard is made for; null for any device.
        /// </summary>
        public DashboardDeviceScope DeviceScope { get; set; }
    }
}
