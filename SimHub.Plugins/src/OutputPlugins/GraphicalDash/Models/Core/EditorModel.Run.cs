using System;
using System.IO;
using System.Linq;
using System.Windows.Media;
using SimHub.Plugins.OutputPlugins.GraphicalDash.Render;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash
{
    /// <summary>
    /// What a dash window needs of the model it runs: the dashboard's parameters in the plugin's list,
    /// its title, and the dashboards before and after it in that list.
    /// </summary>
    public partial class EditorModel
    {
        /// <summary>The id under which a running copy keeps its own screen state (null: shared).</summary>
        public string ContextId { get; private set; }

        public string Code => FileName == null ? null : Path.GetFileNameWithoutExtension(FileName);

        public GraphicalDashPluginParameters DashParameters => loadedParameters ?? (Code == null ? null : GraphicalDashPlugin.GetSettings()?.GetParameters(Code));

        public string DisplayTitle => Code;

        /// <summary>True when a screen of the dashboard has a see-through background.</summary>
        public bool HasTransparency => Dashboard.Screens.Any(s => s.BackgroundColor.A < 255);

        public static DashWindowController CreateDashboardWindow(EditorModel model, DashboardRunParameters parameters)
        {
            return new DashWindowController(model, parameters);
        }

        /// <summary>
        /// A change of the model's own file can't be applied in place: the window reloads it.
        /// </summary>
        public ChangeDetection CheckChanges(string fileName, bool canApplyInPlace)
        {
            return string.Equals(Path.GetFullPath(fileName), Path.GetFullPath(FileName), StringComparison.OrdinalIgnoreCase) ? ChangeDetection.Unhandled : ChangeDetection.None;
        }

        public GraphicalDashItem GetNextDash() => GraphicalDashPlugin.GetSettings()?.GetNextDash(Code);

        public GraphicalDashItem GetPreviousDash() => GraphicalDashPlugin.GetSettings()?.GetPreviousDash(Code);
    }
}
