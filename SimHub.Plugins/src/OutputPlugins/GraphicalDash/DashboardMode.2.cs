/*
 * Dashboard states; None is first, so an unset field reads as None.
 */
namespace SimHub.Plugins.OutputPlugins.GraphicalDash
{
    public enum DashboardMode { 
        None,
        Indeterminate,
        Idle,
        Game,
        Pit
    }
}
