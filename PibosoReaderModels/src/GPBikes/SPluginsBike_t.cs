using System;
using System.Runtime.InteropServices;

namespace PibosoReader.Models.GPBikes
{
    /// <summary>
    /// Three tread temperature samples for one tyre; m_aafTreadTemperature holds one of these per
    /// wheel.
    /// </summary>
    public struct ThreadTemp
    {
        public float T1;
        public float T2;
        public float T3;
    }
    public struct Vector
    {
        public float X;
        public float Y;
        public float Z;
    }

    /// <summary>
    /// Sequential layout mirrors the proxy's shared memory block field by field; reordering, adding
    /// or resizing any field shifts every field after it and corrupts reads.
    /// </summary>
    public struct SProxyData_t
    {
        public Int32 m_iVersion;                   // API version
        public Int32 m_iState;

        public SPluginsBikeEvent_t m_sEvent;
        public SPluginsBikeSession_t m_sSession;
        public SPluginsBikeLap_t m_sLap;
        /// <summary>
        /// Zero-based index of the current split, read by GD_CurrentSectorIndex.
        /// </summary>
        public Int32 m_iSplit;
        public SPluginsBikeSplit_t m_sSplit;
        public SPluginsBikeData_t m_sData;
        public float m_fTime;
        public float m_fPos;
        /// <summary>
        /// Current lap time in seconds, unlike the integer millisecond times in m_sLap.
        /// </summary>
        public float m_fCurLapTime;
    }

    /// <summary>
    /// Every ByValArray SizeConst is part of the binary layout and must match the game's buffer
    /// size exactly.
    /// </summary>
    public struct SPluginsBikeEvent_t
    {
        /// <summary>
        /// Fixed-size NUL-padded text buffers; readers must stop at the first NUL.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 100)]
        public char[] m_szRiderName;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 100)]
        public char[] m_szBikeID;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 100)]
        public char[] m_szBikeName;
        public int m_iNumberOfGears;
        public int m_iMaxRPM;
        public int m_iLimiter;
        public int m_iShiftRPM;
        public float m_fEngineOptTemperature;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
        public float[] m_afEngineTemperatureAlarm;
        public float m_fMaxFuel;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
        public float[] m_afSuspMaxTravel;
        public float m_fSteerLock;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 100)]
        public char[] m_szCategory;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 100)]
        public char[] m_szTrackID;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 100)]
        public char[] m_szTrackName;
        public float m_fTrackLength;
        public int m_iType;			// 2 - DD 1 - CP 
    }

    public struct SPluginsBikeSession_t
    {
        public int m_iSession;			// 1 - QUAL  2 - RACE  3 - OTHER
        public int m_iConditions;		// 0 - DRY   1 - WET
        public Single m_fAirTemperature;
        public Single m_fTrackTemperature;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 100)]
        public char[] m_szSetupFileName;
    }

    public struct SPluginsBikeLap_t
    {
        public int m_iLapNum;
        public int m_iInvalid;
        /// <summary>
        /// Lap time in milliseconds, used for both last and best lap.
        /// </summary>
        public int m_iLapTime;
        public int m_iBest;
    }

    public struct SPluginsBikeSplit_t
    { 
        public int m_iSplit;
        public int m_iSplitTime;
        public int m_iBestDiff;
    };

    public struct SPluginsBikeData_t
    {
        // Engine lastState data
        public int m_iRPM;
        public float m_fEngineTemperature;
        public float m_fWaterTemperature;

        // Gear data
        public int m_iGear;

        // Fuel
        public float m_fFuel;
        /// <summary>
        /// Read as m/s and multiplied by 3.6 for km/h.
        /// </summary>
        public float m_fSpeedometer;

        // Car position and motion data
        public float m_fPosX;			// [m], +X - right, -X - left
        public float m_fPosY;			// [m], +Y - up, -Y -down
        public float m_fPosZ;			// [m], +Z - front, -Z - rear
        public float m_fVelocityX;		// [m/s], static axes
        public float m_fVelocityY;		// [m/s], static axes
        public float m_fVelocityZ;		// [m/s], static axes
        public float m_fAccelerationX;	// [m/s2], static axes
        public float m_fAccelerationY;	// [m/s2], static axes
        public float m_fAccelerationZ;	// [m/s2], static axes

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
        public Vector[] m_aafRot;	// current rotation vectors

        public Single m_fYaw;		    // Yaw angle
        public Single m_fPitch;		    // Pitch angle
        public Single m_fRoll;		    // Roll angle
        public Single m_fYawVelocity;	// Yaw angular velocity
        public Single m_fPitchVelocity;	// Pitch angular velocity
        public Single m_fRollVelocity;	// Roll angular velocity
        public Single m_fPitchRel;      // Pitch angle relative to steering bar
        public Single m_fRollRel;       // Roll angle relative to steering bar

        // Suspension data	
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
        public Single[] m_afSuspLength;		// [m]    wheel position relative to static position, +up, -down
        /// <summary>
        /// Index 0 is the front suspension and index 1 the rear.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
        public Single[] m_afSuspVelocity;	// [m/s]  relative velocity (derivative of m_afSuspLenght)

        // Crashstate/damage data
        public Int32 m_iCrashed;		// Crash state (0 - no, 1 - yes)

        // Driver input
        public Single m_fSteer;			// [-1 .. 1] (left..right)
        public Single m_fInputThrottle;	// [0 .. 1] input, before adjustments
        public Single m_fThrottle;		// [0 .. 1]
        public Single m_fFrontBrake;	// [0 .. 1]
        public Single m_fRearBrake;		// [0 .. 1]
        public Single m_fClutch;		// [0 .. 1]

        // Wheel state
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
        public Single[] m_afWheelSpeed;     // [m/s]

        /// <summary>
        /// Material code under each wheel, front then rear; codes 5 to 7 drive the rumble output.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
        public Int32[] m_aiWheelMaterial;

        // Tyre state
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
        public ThreadTemp[] m_aafTreadTemperature;	// [K]

        // Brakes state
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
        public Single[] m_afBrakePressure;	    // [0.0 .. 1.0]

        public Single m_fSteerTorque;		    // [ NM ]

        // ECU
        public Int32 m_iPitLimiter;		        // 1 ON, 0 OFF, -1 ERROR
        public Int32 m_iECUMode;			    // ECU controlled during session: 1 - race, 2 - qual, 3 - free practice

        /// <summary>
        /// Three fixed chars, with no guaranteed terminating NUL inside the buffer.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
        public char[] m_szEngineMapping;		// RAIN, SOFT ... N0 - not used by bike
        public Int32 m_iTractionControl;		// [0 - 11] reported or -1 OFF, -9999 - N/A
        public Int32 m_iEngineBraking;			// [0 - 10] reported or -9999 - N/A
        public Int32 m_iAntiWheeling;		    // [0 - 11] reported or -1 OFF, -9999 - N/A
        public Int32 m_iECUState;			    // 0 - boht ECUs ON, 1 - Throtle ON Fuel OFF, 2 - Fuel ON Throttle OFF 3 - both ECUs OFF,

        // Other
        public Single m_fRiderLRLean;			// ( degrees )  -  direction INSIDE is " + "
    }
}
