/*
 * Docked tool pane titled "Properties", visible at start, exposing the shared Workspace singleton
 * to its bindings.
 */
namespace SimHub.Plugins.OutputPlugins.GraphicalDash.Dock
{
    class ControlsPropertyGridViewModel : ToolViewModel
    {
        public ControlsPropertyGridViewModel()
            : base("Properties")
        { 
            IsVisible = true; 
        }

        public Workspace Workspace { get { return Workspace.This; } }
    }
}
