/*
 * Yields an opponent's last lap for a time-based leaderboard component, and flags whether that
 * opponent is the player.
 */
using System;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash.Models.BuiltIn
{
    public class LeaderboardOpponentLastLap : LeaderboardOpponentTimeBase
    {
        public override TimeSpan? GetOpponnentTime(GameReaderCommon.StatusDataBase newdata)
        {
            GameReaderCommon.Opponent opponent = this.GetOpponent(newdata);
            this.IsPlayer = opponent?.IsPlayer ?? false;


            // Null with no opponent; a zero or negative last lap (e.g. -1 s) becomes
            // TimeSpan.Zero.
            return opponent == null ? ((TimeSpan?)null) : ((opponent?.LastLapTime ?? TimeSpan.Zero) <= TimeSpan.Zero ? TimeSpan.Zero : (opponent?.LastLapTime ?? TimeSpan.Zero));
        }

        public override string ComponentTypeName => "Opponent Last Lap";
    }
}
