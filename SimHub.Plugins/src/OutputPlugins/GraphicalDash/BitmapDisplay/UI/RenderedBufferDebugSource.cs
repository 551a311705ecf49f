/*
 * Two debug buffer sources; FinalDisplay is value 0, so it is the default.
 */
namespace SimHub.Plugins.OutputPlugins.GraphicalDash.BitmapDisplay.UI
{
    internal enum RenderedBufferDebugSource
    {
        FinalDisplay,
        CefPrimary
    }
}
