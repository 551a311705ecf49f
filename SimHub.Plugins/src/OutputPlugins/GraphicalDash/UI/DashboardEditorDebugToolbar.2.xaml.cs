/*
 * Toolbar that starts and stops a debug run of the edited dashboard. Both actions go through the
 * DashboardDebugManager of the EditorModel taken from the data context.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using SimHub.Plugins.OutputPlugins.GraphicalDash.Dock;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash.UI
{
    /// <summary>
    /// Logique d'interaction pour DashboardEditorDebugToolbar.xaml
    /// </summary>
    public partial class DashboardEditorDebugToolbar : ToolBar
    {
        static DashboardEditorDebugToolbar()
        {
            // The default style is looked up with the ToolBar type as key, so this subclass uses
            // the application's toolbar style. If no such resource exists, TryFindResource returns
            // null and no default style is set.
            FrameworkElement.StyleProperty.OverrideMetadata(typeof(DashboardEditorDebugToolbar), new FrameworkPropertyMetadata(System.Windows.Application.Current.TryFindResource(typeof(ToolBar))));
        }
        public DashboardEditorDebugToolbar()
        {
            InitializeComponent();
        }

        EditorModel Model
        {
            get
            {
                return this.GetDataContext<EditorModel>();
            }
        }

        private void btnRunDashboard_Click(object sender, RoutedEventArgs e)
        {
            // The window hosting the toolbar is passed to Run.
            Model.Dashboard.DashboardDebugManager.Run(Window.GetWindow(this));
        }

        private void btnStopDashboard_Click(object sender, RoutedEventArgs e)
        {
            Model.Dashboard.DashboardDebugManager.Stop();
        }
    }
}
