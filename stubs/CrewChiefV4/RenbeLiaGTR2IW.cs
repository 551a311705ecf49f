// Stand-in for the GTR2 shared-memory types that CrewChiefV4 carries (namespace
// GTR2SharedMemory.GTR2Data, the layout of the GTR2 shared memory map plugin's buffers): only the
// members RenbeLia.GTR2IW reads, laid out sequentially as this stand-in defines them.
using System.Runtime.InteropServices;

namespace GTR2SharedMemory.GTR2Data
{
    public static class GTR2Constants
    {
        public const string MM_TELEMETRY_FILE_NAME = "$GTR2SMMP_Telemetry$";
        public const string MM_SCORING_FILE_NAME = "$GTR2SMMP_Scoring$";
        public const string MM_EXTENDED_FILE_NAME = "$GTR2SMMP_Extended$";
        public const int MAX_MAPPED_VEHICLES = 104;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct GTR2Vec3
    {
        public double x, y, z;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct GTR2Wheel
    {
        /// <summary>Radians per second.</summary>
        public double mRotation;
        public double mSuspensionDeflection;
        /// <summary>Kelvin.</summary>
        public double mBrakeTemp;
        public double mGripFract;
        /// <summary>kPa.</summary>
        public double mPressure;
        /// <summary>Left, centre, right, in Kelvin.</summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
        public double[] mTemperature;
        public double mWear;
        public byte mSurfaceType;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct GTR2VehicleTelemetry
    {
        public GTR2Vec3 mPos;
        public GTR2Vec3 mLocalVel;
        public GTR2Vec3 mLocalAccel;
        public GTR2Vec3 mOriX;
        public GTR2Vec3 mOriY;
        public GTR2Vec3 mOriZ;
        public int mGear;
        public double mEngineRPM;
        public double mEngineWaterTemp;
        public double mEngineOilTemp;
        public double mUnfilteredThrottle;
        public double mUnfilteredBrake;
        public double mUnfilteredClutch;
        public double mFuel;
        public double mEngineMaxRPM;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public GTR2Wheel[] mWheel;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct GTR2Telemetry
    {
        public uint mVersionUpdateBegin;
        public uint mVersionUpdateEnd;
        public GTR2VehicleTelemetry mPlayerTelemetry;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct GTR2ScoringInfo
    {
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)]
        public byte[] mTrackName;
        public int mSession;
        public double mCurrentET;
        public double mEndET;
        public int mMaxLaps;
        public double mLapDist;
        public int mNumVehicles;
        public byte mGamePhase;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
        public sbyte[] mSectorFlag;
        public byte mInRealtime;
        public double mAmbientTemp;
        public double mTrackTemp;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct GTR2VehicleScoring
    {
        public int mID;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
        public byte[] mDriverName;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)]
        public byte[] mVehicleName;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
        public byte[] mVehicleClass;
        public short mTotalLaps;
        public sbyte mSector;
        public byte mPlace;
        public byte mIsPlayer;
        public byte mInPits;
        public double mLapDist;
        public double mBestSector1;
        public double mBestSector2;
        public double mBestLapTime;
        public double mLastSector1;
        public double mLastSector2;
        public double mLastLapTime;
        public double mCurSector1;
        public double mCurSector2;
        public double mTimeBehindLeader;
        public int mLapsBehindLeader;
        public double mLapStartET;
        public GTR2Vec3 mPos;
        public GTR2Vec3 mLocalVel;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct GTR2Scoring
    {
        public uint mVersionUpdateBegin;
        public uint mVersionUpdateEnd;
        public GTR2ScoringInfo mScoringInfo;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = GTR2Constants.MAX_MAPPED_VEHICLES)]
        public GTR2VehicleScoring[] mVehicles;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct GTR2ExtendedVehicleScoring
    {
        public double mFuelCapacityLiters;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct GTR2Extended
    {
        public uint mVersionUpdateBegin;
        public uint mVersionUpdateEnd;
        public double mTimedRaceTotalSeconds;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = GTR2Constants.MAX_MAPPED_VEHICLES)]
        public GTR2ExtendedVehicleScoring[] mExtendedVehicleScoring;
    }
}
