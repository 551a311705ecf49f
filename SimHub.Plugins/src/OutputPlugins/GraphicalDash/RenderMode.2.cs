/*
 * Render engines: WPF is first at 0, then HTML WebView2 and MonoGame.
 */
namespace SimHub.Plugins.OutputPlugins.GraphicalDash
{
    public enum RenderMode
    {
        WPF,
        HTMLWebView2,
        MonoGame

    }
}
