// Stand-in for CrewChiefV4's rFactor 2 shared-memory types (outside assembly, no package):
// CrewChiefV4.rFactor2_V2.rFactor2Data (the structures that the rFactor 2 shared memory map plugin
// publishes in its "$rFactor2SMMP_...$" buffers, laid out as the plugin writes them, Pack 4) and
// CrewChiefV4.rFactor2.rFactor2Constants / RF2GameStateMapper, which RfactorReader imports.
using System.Runtime.InteropServices;

namespace CrewChiefV4.rFactor2
{
    public class rFactor2Constants
    {
        public const int MAX_MAPPED_VEHICLES = 128;
        public const int MAX_MAPPED_IDS = 512;
        public const string MM_TELEMETRY_FILE_NAME = "$rFactor2SMMP_Telemetry$";
        public const string MM_SCORING_FILE_NAME = "$rFactor2SMMP_Scoring$";
        public const string MM_RULES_FILE_NAME = "$rFactor2SMMP_Rules$";
        public const string MM_FORCE_FEEDBACK_FILE_NAME = "$rFactor2SMMP_ForceFeedback$";
        public const string MM_GRAPHICS_FILE_NAME = "$rFactor2SMMP_Graphics$";
        public const string MM_EXTENDED_FILE_NAME = "$rFactor2SMMP_Extended$";

        /// <summary>
        /// Only Pending is named here. The game's other yellow-flag states still cast to this enum,
        /// but without names, unlike CrewChiefV4, which names each one.
        /// </summary>
        public enum rF2YellowFlagState
        {
            Pending = 1
        }

        /// <summary>
        /// Only grass, gravel and kerb are named. The game's other surface codes (0 to 6) still
        /// cast to this enum, but compare equal to none of these.
        /// </summary>
        public enum rF2SurfaceType
        {
            Grass = 2,
            Gravel = 4,
            Kerb = 5
        }

        public enum rF2Sector
        {
            Sector3 = 0,
            Sector1 = 1,
            Sector2 = 2
        }
    }

    /// <summary>
    /// Maps rFactor 2 game states; RfactorReader imports it for the enums of the values that the
    /// plugin passes through from the game.
    /// </summary>
    public class RF2GameStateMapper
    {
        /// <summary>
        /// Only GreenFlag is named here. The game's other phases cast to this enum without a name,
        /// unlike CrewChiefV4, which names each phase.
        /// </summary>
        public enum RF2GamePhase
        {
            GreenFlag = 5
        }

        /// <summary>mFinishStatus of a vehicle.</summary>
        public enum FinishStatus
        {
            DNF = 2,
            DQ = 3
        }

        /// <summary>mSession: 0 test day, 1-4 practice, 5-8 qualifying, 9 warmup, 10-13 race.</summary>
        public enum ESession
        {
            TrainingDay = 0,
            PracHour1 = 1,
            PracHour2 = 2,
            PracHour3 = 3,
            PracHour4 = 4,
            QualHour1 = 5,
            QualHour2 = 6,
            QualHour3 = 7,
            QualHour4 = 8,
            WarmUp = 9,
            Race1 = 10,
            Race2 = 11,
            Race3 = 12,
            Race4 = 13
        }
    }
}

namespace CrewChiefV4.rFactor2_V2.rFactor2Data
{
    using static CrewChiefV4.rFactor2.rFactor2Constants;

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 4)]
    public struct rF2Vec3
    {
        public double x, y, z;
    }

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 4)]
    public struct rF2Wheel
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
        public byte mFlat;
        public byte mDetached;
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

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 4)]
    public struct rF2VehicleTelemetry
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
        public rF2Vec3 mPos;
        public rF2Vec3 mLocalVel;
        public rF2Vec3 mLocalAccel;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
        public rF2Vec3[] mOri;
        public rF2Vec3 mLocalRot;
        public rF2Vec3 mLocalRotAccel;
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
        public byte mOverheating;
        public byte mDetached;
        public byte mHeadlights;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
        public byte[] mDentSeverity;
        public double mLastImpactET;
        public double mLastImpactMagnitude;
        public rF2Vec3 mLastImpactPos;
        public double mEngineTorque;
        public int mCurrentSector;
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
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 111)]
        public byte[] mExpansion;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public rF2Wheel[] mWheels;
    }

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 4)]
    public struct rF2ScoringInfo
    {
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)]
        public byte[] mTrackName;
        public int mSession;
        public double mCurrentET;
        public double mEndET;
        public int mMaxLaps;
        public double mLapDist;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
        public byte[] pointer1;
        public int mNumVehicles;
        public byte mGamePhase;
        public sbyte mYellowFlagState;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
        public sbyte[] mSectorFlag;
        public byte mStartLight;
        public byte mNumRedLights;
        public byte mInRealtime;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
        public byte[] mPlayerName;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)]
        public byte[] mPlrFileName;
        public double mDarkCloud;
        public double mRaining;
        public double mAmbientTemp;
        public double mTrackTemp;
        public rF2Vec3 mWind;
        public double mMinPathWetness;
        public double mMaxPathWetness;
        public byte mGameMode;
        public byte mIsPasswordProtected;
        public ushort mServerPort;
        public uint mServerPublicIP;
        public int mMaxPlayers;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
        public byte[] mServerName;
        public float mStartET;
        public double mAvgPathWetness;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 200)]
        public byte[] mExpansion;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
        public byte[] pointer2;
    }

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 4)]
    public struct rF2VehicleScoring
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
        public byte mIsPlayer;
        public sbyte mControl;
        public byte mInPits;
        public byte mPlace;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
        public byte[] mVehicleClass;
        public double mTimeBehindNext;
        public int mLapsBehindNext;
        public double mTimeBehindLeader;
        public int mLapsBehindLeader;
        public double mLapStartET;
        public rF2Vec3 mPos;
        public rF2Vec3 mLocalVel;
        public rF2Vec3 mLocalAccel;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
        public rF2Vec3[] mOri;
        public rF2Vec3 mLocalRot;
        public rF2Vec3 mLocalRotAccel;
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
        public byte mUnderYellow;
        public byte mCountLapFlag;
        public byte mInGarageStall;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
        public byte[] mUpgradePack;
        public float mPitLapDist;
        public float mBestLapSector1;
        public float mBestLapSector2;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 48)]
        public byte[] mExpansion;
    }

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 4)]
    public struct rF2Telemetry
    {
        public uint mVersionUpdateBegin;
        public uint mVersionUpdateEnd;
        public int mBytesUpdatedHint;
        public int mNumVehicles;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = MAX_MAPPED_VEHICLES)]
        public rF2VehicleTelemetry[] mVehicles;
    }

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 4)]
    public struct rF2Scoring
    {
        public uint mVersionUpdateBegin;
        public uint mVersionUpdateEnd;
        public int mBytesUpdatedHint;
        public rF2ScoringInfo mScoringInfo;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = MAX_MAPPED_VEHICLES)]
        public rF2VehicleScoring[] mVehicles;
    }

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 4)]
    public struct rF2TrackRulesAction
    {
        public int mCommand;
        public int mID;
        public double mET;
    }

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 4)]
    public struct rF2TrackRulesParticipant
    {
        public int mID;
        public short mFrozenOrder;
        public short mPlace;
        public float mYellowSeverity;
        public double mCurrentRelativeDistance;
        public int mRelativeLaps;
        public int mColumnAssignment;
        public int mPositionAssignment;
        public byte mPitsOpen;
        public byte mUpToSpeed;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
        public byte[] mUnused;
        public double mGoalRelativeDistance;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 96)]
        public byte[] mMessage;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 192)]
        public byte[] mExpansion;
    }

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 4)]
    public struct rF2TrackRules
    {
        public double mCurrentET;
        public int mStage;
        public int mPoleColumn;
        public int mNumActions;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
        public byte[] pointer1;
        public int mNumParticipants;
        public byte mYellowFlagDetected;
        public byte mYellowFlagLapsWasOverridden;
        public byte mSafetyCarExists;
        public byte mSafetyCarActive;
        public int mSafetyCarLaps;
        public float mSafetyCarThreshold;
        public double mSafetyCarLapDist;
        public float mSafetyCarLapDistAtStart;
        public float mPitLaneStartDist;
        public float mTeleportLapDist;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 256)]
        public byte[] mInputExpansion;
        public sbyte mYellowFlagState;
        public short mYellowFlagLaps;
        public int mSafetyCarInstruction;
        public float mSafetyCarSpeed;
        public float mSafetyCarMinimumSpacing;
        public float mSafetyCarMaximumSpacing;
        public float mMinimumColumnSpacing;
        public float mMaximumColumnSpacing;
        public float mMinimumSpeed;
        public float mMaximumSpeed;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 96)]
        public byte[] mMessage;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
        public byte[] pointer2;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 256)]
        public byte[] mInputOutputExpansion;
    }

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 4)]
    public struct rF2Rules
    {
        public uint mVersionUpdateBegin;
        public uint mVersionUpdateEnd;
        public int mBytesUpdatedHint;
        public rF2TrackRules mTrackRules;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = MAX_MAPPED_VEHICLES)]
        public rF2TrackRulesAction[] mActions;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = MAX_MAPPED_VEHICLES)]
        public rF2TrackRulesParticipant[] mParticipants;
    }

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 4)]
    public struct rF2ForceFeedback
    {
        public uint mVersionUpdateBegin;
        public uint mVersionUpdateEnd;
        public double mForceValue;
    }

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 4)]
    public struct rF2GraphicsInfo
    {
        public rF2Vec3 mCamPos;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
        public rF2Vec3[] mCamOri;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
        public byte[] mHWND;
        public double mAmbientRed;
        public double mAmbientGreen;
        public double mAmbientBlue;
        public int mID;
        public int mCameraType;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 128)]
        public byte[] mExpansion;
    }

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 4)]
    public struct rF2Graphics
    {
        public uint mVersionUpdateBegin;
        public uint mVersionUpdateEnd;
        public rF2GraphicsInfo mGraphicsInfo;
    }

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 4)]
    public struct rF2PhysicsOptions
    {
        public byte mTractionControl;
        public byte mAntiLockBrakes;
        public byte mStabilityControl;
        public byte mAutoShift;
        public byte mAutoClutch;
        public byte mInvulnerable;
        public byte mOppositeLock;
        public byte mSteeringHelp;
        public byte mBrakingHelp;
        public byte mSpinRecovery;
        public byte mAutoPit;
        public byte mAutoLift;
        public byte mAutoBlip;
        public byte mFuelMult;
        public byte mTireMult;
        public byte mMechFail;
        public byte mAllowPitcrewPush;
        public byte mRepeatShifts;
        public byte mHoldClutch;
        public byte mAutoReverse;
        public byte mAlternateNeutral;
        public byte mAIControl;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
        public byte[] mUnused1;
        public float mManualShiftOverrideTime;
        public float mAutoShiftOverrideTime;
        public float mSpeedSensitiveSteering;
        public float mSteerRatioSpeed;
    }

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 4)]
    public struct rF2TrackedDamage
    {
        public double mMaxImpactMagnitude;
        public double mAccumulatedImpactMagnitude;
    }

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 4)]
    public struct rF2Extended
    {
        public uint mVersionUpdateBegin;
        public uint mVersionUpdateEnd;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 12)]
        public byte[] mVersion;
        public byte is64bit;
        public rF2PhysicsOptions mPhysics;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = MAX_MAPPED_IDS)]
        public rF2TrackedDamage[] mTrackedDamages;
        public byte mInRealtimeFC;
        public byte mMultimediaThreadStarted;
        public byte mSimulationThreadStarted;
        public byte mSessionStarted;
        public long mTicksSessionStarted;
        public long mTicksSessionEnded;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 128)]
        public byte[] mDisplayedMessageUpdateCapture;
        public byte mDirectMemoryAccessEnabled;
        public long mTicksStatusMessageUpdated;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 128)]
        public byte[] mStatusMessage;
        public long mTicksLastHistoryMessageUpdated;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 128)]
        public byte[] mLastHistoryMessage;
        public float mCurrentPitSpeedLimit;
        public byte mSCRPluginEnabled;
        public int mSCRPluginDoubleFileType;
        public int mUnsubscribedBuffersMask;
        public byte mHWControlInputEnabled;
        public byte mWeatherControlInputEnabled;
        public byte mRulesControlInputEnabled;
        public byte mPluginControlInputEnabled;
    }
}
