/*
 * Three overlay layout defer modes; StartEveryTime is value 0 and the default.
 */
namespace SimHub.Plugins.OutputPlugins.GraphicalDash
{
    public enum OverlayLayoutDeferMode
    {
        StartEveryTime,
        StartAndStop,
        StartOnce
    }
}
