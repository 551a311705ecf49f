using System.Collections.ObjectModel;
using System.IO;
using Newtonsoft.Json;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash.Overlays
{
    /// <summary>
    /// A saved layout of overlays: the overlay dashboards shown together, each in its own dash window at its
    /// own place. Saved as a JSON file in OverlayLayoutsLister.LayoutsFolder.
    /// </summary>
    public class OverlayLayout
    {
        public string Title { get; set; }

        /// <summary>
        /// The layout the plugin starts by itself (GraphicalDashPluginListModel.AutoStartLayout).
        /// </summary>
        public bool AutoStart { get; set; }

        public ObservableCollection<OverlayLayoutPart> Parts { get; set; } = new ObservableCollection<OverlayLayoutPart>();

        /// <summary>
        /// The file the layout was read from or saved to; null until it is saved.
        /// </summary>
        [JsonIgnore]
        public string FileName { get; set; }

        public static OverlayLayout Create()
        {
            return new OverlayLayout { Title = "New layout" };
        }

        /// <summary>
        /// A layout saved for the first time gets a new file named after its title.
        /// </summary>
        public void Save()
        {
            if (FileName == null)
                FileName = OverlayLayoutsLister.GetNewFileName(Title);
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(FileName)));
            File.WriteAllText(FileName, JsonConvert.SerializeObject(this, Formatting.Indented));
        }

        public static OverlayLayout Load(string fileName)
        {
            var layout = JsonConvert.DeserializeObject<OverlayLayout>(File.ReadAllText(fileName));
            layout.FileName = fileName;
            return layout;
        }
    }

    /// <summary>
    /// One overlay of a layout: the dashboard it shows and where its window stands.
    /// </summary>
    public class OverlayLayoutPart
    {
        public string DashboardCode { get; set; }

        public WindowPositionSettings WindowPositionSettings { get; set; } = new WindowPositionSettings();
    }
}
