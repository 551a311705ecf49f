using System.Runtime.InteropServices;

namespace GSIReader.ForzaMotorsport7
{
    /// <summary>
    /// The 331-byte datagram of Forza Motorsport (2023), flat and packed in wire order: the
    /// common block, the dash block, then the tire wear and the track ordinal. Fields that no
    /// reader uses stay in place because they fix the offsets of the ones that follow.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct FM8Packet
    {
        /// <summary>
        /// Pack = 1 leaves no padding, so each offset is the sum of the sizes before it, and
        /// Marshal.SizeOf gives 331.
        /// </summary>
        public int IsRaceOn;
        public uint TimestampMS;

        public float EngineMaxRpm;
        public float EngineIdleRpm;
        public float CurrentEngineRpm;

        public float AccelerationX;
        public float AccelerationY;
        public float AccelerationZ;

        public float VelocityX;
        public float VelocityY;
        public float VelocityZ;

        public float AngularVelocityX;
        public float AngularVelocityY;
        public float AngularVelocityZ;

        public float Yaw;
        public float Pitch;
        public float Roll;

        public float NormalizedSuspensionTravelFrontLeft;
        public float NormalizedSuspensionTravelFrontRight;
        public float NormalizedSuspensionTravelRearLeft;
        public float NormalizedSuspensionTravelRearRight;

        public float TireSlipRatioFrontLeft;
        public float TireSlipRatioFrontRight;
        public float TireSlipRatioRearLeft;
        public float TireSlipRatioRearRight;

        public float WheelRotationSpeedFrontLeft;
        public float WheelRotationSpeedFrontRight;
        public float WheelRotationSpeedRearLeft;
        public float WheelRotationSpeedRearRight;

        public int WheelOnRumbleStripFrontLeft;
        public int WheelOnRumbleStripFrontRight;
        public int WheelOnRumbleStripRearLeft;
        public int WheelOnRumbleStripRearRight;

        public float WheelInPuddleDepthFrontLeft;
        public float WheelInPuddleDepthFrontRight;
        public float WheelInPuddleDepthRearLeft;
        public float WheelInPuddleDepthRearRight;

        public float SurfaceRumbleFrontLeft;
        public float SurfaceRumbleFrontRight;
        public float SurfaceRumbleRearLeft;
        public float SurfaceRumbleRearRight;

        public float TireSlipAngleFrontLeft;
        public float TireSlipAngleFrontRight;
        public float TireSlipAngleRearLeft;
        public float TireSlipAngleRearRight;

        public float TireCombinedSlipFrontLeft;
        public float TireCombinedSlipFrontRight;
        public float TireCombinedSlipRearLeft;
        public float TireCombinedSlipRearRight;

        public float SuspensionTravelMetersFrontLeft;
        public float SuspensionTravelMetersFrontRight;
        public float SuspensionTravelMetersRearLeft;
        public float SuspensionTravelMetersRearRight;

        public int CarOrdinal;
        public int CarClass;
        public int CarPerformanceIndex;
        public int DrivetrainType;
        public int NumCylinders;

        public float PositionX;
        public float PositionY;
        public float PositionZ;

        /// <summary>Metres per second.</summary>
        public float Speed;
        public float Power;
        public float Torque;

        public float TireTempFrontLeft;
        public float TireTempFrontRight;
        public float TireTempRearLeft;
        public float TireTempRearRight;

        public float Boost;
        public float Fuel;
        public float DistanceTraveled;
        public float BestLap;
        public float LastLap;
        public float CurrentLap;
        public float CurrentRaceTime;

        /// <summary>
        /// The 75 four-byte fields before this end at byte 300. LapNumber takes bytes 300–301 and
        /// RacePosition byte 302.
        /// </summary>
        public ushort LapNumber;
        public byte RacePosition;

        /// <summary>
        /// These are single unsigned bytes, 0 to 255.
        /// </summary>
        public byte Accel;
        public byte Brake;
        public byte Clutch;
        public byte HandBrake;
        public byte Gear;
        /// <summary>
        /// This is a signed byte, -128 to 127.
        /// </summary>
        public sbyte Steer;

        public sbyte NormalizedDrivingLine;
        public sbyte NormalizedAIBrakeDifference;

        /// <summary>
        /// This starts at byte 311, right after the sbytes that end at 310. With 4-byte packing it
        /// would move to 312.
        /// </summary>
        public float TireWearFrontLeft;
        public float TireWearFrontRight;
        public float TireWearRearLeft;
        public float TireWearRearRight;

        /// <summary>
        /// Bytes 327 to 330: the last field of the 331-byte datagram.
        /// </summary>
        public int TrackOrdinal;
    }
}
