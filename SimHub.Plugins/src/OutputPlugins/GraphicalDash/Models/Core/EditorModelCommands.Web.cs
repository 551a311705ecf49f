namespace SimHub.Plugins.OutputPlugins.GraphicalDash
{
    public partial class EditorModelCommands
    {
        /// <summary>
        /// Unselects every item of every screen (e.g. before the dashboard is sent to browsers).
        /// </summary>
        public void ClearSelection()
        {
            foreach (var screen in editor.Dashboard.Screens)
                screen.ClearSelection();
        }
    }
}
