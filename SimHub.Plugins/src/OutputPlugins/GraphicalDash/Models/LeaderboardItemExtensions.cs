/*
 * Finds the opponent a leaderboard item shows by passing its overall, player-relative and
 * on-track-relative positions and its class filter to the status data. Null data gives null.
 */
using GameReaderCommon;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash.Models
{
    public static class LeaderboardItemExtensions
    {
        public static Opponent GetOpponent(this ILeaderboardItem item, StatusDataBase data)
        {
            if (data is null) { return null; }

            return data.OpponentAtPosition(item.LeaderboardPosition, item.LeaderboardPositionRelativeToPlayer, item.LeaderboardPositionRelativeToPlayerOnTrack, item.IsPlayerClassOnly());
        }

        public static bool IsPlayerClassOnly(this ILeaderboardItem item)
        {
            switch (item.LeaderboardMode)
            {
                case LeaderBoardMode.Full:
                    return false;
                case LeaderBoardMode.PlayerClassOnly:
                    return true;
                case LeaderBoardMode.UserPreference:
                    // A missing settings object, or a flag that is not true, counts as false.
                    return GraphicalDashPlugin.GetSettings()?.UsePlayerClassLeaderBoards == true;
                default:
                    return false;
            }
        }
    }
}
