using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Newtonsoft.Json;
using SimHub.Plugins.OutputPlugins.GraphicalDash.Overlays;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash
{
    /// <summary>
    /// The saved overlay layouts (RefreshOverlayLayouts reads them again) and the one that starts by itself.
    /// </summary>
    public partial class GraphicalDashPluginListModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        [JsonIgnore]
        public List<OverlayLayout> OverlayLayouts { get; set; } = new List<OverlayLayout>();

        [JsonIgnore]
        public OverlayLayout AutoStartLayout => OverlayLayouts?.FirstOrDefault(i => i.AutoStart);

        public void NotifyAutoStartLayoutChanged()
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(AutoStartLayout)));
        }
    }
}
