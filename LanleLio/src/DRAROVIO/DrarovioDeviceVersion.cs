using System.Runtime.InteropServices;

namespace LanleLio.DRAROVIO
{
    /// <summary>
    /// Device version information structure.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct DrarovioDeviceVersion
    {
        /// <summary>
        /// Version of device bootloader
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
        public string bootloader_rev;

        /// <summary>
        /// Firmware version
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
        public string fw_rev;

        /// <summary>
        /// Hardware version.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
        public string hw_rev;
    }
}
