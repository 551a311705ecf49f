/*
 * Computes each opponent's gap to the leader and its distance and time gap to the player, and
 * writes the results onto the Opponent objects. Two modes are supported. MicroSectors looks up, in
 * a car's DeltaStore, the time at which that car passed a lap-distance and subtracts the estimated
 * current game time. The other mode scales a lap-fraction difference by a reference best lap time.
 * When updateDelta is false in MicroSectors mode, the previous frame's value is copied from
 * LastData. UpdatePlayerRelativeData sets TrackPositionPercentToPlayer, which
 * UpdatePlayerRelativeGapMicroSectors reads, so it has to run first.
 */
using GameReaderCommon.Delta;
using log4net;
using log4net.Config;
using static SimHub.Logging;
using System;
using System.Collections.Concurrent;
using System.Timers;
using TaltaZa.Extensions;

namespace GameReaderCommon
{
    public static class GameManagerBaseGapHelpers
    {
        public static void UpdateGapToLeader(SimhubGapMode simhubGapMode, bool updateDelta, Opponent leader, Opponent i, double referenceBestLapTime, double trackLength, TimeSpan guessedElaspedGameTime)
        {
            if (simhubGapMode == SimhubGapMode.MicroSectors)
            {
                if (updateDelta)
                {
                    // Lap progress times trackLength gives a distance into the leader's DeltaStore
                    // history. If the progress or the store is missing, the result is null and the
                    // gap keeps its old value.
                    var timeaccurate = i.CurrentLapHighPrecision == null ? null : leader.DeltaStore?.GetTimeAt(i.CurrentLapHighPrecision.Value * trackLength);

                    if (timeaccurate != null)
                    {
                        // Positive when the leader passed that point earlier. For example, if the
                        // leader passed at 100 s and the game time is now 103 s, the gap is 3.
                        i.GaptoLeaderSimHub = -(timeaccurate.Value - guessedElaspedGameTime).TotalSeconds;
                    }
                }
                else
                {
                    // Copies the previous frame's value, which is null if there was no earlier
                    // data.
                    i.GaptoLeaderSimHub = i.LastData?.GaptoLeaderSimHub;
                }
            }
            else
            {
                var carGap = i.GaptoLeaderSimHub;
                // Without lap progress or a positive reference lap time, GaptoLeaderSimHub is left
                // unchanged.
                if (i.CurrentLapHighPrecision != null && referenceBestLapTime > 0)
                {
                    //Calculate TrackIndex
                    var leaderTrackIndex = leader.CurrentLapHighPrecision * referenceBestLapTime;
                    // Example: leader at 5.5 laps, car at 5.2 laps, reference 90 s gives (5.5 -
                    // 5.2) * 90 = 27 s.
                    var trackIndex = i.CurrentLapHighPrecision.Value * referenceBestLapTime;

                    //Calculate distance between cars
                    carGap = leaderTrackIndex.Value - trackIndex;

                    //Store Gaps
                    i.GaptoLeaderSimHub = carGap;
                }
            }
        }
        public static void UpdatePlayerRelativeData(SimhubGapMode simhubGapMode, Opponent player, bool updateDelta, Opponent i, double referenceBestLapTime, double trackLength, TimeSpan guessedElaspedGameTime)
        {
            i.TrackPositionPercentToPlayer = MathExtensions.ShortestDifferencePercent(player.TrackPositionPercent.Value, i.TrackPositionPercent.Value);
            // The sign is flipped so the relative distance is positive when the car is behind
            // the player.
            i.RelativeDistanceToPlayer = -Math.Round(i.TrackPositionPercentToPlayer.Value * trackLength, 2);
            if (simhubGapMode == SimhubGapMode.MicroSectors)
            {
                if (updateDelta)
                {
                    UpdatePlayerRelativeGapMicroSectors(player, i, trackLength, guessedElaspedGameTime);
                }
                else
                {
                    i.RelativeGapToPlayer = i.LastData?.RelativeGapToPlayer;
                }
            }
            else
            {
                // Estimates the time gap as a lap fraction times the reference lap, rounded to
                // milliseconds, with the same sign flip as the distance.
                i.RelativeGapToPlayer = -Math.Round(i.TrackPositionPercentToPlayer.Value * referenceBestLapTime, 3);
            }
        }
        /// <summary>
        /// A negative TrackPositionPercentToPlayer means the opponent is behind, so the player's
        /// DeltaStore gives the time the player passed the opponent's current spot; otherwise the
        /// opponent's DeltaStore gives the time it passed the player's spot. The result is positive
        /// behind and negative ahead, and stays unchanged when the lookup fails.
        /// </summary>
        public static void UpdatePlayerRelativeGapMicroSectors(Opponent player, Opponent i, double trackLength, TimeSpan guessedElaspedGameTime)
        {
            if (i.TrackPositionPercentToPlayer < 0)
            {
                // Builds the player's most recent lap-distance at the opponent's track position.
                // For example, player 5.3 and opponent 4.9 give 5 + 0.9 = 5.9, and the loop lowers
                // it to 4.9.
                double index = Math.Truncate(player.CurrentLapHighPrecision.Value) + i.CurrentLapHighPrecision.Value % 1;
                while (index > player.CurrentLapHighPrecision.Value && index > 0)
                {
                    index--;
                }
                // An index at or below zero means neither car had reached that point yet, so no
                // lookup is done.
                if (index > 0)
                {
                    var time = player.DeltaStore?.GetTimeAt(index * trackLength);
                    if (time != null)
                    {
                        // The player's past passing time minus now is negative, so negating it
                        // makes the gap of a car behind positive.
                        i.RelativeGapToPlayer = -Math.Round((time.Value - guessedElaspedGameTime).TotalSeconds, 3);
                        return;
                    }
                }

            }
            else
            {
                // Mirrors the branch above with the roles swapped: the opponent's latest
                // lap-distance at the player's position.
                double index = Math.Truncate(i.CurrentLapHighPrecision.Value) + player.CurrentLapHighPrecision.Value % 1;
                while (index > i.CurrentLapHighPrecision.Value && index > 0)
                {
                    index--;
                }
                if (index > 0)
                {
                    var time = i.DeltaStore?.GetTimeAt(index * trackLength);
                    if (time != null)
                    {
                        // The opponent's past passing time minus now is negative, so a car ahead
                        // gets a negative gap.
                        i.RelativeGapToPlayer = Math.Round((time.Value - guessedElaspedGameTime).TotalSeconds, 3);
                    }
                }
            }
        }
    }
}
