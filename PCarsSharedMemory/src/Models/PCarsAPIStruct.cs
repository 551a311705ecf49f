using System.Runtime.InteropServices;

namespace PCarsSharedMemory.Models
{
    /// <summary>
    /// One Project CARS 1 sample: the "$pcars$" block (PCarsSharedMemoryLayout, the game's
    /// SharedMemory.h version 5) plus the latest UDP packets, which hold what the block lacks.
    /// </summary>
    public struct PCarsAPIStruct
    {
        /// <summary>
        /// The UDP packet fields follow mCloudBrightness, so this struct does not match the block
        /// byte for byte. PCarsSharedMemoryLayout does, and FromLayout copies from it. A field
        /// added to the block belongs in both structs and in FromLayout.
        /// </summary>
        public uint mVersion;
        public uint mBuildVersionNumber;
        public uint mGameState;
        public uint mSessionState;
        public uint mRaceState;
        public int mViewedParticipantIndex;
        public int mNumParticipants;
        /// <summary>
        /// FromLayout hands over the layout's own array here, so it is always 64 elements long.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)]
        public PCarsParticipantInfo[] mParticipantData;
        public float mUnfilteredThrottle;
        public float mUnfilteredBrake;
        public float mUnfilteredSteering;
        public float mUnfilteredClutch;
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

        /// <summary>
        /// FromLayout never sets these three, so a value built by it keeps their defaults until
        /// they are assigned elsewhere.
        /// </summary>
        public ProjectCarsListener.Packets.sParticipantInfoStrings LastUPDParticipants;
        public ProjectCarsListener.Packets.sParticipantInfoStringsAdditional LastUDPParticipantInfoAdditionnal;
        public ProjectCarsListener.Packets.sTelemetryData LastUDPTelemetry;

        /// <summary>
        /// Arrays are assigned, not cloned, so the result shares mParticipantData, mOrientation and
        /// the other arrays with raw. Writing into one shows in the other. A field left out here
        /// stays at its default with no error.
        /// </summary>
        public static PCarsAPIStruct FromLayout(PCarsSharedMemoryLayout raw)
        {
            return new PCarsAPIStruct
            {
                mVersion = raw.mVersion,
                mBuildVersionNumber = raw.mBuildVersionNumber,
                mGameState = raw.mGameState,
                mSessionState = raw.mSessionState,
                mRaceState = raw.mRaceState,
                mViewedParticipantIndex = raw.mViewedParticipantIndex,
                mNumParticipants = raw.mNumParticipants,
                mParticipantData = raw.mParticipantData,
                mUnfilteredThrottle = raw.mUnfilteredThrottle,
                mUnfilteredBrake = raw.mUnfilteredBrake,
                mUnfilteredSteering = raw.mUnfilteredSteering,
                mUnfilteredClutch = raw.mUnfilteredClutch,
                mCarName = raw.mCarName,
                mCarClassName = raw.mCarClassName,
                mLapsInEvent = raw.mLapsInEvent,
                mTrackLocation = raw.mTrackLocation,
                mTrackVariation = raw.mTrackVariation,
                mTrackLength = raw.mTrackLength,
                mLapInvalidated = raw.mLapInvalidated,
                mSessionFastestLapTime = raw.mSessionFastestLapTime,
                mLastLapTime = raw.mLastLapTime,
                mCurrentTime = raw.mCurrentTime,
                mSplitTimeAhead = raw.mSplitTimeAhead,
                mSplitTimeBehind = raw.mSplitTimeBehind,
                mSplitTime = raw.mSplitTime,
                mEventTimeRemaining = raw.mEventTimeRemaining,
                mPersonalFastestLapTime = raw.mPersonalFastestLapTime,
                mWorldFastestLapTime = raw.mWorldFastestLapTime,
                mCurrentSector1Time = raw.mCurrentSector1Time,
                mCurrentSector2Time = raw.mCurrentSector2Time,
                mCurrentSector3Time = raw.mCurrentSector3Time,
                mFastestSector1Time = raw.mFastestSector1Time,
                mFastestSector2Time = raw.mFastestSector2Time,
                mFastestSector3Time = raw.mFastestSector3Time,
                mPersonalFastestSector1Time = raw.mPersonalFastestSector1Time,
                mPersonalFastestSector2Time = raw.mPersonalFastestSector2Time,
                mPersonalFastestSector3Time = raw.mPersonalFastestSector3Time,
                mWorldFastestSector1Time = raw.mWorldFastestSector1Time,
                mWorldFastestSector2Time = raw.mWorldFastestSector2Time,
                mWorldFastestSector3Time = raw.mWorldFastestSector3Time,
                mHighestFlagColour = raw.mHighestFlagColour,
                mHighestFlagReason = raw.mHighestFlagReason,
                mPitMode = raw.mPitMode,
                mPitSchedule = raw.mPitSchedule,
                mCarFlags = raw.mCarFlags,
                mOilTempCelsius = raw.mOilTempCelsius,
                mOilPressureKPa = raw.mOilPressureKPa,
                mWaterTempCelsius = raw.mWaterTempCelsius,
                mWaterPressureKPa = raw.mWaterPressureKPa,
                mFuelPressureKPa = raw.mFuelPressureKPa,
                mFuelLevel = raw.mFuelLevel,
                mFuelCapacity = raw.mFuelCapacity,
                mSpeed = raw.mSpeed,
                mRPM = raw.mRPM,
                mMaxRPM = raw.mMaxRPM,
                mBrake = raw.mBrake,
                mThrottle = raw.mThrottle,
                mClutch = raw.mClutch,
                mSteering = raw.mSteering,
                mGear = raw.mGear,
                mNumGears = raw.mNumGears,
                mOdometerKM = raw.mOdometerKM,
                mAntiLockActive = raw.mAntiLockActive,
                mLastOpponentCollisionIndex = raw.mLastOpponentCollisionIndex,
                mLastOpponentCollisionMagnitude = raw.mLastOpponentCollisionMagnitude,
                mBoostActive = raw.mBoostActive,
                mBoostAmount = raw.mBoostAmount,
                mOrientation = raw.mOrientation,
                mLocalVelocity = raw.mLocalVelocity,
                mWorldVelocity = raw.mWorldVelocity,
                mAngularVelocity = raw.mAngularVelocity,
                mLocalAcceleration = raw.mLocalAcceleration,
                mWorldAcceleration = raw.mWorldAcceleration,
                mExtentsCentre = raw.mExtentsCentre,
                mTyreFlags = raw.mTyreFlags,
                mTerrain = raw.mTerrain,
                mTyreY = raw.mTyreY,
                mTyreRPS = raw.mTyreRPS,
                mTyreSlipSpeed = raw.mTyreSlipSpeed,
                mTyreTemp = raw.mTyreTemp,
                mTyreGrip = raw.mTyreGrip,
                mTyreHeightAboveGround = raw.mTyreHeightAboveGround,
                mTyreLateralStiffness = raw.mTyreLateralStiffness,
                mTyreWear = raw.mTyreWear,
                mBrakeDamage = raw.mBrakeDamage,
                mSuspensionDamage = raw.mSuspensionDamage,
                mBrakeTempCelsius = raw.mBrakeTempCelsius,
                mTyreTreadTemp = raw.mTyreTreadTemp,
                mTyreLayerTemp = raw.mTyreLayerTemp,
                mTyreCarcassTemp = raw.mTyreCarcassTemp,
                mTyreRimTemp = raw.mTyreRimTemp,
                mTyreInternalAirTemp = raw.mTyreInternalAirTemp,
                mCrashState = raw.mCrashState,
                mAeroDamage = raw.mAeroDamage,
                mEngineDamage = raw.mEngineDamage,
                mAmbientTemperature = raw.mAmbientTemperature,
                mTrackTemperature = raw.mTrackTemperature,
                mRainDensity = raw.mRainDensity,
                mWindSpeed = raw.mWindSpeed,
                mWindDirectionX = raw.mWindDirectionX,
                mWindDirectionY = raw.mWindDirectionY,
                mCloudBrightness = raw.mCloudBrightness,
            };
        }
    }

    /// <summary>
    /// The "$pcars$" block as Project CARS 1 lays it out (natural alignment, C bools one byte).
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
    public struct PCarsSharedMemoryLayout
    {
        /// <summary>
        /// Field order and sizes must follow the game's block exactly. Nothing sets offsets
        /// explicitly, so each field's position comes from the ones before it.
        /// </summary>
        public uint mVersion;
        public uint mBuildVersionNumber;
        public uint mGameState;
        public uint mSessionState;
        public uint mRaceState;
        public int mViewedParticipantIndex;
        public int mNumParticipants;
        /// <summary>
        /// Each PCarsParticipantInfo takes 100 bytes, so the 64 slots span 6400 bytes, starting at
        /// offset 28 after the seven 4-byte fields.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)]
        public PCarsParticipantInfo[] mParticipantData;
        public float mUnfilteredThrottle;
        public float mUnfilteredBrake;
        public float mUnfilteredSteering;
        public float mUnfilteredClutch;
        /// <summary>
        /// 64 single-byte characters in place; the text ends at the first NUL.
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
        /// <summary>
        /// Worked offsets: mTrackLength ends at 6708, so this byte sits at 6708 and three padding
        /// bytes follow, putting mSessionFastestLapTime at 6712. U1 reads only the one byte, where
        /// a 4-byte BOOL would fold the padding into the value.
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
        /// Read with the root Enums.eFlagColors, whose numbering differs from AMS2's.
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
        /// An int follows, so three padding bytes come after this bool as after mLapInvalidated; U1
        /// keeps them out of the value.
        /// </summary>
        [MarshalAs(UnmanagedType.U1)]
        public bool mAntiLockActive;
        public int mLastOpponentCollisionIndex;
        public float mLastOpponentCollisionMagnitude;
        /// <summary>
        /// The same applies here, with a float following.
        /// </summary>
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
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public uint[] mTyreFlags;
        /// <summary>
        /// Four entries, one eTerrain value per wheel.
        /// </summary>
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
    }

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
    public struct PCarsParticipantInfo
    {
        /// <summary>
        /// Without U1 the bool would marshal as a 4-byte BOOL. mName would then start at offset 4
        /// instead of 1, shifting every later field and the 100-byte stride of the participant
        /// array.
        /// </summary>
        [MarshalAs(UnmanagedType.U1)]
        public bool mIsActive;
        /// <summary>
        /// mName fills bytes 1 to 64. Three padding bytes follow, so mWorldPosition sits at 68, and
        /// the five 4-byte fields after it end the struct at 100.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
        public string mName;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
        public float[] mWorldPosition;
        public float mCurrentLapDistance;
        public uint mRacePosition;
        public uint mLapsCompleted;
        public uint mCurrentLap;
        public uint mCurrentSector;
    }
}
