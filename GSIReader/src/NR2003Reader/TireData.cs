using System.Runtime.InteropServices;

namespace NR2003Reader
{
    /// <summary>
    /// These indexes are used for every four-element wheel and tire array.
    /// </summary>
    public enum WheelIndex
    {
        kWheelLeftFront = 0,
        kWheelRightFront = 1,
        kWheelLeftRear = 2,
        kWheelRightRear = 3
    }

    /// <summary>
    /// Four floats, 16 bytes per wheel.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct WheelInfo
    {
        /// <summary>
        /// Unit is inches per second, unlike the meters used in CurrentWeekend.
        /// </summary>
        public float v;                                     // wheel surface velocity (inches per second)
        /// <summary>
        /// The raw value is meant for differencing between samples, not for reading alone.
        /// </summary>
        public float defl;                                  // deflection                - for differencing
        public float camber;                                // camber (degrees)
        public float Fz;                                    // Vertical Tire Force (newtons
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct WheelData
    {
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public WheelInfo[] w;                               // left front, right front, left rear, right rear
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct TireInfo
    {
        /// <summary>
        /// Three readings in i, o, m order, in Fahrenheit.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
        public float[] temp;                                // i, o, m (Fahrenheit)
        public float pressure;
    }
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct TireData
    {
        /// <summary>
        /// Four tires at 16 bytes each, 64 bytes in total.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public TireInfo[] w;                                // left front, right front, left rear, right rear
    }

}
