/*
 * Docked "Screen hierarchy" tool pane, visible from the start, exposing the shared Workspace
 * singleton to its bindings.
 */
namespace SimHub.Plugins.OutputPlugins.GraphicalDash.Dock
{
    class DashboardScreenHierarchyViewModel : ToolViewModel
    {
        public DashboardScreenHierarchyViewModel()
            : base("Screen hierarchy")
        { 
            IsVisible = true; 
        }

        public Workspace Workspace { get { return Workspace.This; } }
    }
}
