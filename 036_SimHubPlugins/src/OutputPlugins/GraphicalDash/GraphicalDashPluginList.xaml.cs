// Written for issue 19: the screen of GraphicalDashPlugin in the main window, the list of the installed
// dashboards of the plugin's settings (its .xaml was not in the repo), and the way to the dashboard editor.
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash
{
    public partial class GraphicalDashPluginList : UserControl
    {
        /// <summary>
        /// The settings of the running plugin, which the list shows.
        /// </summary>
        public static GraphicalDashPluginListModel GraphicalDashPluginListModel => GraphicalDashPlugin.GetSettings();

        public GraphicalDashPluginList()
        {
            InitializeComponent();
            DataContext = GraphicalDashPluginListModel;
        }

        private void Refresh_Click(object sender, RoutedEventArgs e)
        {
            GraphicalDashPlugin.Instance?.RefreshDashboards();
        }

        /// <summary>
        /// Shows the dashboard editor (one window at a time, as the workspace looks it up), where dashboards are
        /// opened and created.
        /// </summary>
        private void Editor_Click(object sender, RoutedEventArgs e)
        {
            var editor = Application.Current.Windows.OfType<DashboardEditorDock>().FirstOrDefault() ?? new DashboardEditorDock();
            editor.Show();
            editor.Activate();
        }
    }
}
