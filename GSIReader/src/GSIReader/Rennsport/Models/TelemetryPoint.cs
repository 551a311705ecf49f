/*
 * Explicit-offset layouts for one telemetry sample: a metadata header, timing and driver inputs,
 * four identical per-wheel blocks, then chassis, aero, powertrain and environment values, and a
 * trailing extra-physics block. Offsets are set by FieldOffset rather than inferred, so the gaps
 * left for alignment are part of the layout, and a field moves only when its offset is changed.
 * Every bool is marshalled as one byte. None of these structs holds an array or reference, so each
 * covers one contiguous span of bytes.
 */
using System.Runtime.InteropServices;

namespace GSIReader.Rennsport.Models
{
    /// <summary>
    /// Each wheel block spans 184 bytes, 46 four-byte slots from 0 to 183, which matches the
    /// 184-byte stride between LF, RF, LR and RR.
    /// </summary>
    [StructLayout(LayoutKind.Explicit)]
    public struct FPerWheelTelemetryPoint
    {
        [FieldOffset(0)] public float RideHeight;
        [FieldOffset(4)] public float Camber;
        [FieldOffset(8)] public float Caster;
        [FieldOffset(12)] public float ColdPressure;
        [FieldOffset(16)] public float Pressure;
        [FieldOffset(20)] public float TempAir;
        [FieldOffset(24)] public float TempCarcass;
        [FieldOffset(28)] public float TempInnerL;
        [FieldOffset(32)] public float TempInnerM;
        [FieldOffset(36)] public float TempInnerR;
        [FieldOffset(40)] public float TempInnerAvg;
        [FieldOffset(44)] public float TempSurfaceL;
        [FieldOffset(48)] public float TempSurfaceM;
        [FieldOffset(52)] public float TempSurfaceR;
        [FieldOffset(56)] public float TempSurfaceAvg;
        [FieldOffset(60)] public float Toe;
        [FieldOffset(64)] public float Wear;
        [FieldOffset(68)] public float WearL;
        [FieldOffset(72)] public float WearM;
        [FieldOffset(76)] public float WearR;
        [FieldOffset(80)] public float SlipAngle;
        [FieldOffset(84)] public float SlipRatio;
        [FieldOffset(88)] public float OptimumTemperatureFraction;
        [FieldOffset(92)] public float RPM;
        [FieldOffset(96)] public float BrakeTemp;
        [FieldOffset(100)] public float BrakeTorque;
        [FieldOffset(104)] public float AvailableForce;
        [FieldOffset(108)] public float SlipSpeed;
        [FieldOffset(112)] public float GripFraction;
        [FieldOffset(116)] public float LateralForce;
        [FieldOffset(120)] public float LongitudinalForce;
        [FieldOffset(124)] public float CurrentSuspensionPushrodLength;
        [FieldOffset(128)] public float SuspensionForce;
        [FieldOffset(132)] public float TireSpringRate;
        [FieldOffset(136)] public float RimLoad;
        [FieldOffset(140)] public float TireLoad;
        /// <summary>
        /// A single byte at 144; bytes 145 to 147 are left unused before Grip at 148.
        /// </summary>
        [FieldOffset(144)] public byte ContactSurface;
        [FieldOffset(148)] public float Grip;
        [FieldOffset(152)] public float DynamicGripMult;
        [FieldOffset(156)] public float Compression;
        [FieldOffset(160)] public float DamperVelocity;
        [FieldOffset(164)] public float TireWearGrip;
        [FieldOffset(168)] public float TireHeatFraction;
        [FieldOffset(172)] public float TireHeatMult;
        [FieldOffset(176)] public float VehicleLoadFraction;
        [FieldOffset(180)] public float LateralDeflectionFromRingCm;
    }

    /// <summary>
    /// Fields run from byte 0 up to 1120, with the 40-byte ExtraPhysicsData at 1080 as the last
    /// member.
    /// </summary>
    [StructLayout(LayoutKind.Explicit)]
    public struct FTelemetryPoint
    {
        /// <summary>
        /// The metadata fields end at byte 12; bytes 12 to 15 are skipped so that TimeStamp sits on
        /// an 8-byte boundary.
        /// </summary>
        [FieldOffset(0)] public FTelemetryPointExtraMetadata ExtraMetadata;
        [FieldOffset(16)] public double TimeStamp;
        [FieldOffset(24)] public double ServerWorldTimeSeconds;
        /// <summary>
        /// One byte at 32, then three unused bytes before the float at 36.
        /// </summary>
        [FieldOffset(32)] [MarshalAs(UnmanagedType.I1)] public bool bABSActive;
        [FieldOffset(36)] public float BrakeABSCutPct;
        [FieldOffset(40)] public int DriverNumber;
        /// <summary>
        /// MarshalAs I1 reads one byte; with the default four-byte BOOL marshalling, the flags at
        /// 44, 45 and 46 would overlap one another.
        /// </summary>
        [FieldOffset(44)] [MarshalAs(UnmanagedType.I1)] public bool bStabilityControlEnabled;
        [FieldOffset(45)] [MarshalAs(UnmanagedType.I1)] public bool bStabilityControlActive;
        [FieldOffset(46)] [MarshalAs(UnmanagedType.I1)] public bool bTractionControlActive;
        [FieldOffset(48)] public float TractionControlCutPct;
        [FieldOffset(52)] public float ThrottlePedalPos;
        [FieldOffset(56)] public float BrakePedalPos;
        [FieldOffset(60)] public float ClutchPedalPos;
        [FieldOffset(64)] public float SteeringWheelAngle;
        [FieldOffset(68)] public float SteeringShaftTorque;
        [FieldOffset(72)] public float SteeringForceFeedback;
        [FieldOffset(76)] public float Speed;
        [FieldOffset(80)] public int GearIndex;
        [FieldOffset(84)] public int LapNumber;
        [FieldOffset(88)] public int BestLapNumber;
        [FieldOffset(92)] public float BestLapTime;
        [FieldOffset(96)] public float LapDistance;
        [FieldOffset(100)] public float LapDistancePct;
        [FieldOffset(104)] public float CenterFrontRideHeight;
        [FieldOffset(108)] public float CenterRideHeight;
        [FieldOffset(112)] public float CenterRearRideHeight;
        [FieldOffset(116)] public float LatAccel;
        [FieldOffset(120)] public float LonAccel;
        [FieldOffset(124)] public float VertAccel;
        /// <summary>
        /// Wheel blocks at 128, 312, 496 and 680 step by 184 bytes; 680 + 184 = 864, where Pitch
        /// begins.
        /// </summary>
        [FieldOffset(128)] public FPerWheelTelemetryPoint LF;
        [FieldOffset(312)] public FPerWheelTelemetryPoint RF;
        [FieldOffset(496)] public FPerWheelTelemetryPoint LR;
        [FieldOffset(680)] public FPerWheelTelemetryPoint RR;
        [FieldOffset(864)] public float Pitch;
        [FieldOffset(868)] public float PitchRate;
        [FieldOffset(872)] public float Roll;
        [FieldOffset(876)] public float RollRate;
        [FieldOffset(880)] public float Yaw;
        [FieldOffset(884)] public float YawRate;
        [FieldOffset(888)] public float FrontWingHeight;
        [FieldOffset(892)] public float FrontRideHeight;
        [FieldOffset(896)] public float RearRideHeight;
        [FieldOffset(900)] public float Drag;
        [FieldOffset(904)] public float FrontDownforce;
        [FieldOffset(908)] public float RearDownforce;
        [FieldOffset(912)] public float EstimatedDraftEffect;
        [FieldOffset(916)] public float EngineCoolantPressure;
        [FieldOffset(920)] public float EngineCoolantTemperature;
        [FieldOffset(924)] public float EngineRPM;
        [FieldOffset(928)] public float EnginePower;
        [FieldOffset(932)] public float EngineTorque;
        [FieldOffset(936)] public float ElectricMotorRPM;
        [FieldOffset(940)] public float ElectricMotorPower;
        [FieldOffset(944)] public float ElectricMotorTorque;
        [FieldOffset(948)] public float TransmissionRPM;
        [FieldOffset(952)] public float TransmissionPower;
        [FieldOffset(956)] public float TransmissionTorque;
        [FieldOffset(960)] public float TurboRPM;
        [FieldOffset(964)] public float BoostPressure;
        [FieldOffset(968)] public float EngineOilPressure;
        [FieldOffset(972)] public float EngineOilTemperature;
        [FieldOffset(976)] public float FuelDensity;
        [FieldOffset(980)] public float FuelLevel;
        [FieldOffset(984)] public float FuelPressure;
        [FieldOffset(988)] public float IntakeManifoldPressure;
        [FieldOffset(992)] public float DumpValveFraction;
        [FieldOffset(996)] public float ThrottlePressureDrop;
        [FieldOffset(1000)] public float AirPressure;
        [FieldOffset(1004)] public float AirTemp;
        /// <summary>
        /// The doubles start at 1008, a multiple of 8, exactly where AirTemp ends.
        /// </summary>
        [FieldOffset(1008)] public double Altitude;
        [FieldOffset(1016)] public double Latitude;
        [FieldOffset(1024)] public double Longitude;
        [FieldOffset(1032)] public int ABSLevel;
        /// <summary>
        /// A one-byte flag at 1036 followed by three unused bytes up to BrakeBias at 1040.
        /// </summary>
        [FieldOffset(1036)] [MarshalAs(UnmanagedType.I1)] public bool bABSEnabled;
        [FieldOffset(1040)] public float BrakeBias;
        [FieldOffset(1044)] public int FuelMixture;
        /// <summary>
        /// Five one-byte flags fill 1048 to 1052, then bytes up to 1055 stay unused before
        /// TractionControlLevel at 1056.
        /// </summary>
        [FieldOffset(1048)] [MarshalAs(UnmanagedType.I1)] public bool bHeadlightFlash;
        [FieldOffset(1049)] [MarshalAs(UnmanagedType.I1)] public bool bHeadlightSwitch;
        [FieldOffset(1050)] [MarshalAs(UnmanagedType.I1)] public bool bIgnition;
        [FieldOffset(1051)] [MarshalAs(UnmanagedType.I1)] public bool bPitSpeedLimiter;
        [FieldOffset(1052)] [MarshalAs(UnmanagedType.I1)] public bool bStarter;
        [FieldOffset(1056)] public int TractionControlLevel;
        [FieldOffset(1060)] [MarshalAs(UnmanagedType.I1)] public bool bTractionControlEnabled;
        [FieldOffset(1061)] [MarshalAs(UnmanagedType.I1)] public bool bDriverEventMarkerEnabled;
        [FieldOffset(1062)] [MarshalAs(UnmanagedType.I1)] public bool bLapValid;
        [FieldOffset(1064)] public int Extra1;
        [FieldOffset(1068)] public int Extra2;
        [FieldOffset(1072)] public int Extra3;
        /// <summary>
        /// Extra3 ends at 1076; the block starts at 1080 so its doubles fall on 8-byte boundaries.
        /// </summary>
        [FieldOffset(1080)] public FTelemetryPointExtraPhysics ExtraPhysicsData;
    }

    /// <summary>
    /// Two one-byte flags, then UpdateCounter at 4 and TrackLengthMeters at 8, for 12 bytes of
    /// fields.
    /// </summary>
    [StructLayout(LayoutKind.Explicit)]
    public struct FTelemetryPointExtraMetadata
    {
        [FieldOffset(0)] [MarshalAs(UnmanagedType.I1)] public bool bIsGamePaused;
        [FieldOffset(1)] [MarshalAs(UnmanagedType.I1)] public bool bIsUserInControl;
        [FieldOffset(4)] public int UpdateCounter;
        [FieldOffset(8)] public float TrackLengthMeters;
    }

    /// <summary>
    /// GearMax is a byte at 0 with unused bytes up to RPMMax at 4; bytes 12 to 15 are skipped so
    /// the three local-velocity doubles sit at 16, 24 and 32, ending at byte 40.
    /// </summary>
    [StructLayout(LayoutKind.Explicit)]
    public struct FTelemetryPointExtraPhysics
    {
        [FieldOffset(0)] public byte GearMax;
        [FieldOffset(4)] public float RPMMax;
        [FieldOffset(8)] public float MaxFuel;
        [FieldOffset(16)] public double LocalVelX;
        [FieldOffset(24)] public double LocalVelY;
        [FieldOffset(32)] public double LocalVelZ;
    }
}
