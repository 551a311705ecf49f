// Written for the graphical dashboards: the screen of GraphicalDashPlugin in the main window, the list of the installed
// dashboards of the plugin's settings (its .xaml was not in the repo), the way to the dashboard editor (a dashboard opened in it, a new
// dashboard or overlay) and the overlay layouts.
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using SimHub.Plugins.OutputPlugins.GraphicalDash.Dock;
using SimHub.Plugins.OutputPlugins.GraphicalDash.Overlays;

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

        /// <summary>
        /// Opens the selected dashboard in the dashboard editor.
        /// </summary>
        private void Edit_Click(object sender, RoutedEventArgs e)
        {
            if (lstDashboards.SelectedItem is GraphicalDashItem item)
            {
                Editor_Click(sender, e);
                Workspace.This.ActiveDocument = Workspace.This.Open(EditorModel.LoadFromFile(item.Path, null, true));
            }
        }

        private void NewDashboard_Click(object sender, RoutedEventArgs e)
        {
            Editor_Click(sender, e);
            Workspace.This.NewDashboardCommand.Execute(this);
        }

        private void NewOverlay_Click(object sender, RoutedEventArgs e)
        {
            Editor_Click(sender, e);
            Workspace.This.NewOverlayCommand.Execute(this);
        }

        private async void NewLayout_Click(object sender, RoutedEventArgs e)
        {
            await OverlayLayoutHelper.CreateOverlayLayout();
        }

        private async void LoadLayout_Click(object sender, RoutedEventArgs e)
        {
            if (lstLayouts.SelectedItem is OverlayLayout layout)
                await OverlayLayoutHelper.LoadOverlayLayout(layout);
        }
    }
}
