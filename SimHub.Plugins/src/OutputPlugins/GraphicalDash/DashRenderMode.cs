/*
 * Dash render choices: Default is first at 0, followed by WPF and HTML WebView2.
 */
namespace SimHub.Plugins.OutputPlugins.GraphicalDash
{
    public enum DashRenderMode
    {
        Default,
        WPF,
        HTMLWebView2
    }
}
