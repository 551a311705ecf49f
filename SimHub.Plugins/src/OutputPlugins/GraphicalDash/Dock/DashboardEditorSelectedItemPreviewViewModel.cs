/*
 * Docked tool pane titled "Selected item preview" that starts hidden and exposes the shared
 * Workspace singleton to its bindings.
 */
namespace SimHub.Plugins.OutputPlugins.GraphicalDash.Dock
{
    class DashboardEditorSelectedItemPreviewViewModel : ToolViewModel
    {
        public DashboardEditorSelectedItemPreviewViewModel()
            : base("Selected item preview")
        {
            IsVisible = false;
        }

        public Workspace Workspace { get { return Workspace.This; } }
    }
}
