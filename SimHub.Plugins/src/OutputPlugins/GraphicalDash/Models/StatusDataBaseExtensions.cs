using System.Collections.Generic;
using GameReaderCommon;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash.Models
{
    public static class StatusDataBaseExtensions
    {
        /// <summary>
        /// The opponent a leaderboard item shows; null when there is none at that place.
        /// - by position: the leaderboard's position-th car (1 is the leader);
        /// - relative to the player: the car that many places behind the player on the leaderboard
        ///   (negative: ahead, 0: the player);
        /// - relative to the player on track: the car that many places behind the player on track
        ///   (negative: ahead, 0: the player).
        /// With playerClassOnly, only the cars of the player's class count.
        /// </summary>
        public static Opponent OpponentAtPosition(this StatusDataBase data, int position, bool relativeToPlayer, bool relativeToPlayerOnTrack, bool playerClassOnly)
        {
            var leaderboard = playerClassOnly ? data.OpponentsPlayerClass : data.Opponents;
            if (relativeToPlayerOnTrack)
            {
                if (position == 0)
                    return leaderboard?.Find(i => i.IsPlayer);
                var onTrack = position < 0
                    ? (playerClassOnly ? data.OpponentsAheadOnTrackPlayerClass : data.OpponentsAheadOnTrack)
                    : (playerClassOnly ? data.OpponentsBehindOnTrackPlayerClass : data.OpponentsBehindOnTrack);
                return At(onTrack, System.Math.Abs(position) - 1);
            }
            if (relativeToPlayer)
            {
                var playerIndex = leaderboard?.FindIndex(i => i.IsPlayer) ?? -1;
                return playerIndex < 0 ? null : At(leaderboard, playerIndex + position);
            }
            return At(leaderboard, position - 1);
        }

        private static Opponent At(List<Opponent> opponents, int index)
        {
            return opponents != null && index >= 0 && index < opponents.Count ? opponents[index] : null;
        }
    }
}
