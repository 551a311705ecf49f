using SimHub.Plugins.OutputPlugins.GraphicalDash.UI;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash
{
    public partial class EditorModel
    {
        /// <summary>The editor surface showing this model (set by it when it gets the model).</summary>
        public DashboardEditorContent EditorHost { get; set; }
    }
}
