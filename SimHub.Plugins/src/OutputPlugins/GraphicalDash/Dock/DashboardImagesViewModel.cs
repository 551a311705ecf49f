/*
 * Docked "Dashboard images" tool pane, visible at start, exposing the shared Workspace singleton
 * to bindings.
 */
namespace SimHub.Plugins.OutputPlugins.GraphicalDash.Dock
{
    class DashboardImagesViewModel : ToolViewModel
    {
        public DashboardImagesViewModel()
            : base("Dashboard images")
        { 
            IsVisible = true; 
        }

        public Workspace Workspace { get { return Workspace.This; } }
    }
}
