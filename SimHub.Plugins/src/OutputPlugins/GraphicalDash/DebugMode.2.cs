/*
 * Debug display choice, windowed or on a secondary monitor; Windowed is 0, the default.
 */
namespace SimHub.Plugins.OutputPlugins.GraphicalDash
{
    public enum DebugMode
    {
        Windowed,
        SecondaryMonitor,
    }
}
