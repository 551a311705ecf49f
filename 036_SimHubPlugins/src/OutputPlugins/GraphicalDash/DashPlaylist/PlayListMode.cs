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
