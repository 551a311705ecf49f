/*
 * Lays out a full telemetry sample at fixed byte offsets: metadata and timestamps, driver aids and
 * inputs, lap progress, four 184-byte wheel blocks, body motion, aero, powertrain, fuel, air,
 * position and control settings. Bools are marshalled as single bytes, and the gaps this leaves
 * before the next 4-byte field are never read.
 */
using System.Runtime.InteropServices;

namespace GSIReader.Rennsport.Models
{
    [StructLayout(LayoutKind.Explicit)]
    public struct FTelemetryPoint
    {
        /// <summary>
        /// The metadata block fills bytes 0–7 with two flags and an int, so TimeStamp starts at 8
        /// on a double boundary.
        /// </summary>
        [FieldOffset(0)]
        public FTelemetryPointExtraMetadata ExtraMetadata;
        /// <summary>
        /// Two doubles at 8 and 16 take 16 bytes, ending at 24.
        /// </summary>
        [FieldOffset(8)]
        public double TimeStamp;
        [FieldOffset(16)]
        public double ServerWorldTimeSeconds;
        /// <summary>
        /// I1 marshals the bool as one byte; without it, the default 4-byte BOOL would cover bytes
        /// 24–27. BrakeABSCutPct starts at 28, so bytes 25–27 are skipped.
        /// </summary>
        [FieldOffset(24)]
        [MarshalAs(UnmanagedType.I1)]
        public bool bABSActive;
        [FieldOffset(28)]
        public float BrakeABSCutPct;
        [FieldOffset(32)]
        public int DriverNumber;
        /// <summary>
        /// Three one-byte flags sit at 36, 37 and 38; byte 39 is skipped, and TractionControlCutPct
        /// starts at 40.
        /// </summary>
        [FieldOffset(36)]
        [MarshalAs(UnmanagedType.I1)]
        public bool bStabilityControlEnabled;
        [FieldOffset(37)]
        [MarshalAs(UnmanagedType.I1)]
        public bool bStabilityControlActive;
        [FieldOffset(38)]
        [MarshalAs(UnmanagedType.I1)]
        public bool bTractionControlActive;
        [FieldOffset(40)]
        public float TractionControlCutPct;
        [FieldOffset(44)]
        public float ThrottlePedalPos;
        [FieldOffset(48)]
        public float BrakePedalPos;
        [FieldOffset(52)]
        public float ClutchPedalPos;
        [FieldOffset(56)]
        public float SteeringWheelAngle;
        [FieldOffset(60)]
        public float SteeringShaftTorque;
        [FieldOffset(64)]
        public float SteeringForceFeedback;
        [FieldOffset(68)]
        public float Speed;
        /// <summary>
        /// GearIndex, LapNumber and BestLapNumber are 4-byte ints at 72, 76 and 80, sitting between
        /// floats.
        /// </summary>
        [FieldOffset(72)]
        public int GearIndex;
        [FieldOffset(76)]
        public int LapNumber;
        [FieldOffset(80)]
        public int BestLapNumber;
        [FieldOffset(84)]
        public float BestLapTime;
        [FieldOffset(88)]
        public float LapDistance;
        [FieldOffset(92)]
        public float LapDistancePct;
        [FieldOffset(96)]
        public float CenterFrontRideHeight;
        [FieldOffset(100)]
        public float CenterRideHeight;
        [FieldOffset(104)]
        public float CenterRearRideHeight;
        [FieldOffset(108)]
        public float LatAccel;
        [FieldOffset(112)]
        public float LonAccel;
        [FieldOffset(116)]
        public float VertAccel;
        /// <summary>
        /// Wheel blocks are 184 bytes apart: 120 + 184 = 304, then 488 and 672, and the last one
        /// ends at 856 where Pitch begins. Any change in the wheel struct's size means moving every
        /// later offset.
        /// </summary>
        [FieldOffset(120)]
        public FPerWheelTelemetryPoint LF;
        [FieldOffset(304)]
        public FPerWheelTelemetryPoint RF;
        [FieldOffset(488)]
        public FPerWheelTelemetryPoint LR;
        [FieldOffset(672)]
        public FPerWheelTelemetryPoint RR;
        /// <summary>
        /// From here, floats run every 4 bytes up to AirTemp at 996, which ends at 1000.
        /// </summary>
        [FieldOffset(856)]
        public float Pitch;
        [FieldOffset(860)]
        public float PitchRate;
        [FieldOffset(864)]
        public float Roll;
        [FieldOffset(868)]
        public float RollRate;
        [FieldOffset(872)]
        public float Yaw;
        [FieldOffset(876)]
        public float YawRate;
        [FieldOffset(880)]
        public float FrontWingHeight;
        [FieldOffset(884)]
        public float FrontRideHeight;
        [FieldOffset(888)]
        public float RearRideHeight;
        [FieldOffset(892)]
        public float Drag;
        [FieldOffset(896)]
        public float FrontDownforce;
        [FieldOffset(900)]
        public float RearDownforce;
        [FieldOffset(904)]
        public float EstimatedDraftEffect;
        [FieldOffset(908)]
        public float EngineCoolantPressure;
        [FieldOffset(912)]
        public float EngineCoolantTemperature;
        /// <summary>
        /// Engine, electric motor and transmission each give RPM, power and torque as three
        /// consecutive floats, from 916 through 948.
        /// </summary>
        [FieldOffset(916)]
        public float EngineRPM;
        [FieldOffset(920)]
        public float EnginePower;
        [FieldOffset(924)]
        public float EngineTorque;
        [FieldOffset(928)]
        public float ElectricMotorRPM;
        [FieldOffset(932)]
        public float ElectricMotorPower;
        [FieldOffset(936)]
        public float ElectricMotorTorque;
        [FieldOffset(940)]
        public float TransmissionRPM;
        [FieldOffset(944)]
        public float TransmissionPower;
        [FieldOffset(948)]
        public float TransmissionTorque;
        [FieldOffset(952)]
        public float TurboRPM;
        [FieldOffset(956)]
        public float BoostPressure;
        [FieldOffset(960)]
        public float EngineOilPressure;
        [FieldOffset(964)]
        public float EngineOilTemperature;
        [FieldOffset(968)]
        public float FuelDensity;
        [FieldOffset(972)]
        public float FuelLevel;
        [FieldOffset(976)]
        public float FuelPressure;
        [FieldOffset(980)]
        public float IntakeManifoldPressure;
        [FieldOffset(984)]
        public float DumpValveFraction;
        [FieldOffset(988)]
        public float ThrottlePressureDrop;
        [FieldOffset(992)]
        public float AirPressure;
        [FieldOffset(996)]
        public float AirTemp;
        /// <summary>
        /// Three doubles sit at 1000, 1008 and 1016, each on an 8-byte boundary, and ABSLevel
        /// follows at 1024.
        /// </summary>
        [FieldOffset(1000)]
        public double Altitude;
        [FieldOffset(1008)]
        public double Latitude;
        [FieldOffset(1016)]
        public double Longitude;
        [FieldOffset(1024)]
        public int ABSLevel;
        /// <summary>
        /// This is a one-byte flag at 1028; BrakeBias starts at 1032, so bytes 1029–1031 are
        /// skipped.
        /// </summary>
        [FieldOffset(1028)]
        [MarshalAs(UnmanagedType.I1)]
        public bool bABSEnabled;
        [FieldOffset(1032)]
        public float BrakeBias;
        [FieldOffset(1036)]
        public int FuelMixture;
        /// <summary>
        /// Five one-byte flags fill bytes 1040–1044; TractionControlLevel starts at 1048, so bytes
        /// 1045–1047 are skipped.
        /// </summary>
        [FieldOffset(1040)]
        [MarshalAs(UnmanagedType.I1)]
        public bool bHeadlightFlash;
        [FieldOffset(1041)]
        [MarshalAs(UnmanagedType.I1)]
        public bool bHeadlightSwitch;
        [FieldOffset(1042)]
        [MarshalAs(UnmanagedType.I1)]
        public bool bIgnition;
        [FieldOffset(1043)]
        [MarshalAs(UnmanagedType.I1)]
        public bool bPitSpeedLimiter;
        [FieldOffset(1044)]
        [MarshalAs(UnmanagedType.I1)]
        public bool bStarter;
        [FieldOffset(1048)]
        public int TractionControlLevel;
        /// <summary>
        /// Three one-byte flags sit at 1052–1054, and byte 1055 is skipped before Extra1 at 1056.
        /// </summary>
        [FieldOffset(1052)]
        [MarshalAs(UnmanagedType.I1)]
        public bool bTractionControlEnabled;
        [FieldOffset(1053)]
        [MarshalAs(UnmanagedType.I1)]
        public bool bDriverEventMarkerEnabled;
        [FieldOffset(1054)]
        [MarshalAs(UnmanagedType.I1)]
        public bool bLapValid;
        /// <summary>
        /// Extra1 to Extra3 fill bytes 1056–1067, so the last field ends at byte 1068.
        /// </summary>
        [FieldOffset(1056)]
        public int Extra1;
        [FieldOffset(1060)]
        public int Extra2;
        [FieldOffset(1064)]
        public int Extra3;
    }
}
