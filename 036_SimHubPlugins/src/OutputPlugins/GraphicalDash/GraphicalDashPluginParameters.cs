using PropertyChanged;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash
{
    /// <summary>
    /// What the user set for one dashboard in the dashboards list (kept in the plugin's settings by
    /// dashboard code).
    /// </summary>
    [AddINotifyPropertyChangedInterface]
    public class GraphicalDashPluginParameters
    {
        public bool Favourite { get; set; }

        public string Category { get; set; }

        public bool SendToUSBD480 { get; set; }

        public bool SendToUSBD480Idle { get; set; }
    }
}
