using System.Runtime.InteropServices;
namespace GSIReader.Wreckfest2.Models
{
    // 52 bytes

    /// <summary>
    /// Contains information about the car's chassis.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct CarChassis
    {
        /// <summary>
        /// Front and rear axles track width in meters.
        /// </summary>
        [MarshalAs(
            UnmanagedType.ByValArray,
            SizeConst = Const.AXLE_LOCATION_COUNT,
            ArraySubType = UnmanagedType.R4
        )]
        public float[] trackWidth;                                  // 00..07

        /// <summary>
        /// Wheelbase length in meters.
        /// </summary>
        public float wheelBase;                                     // 08..0B

        /// <summary>
        /// Steering lock-to-lock angle in degrees.
        /// </summary>
        public int steeringWheelLockToLock;                         // 0C..0F

        /// <summary>
        /// Steering wheel lock in degrees (to one side).
        /// </summary>
        public float steeringLock;                                  // 10..13

        /// <summary>
        /// Center of mass with regard to weight-bearing wheels (sum is always 1.0).
        /// </summary>
        [MarshalAs(
            UnmanagedType.ByValArray,
            SizeConst = Const.TIRE_LOCATION_COUNT,
            ArraySubType = UnmanagedType.R4
        )]
        public float[] cornerWeights;                               // 14..23

        /// <summary>
        /// Reserved for future versions. Using this isn’t recommended, and if you do you’re likely to
        /// break backwards compatibility.
        /// </summary>
        [MarshalAs(
            UnmanagedType.ByValArray,
            SizeConst = 16,
            ArraySubType = UnmanagedType.U1
        )]
        [GameReaderCommon.DoNotExpose]
        [Newtonsoft.Json.JsonIgnore]
        public byte[] reserved;                                     // 24..33
    }
}
