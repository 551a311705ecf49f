// Stand-in for the outside library ksBroadcastingNetwork (the game's broadcasting SDK client):
// the data the ACC reader receives, decoded from the broadcasting protocol's message layouts.
using System;
using System.Collections.Generic;

namespace ksBroadcastingNetwork
{
    public enum RaceSessionType : byte
    {
        Practice = 0, Qualifying = 4, Superpole = 9, Race = 10, Hotlap = 11, Hotstint = 12,
        HotlapSuperpole = 13, Replay = 14,
    }

    public enum SessionPhase : byte
    {
        NONE = 0, Starting = 1, PreFormation = 2, FormationLap = 3, PreSession = 4, Session = 5,
        SessionOver = 6, PostSession = 7, ResultUI = 8,
    }

    public enum CarLocationEnum : byte
    {
        NONE = 0, Track = 1, Pitlane = 2, PitEntry = 3, PitExit = 4,
    }

    public enum LapType : byte
    {
        ERROR = 0, Outlap = 1, Regular = 2, Inlap = 3,
    }

    public enum DriverCategory : byte
    {
        Platinum = 3, Gold = 2, Silver = 1, Bronze = 0, Error = 255,
    }

    public enum CupCategory : byte
    {
        Overall = 0, ProAm = 1, Am = 2, Silver = 3, National = 4,
    }

    public enum BroadcastingCarEventType : byte
    {
        None = 0, GreenFlag = 1, SessionOver = 2, PenaltyCommMsg = 3, Accident = 4, LapCompleted = 5,
        BestSessionLap = 6, BestPersonalLap = 7,
    }

    public enum InboundMessageTypes : byte
    {
        REGISTRATION_RESULT = 1, REALTIME_UPDATE = 2, REALTIME_CAR_UPDATE = 3, ENTRY_LIST = 4,
        TRACK_DATA = 5, ENTRY_LIST_CAR = 6, BROADCASTING_EVENT = 7,
    }

    public enum OutboundMessageTypes : byte
    {
        REGISTER_COMMAND_APPLICATION = 1, UNREGISTER_COMMAND_APPLICATION = 9, REQUEST_ENTRY_LIST = 10,
        REQUEST_TRACK_DATA = 11, CHANGE_HUD_PAGE = 49, CHANGE_FOCUS = 50, INSTANT_REPLAY_REQUEST = 51,
    }
}

namespace ksBroadcastingNetwork.Structs
{
    public class LapInfo
    {
        public int? LaptimeMS { get; internal set; }
        public List<int?> Splits { get; } = new List<int?>();
        public ushort CarIndex { get; internal set; }
        public ushort DriverIndex { get; internal set; }
        public bool IsInvalid { get; internal set; }
        public bool IsValidForBest { get; internal set; }
        public LapType Type { get; internal set; }

        public override string ToString() => $"{LaptimeMS,5}|{string.Join("|", Splits)}";
    }

    public class DriverInfo
    {
        public string FirstName { get; internal set; }
        public string LastName { get; internal set; }
        public string ShortName { get; internal set; }
        public DriverCategory Category { get; internal set; }
        public ushort Nationality { get; internal set; }
    }

    public class CarInfo
    {
        public CarInfo(ushort carIndex)
        {
            CarIndex = carIndex;
        }

        public ushort CarIndex { get; }
        public byte CarModelType { get; internal set; }
        public string TeamName { get; internal set; }
        public int RaceNumber { get; internal set; }
        public byte CupCategory { get; internal set; }
        public int CurrentDriverIndex { get; internal set; }
        public ushort Nationality { get; internal set; }
        public IList<DriverInfo> Drivers { get; } = new List<DriverInfo>();
    }

    public class RealtimeUpdate
    {
        public int EventIndex { get; internal set; }
        public int SessionIndex { get; internal set; }
        public RaceSessionType SessionType { get; internal set; }
        public SessionPhase Phase { get; internal set; }
        public TimeSpan SessionTime { get; internal set; }
        public TimeSpan SessionEndTime { get; internal set; }
        public TimeSpan RemainingTime => SessionEndTime;
        public int FocusedCarIndex { get; internal set; }
        public string ActiveCameraSet { get; internal set; }
        public string ActiveCamera { get; internal set; }
        public string CurrentHudPage { get; internal set; }
        public bool IsReplayPlaying { get; internal set; }
        public float ReplaySessionTime { get; internal set; }
        public float ReplayRemainingTime { get; internal set; }
        public TimeSpan TimeOfDay { get; internal set; }
        public byte AmbientTemp { get; internal set; }
        public byte TrackTemp { get; internal set; }
        public float Clouds { get; internal set; }
        public float RainLevel { get; internal set; }
        public float Wetness { get; internal set; }
        public LapInfo BestSessionLap { get; internal set; }
    }

    public class RealtimeCarUpdate
    {
        public int CarIndex { get; internal set; }
        public int DriverIndex { get; internal set; }
        public int DriverCount { get; internal set; }
        public int Gear { get; internal set; }
        public float WorldPosX { get; internal set; }
        public float WorldPosY { get; internal set; }
        public float Yaw { get; internal set; }
        public CarLocationEnum CarLocation { get; internal set; }
        public int Kmh { get; internal set; }
        public int Position { get; internal set; }
        public int CupPosition { get; internal set; }
        public int TrackPosition { get; internal set; }
        public float SplinePosition { get; internal set; }
        public int Laps { get; internal set; }
        public int Delta { get; internal set; }
        public LapInfo BestSessionLap { get; internal set; }
        public LapInfo LastLap { get; internal set; }
        public LapInfo CurrentLap { get; internal set; }

        /// <summary>The entry-list car this update belongs to, when the entry list named it.</summary>
        public CarInfo CarEntry { get; internal set; }

        /// <summary>Position by distance covered, set by the reader that ranks the cars.</summary>
        public int LivePosition { get; set; }
    }

    public class TrackData
    {
        public string TrackName { get; internal set; }
        public int TrackId { get; internal set; }
        public float TrackMeters { get; internal set; }
        public Dictionary<string, List<string>> CameraSets { get; internal set; } = new Dictionary<string, List<string>>();
        public IEnumerable<string> HUDPages { get; internal set; } = new List<string>();
    }

    public class BroadcastingEvent
    {
        public BroadcastingCarEventType Type { get; internal set; }
        public string Msg { get; internal set; }
        public int TimeMs { get; internal set; }
        public int CarId { get; internal set; }
        public CarInfo CarData { get; internal set; }
    }
}
