using System.Runtime.InteropServices;

namespace RfactorReader.LMU
{
    // The "LMU_Data" block that Le Mans Ultimate publishes itself (its SharedMemoryInterface
    // header): the game's plugin-interface structures (ScoringInfoV01, VehicleScoringInfoV01,
    // TelemInfoV01, Pack 4, C longs are 32 bits) wrapped in the generic, path, scoring and
    // telemetry sections.

    public enum SharedMemoryEvent : uint
    {
        /// <summary>
        /// Values number from 0 in declared order, so SME_MAX equals the count of the others (16)
        /// and sizes SharedMemoryGeneric.events. Inserting or reordering a member changes both the
        /// array length and what each value read from the map means.
        /// </summary>
        SME_ENTER,
        SME_EXIT,
        SME_STARTUP,
        SME_SHUTDOWN,
        SME_LOAD,
        SME_UNLOAD,
        SME_START_SESSION,
        SME_END_SESSION,
        SME_ENTER_REALTIME,
        SME_EXIT_REALTIME,
        SME_UPDATE_SCORING,
        SME_UPDATE_TELEMETRY,
        SME_INIT_APPLICATION,
        SME_UNINIT_APPLICATION,
        SME_SET_ENVIRONMENT,
        SME_FFB,
        SME_MAX
    }

    /// <summary>
    /// Stored as one byte in TelemInfoV01, numbered from 0 in declared order. A byte value past the
    /// last member still marshals, but it has no name here.
    /// </summary>
    public enum VehicleClass : byte
    {
        Unknown = 0,
        Hypercar,
        LMP2,
        LMP2_ELMS,
        LMP3,
        GTE,
        GT3,
    }

    public enum VehicleChampionship : byte
    {
        Unknown = 0,
        WEC,
        ELMS,
        IMSA,
    }

    /// <summary>
    /// These sizes fix the inline array lengths, so every field after those arrays in
    /// SharedMemoryObjectOut depends on them. MAX_VEHICLES sizes both vehScoringInfo and telemInfo.
    /// </summary>
    public static class LMUConstants
    {
        public const int MAX_VEHICLES = 104;
        public const int MAX_PATH = 260;
        public const int SCORING_STREAM_SIZE = 65536;
    }

    /// <summary>
    /// Pack = 4 caps alignment at 4 bytes, so doubles can sit on 4-byte boundaries. For example, in
    /// ScoringInfoV01, mTrackName fills bytes 0–63 and mSession takes 64–67, so mCurrentET starts
    /// at 68, not 72.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct TelemVect3
    {
        public double x, y, z;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct ApplicationStateV01
    {
        /// <summary>
        /// Declared as ulong, so this field is 8 bytes wide whether the reading process is 32- or
        /// 64-bit.
        /// </summary>
        public ulong mAppWindow;
        public uint mWidth;
        public uint mHeight;
        public uint mRefreshRate;
        public uint mWindowed;
        public byte mOptionsLocation;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 31)]
        public byte[] mOptionsPage;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 204)]
        public byte[] mExpansion;
    }

    /// <summary>
    /// events[0] is the newest event that the game signalled.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct SharedMemoryGeneric
    {
        /// <summary>
        /// 16 entries of a uint-backed enum give 64 bytes inline, ahead of gameVersion.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = (int)SharedMemoryEvent.SME_MAX)]
        public SharedMemoryEvent[] events;
        public int gameVersion;
        public float FFBTorque;
        public ApplicationStateV01 appInfo;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct SharedMemoryPathData
    {
        /// <summary>
        /// Each path is a 260-byte inline buffer, so the section is 1300 bytes. The bytes are kept
        /// raw, and turning them into text is left to whoever reads them.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = LMUConstants.MAX_PATH)]
        public byte[] userData;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = LMUConstants.MAX_PATH)]
        public byte[] customVariables;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = LMUConstants.MAX_PATH)]
        public byte[] stewardResults;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = LMUConstants.MAX_PATH)]
        public byte[] playerProfile;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = LMUConstants.MAX_PATH)]
        public byte[] pluginsFolder;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct ScoringInfoV01
    {
        /// <summary>
        /// Fixed byte arrays keep the exact native byte count. Text decoding is done outside this
        /// struct.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)]
        public byte[] mTrackName;
        public int mSession;
        public double mCurrentET;
        public double mEndET;
        public int mMaxLaps;
        public double mLapDist;
        public ulong mResultsStream;
        public int mNumVehicles;
        public byte mGamePhase;
        public sbyte mYellowFlagState;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
        public sbyte[] mSectorFlag;
        public byte mStartLight;
        public byte mNumRedLights;
        /// <summary>
        /// A C# bool marshals as 4 bytes by default. U1 makes it one byte, so the fields after it
        /// keep their offsets.
        /// </summary>
        [MarshalAs(UnmanagedType.U1)]
        public bool mInRealtime;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
        public byte[] mPlayerName;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)]
        public byte[] mPlrFileName;
        public double mDarkCloud;
        public double mRaining;
        public double mAmbientTemp;
        public double mTrackTemp;
        public TelemVect3 mWind;
        public double mMinPathWetness;
        public double mMaxPathWetness;
        public byte mGameMode;
        [MarshalAs(UnmanagedType.U1)]
        public bool mIsPasswordProtected;
        public ushort mServerPort;
        public uint mServerPublicIP;
        public int mMaxPlayers;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
        public byte[] mServerName;
        public float mStartET;
        public double mAvgPathWetness;
        public float mSessionTimeRemaining;
        /// <summary>
        /// Reserved bytes still count toward the layout. Changing this length moves mVehicle.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 196)]
        public byte[] mExpansion;
        public ulong mVehicle;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct VehicleScoringInfoV01
    {
        public int mID;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
        public byte[] mDriverName;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)]
        public byte[] mVehicleName;
        public short mTotalLaps;
        public sbyte mSector;
        public sbyte mFinishStatus;
        public double mLapDist;
        public double mPathLateral;
        public double mTrackEdge;
        public double mBestSector1;
        public double mBestSector2;
        public double mBestLapTime;
        public double mLastSector1;
        public double mLastSector2;
        public double mLastLapTime;
        public double mCurSector1;
        public double mCurSector2;
        public short mNumPitstops;
        public short mNumPenalties;
        [MarshalAs(UnmanagedType.U1)]
        public bool mIsPlayer;
        public sbyte mControl;
        [MarshalAs(UnmanagedType.U1)]
        public bool mInPits;
        public byte mPlace;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
        public byte[] mVehicleClass;
        public double mTimeBehindNext;
        public int mLapsBehindNext;
        public double mTimeBehindLeader;
        public int mLapsBehindLeader;
        public double mLapStartET;
        public TelemVect3 mPos;
        public TelemVect3 mLocalVel;
        public TelemVect3 mLocalAccel;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
        public TelemVect3[] mOri;
        public TelemVect3 mLocalRot;
        public TelemVect3 mLocalRotAccel;
        public byte mHeadlights;
        public byte mPitState;
        public byte mServerScored;
        public byte mIndividualPhase;
        public int mQualification;
        public double mTimeIntoLap;
        public double mEstimatedLapTime;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 24)]
        public byte[] mPitGroup;
        public byte mFlag;
        [MarshalAs(UnmanagedType.U1)]
        public bool mUnderYellow;
        public byte mCountLapFlag;
        [MarshalAs(UnmanagedType.U1)]
        public bool mInGarageStall;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
        public byte[] mUpgradePack;
        public float mPitLapDist;
        public float mBestLapSector1;
        public float mBestLapSector2;
        public ulong mSteamID;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
        public byte[] mVehFilename;
        public short mAttackMode;
        public byte mFuelFraction;
        [MarshalAs(UnmanagedType.U1)]
        public bool mDRSState;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public byte[] mExpansion;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct TelemWheelV01
    {
        public double mSuspensionDeflection;
        public double mRideHeight;
        public double mSuspForce;
        public double mBrakeTemp;
        public double mBrakePressure;
        public double mRotation;
        public double mLateralPatchVel;
        public double mLongitudinalPatchVel;
        public double mLateralGroundVel;
        public double mLongitudinalGroundVel;
        public double mCamber;
        public double mLateralForce;
        public double mLongitudinalForce;
        public double mTireLoad;
        public double mGripFract;
        public double mPressure;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
        public double[] mTemperature;
        public double mWear;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
        public byte[] mTerrainName;
        public byte mSurfaceType;
        [MarshalAs(UnmanagedType.U1)]
        public bool mFlat;
        [MarshalAs(UnmanagedType.U1)]
        public bool mDetached;
        public byte mStaticUndeflectedRadius;
        public double mVerticalTireDeflection;
        public double mWheelYLocation;
        public double mToe;
        public double mTireCarcassTemperature;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
        public double[] mTireInnerLayerTemperature;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 24)]
        public byte[] mExpansion;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct TelemInfoV01
    {
        public int mID;
        public double mDeltaTime;
        public double mElapsedTime;
        public int mLapNumber;
        public double mLapStartET;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)]
        public byte[] mVehicleName;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)]
        public byte[] mTrackName;
        public TelemVect3 mPos;
        public TelemVect3 mLocalVel;
        public TelemVect3 mLocalAccel;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
        public TelemVect3[] mOri;
        public TelemVect3 mLocalRot;
        public TelemVect3 mLocalRotAccel;
        public int mGear;
        public double mEngineRPM;
        public double mEngineWaterTemp;
        public double mEngineOilTemp;
        public double mClutchRPM;
        public double mUnfilteredThrottle;
        public double mUnfilteredBrake;
        public double mUnfilteredSteering;
        public double mUnfilteredClutch;
        public double mFilteredThrottle;
        public double mFilteredBrake;
        public double mFilteredSteering;
        public double mFilteredClutch;
        public double mSteeringShaftTorque;
        public double mFront3rdDeflection;
        public double mRear3rdDeflection;
        public double mFrontWingHeight;
        public double mFrontRideHeight;
        public double mRearRideHeight;
        public double mDrag;
        public double mFrontDownforce;
        public double mRearDownforce;
        public double mFuel;
        public double mEngineMaxRPM;
        public byte mScheduledStops;
        [MarshalAs(UnmanagedType.U1)]
        public bool mOverheating;
        [MarshalAs(UnmanagedType.U1)]
        public bool mDetached;
        [MarshalAs(UnmanagedType.U1)]
        public bool mHeadlights;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
        public byte[] mDentSeverity;
        public double mLastImpactET;
        public double mLastImpactMagnitude;
        public TelemVect3 mLastImpactPos;
        public double mEngineTorque;
        /// <summary>Zero-based sector; the top bit is set while the car is in the pit lane.</summary>
        public uint mCurrentSector;
        public byte mSpeedLimiter;
        public byte mMaxGears;
        public byte mFrontTireCompoundIndex;
        public byte mRearTireCompoundIndex;
        public double mFuelCapacity;
        public byte mFrontFlapActivated;
        public byte mRearFlapActivated;
        public byte mRearFlapLegalStatus;
        public byte mIgnitionStarter;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 18)]
        public byte[] mFrontTireCompoundName;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 18)]
        public byte[] mRearTireCompoundName;
        public byte mSpeedLimiterAvailable;
        public byte mAntiStallActivated;
        /// <summary>
        /// These bytes are part of the layout. Removing them shifts every later field, including
        /// mWheel.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
        public byte[] mUnused;
        public float mVisualSteeringWheelRange;
        public double mRearBrakeBias;
        public double mTurboBoostPressure;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
        public float[] mPhysicsToGraphicsOffset;
        public float mPhysicalSteeringWheelRange;
        public double mDeltaBest;
        public double mBatteryChargeFraction;
        public double mElectricBoostMotorTorque;
        public double mElectricBoostMotorRPM;
        public double mElectricBoostMotorTemperature;
        public double mElectricBoostWaterTemperature;
        public byte mElectricBoostMotorState;
        // Le Mans Ultimate's own additions, in the plugin interface's expansion bytes.
        public byte mTC;
        public byte mTCCut;
        public byte mTCSlip;
        public byte mABS;
        public byte mMotorMap;
        [MarshalAs(UnmanagedType.U1)]
        public bool mTCActive;
        [MarshalAs(UnmanagedType.U1)]
        public bool mABSActive;
        [MarshalAs(UnmanagedType.U1)]
        public bool mSpeedLimiterActive;
        /// <summary>
        /// Byte-backed enums, so each takes exactly one byte, like the plain byte fields around it.
        /// </summary>
        public VehicleClass mVehicleClass;
        public VehicleChampionship mVehicleChampionship;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 30)]
        public byte[] mVehicleModel;
        /// <summary>
        /// From mElectricBoostMotorState through here the fields total 112 bytes. Changing any
        /// count in this run moves mWheel.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 71)]
        public byte[] mExpansion;
        /// <summary>
        /// Four wheels stored inline at the end of each TelemInfoV01. They are copied whole on
        /// every read.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public TelemWheelV01[] mWheel;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct SharedMemoryScoringData
    {
        public ScoringInfoV01 scoringInfo;
        /// <summary>
        /// The stream array after it always has SCORING_STREAM_SIZE (65536) bytes, whatever this
        /// field holds.
        /// </summary>
        public ulong scoringStreamSize;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = LMUConstants.MAX_VEHICLES)]
        public VehicleScoringInfoV01[] vehScoringInfo;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = LMUConstants.SCORING_STREAM_SIZE)]
        public byte[] scoringStream;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct SharedMemoryTelemetryData
    {
        public byte activeVehicles;
        public byte playerVehicleIdx;
        [MarshalAs(UnmanagedType.U1)]
        public bool playerHasVehicle;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = LMUConstants.MAX_VEHICLES)]
        public TelemInfoV01[] telemInfo;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct SharedMemoryObjectOut
    {
        /// <summary>
        /// The four sections are laid out back to back in this order, so reordering them or
        /// resizing any one moves the offsets of those after it.
        /// </summary>
        public SharedMemoryGeneric generic;
        public SharedMemoryPathData paths;
        public SharedMemoryScoringData scoring;
        public SharedMemoryTelemetryData telemetry;
    }

    /// <summary>
    /// The whole "LMU_Data" map; SharedMemoryGeneric alone reads its first section.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct SharedMemoryLayout
    {
        /// <summary>
        /// Marshalling this allocates every inline array on each read: 64 KiB of stream plus 104
        /// scoring and 104 telemetry entries, each carrying its own arrays.
        /// </summary>
        public SharedMemoryObjectOut data;
    }
}
