using System.Collections.ObjectModel;
using PropertyChanged;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash.DashPlaylist
{
    /// <summary>
    /// A list of dashboards in the user's order (a car's playlist, or the SpecifiedList mode of a
    /// game playlist).
    /// </summary>
    [AddINotifyPropertyChangedInterface]
    public class DashPlaylist
    {
        public ObservableCollection<PlaylistItem> Items { get; set; } = new ObservableCollection<PlaylistItem>();
    }

    /// <summary>
    /// The playlist of all games, or of one game: which dashboards the next/previous dash actions
    /// cycle through (all, favourites, the given list, or one category).
    /// </summary>
    [AddINotifyPropertyChangedInterface]
    public class GlobalDashPlaylist : DashPlaylist
    {
        public PlayListMode PlayListMode { get; set; } = PlayListMode.AllDashboards;

        public string PlaylistCategory { get; set; }
    }
}
