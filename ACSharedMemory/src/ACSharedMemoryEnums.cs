using System;
using System.Runtime.InteropServices;

using GameReaderCommon;

namespace ACSharedMemory {
    /// <summary>
    /// Values are consecutive codes, one per flag, rather than separate bits. Compare them with
    /// equality, because 3 (black) has the same bits as 1 | 2 (blue and yellow).
    /// </summary>
    [Flags]
    public enum AC_FLAGS {
        AC_NO_FLAG = 0,
        AC_BLUE_FLAG = 1,
        AC_YELLOW_FLAG = 2,
        AC_BLACK_FLAG = 3,
        AC_WHITE_FLAG = 4,
        AC_CHECKERED_FLAG = 5,
        AC_PENALTY_FLAG = 6,
    }

    public enum AC_SESSION_TYPE {
        /// <summary>
        /// -1 stands for a session type that is not known. Valid types start at 0.
        /// </summary>
        AC_UNKNOWN = -1,
        AC_PRACTICE = 0,
        AC_QUALIFY = 1,
        AC_RACE = 2,
        AC_HOTLAP = 3,
        AC_TIME_ATTACK = 4,
        AC_DRIFT = 5,
        AC_DRAG = 6,
    }

    /// <summary>
    /// information about the current status of the sim
    /// </summary>
    public enum AC_STATUS {
        /// <summary>
        /// menu
        /// </summary>
        AC_OFF = 0,

        /// <summary>
        /// replay
        /// </summary>
        AC_REPLAY = 1,

        /// <summary>
        /// driving
        /// </summary>
        AC_LIVE = 2,

        /// <summary>
        /// paused
        /// </summary>
        AC_PAUSE = 3,
    }


    /// <summary>
    /// Three floats in X, Y, Z order.
    /// </summary>
    public struct Coordinates {
        public float X;
        public float Y;
        public float Z;
    }

    /// <summary>
    /// Field order and sizes must match the memory page, because any change shifts every later
    /// field. Strings are UTF-16, so SizeConst counts chars including the terminator: 33 chars take
    /// 66 bytes and hold at most 32 visible chars. Pack 4 pads after odd totals: PlayerNick ends at
    /// byte 398, so SectorCount starts at 400. Bool fields marshal as 4-byte values by default.
    /// </summary>
    [Serializable]
    [StructLayout(LayoutKind.Sequential, Pack = 4, CharSet = CharSet.Unicode)]
    public struct StaticInfo {
        /// <summary>
        /// Shared Memory version, match if you want to avoid the bugs with old apps
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 15)] public string SMVersion;

        /// <summary>
        /// AssettoCorsa release version
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 15)] public string ACVersion;

        /// <summary>
        /// Number of sessions, config dependent
        /// </summary>
        public int NumberOfSessions;

        /// <summary>
        /// Number of cars present in this session
        /// </summary>
        public int NumCars;

        /// <summary>
        /// Car model name
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 33)] public string CarModel;

        /// <summary>
        /// Track name
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 33)] public string Track;

        /// <summary>
        /// Player Name (first name)
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 33)] public string PlayerName;

        /// <summary>
        /// Player Surname
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 33)] public string PlayerSurname;

        /// <summary>
        /// Player Nickname
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 33)] public string PlayerNick;

        /// <summary>
        ///  Number of sectors in this track
        /// </summary>
        public int SectorCount;

        /* car static info */
        /// <summary>
        /// maximum torque in this car (N/m)
        /// </summary>
        public float MaxTorque;

        /// <summary>
        /// maximum power in this car (W)
        /// </summary>
        public float MaxPower;

        /// <summary>
        /// maximal rpm for the powertrain
        /// </summary>
        public int MaxRpm;

        /// <summary>
        /// max liters in tank for this car
        /// </summary>
        public float MaxFuel;

        /// <summary>
        /// the maximum travels of the suspensions
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)] public float[] SuspensionMaxTravel;

        /// <summary>
        /// radius of each tyre
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)] public float[] TyreRadius;

        /// <summary>
        /// max boost pressure in this car, 0 means no turbo is present
        /// </summary>
        public float MaxTurboBoost;

        /// <summary>
        /// Unused placeholders that keep the fields after them at their offsets. Removing both
        /// would shift everything after them by 8 bytes.
        /// </summary>
        public float Deprecated1;
        public float Deprecated2;

        /// <summary>
        /// Sets if the car has penalties enabled, 0 means it doesn't have penalties, 1 = it has penalties
        /// </summary>
        public int PenaltiesEnabled;

        /// <summary>
        /// fuel consumption rate multiplier
        /// </summary>
        public float AidFuelRate;

        /// <summary>
        /// tyre wear rate multiplier
        /// </summary>
        public float AidTireRate;

        /// <summary>
        /// aid for mechanical damage
        /// </summary>
        public float AidMechanicalDamage;

        /// <summary>
        /// aid for tyre blankets
        /// </summary>
        public bool AidAllowTyreBlankets;

        /// <summary>
        /// aid for stability
        /// </summary>
        public float AidStability;

        /// <summary>
        /// aid for auto clutch
        /// </summary>
        public bool AidAutoClutch;

        /// <summary>
        /// aid for auto blip of the throttle when downshifting
        /// </summary>
        public bool AidAutoBlip;

        /// <summary>
        /// car has DRS?
        /// </summary>
        public int HasDRS;

        /// <summary>
        /// car has ERS?
        /// </summary>
        public int HasERS;

        /// <summary>
        /// car has KERS?
        /// </summary>
        public int HasKERS;

        /// <summary>
        /// capacity of the KERS system
        /// </summary>
        public float KersMaxJ;

        /// <summary>
        /// Number of engine brake settings the car has
        /// </summary>
        public int EngineBrakeSettingsCount;

        /// <summary>
        /// number of ERS power controller the car has
        /// </summary>
        public int ErsPowerControllerCount;

        /// <summary>
        /// length of the track spline
        /// </summary>
        public float TrackSPlineLength;

        /// <summary>
        /// track configuration name
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 33)] public string TrackConfiguration;

        /// <summary>
        /// Kinetic energy can be stored by the car, in joules
        /// </summary>
        public float ErsMaxJ;

        /// <summary>
        /// Indicates if the session is timed
        /// </summary>
        public int IsTimedRace;

        /// <summary>
        /// Indicates if the session has an extra lap
        /// </summary>
        public int HasExtraLap;

        /// <summary>
        /// current livery identifier
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 33)] public string carSkin;

        /// <summary>
        /// If qualification results are considered for reversed grid race starting positions
        /// </summary>
        public int ReversedGridPositions;
        public int PitWindowStart;
        public int PitWindowEnd;
    }
}
