/*
 * Two render modes; WPF is value 0, so it is the default.
 */
namespace SimHub.Plugins.OutputPlugins.GraphicalDash
{
    public enum RenderMode
    {
        WPF,
        HTMLWebView2
    }
}
