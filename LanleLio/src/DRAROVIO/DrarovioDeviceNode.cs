using System;
using System.Runtime.InteropServices;

namespace LanleLio.DRAROVIO
{
    /// <summary>
    /// Callback for enumeration of DRAROVIO capable devices
    /// </summary>
    /// <param name="deviceNode"></param>
    /// <param name="userData"></param>
    public delegate void DrarovioDeviceStatusCallback(ref DrarovioDeviceNode deviceNode, IntPtr userData);

    /// <summary>
    /// Structure that holds information about single DRAROVIO capable device
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct DrarovioDeviceNode
    {
        /// <summary>
        /// Friendly device name
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
        public string friendly_name;

        /// <summary>
        /// Windows device path
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
        public string device_path;

        /// <summary>
        /// Vendor ID
        /// </summary>
        public ushort vid;

        /// <summary>
        /// Product ID
        /// </summary>
        public ushort pid;

        /// <summary>
        /// Device unique index (used in all DRAROVIO function calls)
        /// </summary>
        public uint idx;
    }
}
