using System;
using System.Runtime.InteropServices;

namespace GSIReader.MotoGP18
{
    /// <summary>
    /// The game's UDP datagram, little-endian and packed, in wire order. Speed is in m/s, times in
    /// seconds, pedals from 0 to 1, angles in radians, g-forces in g and positions in metres.
    /// The bike's heading comes as its forward unit vector; R1, R2 and R3 turn it into the sine
    /// and cosine of the yaw and the pitch angle.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Ansi)]
    public struct MotoGP18Packet
    {
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
        public string Track;

        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
        public string Model;

        public float Speed;
        public float RPM;
        public float MaxRpm;
        public int gear;

        public float Throttle;
        public float BrakeF;
        public float BrakeR;
        public float Clutch;

        public float BrakeTempF;
        public float BrakeTempR;

        public float SuspensionPositionF;
        public float SuspensionPositionR;
        public float WheelSlipF;
        public float WheelSlipR;

        public float LateralGforce;
        public float LongitudinalGforce;

        public float CoordinatesX;
        public float CoordinatesY;
        public float CoordinatesZ;

        public float ForwardX;
        public float ForwardY;
        public float ForwardZ;
        public float RF;

        public int Position;
        public float LapTime;
        public float LastLapTime;
        public float S1;
        public float S2;
        public float S3;
        public float LapDistance;

        private float HorizontalLength() => (float)Math.Sqrt(ForwardX * ForwardX + ForwardZ * ForwardZ);

        /// <summary>
        /// Sine of the yaw: the forward vector's X share of its horizontal length.
        /// </summary>
        public float R1()
        {
            var length = HorizontalLength();
            return length > 0 ? ForwardX / length : 0;
        }

        /// <summary>
        /// Cosine of the yaw: the forward vector's Z share of its horizontal length.
        /// </summary>
        public float R2()
        {
            var length = HorizontalLength();
            return length > 0 ? ForwardZ / length : 1;
        }

        /// <summary>
        /// Pitch in radians, from the forward vector's height.
        /// </summary>
        public float R3() => (float)Math.Asin(Math.Max(-1f, Math.Min(1f, ForwardY)));
    }
}
