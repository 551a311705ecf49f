namespace SimHub.Plugins.OutputPlugins.GraphicalDash.Dock
{
    /// <summary>
    /// A dashboard opened in the editor: the workspace keeps one per open file (Workspace.Open) and the
    /// editor reaches the dashboard through Model.
    /// </summary>
    class FileViewModel
    {
        public FileViewModel(EditorModel model)
        {
            Model = model;
        }

        public EditorModel Model { get; }
    }
}
