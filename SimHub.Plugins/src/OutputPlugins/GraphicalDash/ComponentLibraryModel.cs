/*
 * View model for the component library: a list of categories, each built from one folder. A
 * category's constructor uses the folder's name as its display name. It fills its items with one
 * GraphicalDashItem per .djson file found directly in that folder, using the plugin's shared
 * settings.
 */
using System.Collections.ObjectModel;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash
{
    public class ComponentLibraryModel
    {
        public ObservableCollection<ComponentLibraryCategory> Categories { get; set; } = new ObservableCollection<ComponentLibraryCategory> ();
        public ComponentLibraryModel() { }
    }

    public class ComponentLibraryCategory {

        public static GraphicalDashPluginListModel GetModelList(string BaseFolder) {


            var list = new GraphicalDashPluginListModel();
            // Creates a missing folder so the file listing below returns empty instead of
            // throwing.
            if (!Directory.Exists(BaseFolder)) {
                Directory.CreateDirectory(BaseFolder);
            }

            // Only the top level of the folder is searched; subfolders are not scanned.
            foreach (var file in Directory.GetFiles(BaseFolder, "*.djson")) {

                // GraphicalDashPlugin.Instance must be set before any category is built.
                list.Items.Add(new GraphicalDashItem(file,GraphicalDashPlugin.Instance.Settings));
            }

            return list;
        }

        public ComponentLibraryCategory(string Path)
        {

            // For a path such as DashTemplates\_Library\Gauges, this gives Gauges.
            Name = System.IO.Path.GetFileName(Path);
            this.Path = Path;
            var list = GetModelList(Path);
            // Keeps the list model's own collection rather than copying its items.
            Items = list.Items;
        }

        public string Path { get; set; }

        public string Name { get; set; }

        public ObservableCollection<GraphicalDashItem> Items { get; }
    }
}
