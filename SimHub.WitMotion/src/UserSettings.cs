using System;
using System.Numerics;
using WelraLix;

namespace SimHub.WitMotion
{
    /// <summary>
    /// The numeric values are sent to the sensor as the mount code, except sticker-down, which is
    /// sent as Horizontal.
    /// </summary>
    public enum WitmotionMountMode : byte
    {
        [LocDescription("WitmotionMountMode_Horizontal", "Horizontal")]
        Horizontal = 0x00,
        [LocDescription("WitmotionMountMode_Vertical", "Vertical")]
        Vertical = 0x01,
        [LocDescription("WitmotionMountMode_HorizontalStickerDown", "Horizontal reversed")]
        HorizontalStickerDown = 0x03
    }

    /// <summary>
    /// Value sent with command 0x24.
    /// </summary>
    [Flags]
    public enum Algorythm : byte
    {
        /* 9-axis Asix ANG value, using a high-performance direction
            *  fusion algorithm, no zero drift, no magnetic field influence. */
        NineAxis = 0x00,
        /* 6-axis angle. The output of this mode only involves the acceleration and
            *  angular velocity of the three-axis axis;The 6-axis angle value is calculated using
            *  the calman filter algorithm. */
        SixAxis = 0x01,
    }


    /// <summary>
    /// The set of bytes used to specify various ReturnRates for the
    /// Witmotion IMU.
    /// </summary>
    public enum ReturnRate : byte
    {
        Hz0_2 = 0x01,
        Hz0_5 = 0x02,
        Hz1 = 0x03,
        Hz2 = 0x04,
        Hz5 = 0x05,
        Hz10 = 0x06,
        Hz20 = 0x07,
        Hz50 = 0x08,
        Hz100 = 0x09,
        Hz125 = 0x0A,
        Hz200 = 0x0B,
        Single = 0x0C,
        /// <summary>
        /// The byte is sent with command 0x03.
        /// </summary>
        None = 0x0D
    }

    /// <summary>
    /// The set of bytes used to specify various Baud rates for the
    /// Witmotion IMU.
    /// </summary>
    public enum BaudRate : byte
    {
        /// <summary>
        /// Codes start at 1; SetBaudRate uses code minus 1 to index the local baud table, so this
        /// order must match it.
        /// </summary>
        B4800 = 0x01,
        B9600 = 0x02,
        B19200 = 0x03,
        B38400 = 0x04,
        B57600 = 0x05,
        B115200 = 0x06,
        B230400 = 0x07,
        B460800 = 0x08,
        B921600 = 0x09
    }

    /// <summary>
    /// The set of bytes used to specify various Bandwidth configurations for the
    /// Witmotion IMU.
    /// </summary>
    public enum Bandwidth : byte
    {
        /// <summary>
        /// Values are sent with command 0x1F.
        /// </summary>
        Hz256 = 0x00,
        Hz188 = 0x01,
        Hz98 = 0x02,
        Hz42 = 0x03,
        Hz20 = 0x04,
        Hz10 = 0x05,
        Hz5 = 0x06
    }

    /// <summary>
    /// The set of bytes used to specify various return types for the
    /// Witmotion IMU.
    /// </summary>
    [Flags]
    public enum OutputMask : ushort
    {
        None = 0x0000,
        Time = 0x0040,           // Time (6 bytes, opt)
        Acceleration = 0x0002,   // Acceleration (3 bytes, opt)
        AngularVelocity = 0x0004,// Angular Velocity (3 bytes, opt)
        Angle = 0x0008,          // Angle (3 bytes, opt)
        Magnetic = 0x0010,       // Magnetic (3 bytes, opt)
        /// <summary>
        /// All covers 0x02 through 0x40 and does not include Quaternion.
        /// </summary>
        All = 0x007E,            // All (turning on all)
        Quaternion = 0x0200,       // Quaternion WXYZ (8 bytes, opt)
    }

}
