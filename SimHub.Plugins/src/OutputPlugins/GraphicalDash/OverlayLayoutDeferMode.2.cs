/*
 * Three defer modes for overlay layout; StartEveryTime is 0, the default.
 */
namespace SimHub.Plugins.OutputPlugins.GraphicalDash
{
    public enum OverlayLayoutDeferMode
    {
        StartEveryTime,
        StartAndStop,
        StartOnce,
    }
}
