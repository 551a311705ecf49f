/*
 * Lays out one wheel's telemetry at fixed byte offsets: floats every 4 bytes from 0 to 180, plus
 * one byte-sized surface field, for a 184-byte block.
 */
using System.Runtime.InteropServices;

namespace GSIReader.Rennsport.Models
{
    /// <summary>
    /// With explicit layout, only the FieldOffset values set positions. Reordering the declarations
    /// changes nothing, but editing an offset changes which bytes that field reads.
    /// </summary>
    [StructLayout(LayoutKind.Explicit)]
    public struct FPerWheelTelemetryPoint
    {
        /// <summary>
        /// Offsets step by 4 because every field up to 140 is a 4-byte float; for example, Toe at
        /// 60 is the sixteenth field.
        /// </summary>
        [FieldOffset(0)]
        public float RideHeight;
        [FieldOffset(4)]
        public float Camber;
        [FieldOffset(8)]
        public float Caster;
        [FieldOffset(12)]
        public float ColdPressure;
        [FieldOffset(16)]
        public float Pressure;
        [FieldOffset(20)]
        public float TempAir;
        [FieldOffset(24)]
        public float TempCarcass;
        [FieldOffset(28)]
        public float TempInnerL;
        [FieldOffset(32)]
        public float TempInnerM;
        [FieldOffset(36)]
        public float TempInnerR;
        [FieldOffset(40)]
        public float TempInnerAvg;
        [FieldOffset(44)]
        public float TempSurfaceL;
        [FieldOffset(48)]
        public float TempSurfaceM;
        [FieldOffset(52)]
        public float TempSurfaceR;
        [FieldOffset(56)]
        public float TempSurfaceAvg;
        [FieldOffset(60)]
        public float Toe;
        [FieldOffset(64)]
        public float Wear;
        [FieldOffset(68)]
        public float WearL;
        [FieldOffset(72)]
        public float WearM;
        [FieldOffset(76)]
        public float WearR;
        [FieldOffset(80)]
        public float SlipAngle;
        [FieldOffset(84)]
        public float SlipRatio;
        [FieldOffset(88)]
        public float OptimumTemperatureFraction;
        [FieldOffset(92)]
        public float RPM;
        [FieldOffset(96)]
        public float BrakeTemp;
        [FieldOffset(100)]
        public float BrakeTorque;
        [FieldOffset(104)]
        public float AvailableForce;
        [FieldOffset(108)]
        public float SlipSpeed;
        [FieldOffset(112)]
        public float GripFraction;
        [FieldOffset(116)]
        public float LateralForce;
        [FieldOffset(120)]
        public float LongitudinalForce;
        [FieldOffset(124)]
        public float CurrentSuspensionPushrodLength;
        [FieldOffset(128)]
        public float SuspensionForce;
        [FieldOffset(132)]
        public float TireSpringRate;
        [FieldOffset(136)]
        public float RimLoad;
        [FieldOffset(140)]
        public float TireLoad;
        /// <summary>
        /// ContactSurface reads one byte at 144, and Grip starts at 148, so bytes 145–147 are
        /// skipped.
        /// </summary>
        [FieldOffset(144)]
        public byte ContactSurface;
        [FieldOffset(148)]
        public float Grip;
        [FieldOffset(152)]
        public float DynamicGripMult;
        [FieldOffset(156)]
        public float Compression;
        [FieldOffset(160)]
        public float DamperVelocity;
        [FieldOffset(164)]
        public float TireWearGrip;
        [FieldOffset(168)]
        public float TireHeatFraction;
        [FieldOffset(172)]
        public float TireHeatMult;
        [FieldOffset(176)]
        public float VehicleLoadFraction;
        /// <summary>
        /// The last float ends at byte 184, which matches the stride FTelemetryPoint uses between
        /// its wheel blocks at 120, 304, 488 and 672. Growing this struct would overlap the next
        /// wheel.
        /// </summary>
        [FieldOffset(180)]
        public float LateralDeflectionFromRingCm;
    }
}
