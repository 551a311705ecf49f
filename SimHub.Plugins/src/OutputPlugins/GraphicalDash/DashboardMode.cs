/*
 * Five dashboard modes; None is value 0, so it is the default.
 */
namespace SimHub.Plugins.OutputPlugins.GraphicalDash
{
    public enum DashboardMode
    {
        None,
        Indeterminate,
        Idle,
        Game,
        Pit
    }
}
