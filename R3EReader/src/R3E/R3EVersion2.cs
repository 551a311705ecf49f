using System.Runtime.InteropServices;
using R3E.Data;

namespace R3EVersion2.Data
{
    /// <summary>
    /// RaceRoom's version 2 "$R3E" layout (Pack 1): the fields that RREManager maps, in their
    /// version 2 order; R3ELegacyConverter turns it into the current layout. DriverDataSize holds
    /// the number of entries of DriverData that are in use.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct LegacyShared
    {
        public int VersionMajor;
        public int VersionMinor;
        public int AllDriversOffset;
        public int DriverDataSize;
        public int GamePaused;
        public int GameInMenus;
        public int GameInReplay;
        public LegacyPlayerData Player;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)]
        public byte[] TrackName;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)]
        public byte[] LayoutName;
        public int TrackId;
        public int LayoutId;
        public float LayoutLength;
        public int SessionType;
        public int SessionPhase;
        public int StartLights;
        public int NumberOfLaps;
        public float SessionTimeRemaining;
        public int InPitlane;
        public Flags Flags;
        public int Position;
        public int CompletedLaps;
        public int CurrentLapValid;
        public int TrackSector;
        public float LapDistanceFraction;
        public float LapTimeBestSelf;
        public float LapTimePreviousSelf;
        public float LapTimeCurrentSelf;
        public Sectors SectorTimesCurrentSelf;
        public float TimeDeltaBestSelf;
        public float FuelLeft;
        public float FuelCapacity;
        public float EngineWaterTemp;
        public float EngineOilTemp;
        public float EngineOilPressure;
        public float TurboPressure;
        public float Throttle;
        public float Brake;
        public float Clutch;
        public AidSettings AidSettings;
        public DRS Drs;
        public int PitLimiter;
        public PushToPass PushToPass;
        public float BrakeBias;
        public int AbsSetting;
        public DriverInfo VehicleInfo;
        public float CarSpeed;
        public float EngineRps;
        public float MaxEngineRps;
        public float UpshiftRps;
        public int Gear;
        public int NumGears;
        public OrientationSingle CarOrientation;
        public Vector3Single LocalAcceleration;
        public int EngineMapSetting;
        public int TractionControlSetting;
        public TireDataSingle TireRps;
        public TireDataSingle TireSpeed;
        public TireDataSingle TireGrip;
        public TireDataSingle TireWear;
        public TireDataSingle TirePressure;
        public TireDataSingle TireDirt;
        public TireTempData TireTemp;
        public TireDataInt32 TireOnMtrl;
        public BrakeTempData BrakeTemp;
        public CarDamage CarDamage;
        public int NumCars;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 128)]
        public DriverData[] DriverData;
    }

    /// <summary>
    /// The version 2 player block, which has no third-spring values.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct LegacyPlayerData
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
    }
}
