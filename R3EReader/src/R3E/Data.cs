using System.Runtime.InteropServices;

namespace R3E.Data
{
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct Vector3Double
    {
        public double X, Y, Z;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct Vector3Single
    {
        public float X, Y, Z;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct OrientationSingle
    {
        public float Pitch, Yaw, Roll;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct TireDataDouble
    {
        public double FrontLeft, FrontRight, RearLeft, RearRight;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct TireDataSingle
    {
        public float FrontLeft, FrontRight, RearLeft, RearRight;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct TireDataInt32
    {
        public int FrontLeft, FrontRight, RearLeft, RearRight;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct SectorStarts
    {
        public float Sector1, Sector2, Sector3;
    }

    /// <summary>Sector3 is the whole lap.</summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct Sectors
    {
        public float Sector1, Sector2, Sector3;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct PlayerData
    {
        public int GameSimulationTicks;
        public double GameSimulationTime;
        public Vector3Double Position;
        public Vector3Double Velocity;
        public Vector3Double LocalVelocity;
        public Vector3Double Acceleration;
        public Vector3Double LocalAcceleration;
        public Vector3Double Orientation;
        public Vector3Double Rotation;
        public Vector3Double AngularAcceleration;
        public Vector3Double AngularVelocity;
        public Vector3Double LocalAngularVelocity;
        public Vector3Double LocalGforce;
        public double SteeringForce;
        public double SteeringForcePercentage;
        public double EngineTorque;
        public double CurrentDownforce;
        public double Voltage;
        public double ErsLevel;
        public double PowerMguH;
        public double PowerMguK;
        public double TorqueMguK;
        public TireDataDouble SuspensionDeflection;
        public TireDataDouble SuspensionVelocity;
        public TireDataDouble Camber;
        public TireDataDouble RideHeight;
        public double FrontWingHeight;
        public double FrontRollAngle;
        public double RearRollAngle;
        public double ThirdSpringSuspensionDeflectionFront;
        /// <summary>-1 when the car has no front third spring.</summary>
        public double ThirdSpringSuspensionVelocityFront;
        public double ThirdSpringSuspensionDeflectionRear;
        /// <summary>-1 when the car has no rear third spring.</summary>
        public double ThirdSpringSuspensionVelocityRear;
        public double Unused1;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct Flags
    {
        public int Yellow;
        public int YellowCausedIt;
        public int YellowFlagOvertake;
        public int YellowPositionsGained;
        public int SectorYellow1;
        public int SectorYellow2;
        public int SectorYellow3;
        public float ClosestYellowDistanceIntoTrack;
        public int Blue;
        public int Black;
        public int Green;
        public int Checkered;
        public int White;
        public int BlackAndWhite;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct CutTrackPenalties
    {
        public int DriveThrough;
        public int StopAndGo;
        public int PitStop;
        public int TimeDeduction;
        public int SlowDown;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct DRS
    {
        public int Equipped;
        public int Available;
        public int NumActivationsLeft;
        public int Engaged;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct PushToPass
    {
        public int Available;
        public int Engaged;
        public int AmountLeft;
        public float EngagedTimeLeft;
        public float WaitTimeLeft;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct TireTempInformation
    {
        public TireTemperature CurrentTemp;
        public float OptimalTemp;
        public float ColdTemp;
        public float HotTemp;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct TireTemperature
    {
        public float Left, Center, Right;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct TireTempData
    {
        public TireTempInformation FrontLeft, FrontRight, RearLeft, RearRight;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct BrakeTemp
    {
        public float CurrentTemp;
        public float OptimalTemp;
        public float ColdTemp;
        public float HotTemp;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct BrakeTempData
    {
        public BrakeTemp FrontLeft, FrontRight, RearLeft, RearRight;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct AidSettings
    {
        public int Abs;
        public int Tc;
        public int Esp;
        public int Countersteer;
        public int Cornering;
    }

    /// <summary>Damage fractions, 0 (wrecked) to 1 (intact); -1 unavailable.</summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct CarDamage
    {
        public float Engine;
        public float Transmission;
        public float Aerodynamics;
        public float Suspension;
        public float Unused1;
        public float Unused2;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct DriverInfo
    {
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)]
        public byte[] Name;
        public int CarNumber;
        public int ClassId;
        public int ModelId;
        public int TeamId;
        public int LiveryId;
        public int ManufacturerId;
        public int UserId;
        public int SlotId;
        public int ClassPerformanceIndex;
        public int EngineType;
        public float CarWidth;
        public float CarLength;
        public float Rating;
        public float Reputation;
        public int Unused1;
        public int Unused2;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct DriverData
    {
        public DriverInfo DriverInfo;
        public int FinishStatus;
        public int Place;
        public int PlaceClass;
        public float LapDistance;
        public Vector3Single Position;
        public int TrackSector;
        public int CompletedLaps;
        public int CurrentLapValid;
        public float LapTimeCurrentSelf;
        public Sectors SectorTimeCurrentSelf;
        public Sectors SectorTimePreviousSelf;
        public Sectors SectorTimeBestSelf;
        public float TimeDeltaFront;
        public float TimeDeltaBehind;
        public int PitStopStatus;
        public int InPitlane;
        public int NumPitstops;
        public CutTrackPenalties Penalties;
        public float CarSpeed;
        public int TireTypeFront;
        public int TireTypeRear;
        public int TireSubtypeFront;
        public int TireSubtypeRear;
        public float BasePenaltyWeight;
        public float AidPenaltyWeight;
        public int DrsState;
        public int PtpState;
        public int PenaltyType;
        public int PenaltyReason;
        /// <summary>0 off, 1 ignition on, 2 running.</summary>
        public int EngineState;
        public Vector3Single Orientation;
        public float Unused1;
    }

    /// <summary>
    /// The first two fields of every layout version, read on their own to pick the layout.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct SharedHeader
    {
        public int VersionMajor;
        public int VersionMinor;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct Shared
    {
        public int VersionMajor;
        public int VersionMinor;
        public int AllDriversOffset;
        public int DriverDataSize;
        public int GamePaused;
        public int GameInMenus;
        public int GameInReplay;
        public int GameUsingVr;
        public int GameUnused1;
        public PlayerData Player;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)]
        public byte[] TrackName;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)]
        public byte[] LayoutName;
        public int TrackId;
        public int LayoutId;
        /// <summary>Metres.</summary>
        public float LayoutLength;
        public SectorStarts SectorStartFactors;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
        public int[] RaceSessionLaps;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
        public int[] RaceSessionMinutes;
        public int EventIndex;
        /// <summary>A Constant.Session value.</summary>
        public int SessionType;
        public int SessionIteration;
        public int SessionLengthFormat;
        public float SessionPitSpeedLimit;
        public int SessionPhase;
        /// <summary>-1 unavailable, 0 off, 1-5 red lights lit, 6 green.</summary>
        public int StartLights;
        public int TireWearActive;
        public int FuelUseActive;
        public int NumberOfLaps;
        public float SessionTimeDuration;
        public float SessionTimeRemaining;
        public int MaxIncidentPoints;
        public float EventUnused2;
        public int PitWindowStatus;
        public int PitWindowStart;
        public int PitWindowEnd;
        public int InPitlane;
        public int PitMenuSelection;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 11)]
        public int[] PitMenuState;
        public int PitState;
        public float PitTotalDuration;
        public float PitElapsedTime;
        public int PitAction;
        public int NumPitstopsPerformed;
        public float PitMinDurationTotal;
        public float PitMinDurationLeft;
        public Flags Flags;
        public int Position;
        public int PositionClass;
        public int FinishStatus;
        public int CutTrackWarnings;
        public CutTrackPenalties Penalties;
        public int NumPenalties;
        public int CompletedLaps;
        public int CurrentLapValid;
        public int TrackSector;
        public float LapDistance;
        public float LapDistanceFraction;
        public float LapTimeBestLeader;
        public float LapTimeBestLeaderClass;
        public Sectors SectorTimesSessionBestLap;
        public float LapTimeBestSelf;
        public Sectors SectorTimesBestSelf;
        public float LapTimePreviousSelf;
        public Sectors SectorTimesPreviousSelf;
        public float LapTimeCurrentSelf;
        public Sectors SectorTimesCurrentSelf;
        public float LapTimeDeltaLeader;
        public float LapTimeDeltaLeaderClass;
        public float TimeDeltaFront;
        public float TimeDeltaBehind;
        public float TimeDeltaBestSelf;
        public Sectors BestIndividualSectorTimeSelf;
        public Sectors BestIndividualSectorTimeLeader;
        public Sectors BestIndividualSectorTimeLeaderClass;
        public int IncidentPoints;
        public int LapValidState;
        public int PrevLapValid;
        public float ScoreUnused1;
        public float FuelLeft;
        public float FuelCapacity;
        public float FuelPerLap;
        public float EngineWaterTemp;
        public float EngineOilTemp;
        public float FuelPressure;
        public float EngineOilPressure;
        public float TurboPressure;
        public float Throttle;
        public float ThrottleRaw;
        public float Brake;
        public float BrakeRaw;
        public float Clutch;
        public float ClutchRaw;
        public float SteerInputRaw;
        public int SteerLockDegrees;
        public int SteerWheelRangeDegrees;
        public AidSettings AidSettings;
        public DRS Drs;
        public int PitLimiter;
        public PushToPass PushToPass;
        public float BrakeBias;
        public int DrsNumActivationsTotal;
        public int PtPNumActivationsTotal;
        public float BatterySoC;
        public float WaterLeft;
        public int AbsSetting;
        public int HeadLights;
        public float VehicleUnused1;
        public DriverInfo VehicleInfo;
        /// <summary>Metres per second.</summary>
        public float CarSpeed;
        /// <summary>Radians per second.</summary>
        public float EngineRps;
        public float MaxEngineRps;
        public float UpshiftRps;
        /// <summary>-2 unavailable, -1 reverse, 0 neutral.</summary>
        public int Gear;
        public int NumGears;
        public Vector3Single CarCgLocation;
        public OrientationSingle CarOrientation;
        public Vector3Single LocalAcceleration;
        public float TotalMass;
        public float FuelUseRate;
        public int EngineMapSetting;
        public int EngineBrakeSetting;
        public int TractionControlSetting;
        public int TractionControlPercent;
        public float EngineTorque;
        public int TireTypeFront;
        public int TireTypeRear;
        public int TireSubtypeFront;
        public int TireSubtypeRear;
        public TireDataSingle TireRps;
        public TireDataSingle TireSpeed;
        public TireDataSingle TireGrip;
        public TireDataSingle TireWear;
        public TireDataInt32 TireFlatspot;
        /// <summary>kPa.</summary>
        public TireDataSingle TirePressure;
        public TireDataSingle TireDirt;
        public TireTempData TireTemp;
        public TireDataInt32 TireOnMtrl;
        public TireDataSingle TireLoad;
        public BrakeTempData BrakeTemp;
        public TireDataSingle BrakePressure;
        public CarDamage CarDamage;
        public int NumCars;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 128)]
        public DriverData[] DriverData;
    }
}
