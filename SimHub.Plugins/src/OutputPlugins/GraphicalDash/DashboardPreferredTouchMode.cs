/*
 * Three touch modes; User is value 0, so it is the default.
 */
namespace SimHub.Plugins.OutputPlugins.GraphicalDash
{
    public enum DashboardPreferredTouchMode
    {
        User,
        Simple,
        Advanced
    }
}
