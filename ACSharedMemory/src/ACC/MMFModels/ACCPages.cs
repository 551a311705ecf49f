using System;
using System.Runtime.InteropServices;

namespace ACSharedMemory.ACC.MMFModels
{
    // The three pages ACC shares ("Local\\acpmf_physics", "acpmf_graphics", "acpmf_static"), laid
    // out as the game publishes them: 4-byte packing, strings as fixed UTF-16 buffers.

    /// <summary>Physics page: updated every physics step.</summary>
    [Serializable]
    [StructLayout(LayoutKind.Sequential, Pack = 4, CharSet = CharSet.Unicode)]
    public struct Physics
    {
        /// <summary>
        /// Same fields in the same order as AC's Physics up to tyreTemp. The same layout rule
        /// applies: no reordering, inserting or retyping.
        /// </summary>
        public int PacketId;
        public float Gas;
        public float Brake;
        public float Fuel;
        public int Gear;
        public int Rpms;
        public float SteerAngle;
        public float SpeedKmh;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)] public float[] Velocity;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)] public float[] AccG;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)] public float[] WheelSlip;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)] public float[] WheelLoad;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)] public float[] WheelsPressure;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)] public float[] WheelAngularSpeed;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)] public float[] TyreWear;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)] public float[] TyreDirtyLevel;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)] public float[] TyreCoreTemperature;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)] public float[] CamberRad;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)] public float[] SuspensionTravel;
        public float Drs;
        public float TC;
        public float Heading;
        public float Pitch;
        public float Roll;
        public float CgHeight;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 5)] public float[] CarDamage;
        public int NumberOfTyresOut;
        public int PitLimiterOn;
        public float Abs;
        public float KersCharge;
        public float KersInput;
        public int AutoShifterOn;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)] public float[] RideHeight;
        public float Turbo;
        public float Ballast;
        public float AirDensity;
        public float AirTemp;
        public float RoadTemp;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)] public float[] LocalAngularVelocity;
        public float FinalFF;
        public float PerformanceMeter;
        public int EngineBrake;
        public int ErsRecoveryLevel;
        public int ErsPowerLevel;
        public int ErsHeatCharging;
        public int ErsIsCharging;
        public float KersCurrentKJ;
        public int DrsAvailable;
        public int DrsEnabled;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)] public float[] BrakeTemp;
        public float Clutch;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)] public float[] TyreTempI;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)] public float[] TyreTempM;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)] public float[] TyreTempO;
        public int IsAIControlled;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 12)] public float[] TyreContactPoint;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 12)] public float[] TyreContactNormal;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 12)] public float[] TyreContactHeading;
        public float BrakeBias;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)] public float[] LocalVelocity;
        public int P2PActivation;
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
        /// <summary>
        /// From here on the fields exist only in ACC's page. They start right after tyreTemp's 16
        /// bytes.
        /// </summary>
        public float waterTemperature;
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

    /// <summary>Graphics page: session, timing and car positions, updated every frame.</summary>
    [Serializable]
    [StructLayout(LayoutKind.Sequential, Pack = 4, CharSet = CharSet.Unicode)]
    public struct Graphics
    {
        public int PacketId;
        public AC_STATUS Status;
        public AC_SESSION_TYPE Session;
        /// <summary>
        /// Each of these strings takes 15 UTF-16 chars, 30 bytes.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 15)] public string CurrentTime;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 15)] public string LastTime;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 15)] public string BestTime;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 15)] public string Split;
        public int CompletedLaps;
        public int Position;
        public int iCurrentTime;
        public int iLastTime;
        public int iBestTime;
        public float SessionTimeLeft;
        public float DistanceTraveled;
        public int IsInPit;
        public int CurrentSectorIndex;
        public int LastSectorTime;
        public int NumberOfLaps;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 33)] public string TyreCompound;
        public float ReplayTimeMultiplier;
        public float NormalizedCarPosition;
        public int ActiveCars;
        /// <summary>
        /// Always 60 entries, so the byte size here is 60 times the marshalled size of Coordinates.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 60)] public Coordinates[] CarCoordinates;
        /// <summary>
        /// 60 ints, 240 bytes.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 60)] public int[] CarIDs;
        public int PlayerCarID;
        public float PenaltyTime;
        public AC_FLAGS Flag;
        /// <summary>
        /// ACC_PENALTY_TYPE has no counterpart in AC's Graphics, so offsets from here on differ
        /// between the two pages.
        /// </summary>
        public ACC_PENALTY_TYPE Penalty;
        public int IdealLineOn;
        public int IsInPitLane;
        public float SurfaceGrip;
        public int MandatoryPitDone;
        public float WindSpeed;
        public float WindDirection;
        public int IsSetupMenuVisible;
        public int MainDisplayIndex;
        public int SecondaryDisplayIndex;
        public int TC;
        public int TCCut;
        public int EngineMap;
        public int ABS;
        public float FuelXLap;
        public int RainLights;
        public int FlashingLights;
        public int LightsStage;
        public float ExhaustTemperature;
        public int WiperLV;
        public int DriverStintTotalTimeLeft;
        public int DriverStintTimeLeft;
        public int RainTyres;
        public int SessionIndex;
        public float UsedFuel;
        /// <summary>
        /// A formatted string paired with the int that follows it. The same pairing holds for
        /// EstimatedLapTime.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 15)] public string DeltaLapTime;
        public int iDeltaLapTime;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 15)] public string EstimatedLapTime;
        public int iEstimatedLapTime;
        public int IsDeltaPositive;
        public int iSplit;
        public int isValidLap;
        public float FuelEstimatedLaps;
        /// <summary>
        /// 33 UTF-16 chars, 66 bytes.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 33)] public string TrackStatus;
        public int MissingMandatoryPits;
        public float Clock;
        public int directionLightsLeft;
        public int directionLightsRight;
        /// <summary>
        /// Ints used as flags. Each takes 4 bytes even though only zero or nonzero is meaningful.
        /// </summary>
        public int GlobalYellow;
        public int globalYellow1;
        public int globalYellow2;
        public int globalYellow3;
        public int globalWhite;
        public int GlobalGreen;
        public int globalChequered;
        public int GlobalRed;
        public int mfdTyreSet;
        public float mfdFuelToAdd;
        public float mfdTyrePressureLF;
        public float mfdTyrePressureRF;
        public float mfdTyrePressureLR;
        public float mfdTyrePressureRR;
        /// <summary>
        /// Each enum takes 4 bytes. The three rain fields share one type.
        /// </summary>
        public ACC_TRACK_GRIP_STATUS trackGripStatus;
        public ACC_RAIN_INTENSITY rainIntensity;
        public ACC_RAIN_INTENSITY rainIntensityIn10min;
        public ACC_RAIN_INTENSITY rainIntensityIn30min;
        public int currentTyreSet;
        public int strategyTyreSet;
        public int gapAhead;
        public int gapBehind;

        /// <summary>
        /// Any nonzero value counts as valid. A method adds nothing to the marshalled layout.
        /// </summary>
        public bool IsValidLap() => isValidLap != 0;
    }

    /// <summary>Static page: set once per session.</summary>
    [Serializable]
    [StructLayout(LayoutKind.Sequential, Pack = 4, CharSet = CharSet.Unicode)]
    public struct StaticInfo
    {
        /// <summary>
        /// 15 UTF-16 chars, 30 bytes. The other ByValTStr fields here are 33 chars, 66 bytes.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 15)] public string SMVersion;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 15)] public string ACVersion;
        public int NumberOfSessions;
        public int NumCars;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 33)] public string CarModel;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 33)] public string Track;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 33)] public string PlayerName;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 33)] public string PlayerSurname;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 33)] public string PlayerNick;
        public int SectorCount;
        public float MaxTorque;
        public float MaxPower;
        public int MaxRpm;
        public float MaxFuel;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)] public float[] SuspensionMaxTravel;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)] public float[] TyreRadius;
        public float MaxTurboBoost;
        /// <summary>
        /// These two keep their 8 bytes so PenaltiesEnabled and everything after it stay at the
        /// game's offsets.
        /// </summary>
        public float Deprecated1;
        public float Deprecated2;
        public int PenaltiesEnabled;
        public float AidFuelRate;
        public float AidTireRate;
        public float AidMechanicalDamage;
        public int AidAllowTyreBlankets;
        public float AidStability;
        public int AidAutoClutch;
        public int AidAutoBlip;
        public int HasDRS;
        public int HasERS;
        public int HasKERS;
        public float KersMaxJ;
        public int EngineBrakeSettingsCount;
        public int ErsPowerControllerCount;
        public float TrackSplineLength;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 33)] public string TrackConfiguration;
        public float ErsMaxJ;
        public int IsTimedRace;
        public int HasExtraLap;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 33)] public string CarSkin;
        public int ReversedGridPositions;
        public int PitWindowStart;
        public int PitWindowEnd;
        public int IsOnline;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 33)] public string DryTyresName;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 33)] public string WetTyresName;
    }

    /// <summary>The flag shown to the player.</summary>
    public enum AC_FLAGS
    {
        /// <summary>
        /// The numbers are what the page stores. ACEVO_FLAG_TYPE repeats them value for value, so
        /// renumbering one breaks that match.
        /// </summary>
        ACC_NO_FLAG = 0,
        ACC_BLUE_FLAG = 1,
        ACC_YELLOW_FLAG = 2,
        ACC_BLACK_FLAG = 3,
        ACC_WHITE_FLAG = 4,
        ACC_CHECKERED_FLAG = 5,
        ACC_PENALTY_FLAG = 6,
        ACC_GREEN_FLAG = 7,
        ACC_ORANGE_FLAG = 8,
    }
}
