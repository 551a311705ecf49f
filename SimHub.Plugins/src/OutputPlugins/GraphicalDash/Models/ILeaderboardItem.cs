using FastMember;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash.Models
{
    /// <summary>
    ///  Item can be bound with Leaderboard properties
    /// </summary>
    public interface ILeaderboardItem : IBindable
    {
        /// <summary>
        /// UserPreference defers to the global leaderboard setting.
        /// </summary>
        LeaderBoardMode LeaderboardMode { get; set; }

        /// <summary>
        /// With the relative flags set, the position counts from the player instead of the leader.
        /// </summary>
        int LeaderboardPosition { get; set; }

        bool LeaderboardPositionRelativeToPlayer { get; set; }

        bool LeaderboardPositionRelativeToPlayerOnTrack { get; set; }
    }
}
