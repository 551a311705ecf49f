using System.Runtime.InteropServices;
namespace GSIReader.Wreckfest2.Models
{
    // 24 bytes

    /// <summary>
    /// Contains information about the car’s drivetrain and gears.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct CarDriveline
    {
        /// <summary>
        /// Indicates which axles the vehicle drives.
        /// </summary>
        public DrivelineType type;                                  // 00

        /// <summary>
        /// Current gear. Neutral 0, then starts rising to max.
        /// </summary>
        public byte gear;                                           // 01

        /// <summary>
        /// Max gear.
        /// </summary>
        public byte gearMax;                                        // 02

        /// <summary>
        /// Speed in m/s. Magnitude is same as from velocity and isn’t signed even if the car is moving backwards.
        /// </summary>
        public float speed;                                         // 03..06

        /// <summary>
        /// Reserved for future versions. Using this isn’t recommended, and if you do you’re likely to
        /// break backwards compatibility.
        /// </summary>
        [MarshalAs(
            UnmanagedType.ByValArray,
            SizeConst = 17,
            ArraySubType = UnmanagedType.U1
        )]
        [GameReaderCommon.DoNotExpose]
        [Newtonsoft.Json.JsonIgnore]
        public byte[] reserved;                                     // 07..17
    }

}
