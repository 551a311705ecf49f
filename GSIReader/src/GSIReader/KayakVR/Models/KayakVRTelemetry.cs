/*
 * Mirrors a telemetry record field for field, in declared order: fixed-length character buffers
 * for mode, game, vehicle and location, then floats, ints and uints for motion, engine,
 * acceleration, suspension and wheel terrain.
 */
using System.Runtime.InteropServices;
using GameReaderCommon;

namespace GSIReader.KayakVR.Models
{
    /// <summary>
    /// There is no StructLayout attribute, so the default sequential layout applies and the field
    /// order here is the binary order.
    /// </summary>
    public struct KayakVRTelemetry
    {
        /// <summary>
        /// SizeConst fixes this buffer at 3 elements, and every later field's position depends on
        /// the 3, 50, 50 and 50 lengths staying as written.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
        [DoNotExpose]
        public char[] apiMode;

        [DoNotExpose]
        public uint version;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 50)]
        [DoNotExpose]
        public char[] game;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 50)]
        [DoNotExpose]
        public char[] vehicleName;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 50)]
        [DoNotExpose]
        public char[] location;

        /// <summary>
        /// speed, pitch, roll and yaw are the only fields in this struct without DoNotExpose.
        /// </summary>
        public float speed;

        [DoNotExpose]
        public float rpm;

        [DoNotExpose]
        public float maxRpm;

        [DoNotExpose]
        public int gear;

        public float pitch;

        public float roll;

        public float yaw;

        [DoNotExpose]
        public float lateralVelocity;

        [DoNotExpose]
        public float lateralAcceleration;

        [DoNotExpose]
        public float verticalAcceleration;

        [DoNotExpose]
        public float longitudinalAcceleration;

        [DoNotExpose]
        public float suspensionTravelFrontLeft;

        [DoNotExpose]
        public float suspensionTravelFrontRight;

        [DoNotExpose]
        public float suspensionTravelRearLeft;

        [DoNotExpose]
        public float suspensionTravelRearRight;

        [DoNotExpose]
        public uint wheelTerrainFrontLeft;

        [DoNotExpose]
        public uint wheelTerrainFrontRight;

        [DoNotExpose]
        public uint wheelTerrainRearLeft;

        [DoNotExpose]
        public uint wheelTerrainRearRight;
        
    }
}
