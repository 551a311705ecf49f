namespace SimHub.Plugins.OutputPlugins.GraphicalDash.Models
{
    public interface ILeaderboardItem : IBindable
    {
        LeaderBoardMode LeaderboardMode { get; set; }
        int LeaderboardPosition { get; set; }
        bool LeaderboardPositionRelativeToPlayer { get; set; }
        bool LeaderboardPositionRelativeToPlayerOnTrack { get; set; }
    }
}
