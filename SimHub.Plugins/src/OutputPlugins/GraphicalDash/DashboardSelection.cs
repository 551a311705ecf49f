using System;
using System.Linq;
using Newtonsoft.Json;
using PropertyChanged;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash
{
    /// <summary>
    /// A chosen dashboard, kept (and written to the settings) by its code; DashboardEx finds it in
    /// the plugin's dashboards list.
    /// </summary>
    [AddINotifyPropertyChangedInterface]
    [JsonConverter(typeof(DashboardSelectionConverter))]
    public class DashboardSelection
    {
        public string Dashboard { get; set; }

        [JsonIgnore]
        [DependsOn(nameof(Dashboard))]
        public GraphicalDashItem DashboardEx
        {
            get => Dashboard == null ? null : GraphicalDashPlugin.GetSettings()?.Items.FirstOrDefault(i => string.Equals(i.Code, Dashboard, StringComparison.InvariantCultureIgnoreCase));
            set => Dashboard = value?.Code;
        }

        public static implicit operator GraphicalDashItem(DashboardSelection selection)
        {
            return selection?.DashboardEx;
        }
    }
}
