using System;
using System.Runtime.InteropServices;
using GameReaderCommon;

namespace GSIReader.ForzaMotorsport7
{


    /// <summary>
    /// The field order and types must match the datagram byte for byte, because the packet is read
    /// by sequential marshalling.
    /// </summary>
    public struct ForzaPacket
    {
        public int IsRaceOn;                    // = 1 when racing, = 0 when not racing

        /// <summary>
        /// Wraps to 0 after about 49.7 days of milliseconds, so differences must allow for the
        /// wrap.
        /// </summary>
        public uint TimestampMS;                // Can overflow to 0 eventually

        public float EngineMaxRpm;              // in rpm
        public float EngineIdleRpm;
        public float CurrentEngineRpm;

        public float AccelerationX;             // In the car's local space; X = right, Y = up, Z = forward
        public float AccelerationY;
        public float AccelerationZ;

        public float VelocityX;                 // In the car's local space; X = right, Y = up, Z = forward
        public float VelocityY;
        public float VelocityZ;

        public float AngularVelocityX;          // In the car's local space; X = pitch, Y = yaw, Z = roll
        public float AngularVelocityY;          // In the car's local space; X = pitch, Y = yaw, Z = roll
        public float AngularVelocityZ;          // In the car's local space; X = pitch, Y = yaw, Z = roll

        public float Yaw;
        public float Pitch;
        public float Roll;

        [ExposeName("Suspension")]
        public float NormalizedSuspensionTravelFrontLeft; 
        
        [ExposeName("Suspension")]
        public float NormalizedSuspensionTravelFrontRight;
        
        [ExposeName("Suspension")]
        public float NormalizedSuspensionTravelRearLeft;  
        
        [ExposeName("Suspension")]
        public float NormalizedSuspensionTravelRearRight; 
        
        /// <summary>
        /// Slip ratio is kept for exposure; the feedback path uses combined slip instead.
        /// </summary>
        public float TireSlipRatioFrontLeft;    // Tire normalized slip ratio, = 0 means 100% grip and |ratio| > 1.0 means loss of grip.
        public float TireSlipRatioFrontRight;
        public float TireSlipRatioRearLeft;
        public float TireSlipRatioRearRight;
        public float WheelRotationSpeedFrontLeft;   // Wheel rotation speed radians/sec. 
        public float WheelRotationSpeedFrontRight;
        public float WheelRotationSpeedRearLeft;
        public float WheelRotationSpeedRearRight;
        public int WheelOnRumbleStripFrontLeft;  // = 1 when wheel is on rumble strip, = 0 when off.
        public int WheelOnRumbleStripFrontRight;
        public int WheelOnRumbleStripRearLeft;
        public int WheelOnRumbleStripRearRight;
        public float WheelInPuddleDepthFrontLeft;   // = from 0 to 1, where 1 is the deepest puddle
        public float WheelInPuddleDepthFrontRight;
        public float WheelInPuddleDepthRearLeft;
        public float WheelInPuddleDepthRearRight;


        public float SurfaceRumbleFrontLeft;     // Non-dimensional surface rumble values passed to controller force feedback
        public float SurfaceRumbleFrontRight;
        public float SurfaceRumbleRearLeft;
        public float SurfaceRumbleRearRight;

        public float TireSlipAngleFrontLeft;     // Tire normalized slip angle, = 0 means 100% grip and |angle| > 1.0 means loss of grip.
        public float TireSlipAngleFrontRight;
        public float TireSlipAngleRearLeft;
        public float TireSlipAngleRearRight;

        [ExposeName("TireCombinedSlip")]
        public float TireCombinedSlipFrontLeft; // Tire normalized combined slip, = 0 means 100% grip and |slip| > 1.0 means loss of grip.
        
        [ExposeName("TireCombinedSlip")]
        public float TireCombinedSlipFrontRight;
        
        [ExposeName("TireCombinedSlip")]
        public float TireCombinedSlipRearLeft;
        
        [ExposeName("TireCombinedSlip")]
        public float TireCombinedSlipRearRight;

        public float SuspensionTravelMetersFrontLeft; // Actual suspension travel in meters
        public float SuspensionTravelMetersFrontRight;
        public float SuspensionTravelMetersRearLeft;
        public float SuspensionTravelMetersRearRight;

        [ExposeName("")]
        public int CarOrdinal;                    // Unique ID of the car make/model

        [ExposeName("Car")]
        [ValueConverter(typeof(ForzaClassToStringConverter))]
        public int CarClass;                      // Between 0 (D -- worst cars) and 7 (X class -- best cars) inclusive
        
        [ExposeName("Car")]
        public int CarPerformanceIndex;           // Between 100 (slowest car) and 999 (fastest car) inclusive
        
        [ExposeName("Car")]
        [ValueConverter(typeof(ForzaSpecPerfIndexEnumConverter))]
        public int DrivetrainType;                // Corresponds to EDrivetain enum
        
        [ExposeName("Car")]
        public int NumCylinders;                  // Number of cylinders in the engine

    }

    /// <summary>
    /// Trailing telemetry block; adding, removing or reordering fields shifts every later value.
    /// </summary>
    public struct Dash : IEquatable<Dash>
    {
        [ExposeName("")]
        public float PositionX;
        
        [ExposeName("")]
        public float PositionY;
        
        [ExposeName("")]
        public float PositionZ;
        
        [ExposeName("")]
        public float Speed;              // meters per second
        
        [ExposeName("")]
        public float Power;              // watts
        
        [ExposeName("")]
        public float Torque;             // newton meter
        
        [ExposeName("Tyre")]
        public float TireTempFrontLeft;
        
        [ExposeName("Tyre")]
        public float TireTempFrontRight;
        
        [ExposeName("Tyre")]
        public float TireTempRearLeft;
        
        [ExposeName("Tyre")]
        public float TireTempRearRight;
        
        [ExposeName("", 100)]
        public float Boost;
        
        [ExposeName("", 100)]
        public float Fuel;               // from 0 to 1

        [ExposeName("", 1000)]
        public float DistanceTraveled;   // meters


        /// <summary>
        /// Compares every field except NormalAiBrakeDifference, so two Dash values that differ only
        /// there are equal.
        /// </summary>
        public bool Equals(Dash other)
        {
            return (PositionX == other.PositionX && PositionY == other.PositionY && PositionZ == other.PositionZ && Speed == other.Speed && Torque == other.Torque && Power == other.Power && TireTempFrontLeft == other.TireTempFrontLeft && TireTempFrontRight == other.TireTempFrontRight && TireTempRearLeft == other.TireTempRearLeft && TireTempRearRight == other.TireTempRearRight && Boost == other.Boost && Fuel == other.Fuel && DistanceTraveled == other.DistanceTraveled && BestLap == other.BestLap && LastLap == other.LastLap && CurrentLap == other.CurrentLap && CurrentRaceTime == other.CurrentRaceTime && LapNumber == other.LapNumber && RacePosition == other.RacePosition && Accel == other.Accel && Brake == other.Brake && Clutch == other.Clutch && HandBrake == other.HandBrake && Gear == other.Gear && Steer == other.Steer && NormalDrivingLine == other.NormalDrivingLine);
        }

        [ExposeName("", 100)]
        public float BestLap;               // seconds

        [ExposeName("", 100)]
        public float LastLap;               // seconds

        [ExposeName("", 100)]
        public float CurrentLap;

        [ExposeName("", 100)]
        public float CurrentRaceTime;
        
        [ExposeName("")]
        public ushort LapNumber;
        
        [ExposeName("")]
        public byte RacePosition;
        
        [ExposeName("Controls", 255)]
        public byte Accel;

        [ExposeName("Controls",255)]
        public byte Brake;

        [ExposeName("Controls", 255)]
        public byte Clutch;
        
        [ExposeName("Controls", 255)]
        public byte HandBrake;
        
        /// <summary>
        /// 0 is reverse and 11 is neutral, as decoded in GD_Gear.
        /// </summary>
        [ExposeName("", 10)]
        public byte Gear;
        
        [ExposeName("Controls")]
        public sbyte Steer;

        [ExposeName("",127)]
        public sbyte NormalDrivingLine;

        /// <summary>
        /// This is the last field and is left out of Equals.
        /// </summary>
        [ExposeName("")]
        public sbyte NormalAiBrakeDifference;

    }
}
