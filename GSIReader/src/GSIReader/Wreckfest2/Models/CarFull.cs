using System.Runtime.InteropServices;
namespace GSIReader.Wreckfest2.Models
{
    /// <summary>
    /// Combines several structs to convey all data for one car.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct CarFull
    {
        /// <summary>
        /// Contains various assists and gearbox settings.
        /// </summary>
        public CarAssists assists;

        /// <summary>
        /// Contains information about the car’s chassis.
        /// </summary>
        public CarChassis chassis;

        /// <summary>
        /// Contains information about the car’s drivetrain and gears.
        /// </summary>        
        public CarDriveline driveline;

        /// <summary>
        /// Contains information about the car’s engine.
        /// </summary>
        public CarEngine engine;

        /// <summary>
        /// Contains inputs and reactions.
        /// </summary>
        public CarInput input;

        /// <summary>
        /// Contains 3D orientation in roll/pitch/yaw angles.
        /// </summary>
        public CarMotionOrientation orientation;

        /// <summary>
        /// Contains velocity and acceleration as vectors.
        /// </summary>
        public CarMotionVelocity velocity;

        /// <summary>
        /// Contains data for each tire.
        /// </summary>
        [MarshalAs(
            UnmanagedType.ByValArray,
            SizeConst = Const.TIRE_LOCATION_COUNT
        )]
        public CarTire[] tires;

        /// <summary>
        /// Reserved for future versions. Using this isn’t recommended, and if you do you’re likely to
        /// break backwards compatibility.
        /// </summary>
        [MarshalAs(
            UnmanagedType.ByValArray,
            SizeConst = 14,
            ArraySubType = UnmanagedType.U1
        )]
        [GameReaderCommon.DoNotExpose]
        [Newtonsoft.Json.JsonIgnore]
        public byte[] reserved;
    }
}
