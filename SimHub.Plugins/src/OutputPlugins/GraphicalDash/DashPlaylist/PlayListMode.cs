/*
 * Sources a playlist can draw from; AllDashboards is first, so it is the default 0.
 */
namespace SimHub.Plugins.OutputPlugins.GraphicalDash.DashPlaylist
{
    public enum PlayListMode
    {
        AllDashboards,
        FavoriteDashboards,
        SpecifiedList,
        DashboardsCategory
    }
}
