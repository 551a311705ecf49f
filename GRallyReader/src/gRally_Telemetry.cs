/*
 * Mirrors the whole telemetry block as a sequential struct packed to one byte, so field order and
 * types must match the shared memory byte for byte; inserting, removing or reordering a field
 * shifts every later value. Every scalar is a float, including gear, the on-track flag and the
 * sector, which GRallyManager casts or compares.
 */
using GameReaderCommon;
using System.Runtime.InteropServices;


namespace GRallyReader
{
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct gRally_Telemetry
    {
        public float mYaw;
        public float mPitch;
        public float mRoll;

        public float mLongAccel;
        public float mLatAccel;
        public float mVertAccel;

        public float mVelocityX;
        public float mVelocityY;
        public float mVelocityZ;

        public float mYawRate;
        public float mPitchRate;
        public float mRollRate;

        public float mEngineRPM;
        public float mCarSpeed;
        public float mGear;

        public float mRedLine;
        public float mMaxEngineRPM;
        public float mMaxGear;

        public float mFrontBrakeBias;
        public float mRearBrakeBias;

        public float mCogX;
        public float mCogY;
        public float mCogZ;
        /// <summary>
        /// Marshalled inline as exactly four InfoWheel records, indexed front left, front right,
        /// rear left, rear right by the manager's tyre methods; GetDataSample allocates the
        /// matching length.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public InfoWheel[] mWheel ;

        //controls
        public float mThrottle;
        public float mBrake;
        public float mHandBrake;
        public float mClutch;
        public float mSteer;


        //Stage
        public float mAmbientTemp;
        public float mTrackTemp;
        public float mWetRate;
        public float mCloudCoverage;
        public float mTrackSize;
        public float mDistDone;
        public float mCountdown;
        public float mHeadLights;
        public float mIsOnTrack;

        public float mTimeElapsed;
        public float mCurSector;
        public float mStageDone;
    };
}
