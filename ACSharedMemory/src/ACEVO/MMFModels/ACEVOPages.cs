using System;
using System.Runtime.InteropServices;

namespace ACSharedMemory.ACEVO.MMFModels
{
    // The three pages the game shares ("Local\\acevo_pmf_physics", "acevo_pmf_graphics",
    // "acevo_pmf_static"), 4-byte packing. The physics page keeps the series' layout; the graphics
    // and static pages hold the values the reader reads, in this order.

    public enum ACEVO_STATUS
    {
        /// <summary>
        /// 0 is off, so a zero-filled page reads as AC_OFF.
        /// </summary>
        AC_OFF = 0,
        AC_REPLAY = 1,
        AC_LIVE = 2,
        AC_PAUSE = 3,
    }

    public enum ACEVO_SESSION_TYPE
    {
        /// <summary>
        /// -1 is outside the 0-based range, and ToString gives AC_UNKNOWN for it.
        /// </summary>
        AC_UNKNOWN = -1,
        AC_PRACTICE = 0,
        AC_QUALIFY = 1,
        AC_RACE = 2,
        AC_HOTLAP = 3,
        AC_TIME_ATTACK = 4,
        AC_DRIFT = 5,
        AC_DRAG = 6,
        AC_HOTSTINT = 7,
        AC_HOTLAPSUPERPOLE = 8,
    }

    /// <summary>Same values as ACC's AC_FLAGS, which the exposed flag details are read as.</summary>
    public enum ACEVO_FLAG_TYPE
    {
        /// <summary>
        /// Numbers match ACC's AC_FLAGS one for one. 8 is named ORANGE_CIRCLE here and ORANGE
        /// there.
        /// </summary>
        AC_NO_FLAG = 0,
        AC_BLUE_FLAG = 1,
        AC_YELLOW_FLAG = 2,
        AC_BLACK_FLAG = 3,
        AC_WHITE_FLAG = 4,
        AC_CHECKERED_FLAG = 5,
        AC_PENALTY_FLAG = 6,
        AC_GREEN_FLAG = 7,
        AC_ORANGE_CIRCLE_FLAG = 8,
    }

    public enum ACEVO_CAR_LOCATION
    {
        /// <summary>
        /// 0 is the value a zero-filled page yields.
        /// </summary>
        ACEVO_UNASSIGNED = 0,
        ACEVO_PITLANE = 1,
        ACEVO_PITENTRY = 2,
        ACEVO_PITEXIT = 3,
        ACEVO_TRACK = 4,
    }

    /// <summary>Physics page: updated every physics step.</summary>
    [Serializable]
    [StructLayout(LayoutKind.Sequential, Pack = 4, CharSet = CharSet.Unicode)]
    public struct SPageFilePhysics
    {
        /// <summary>
        /// Field for field, the same layout as ACC's Physics. Only the casing of names differs, and
        /// offsets match.
        /// </summary>
        public int packetId;
        public float gas;
        public float brake;
        public float fuel;
        public int gear;
        public int rpms;
        public float steerAngle;
        public float speedKmh;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)] public float[] velocity;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)] public float[] accG;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)] public float[] wheelSlip;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)] public float[] wheelLoad;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)] public float[] wheelsPressure;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)] public float[] wheelAngularSpeed;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)] public float[] tyreWear;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)] public float[] tyreDirtyLevel;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)] public float[] tyreCoreTemperature;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)] public float[] camberRAD;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)] public float[] suspensionTravel;
        public float drs;
        public float tc;
        public float heading;
        public float pitch;
        public float roll;
        public float cgHeight;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 5)] public float[] carDamage;
        public int numberOfTyresOut;
        public int pitLimiterOn;
        public float abs;
        public float kersCharge;
        public float kersInput;
        public int autoShifterOn;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)] public float[] rideHeight;
        public float turboBoost;
        public float ballast;
        public float airDensity;
        public float airTemp;
        public float roadTemp;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)] public float[] localAngularVel;
        public float finalFF;
        public float performanceMeter;
        public int engineBrake;
        public int ersRecoveryLevel;
        public int ersPowerLevel;
        public int ersHeatCharging;
        public int ersIsCharging;
        public float kersCurrentKJ;
        public int drsAvailable;
        public int drsEnabled;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)] public float[] brakeTemp;
        public float clutch;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)] public float[] tyreTempI;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)] public float[] tyreTempM;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)] public float[] tyreTempO;
        public int isAIControlled;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 12)] public float[] tyreContactPoint;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 12)] public float[] tyreContactNormal;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 12)] public float[] tyreContactHeading;
        public float brakeBias;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)] public float[] localVelocity;
        public int P2PActivations;
        public int P2PStatus;
        public int currentMaxRpm;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)] public float[] mz;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)] public float[] fx;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)] public float[] fy;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)] public float[] slipRatio;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)] public float[] slipAngle;
        public int tcinAction;
        public int absInAction;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)] public float[] suspensionDamage;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)] public float[] tyreTemp;
        public float waterTemp;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)] public float[] brakePressure;
        public int frontBrakeCompound;
        public int rearBrakeCompound;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)] public float[] padLife;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)] public float[] discLife;
        public int ignitionOn;
        public int starterEngineOn;
        public int isEngineRunning;
        public float kerbVibration;
        public float slipVibrations;
        public float gVibrations;
        public float absVibrations;
    }

    /// <summary>
    /// Five ints, 20 bytes, embedded by value in the graphics page.
    /// </summary>
    [Serializable]
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct SMEvoElectronics
    {
        public int tc_level;
        public int tc_cut_level;
        public int abs_level;
        public int engine_map_level;
        public int engine_brake_level;
    }

    [Serializable]
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct SMEvoInstrumentation
    {
        /// <summary>
        /// I1 makes each bool one byte, so this struct is 4 bytes. Without it each bool marshals as
        /// a 4-byte BOOL and the struct grows to 16 bytes.
        /// </summary>
        [MarshalAs(UnmanagedType.I1)] public bool direction_light_left;
        [MarshalAs(UnmanagedType.I1)] public bool direction_light_right;
        [MarshalAs(UnmanagedType.I1)] public bool headlights;
        [MarshalAs(UnmanagedType.I1)] public bool wipers;
    }

    [Serializable]
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct SMEvoSessionState
    {
        public int current_lap;
        public int total_lap;
        /// <summary>
        /// Pack = 4 caps alignment at 4. The double sits at offset 8 and the struct is 16 bytes.
        /// </summary>
        public double time_left_ms;
    }

    [Serializable]
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct SMEvoTimingState
    {
        /// <summary>
        /// Four one-byte bools, 4 bytes in all.
        /// </summary>
        [MarshalAs(UnmanagedType.I1)] public bool is_invalid;
        [MarshalAs(UnmanagedType.I1)] public bool is_outlap;
        [MarshalAs(UnmanagedType.I1)] public bool is_inlap;
        [MarshalAs(UnmanagedType.I1)] public bool is_delta_positive;
    }

    /// <summary>Graphics page: session, timing and car state, updated every frame.</summary>
    [Serializable]
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct SPageFileGraphicEvo
    {
        /// <summary>
        /// Offsets: packetId 0, status 4, car_model 8 to 71, car_location 72, is_in_pit_box 116,
        /// electronics 120, instrumentation 140, session_state 144, timing_state 160. Total size is
        /// 164 bytes.
        /// </summary>
        public int packetId;
        public ACEVO_STATUS status;
        /// <summary>
        /// Raw bytes rather than a string, so no CharSet applies and decoding is left to the
        /// reader.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)] public byte[] car_model;
        public ACEVO_CAR_LOCATION car_location;
        public ACEVO_FLAG_TYPE flag;
        public ACEVO_FLAG_TYPE global_flag;
        public uint current_pos;
        public float npos;
        public float current_lap_time_ms;
        public float last_laptime_ms;
        public float best_laptime_ms;
        public float delta_time_ms;
        public float max_fuel;
        public float handbrake_percent;
        /// <summary>
        /// One byte. Three padding bytes follow so that electronics starts on a 4-byte boundary.
        /// </summary>
        [MarshalAs(UnmanagedType.I1)] public bool is_in_pit_box;
        public SMEvoElectronics electronics;
        public SMEvoInstrumentation instrumentation;
        public SMEvoSessionState session_state;
        public SMEvoTimingState timing_state;
    }

    /// <summary>Static page: set once per session.</summary>
    [Serializable]
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct SPageFileStaticEvo
    {
        /// <summary>
        /// Offsets: sm_version 0, ac_evo_version 16, session 32, track 36, track_configuration 100,
        /// track_length_m 164. Total size is 168 bytes.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)] public byte[] sm_version;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)] public byte[] ac_evo_version;
        public ACEVO_SESSION_TYPE session;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)] public byte[] track;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)] public byte[] track_configuration;
        public float track_length_m;
    }
}
