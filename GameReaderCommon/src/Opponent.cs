using GameReaderCommon.Delta;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace GameReaderCommon
{
    /// <summary>
    /// One car of the session as a reader reports it (name, car, position, laps, pit state,
    /// coordinates...), completed each frame by GameManagerBase with what it computes: gaps,
    /// relative distances, pit history, class positions and sector splits. LastData links the
    /// same car in the previous frame.
    /// </summary>
    [Serializable]
    public class Opponent
    {
        // Identity, as reported by the reader
        public string Id { get; set; }
        public string Name { get; set; }
        public string ShortName { get; set; }
        public string Initials { get; set; }
        public string TeamName { get; set; }
        public string CarNumber { get; set; }
        public string CarName { get; set; }
        public string CarModelExtraInfo { get; set; }
        public string CarClass { get; set; }
        public string CarClassID { get; set; }
        public string CarClassColor { get; set; }
        public string CarClassTextColor { get; set; }
        public string ClubName { get; set; }
        public string LicenceString { get; set; }
        public long? IRacing_IRating { get; set; }
        public int? P2PCount { get; set; }
        public bool? P2PStatus { get; set; }
        public string FrontTyreCompound { get; set; }
        public string RearTyreCompound { get; set; }
        public string FrontTyreCompoundGameCode { get; set; }
        public string RearTyreCompoundGameCode { get; set; }

        // State, as reported by the reader
        public bool IsPlayer { get; set; }
        public bool IsConnected { get; set; } = true;
        public bool IsCarInPit { get; set; }
        public bool IsCarInPitLane { get; set; }
        public bool? IsCarInGarage { get; set; }
        public bool? PitRequested { get; set; }
        public bool? DidNotFinish { get; set; }
        public bool? DidNotQualify { get; set; }
        public bool? LapValid { get; set; }
        public int Position { get; set; }
        public int LivePosition { get; set; }
        public int? CurrentLap { get; set; }
        public double? CurrentLapHighPrecision { get; set; }
        public double? TrackPositionPercent { get; set; }
        public double? Speed { get; set; }
        public double[] Coordinates { get; set; }
        public int? CurrentSector { get; set; }
        public TimeSpan? CurrentLapTime { get; set; }
        public TimeSpan BestLapTime { get; set; }
        public TimeSpan LastLapTime { get; set; }
        public double? BestLapSector1 { get; set; }
        public double? BestLapSector2 { get; set; }
        public double? BestLapSector3 { get; set; }
        public double? LastLapSector1 { get; set; }
        public double? LastLapSector2 { get; set; }
        public double? LastLapSector3 { get; set; }
        public SectorTimes CurrentLapSectorTimes { get; set; }
        public SectorTimes LastLapSectorTimes { get; set; }
        public SectorTimes BestLapSectorTimes { get; set; }
        public double? GaptoLeader { get; set; }
        public int? LapsToLeader { get; set; }
        public int? PitCount { get; set; }

        /// <summary>
        /// Values only this game gives, by key; GetOpponentsGameSpecificDataKeys lists the keys.
        /// </summary>
        public IDictionary<string, object> GameSpecificData { get; } = new Dictionary<string, object>();

        /// <summary>
        /// The game's own structures this opponent was built from.
        /// </summary>
        [JsonIgnore]
        public List<object> ExtraData { get; set; }

        // Computed by GameManagerBase
        [JsonIgnore]
        public Opponent LastData { get; set; }
        [JsonIgnore]
        internal DeltaStore DeltaStore { get; set; }
        public double? TrackPositionPercentRaw { get; set; }
        public DateTime? GuessedLapStartTime { get; set; }
        public int? StartPosition { get; set; }
        public int PositionInClass { get; set; }
        public int? StartPositionClass { get; set; }
        public int? RacePositionGain { get; set; }
        public int? RacePositionClassGain { get; set; }
        public double? GaptoLeaderSimHub { get; set; }
        public double? GaptoPlayer { get; set; }
        public double? GaptoClassLeader { get; set; }
        public int? LapsToPlayer { get; set; }

        /// <summary>
        /// The race gap as shown beside a driver: whole laps apart ("+1L", "-2L") when the lap count
        /// differs, else the time gap in seconds ("+1.3", "-0.4"); null when neither is known.
        /// </summary>
        [JsonIgnore]
        public string GapToPlayerCombined => LapsToPlayer.HasValue && LapsToPlayer != 0
            ? LapsToPlayer.Value.ToString("+0;-0", System.Globalization.CultureInfo.InvariantCulture) + "L"
            : GaptoPlayer?.ToString("+0.0;-0.0;0.0", System.Globalization.CultureInfo.InvariantCulture);
        public int? LapsToClassLeader { get; set; }
        public double? DeltaToBest { get; set; }
        public double? DeltaToPlayer { get; set; }
        public double? TrackPositionPercentToPlayer { get; set; }
        public double? RelativeDistanceToPlayer { get; set; }
        public double? RelativeGapToPlayer { get; set; }
        public System.Drawing.PointF? RelativeCoordinatesToPlayer { get; set; }
        public double RelativeVectorLengthToPlayer { get; set; }
        public double RelativeVectorAngleToPlayer { get; set; }
        public double DraftEstimate { get; set; }
        public TimeSpan? PitLastDuration { get; set; }
        public double? PitEnterAtLap { get; set; }
        public DateTime? PitEnterAtTime { get; set; }
        public double? PitOutAtLap { get; set; }
        public DateTime? PitOutAtTime { get; set; }
        public TimeSpan? PitOutSince { get; set; }
        public double? PitOutLapsDoneSince { get; set; }
        public DateTime? StandingStillInPitLaneSince { get; set; }
        public bool StandingStillInPitLane { get; set; }
        public bool IsOutLap { get; set; }
        public SectorSplits BestSectorSplits { get; set; }
        public double? SplitDeltaSelf { get; set; }
        public double? SplitDeltaBestLapOpponent { get; set; }

        /// <summary>
        /// Extra columns a reader adds to the opponent log: the header line and each row, both
        /// ";"-separated. None by default.
        /// </summary>
        public virtual string GetLoggerExtraColumnsHeaders()
        {
            return null;
        }

        public virtual string GetLoggerExtraColumnsValues()
        {
            return null;
        }
    }
}
