/*
 * Idle behavior: off, or show a specific dashboard; Off is 0, the default.
 */
namespace SimHub.Plugins.OutputPlugins.GraphicalDash
{
    public enum IdleMode {
        Off,
        SpecificDashboard
    }
}
