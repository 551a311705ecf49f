/*
 * Yields an opponent's best lap for a time-based leaderboard component, and flags whether that
 * opponent is the player.
 */
using System;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash.Models.BuiltIn
{
    public class LeaderboardOpponentBestLap : LeaderboardOpponentTimeBase
    {
        public override TimeSpan? GetOpponnentTime(GameReaderCommon.StatusDataBase newdata)
        {
            GameReaderCommon.Opponent opponent = this.GetOpponent(newdata);
            this.IsPlayer = opponent?.IsPlayer ?? false;


            // Null with no opponent; a zero or negative best lap (e.g. -1 s) becomes
            // TimeSpan.Zero.
            return opponent == null ? ((TimeSpan?)null) : ((opponent?.BestLapTime ?? TimeSpan.Zero) <= TimeSpan.Zero ? TimeSpan.Zero : (opponent?.BestLapTime ?? TimeSpan.Zero));
        }

        public override string ComponentTypeName => "Opponent Best Lap";
    }
}
