// Stand-in for iRacingSDK.SessionData (outside assembly, no package): the session YAML that iRacing
// publishes, as typed sections (with the members the parts read) and as the raw YAML dictionary.
using System.Collections.Generic;

namespace iRacingSDK
{
    public class SessionData
    {
        /// <summary>The YAML text as the game published it.</summary>
        public string Raw { get; set; }

        /// <summary>iRacing's session info update counter for this text.</summary>
        public int InfoUpdate { get; set; }

        /// <summary>The whole YAML as nested dictionaries and lists.</summary>
        public Dictionary<object, object> Dictionnary { get; set; } = new Dictionary<object, object>();

        public _WeekendInfo WeekendInfo { get; set; } = new _WeekendInfo();
        public _SessionInfo SessionInfo { get; set; } = new _SessionInfo();
        public _DriverInfo DriverInfo { get; set; } = new _DriverInfo();
        public _SplitTimeInfo SplitTimeInfo { get; set; } = new _SplitTimeInfo();
        public _CarSetup CarSetup { get; set; }

        public class _WeekendInfo
        {
            public string TrackName { get; set; }
            public string TrackConfigName { get; set; }
            /// <summary>Text such as "5.80 km".</summary>
            public string TrackLength { get; set; }
            public string TrackPitSpeedLimit { get; set; }
            public string EventType { get; set; }
            public long HeatRacing { get; set; }
        }

        public class _SessionInfo
        {
            public _Sessions[] Sessions { get; set; } = new _Sessions[0];

            public class _Sessions
            {
                public long SessionNum { get; set; }
                public string SessionLaps { get; set; }
                public string SessionTime { get; set; }
                public string SessionType { get; set; }
                public string SessionName { get; set; }
                public _ResultsPositions[] ResultsPositions { get; set; }

                public class _ResultsPositions
                {
                    public long Position { get; set; }
                    public long ClassPosition { get; set; }
                    public long CarIdx { get; set; }
                    public long Lap { get; set; }
                    public double Time { get; set; }
                    public long FastestLap { get; set; }
                    public double FastestTime { get; set; }
                    public double LastTime { get; set; }
                    public long LapsLed { get; set; }
                    public long LapsComplete { get; set; }
                    public long Incidents { get; set; }
                    public long ReasonOutId { get; set; }
                }
            }
        }

        public class _DriverInfo
        {
            public long DriverCarIdx { get; set; }
            public double DriverCarIdleRPM { get; set; }
            public double DriverCarRedLine { get; set; }
            public long DriverCarIsElectric { get; set; }
            public _Drivers[] Drivers { get; set; } = new _Drivers[0];

            public class _Drivers
            {
                public long CarIdx { get; set; }
                public string UserName { get; set; }
                public string TeamName { get; set; }
                public string CarNumber { get; set; }
                public string CarPath { get; set; }
                public string CarScreenName { get; set; }
                public string CarClassShortName { get; set; }
                public long CarClassID { get; set; }
                public string CarClassColor { get; set; }
                public long IRating { get; set; }
                public string LicString { get; set; }
                public string ClubName { get; set; }
                public long IsSpectator { get; set; }
                public long CarIsPaceCar { get; set; }
            }
        }

        public class _SplitTimeInfo
        {
            public _Sectors[] Sectors { get; set; } = new _Sectors[0];

            public class _Sectors
            {
                public long SectorNum { get; set; }
                public double SectorStartPct { get; set; }
            }
        }
    }

    public class _CarSetup
    {
        public _Chassis Chassis { get; set; }
    }

    public class _Chassis
    {
        public _InCarDials InCarDials { get; set; }
    }

    public class _InCarDials
    {
        public string TractionControlSwitch { get; set; }
        public string TractionControlSetting { get; set; }
    }
}
