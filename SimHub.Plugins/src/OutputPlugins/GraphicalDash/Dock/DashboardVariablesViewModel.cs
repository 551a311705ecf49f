/*
 * Docked "Dashboard variables" tool pane, visible at start, exposing the shared Workspace
 * singleton to bindings.
 */
namespace SimHub.Plugins.OutputPlugins.GraphicalDash.Dock
{
    class DashboardVariablesViewModel : ToolViewModel
    {
        public DashboardVariablesViewModel()
            : base("Dashboard variables")
        {
            IsVisible = true; 
        }

        public Workspace Workspace { get { return Workspace.This; } }
    }
}
