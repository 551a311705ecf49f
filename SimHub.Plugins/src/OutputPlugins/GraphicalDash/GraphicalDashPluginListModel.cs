using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Windows.Media;
using Newtonsoft.Json;
using PropertyChanged;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash
{
    /// <summary>
    /// The dashboards plugin's settings: the installed dashboards (one folder each under
    /// DashboardsFolder, holding &lt;folder&gt;.djson), the user's parameters per dashboard and the
    /// dashboards' global options.
    /// </summary>
    [AddINotifyPropertyChangedInterface]
    public partial class GraphicalDashPluginListModel
    {
        /// <summary>
        /// The settings of the running plugin.
        /// </summary>
        public static GraphicalDashPluginListModel Instance => GraphicalDashPlugin.GetSettings();

        [JsonIgnore]
        public string DashboardsFolder { get; set; } = "DashTemplates";

        [JsonIgnore]
        public ObservableCollection<GraphicalDashItem> Items { get; } = new ObservableCollection<GraphicalDashItem>();

        [JsonProperty]
        private Dictionary<string, GraphicalDashPluginParameters> DashboardsParameters { get; } = new Dictionary<string, GraphicalDashPluginParameters>(StringComparer.InvariantCultureIgnoreCase);

        /// <summary>
        /// The dashboards the pickers offer: no overlays, by name.
        /// </summary>
        [JsonIgnore]
        public List<GraphicalDashItem> ShownItemsNoGroup => Items.Where(i => !i.Metadata.IsOverlay).OrderForDashboardSelection().ToList();

        [JsonIgnore]
        public List<GraphicalDashItem> ShownItemsNoFilter => Items.OrderForDashboardSelection().ToList();

        public bool CycleOnlyFavourites { get; set; }

        public bool EnableOnDashMessaging { get; set; } = true;

        public bool UsePlayerClassLeaderBoards { get; set; }

        public bool MinimizeSimHubWindowOnLayoutLoad { get; set; }

        public bool MinimizeOverlayEditorOnLoad { get; set; }

        public int RefreshSpeed_Web { get; set; } = 16;

        public bool RedlineDashFlash { get; set; }

        public byte RedlineFlashOpacity { get; set; } = 128;

        public Color RedlineFlashColor { get; set; } = Colors.Red;

        public GlobalDashWindowSettings GlobalDashWindowSettings { get; set; } = new GlobalDashWindowSettings();

        public GraphicalDashRemoteSettings Settings { get; set; } = new GraphicalDashRemoteSettings();

        public GraphicalDashPluginParameters GetParameters(string code)
        {
            lock (DashboardsParameters)
            {
                if (!DashboardsParameters.TryGetValue(code, out var result))
                {
                    result = new GraphicalDashPluginParameters();
                    DashboardsParameters[code] = result;
                }
                return result;
            }
        }

        /// <summary>
        /// The dashboards that can be shown on the given device.
        /// </summary>
        public IEnumerable<GraphicalDashItem> GetItemsForDevice(string deviceDefinitionId)
        {
            return Items.Where(i => i.IsAvailableForDevice(deviceDefinitionId));
        }

        /// <summary>
        /// Lists the dashboards found in DashboardsFolder again.
        /// </summary>
        public void Refresh()
        {
            Items.Clear();
            if (!Directory.Exists(DashboardsFolder))
                return;
            foreach (var folder in Directory.GetDirectories(DashboardsFolder).OrderBy(i => i, StringComparer.InvariantCultureIgnoreCase))
            {
                var file = Path.Combine(folder, Path.GetFileName(folder) + ".djson");
                if (File.Exists(file))
                    Items.Add(new GraphicalDashItem(file, this));
            }
        }
    }

    /// <summary>
    /// Limits of the dashboards rendered for remote (web) screens.
    /// </summary>
    public class GraphicalDashRemoteSettings
    {
        public int RemoteRenderingFPSLimit { get; set; } = 30;

        public int RemoteRenderingJPEGQuality { get; set; } = 80;
    }

    public static class DashboardSelectionExtensions
    {
        /// <summary>
        /// The order the dashboard pickers and playlists show dashboards in: favourites first, then by name.
        /// </summary>
        public static IEnumerable<GraphicalDashItem> OrderForDashboardSelection(this IEnumerable<GraphicalDashItem> items)
        {
            return items.OrderByDescending(i => i.Parameters.Favourite).ThenBy(i => i.Name, StringComparer.InvariantCultureIgnoreCase);
        }
    }
}
