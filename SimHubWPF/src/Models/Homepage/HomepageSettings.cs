using SimHub.Plugins.HomeWidgets;

namespace SimHubWPF.Models.Homepage
{
    /// <summary>The home page's settings: the widgets the plugins provide on it (saved with the program's settings).</summary>
    public class HomepageSettings
    {
        public WidgetSettings WidgetSettings { get; set; } = new WidgetSettings();
    }
}
