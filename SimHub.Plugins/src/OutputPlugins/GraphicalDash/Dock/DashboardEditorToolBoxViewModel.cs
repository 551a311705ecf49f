/*
 * Docked "Toolbox" tool pane, visible at start, exposing the shared Workspace singleton to its
 * bindings.
 */
namespace SimHub.Plugins.OutputPlugins.GraphicalDash.Dock
{
    class DashboardEditorToolBoxViewModel : ToolViewModel
    {
        public DashboardEditorToolBoxViewModel()
            : base("Toolbox")
        {
            IsVisible = true;
        }

        public Workspace Workspace { get { return Workspace.This; } }
    }
}
