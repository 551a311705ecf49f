/*
 * Leaderboard scope; UserPreference is 0, then full or player class only.
 */
namespace SimHub.Plugins.OutputPlugins.GraphicalDash.Models
{
    public enum LeaderBoardMode
    {
        UserPreference,
        Full,
        PlayerClassOnly
    }
}
