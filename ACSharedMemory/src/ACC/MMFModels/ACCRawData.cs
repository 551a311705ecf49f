/*
 * Enumerations of raw codes for weather, track grip, penalties, session type and sim status, plus
 * a three-float position struct, kept as plain types so integers read from the sim's data can be
 * cast straight to named members.
 */
using GameReaderCommon;



namespace ACSharedMemory.ACC.MMFModels {
    /// <summary>
    /// Values run from 0 to 5; casting an integer outside that range gives an unnamed value rather
    /// than an error.
    /// </summary>
    public enum ACC_RAIN_INTENSITY {
        ACC_NO_RAIN = 0,
        ACC_DRIZZLE = 1,
        ACC_LIGHT_RAIN = 2,
        ACC_MEDIUM_RAIN = 3,
        ACC_HEAVY_RAIN = 4,
        ACC_THUNDERSTORM = 5,
    }

    /// <summary>
    /// Explicit numbers 0 to 6 tie each member to its raw code, so reordering the members would not
    /// change how stored integers map.
    /// </summary>
    public enum ACC_TRACK_GRIP_STATUS {
        ACC_GREEN = 0,
        ACC_FAST = 1,
        ACC_OPTIMUM = 2,
        ACC_GREASY = 3,
        ACC_DAMP = 4,
        ACC_WET = 5,
        ACC_FLOODED = 6
    }

    /// <summary>
    /// Codes run from 0 to 21 with 0 as no penalty, and each penalty kind is split by cause, such
    /// as cutting or pit speeding.
    /// </summary>
    public enum ACC_PENALTY_TYPE {
        ACC_None = 0,
        ACC_DriveThrough_Cutting = 1,
        ACC_StopAndGo_10_Cutting = 2,
        ACC_StopAndGo_20_Cutting = 3,
        ACC_StopAndGo_30_Cutting = 4,
        ACC_Disqualified_Cutting = 5,
        ACC_RemoveBestLaptime_Cutting = 6,
        ACC_DriveThrough_PitSpeeding = 7,
        ACC_StopAndGo_10_PitSpeeding = 8,
        ACC_StopAndGo_20_PitSpeeding = 9,
        ACC_StopAndGo_30_PitSpeeding = 10,
        ACC_Disqualified_PitSpeeding = 11,
        ACC_RemoveBestLaptime_PitSpeeding = 12,
        ACC_Disqualified_IgnoredMandatoryPit = 13,
        ACC_PostRaceTime = 14,
        ACC_Disqualified_Trolling = 15,
        ACC_Disqualified_PitEntry = 16,
        ACC_Disqualified_PitExit = 17,
        ACC_Disqualified_WrongWay = 18,
        ACC_DriveThrough_IgnoredDriverStint = 19,
        ACC_Disqualified_IgnoredDriverStint = 20,
        ACC_Disqualified_ExceededDriverStintLimit = 21,
    }

    /// <summary>
    /// phase that the session is in right now
    /// </summary>
    public enum AC_SESSION_TYPE {
        /// <summary>
        /// The only negative code, so a check that a session is one of the 0 to 6 values must
        /// handle -1 on its own.
        /// </summary>
        AC_UNKNOWN = -1,
        AC_PRACTICE = 0,
        AC_QUALIFY = 1,
        AC_RACE = 2,
        AC_HOTLAP = 3,
        AC_TIME_ATTACK = 4,
        AC_DRIFT = 5,
        AC_DRAG = 6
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
    /// Fields are public floats with no layout attribute, so a default instance sits at 0, 0, 0.
    /// </summary>
    public struct Coordinates {
        public float X;
        public float Y;
        public float Z;
    }
}
