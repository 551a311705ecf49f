using System;
using System.Runtime.InteropServices;
using System.Text;

namespace LanleLio.DRAROVIO
{
    public static class DirectForceSdk
    {
        /// <summary>
        /// Native calls into direct_force_sdk.dll; every import uses the Cdecl convention, so
        /// changing it would unbalance the stack on return.
        /// </summary>
        [DllImport("direct_force_sdk.dll", EntryPoint = "?DrarovioInitialize@@YA_NXZ", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool DrarovioInitialize();

        /// <summary>
        /// Api function for enumerating all DRAROVIO devices.
        /// For each found device callback will be called.
        /// </summary>
        /// <param name="cb"></param>
        /// <param name="userData"></param>
        [DllImport("direct_force_sdk.dll", CallingConvention = CallingConvention.Cdecl)]
        public extern static void DrarovioGetDevicesList(DrarovioDeviceStatusCallback cb, IntPtr userData);

        /// <summary>
        /// Reads the the name of the device with specified index
        /// </summary>
        /// <param name="deviceIdx"></param>
        /// <param name="deviceName"></param>
        /// <returns></returns>
        [DllImport("direct_force_sdk.dll", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I1)]
        public extern static bool DrarovioGetDeviceName(uint deviceIdx, [MarshalAs(UnmanagedType.LPWStr)] StringBuilder deviceName, int size);

        /// <summary>
        /// Returns the vendor ID as a plain int for the given device index.
        /// </summary>
        [DllImport("direct_force_sdk.dll", CallingConvention = CallingConvention.Cdecl)]
        public extern static int DrarovioGetDeviceVid(uint deviceIdx);

        /// <summary>
        /// Synchronous save; the returned status reports busy, error or a missing device.
        /// </summary>
        [DllImport("direct_force_sdk.dll", CallingConvention = CallingConvention.Cdecl)]
        public extern static DrarovioOperationStatus DrarovioSaveSettingsSync(uint deviceIdx);


        /// <summary>
        /// The mangled entry point fixes the native signature; parameter order and types here must
        /// match it exactly or the call fails to bind.
        /// </summary>
        [DllImport("direct_force_sdk.dll", EntryPoint = "?DrarovioWheelControlLed@@YA?AW4DrarovioErrorCode@@GGW4LedSetGroup@@PBEG@Z", CallingConvention = CallingConvention.Cdecl)]
        public extern static DrarovioErrorCode DrarovioWheelControlLed(ushort vid, ushort pid, LedSetGroup group, IntPtr ptr, ushort size);
    }
}
