/*
 * Two idle modes; Off is value 0, so it is the default.
 */
namespace SimHub.Plugins.OutputPlugins.GraphicalDash
{
    public enum IdleMode
    {
        Off,
        SpecificDashboard
    }
}
