using System;
using System.Runtime.InteropServices;
using PibosoReader.Models.GPBikes;

namespace PibosoReader.Models.KRP
{
    /// <summary>
    /// Kart counterpart of the bike data block, with four entries per wheel array instead of two;
    /// like the bike layouts, field order and sizes must match the kart game's memory exactly.
    /// </summary>
    public struct SPluginsKartData_t
    {
        public int m_iRPM;
        public Single m_fCylinderHeadTemperature;
        public Single m_fWaterTemperature;
        public int m_iGear;
        public Single m_fFuel;
        public Single m_fSpeedometer;
        public Single m_fPosX;					// [m], +X - right, -X - left
        public Single m_fPosY;					// [m], +Y - up, -Y -down
        public Single m_fPosZ;					// [m], +Z - front, -Z - rear
        public Single m_fVelocityX;			// [m/s], static axes
        public Single m_fVelocityY;			// [m/s], static axes
        public Single m_fVelocityZ;			// [m/s], static axes
        public Single m_fAccelerationX;		// [m/s2], static axes
        public Single m_fAccelerationY;		// [m/s2], static axes
        public Single m_fAccelerationZ;		// [m/s2], static axes
        /// <summary>
        /// Reuses the bike namespace's Vector type, so changing that struct also changes this
        /// layout.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
        public Vector[] m_aafRot;	            // current rotation vectors

        public Single m_fYaw;					// Yaw angle
        public Single m_fPitch;				// Pitch angle
        public Single m_fRoll;					// Roll angle
        public Single m_fYawVelocity;			// Yaw angular velocity
        public Single m_fPitchVelocity;		// Pitch angular velocity
        public Single m_fRollVelocity;			// Roll angular velocity

        // Driver input
        public Single m_fInputSteer;	// [-1 .. 1] (left{negative}..right{positive})
        public Single m_fInputThrottle;// [0 .. 1] before adjustments
        public Single m_fInputBrake;
        public Single m_fInputFrontBrakes;
        public Single m_fInputClutch;   //The axial clutch

        /// <summary>
        /// Four entries, one per kart wheel, unlike the two-entry bike arrays.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public Single[] m_afWheelSpeed;        // [m/s]
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public Int32[] m_aiWheelMaterial;

        public Single m_fSteerTorque;			// [ NM ]
    }

    public struct SPluginsKartEvent_t
    {
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 100)]
        public char[] m_szDriverName;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 100)]
        public char[] m_szKartID;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 100)]
        public char[] m_szKartName;
        /// <summary>
        /// Integer codes here are kept exactly as the game reports them; the meanings are only
        /// those given in each field's comment.
        /// </summary>
        public int m_iDriveType;				// 0 - rear-wheel drive F killer force
        public int m_iNumberOfGears;
        public int m_iMaxRPM;					// Max engine speed [RPM].
        public int m_iLimiter;                       // engine limiter engaged ON = +1 | OFF = -1 | N/A = 0
        public int m_iShiftRPM;				// Suggested shift up [RPM].
        public int m_iEngineCooling;	            // 0 - air cooled 1 - water , 2 - oil
        public Single m_fEngineOptTemperature;		// Optimal engine temperature [C].
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
        public Single[] m_afEngineTemperatureAlarm;		// Overheating engine temperature [C].
        public Single m_fMaxFuel;						// [kg]
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 100)]
        public char[] m_szCategory;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 100)]
        public char[] m_szDash;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 100)]
        public char[] m_szTrackID;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 100)]
        public char[] m_szTrackName;
        public float m_fTrackLength;
        public int m_iType;    // 1 - DIRT PAVED
    }

    public struct SPluginsKartSession_t
    {
        public int m_iSession;			// 1 - QUAL  2 - RACE  3 - OTHER
        public int m_iSessionSeries;	// 1 - ROTAX 2 - STARTER 3 - KgP
        public int m_iConditions;		// 0 - DRY   1 - WET
        public Single m_fAirTemperature;
        public Single m_fTrackTemperature;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 100)]
        public char[] m_szSetupFileName;
    }

    public struct SPluginsKartLap_t
    {
        public int m_iLapNum;
        public int m_iInvalid;
        public int m_iLapTime;
        /// <summary>
        /// This lap record carries a position where the bike lap record carries a best time.
        /// </summary>
        public int m_iPos;
    }

    public struct SPluginsKartSplit_t
    {
        public int m_iSplit;
        public int m_iSplitTime;
        public int m_iBestDiff;
    };

    /// <summary>
    /// Session state codes rise from 0 at init to 6 at session end, in the order listed.
    /// </summary>
    public struct SPluginsRaceSessionState_t
    {
        public Int32 m_iSession;                   // Session QUAL 1 RACE 2
        public Int32 m_iSessionSeries;             // Class (3 for KRP)
        public Int32 m_iSessionState;              // 0 INIT 1 PRE 2 LIGHTS 3 READY 4 GO 5 ENDLAP 6 ENDSESSION
        public Int32 m_iSessionLength;             // Session length in laps
    }

    /// <summary>
    /// Track name buffers are NUL padded, so an absent name reads as an empty string.
    /// </summary>
    public struct SPluginsRaceEvent_t
    {
        public Int32 m_iType;                          // Track.Type DIRT-PAVED
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 100)]
        public char[] m_szName;              // Track description; "" if missing
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 100)]
        public char[] m_szTrackName;  // Track UNIQUE name; "" if missing
        public Single m_fTrackLength;           // Track length
    }
}
