/*
 * Two debug modes; Windowed is value 0, so it is the default.
 */
namespace SimHub.Plugins.OutputPlugins.GraphicalDash
{
    public enum DebugMode
    {
        Windowed,
        SecondaryMonitor
    }
}
