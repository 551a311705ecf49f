/*
 * Docked "Overview" tool pane, visible at start, exposing the shared Workspace singleton to
 * bindings.
 */
namespace SimHub.Plugins.OutputPlugins.GraphicalDash.Dock
{
    class ScreensOverviewViewModel : ToolViewModel
    {
        public ScreensOverviewViewModel()
            : base("Overview")
        { 
            IsVisible = true; 
        }

        public Workspace Workspace { get { return Workspace.This; } }
    }
}
