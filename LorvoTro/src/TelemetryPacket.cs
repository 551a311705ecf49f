using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace LorvoTro
{
    /// <summary>
    /// The Codemasters motion datagram at its first level ("extradata 1"): 38 little-endian
    /// floats, 152 bytes, as the titles read by CodemastersExtradata1Manager send it.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public class TelemetryPacketExtradata1 : CMPacket
    {
        public float Time;                       // seconds since the session started
        public float LapTime;                    // seconds
        public float LapDistance;                // metres
        public float TotalDistance;
        public float X;                          // world position, metres
        public float Y;
        public float Z;
        public float Speed;                      // m/s
        public float WorldSpeedX;                // world velocity, m/s
        public float WorldSpeedY;
        public float WorldSpeedZ;
        public float XR;                         // right/roll direction vector
        public float Roll;
        public float ZR;
        public float XD;                         // forward/pitch direction vector
        public float YD;
        public float ZD;
        public float SuspensionPositionRearLeft;
        public float SuspensionPositionRearRight;
        public float SuspensionPositionFrontLeft;
        public float SuspensionPositionFrontRight;
        public float SuspensionVelocityRearLeft;
        public float SuspensionVelocityRearRight;
        public float SuspensionVelocityFrontLeft;
        public float SuspensionVelocityFrontRight;
        public float WheelSpeedRearLeft;
        public float WheelSpeedRearRight;
        public float WheelSpeedFrontLeft;
        public float WheelSpeedFrontRight;
        public float Throttle;                   // 0..1
        public float Steer;                      // -1..1
        public float Brake;                      // 0..1
        public float Clutch;                     // 0..1
        public float Gear;                       // see TelemetryReader.GetGear
        public float LateralAcceleration;        // G
        public float LongitudinalAcceleration;   // G
        public float Lap;                        // laps completed
        public float EngineRevs;                 // rpm / 10, except the F1 titles (rpm)

        public float sSuspensionVelocityFrontLeft => SuspensionVelocityFrontLeft;
        public float sSuspensionVelocityFrontRight => SuspensionVelocityFrontRight;
        public float sSuspensionVelocityRearLeft => SuspensionVelocityRearLeft;
        public float sSuspensionVelocityRearRight => SuspensionVelocityRearRight;
        public float sWheelSpeedFrontLeft => WheelSpeedFrontLeft;
        public float sWheelSpeedFrontRight => WheelSpeedFrontRight;
        public float sWheelSpeedRearLeft => WheelSpeedRearLeft;
        public float sWheelSpeedRearRight => WheelSpeedRearRight;

        // The flag is kept beside the instance, not in it, so the marshalled layout stays the
        // game's 264 bytes.
        private static readonly ConditionalWeakTable<TelemetryPacketExtradata1, object> f1Gearing = new ConditionalWeakTable<TelemetryPacketExtradata1, object>();

        public bool IsF1Gearing
        {
            get { return f1Gearing.TryGetValue(this, out _); }
            set
            {
                f1Gearing.Remove(this);
                if (value) f1Gearing.Add(this, new object());
            }
        }
    }

    /// <summary>
    /// The full Codemasters motion datagram ("extradata 3"): the 38 values of the first level and
    /// 26 more, 64 floats, 256 bytes. Dirt Rally, Dirt 4, the later GRID games, the F1 titles up to
    /// 2017 and the games that copy the format send it; longer datagrams (Dirt Rally 2.0, F1
    /// 2015-2017) start with the same values.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public class TelemetryPacket : TelemetryPacketExtradata1
    {
        public float SliProNativeSupport;
        public float RacePosition;
        public float KersRemaining;
        public float KersMaxLevel;
        public float Drs;
        public float TractionControl;
        public float AntiLockBrakes;
        public float FuelInTank;                 // litres
        public float FuelCapacity;
        public float InPits;                     // 0 = track, 1 = pit lane, 2 = pit area
        public float Sector;                     // 0, 1, 2
        public float TimeSector1;                // seconds
        public float TimeSector2;
        public float BrakeTemperatureRearLeft;   // celsius
        public float BrakeTemperatureRearRight;
        public float BrakeTemperatureFrontLeft;
        public float BrakeTemperatureFrontRight;
        public float WheelPressureRearLeft;      // PSI
        public float WheelPressureRearRight;
        public float WheelPressureFrontLeft;
        public float WheelPressureFrontRight;
        public float TeamInfo;
        public float TotalLaps;
        public float TrackLength;                // metres
        public float PreviousLapTime;            // seconds (KT titles: milliseconds)
        public float MaxRpm;                     // same scale as EngineRevs
    }
}
