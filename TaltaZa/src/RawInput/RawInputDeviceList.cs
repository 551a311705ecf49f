using System;
using System.Runtime.InteropServices;

namespace TaltaZa.RawInput
{
    /// <summary>
    /// raw input device data structure
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct RawInputDeviceList  // I know the name is redundant, but this is how it's defined in MSDN.
    {
        /// <summary>
        /// Pointer-sized handle makes the struct 16 bytes in 64-bit processes and 8 in 32-bit.
        /// </summary>
        public IntPtr hDevice;
        public RawInputDeviceType dwType;
    }

    public enum RawInputDeviceType
    {
        RIM_TYPEMOUSE = 0,
        RIM_TYPEKEYBOARD = 1,
        RIM_TYPEHID = 2,
    }
}
