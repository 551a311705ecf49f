/*
 * Tool pane titled "Output", visible at start, exposing the shared Workspace singleton to
 * bindings.
 */
namespace SimHub.Plugins.OutputPlugins.GraphicalDash.Dock
{
    class ErrorsViewerViewModel : ToolViewModel
    {
        public ErrorsViewerViewModel()
            : base("Output") 
        { 
            IsVisible = true; 
        }

        public Workspace Workspace { get { return Workspace.This; } }
    }
}
