/*
 * Docked "Screen properties" tool pane that starts hidden and exposes the shared Workspace
 * singleton to its bindings.
 */
namespace SimHub.Plugins.OutputPlugins.GraphicalDash.Dock
{
    class DashboardScreenPropertiesViewModel : ToolViewModel
    {
        public DashboardScreenPropertiesViewModel()
            : base("Screen properties")
        { 
            IsVisible = false; 
        }

        public Workspace Workspace { get { return Workspace.This; } }
    }
}
