using System.Runtime.InteropServices;

namespace PCarsSharedMemory.PC2.Models
{
    /// <summary>
    /// The "$pcars2$" block of Project CARS 2 and 3, as the game's SharedMemory.h lays it out
    /// (natural alignment, C bools one byte). mSequenceNumber is odd while the game writes.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
    public struct PCars2APIStruct
    {
        /// <summary>
        /// Sequential layout reads each field at the offset given by the order and sizes before it.
        /// Every field must keep the header's order and type: moving, adding or resizing one shifts
        /// all that follow and misreads the rest of the block.
        /// </summary>
        public uint mVersion;
        public uint mBuildVersionNumber;
        public uint mGameState;
        public uint mSessionState;
        public uint mRaceState;
        public int mViewedParticipantIndex;
        public int mNumParticipants;
        /// <summary>
        /// All 64 entries are marshaled, whatever mNumParticipants holds.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)]
        public PCars2ParticipantInfo[] mParticipantData;
        public float mUnfilteredThrottle;
        public float mUnfilteredBrake;
        public float mUnfilteredSteering;
        public float mUnfilteredClutch;
        /// <summary>
        /// ByValTStr takes 64 bytes and stops at the first zero byte, so at most 63 characters
        /// arrive. Ansi decodes them with the system code page.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
        public string mCarName;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
        public string mCarClassName;
        public uint mLapsInEvent;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
        public string mTrackLocation;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
        public string mTrackVariation;
        public float mTrackLength;
        public int mNumSectors;
        /// <summary>
        /// U1 because a C bool is one byte. The default bool marshaling takes four and would shift
        /// every later field by three. The float after it starts on the next 4-byte boundary, which
        /// sequential layout pads for itself.
        /// </summary>
        [MarshalAs(UnmanagedType.U1)]
        public bool mLapInvalidated;
        public float mSessionFastestLapTime;
        public float mLastLapTime;
        public float mCurrentTime;
        public float mSplitTimeAhead;
        public float mSplitTimeBehind;
        public float mSplitTime;
        public float mEventTimeRemaining;
        public float mPersonalFastestLapTime;
        public float mWorldFastestLapTime;
        public float mCurrentSector1Time;
        public float mCurrentSector2Time;
        public float mCurrentSector3Time;
        public float mFastestSector1Time;
        public float mFastestSector2Time;
        public float mFastestSector3Time;
        public float mPersonalFastestSector1Time;
        public float mPersonalFastestSector2Time;
        public float mPersonalFastestSector3Time;
        public float mWorldFastestSector1Time;
        public float mWorldFastestSector2Time;
        public float mWorldFastestSector3Time;
        /// <summary>
        /// mHighestFlagColour, mPitMode, mPitSchedule and mCarFlags hold enum values as raw uint.
        /// Cast to eFlagColors, ePitMode, ePitSchedule or eCarFlags to read them; a value the enum
        /// does not list still comes through.
        /// </summary>
        public uint mHighestFlagColour;
        public uint mHighestFlagReason;
        public uint mPitMode;
        public uint mPitSchedule;
        public uint mCarFlags;
        public float mOilTempCelsius;
        public float mOilPressureKPa;
        public float mWaterTempCelsius;
        public float mWaterPressureKPa;
        public float mFuelPressureKPa;
        public float mFuelLevel;
        public float mFuelCapacity;
        public float mSpeed;
        public float mRPM;
        public float mMaxRPM;
        public float mBrake;
        public float mThrottle;
        public float mClutch;
        public float mSteering;
        public int mGear;
        public int mNumGears;
        public float mOdometerKM;
        /// <summary>
        /// One byte, as for mLapInvalidated. The int that follows is padded out to a 4-byte
        /// boundary.
        /// </summary>
        [MarshalAs(UnmanagedType.U1)]
        public bool mAntiLockActive;
        public int mLastOpponentCollisionIndex;
        public float mLastOpponentCollisionMagnitude;
        [MarshalAs(UnmanagedType.U1)]
        public bool mBoostActive;
        public float mBoostAmount;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
        public float[] mOrientation;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
        public float[] mLocalVelocity;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
        public float[] mWorldVelocity;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
        public float[] mAngularVelocity;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
        public float[] mLocalAcceleration;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
        public float[] mWorldAcceleration;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
        public float[] mExtentsCentre;
        /// <summary>
        /// The per-wheel arrays hold four entries each. mTerrain's values are eTerrain.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public uint[] mTyreFlags;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public uint[] mTerrain;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public float[] mTyreY;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public float[] mTyreRPS;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public float[] mTyreSlipSpeed;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public float[] mTyreTemp;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public float[] mTyreGrip;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public float[] mTyreHeightAboveGround;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public float[] mTyreLateralStiffness;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public float[] mTyreWear;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public float[] mBrakeDamage;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public float[] mSuspensionDamage;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public float[] mBrakeTempCelsius;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public float[] mTyreTreadTemp;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public float[] mTyreLayerTemp;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public float[] mTyreCarcassTemp;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public float[] mTyreRimTemp;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public float[] mTyreInternalAirTemp;
        public uint mCrashState;
        public float mAeroDamage;
        public float mEngineDamage;
        public float mAmbientTemperature;
        public float mTrackTemperature;
        public float mRainDensity;
        public float mWindSpeed;
        public float mWindDirectionX;
        public float mWindDirectionY;
        public float mCloudBrightness;
        public uint mSequenceNumber;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public float[] mWheelLocalPositionY;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public float[] mSuspensionTravel;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public float[] mSuspensionVelocity;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public float[] mAirPressure;
        public float mEngineSpeed;
        public float mEngineTorque;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
        public float[] mWings;
        public float mHandBrake;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)]
        public float[] mCurrentSector1Times;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)]
        public float[] mCurrentSector2Times;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)]
        public float[] mCurrentSector3Times;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)]
        public float[] mFastestSector1Times;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)]
        public float[] mFastestSector2Times;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)]
        public float[] mFastestSector3Times;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)]
        public float[] mFastestLapTimes;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)]
        public float[] mLastLapTimes;
        /// <summary>
        /// ArraySubType U1 keeps each element at one byte, 64 bytes in all. Without it each bool
        /// would take four, 256 bytes in all, and every later field would move.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64, ArraySubType = UnmanagedType.U1)]
        public bool[] mLapsInvalidated;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)]
        public uint[] mRaceStates;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)]
        public uint[] mPitModes;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)]
        public PCarsVector3[] mOrientations;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)]
        public float[] mSpeeds;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)]
        public PCarsString64[] mCarNames;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)]
        public PCarsString64[] mCarClassNames;
        public int mEnforcedPitStopLap;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
        public string mTranslatedTrackLocation;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
        public string mTranslatedTrackVariation;
        public float mBrakeBias;
        public float mTurboBoostPressure;
        /// <summary>
        /// Four entries, each inline at PCarsTyreCompoundStruct's own size.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public PCarsTyreCompoundStruct[] mTyreCompound;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)]
        public uint[] mPitSchedules;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)]
        public uint[] mHighestFlagColours;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)]
        public uint[] mHighestFlagReasons;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)]
        public uint[] mNationalities;
        /// <summary>
        /// Fields the header adds belong after this one, since every earlier field must keep its
        /// offset.
        /// </summary>
        public float mSnowDensity;
    }
}
