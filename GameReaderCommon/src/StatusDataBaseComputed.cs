using System;
using System.Collections.Generic;
using GameReaderCommon.GameSettings.Car;

namespace GameReaderCommon
{
    /// <summary>
    /// The values of a status snapshot that GameManagerBase fills besides those in
    /// StatusDataBase.cs: motion rates and their sanitized forms, ground speed, pit limiter,
    /// track position in metres, replay and session flags, the car settings in use and the
    /// leaderboard summaries (best splits, classes, same-class best lap).
    /// </summary>
    public abstract partial class StatusDataBase
    {
        /// <summary>
        /// The value is guessed rather than read from the game, as the name says, and is set only
        /// from inside this assembly.
        /// </summary>
        public TimeSpan GuessedElaspedGameTime { get; internal set; }
        public bool IsGameReplay { get; internal set; }
        public bool IsSessionRestart { get; internal set; }
        public bool LapInvalidated { get; internal set; }
        public bool? PushToPassActive { get; internal set; }
        public int? SectorsCount { get; internal set; }
        public TimeSpan LastSectorTimeAnyLap { get; internal set; }
        public double TrackPositionMeters { get; internal set; }

        public double? GroundSpeedKmH { get; internal set; }
        public double? GroundSpeedLocal { get; internal set; }
        public double PitLimiterSpeed { get; internal set; }
        public double PitLimiterSpeedMs { get; internal set; }

        public double? RollChangeVelocity { get; internal set; }
        public double? PitchChangeVelocity { get; internal set; }
        public double? YawChangeVelocity { get; internal set; }
        public double OrientationYawSanitized { get; internal set; }
        public double OrientationPitchSanitized { get; internal set; }
        public double OrientationRollSanitized { get; internal set; }
        /// <summary>
        /// These stay null whenever the matching unsanitized rate above is not available.
        /// </summary>
        public double? RollChangeVelocitySanitized { get; internal set; }
        public double? PitchChangeVelocitySanitized { get; internal set; }
        public double? YawChangeVelocitySanitized { get; internal set; }
        public double OrientationYawVelocity { get; internal set; }
        public double OrientationYawAcceleration { get; internal set; }
        public double OrientationRollAcceleration { get; internal set; }

        public CarSettings CarSettings { get; internal set; }

        /// <summary>
        /// The list properties below have no initializer, so they are null until the manager
        /// assigns them.
        /// </summary>
        public int PlayerLeaderboardPosition { get; internal set; }
        public bool HasMultipleClassOpponents { get; internal set; }
        public List<LeaderboardCarClassDescription> OpponentsClassses { get; internal set; }
        public Opponent BestLapSameClassOpponent { get; internal set; }
        /// <summary>
        /// Starts at -1, not 0, so a snapshot where no same-class best lap has been assigned is not
        /// mistaken for a position.
        /// </summary>
        public int BestLapOpponentSameClassPosition { get; internal set; } = -1;
        public List<BestOpponentSplit> BestSessionSplits { get; internal set; }
        public List<BestOpponentSplit> BestSessionSplitsPlayerClass { get; internal set; }
    }
}
