//
// ScapDeviceNative.cs
//
// Native P/Invoke bindings for scap-device.h surface area.
//

using Microsoft.Win32.SafeHandles;
using System;
using System.Runtime.ConstrainedExecution;
using System.Runtime.InteropServices;
using System.Security;

namespace SimHub.BitmapDisplay.Valravo
{
    /// <summary>
    /// Declares P/Invoke entry points into scap_wrapper.dll, all using the Cdecl convention, for
    /// device enumeration, topology watching, input reads, device sessions, screen streaming and
    /// LEDs. Native handles are wrapped in SafeHandle subclasses whose ReleaseHandle calls the
    /// matching close function, and zero or -1 counts as invalid. String arguments going into
    /// native code are marshalled as UTF-8, while strings arriving in callbacks come as raw
    /// pointers that StringFromPointer converts. The file also defines the packed three-byte RGB
    /// color struct passed to the LED update call.
    /// </summary>
    internal static class ScapDeviceNative
    {
        /// <summary>
        /// The loader resolves this library on the first call, and a failed load surfaces as
        /// DllNotFoundException from that call.
        /// </summary>
        private const string Dll = "scap_wrapper.dll";

        /// <summary>
        /// Topology watcher handle; disposing or finalizing it calls SCAP_Topology_Close.
        /// </summary>
        [SuppressUnmanagedCodeSecurity]
        internal sealed class SafeTopologyWatcherHandle : SafeHandleZeroOrMinusOneIsInvalid
        {
            /// <summary>
            /// The marshaller builds instances through this private constructor when filling out
            /// parameters; base(true) marks the handle as owned, so ReleaseHandle runs on Dispose
            /// or finalization.
            /// </summary>
            private SafeTopologyWatcherHandle() : base(true) { }

            /// <summary>
            /// SCAP_Topology_Close returns nothing, so the release is always reported as
            /// successful.
            /// </summary>
            protected override Boolean ReleaseHandle()
            {
                SCAP_Topology_Close(this.handle);
                return true;
            }
        }

        /// <summary>
        /// Device session handle; disposing or finalizing it calls SCAP_Device_Close.
        /// </summary>
        [SuppressUnmanagedCodeSecurity]
        internal sealed class SafeDeviceHandle : SafeHandleZeroOrMinusOneIsInvalid
        {
            /// <summary>
            /// Private constructor used by the marshaller for out parameters; the handle is owned.
            /// </summary>
            private SafeDeviceHandle() : base(true) { }

            /// <summary>
            /// The close call returns void, so the release always reports success.
            /// </summary>
            protected override Boolean ReleaseHandle()
            {
                SCAP_Device_Close(this.handle);
                return true;
            }
        }

        /// <summary>
        /// Input reader handle; disposing or finalizing it calls SCAP_Input_Close.
        /// </summary>
        [SuppressUnmanagedCodeSecurity]
        internal sealed class SafeInputReaderHandle : SafeHandleZeroOrMinusOneIsInvalid
        {
            /// <summary>
            /// Private constructor used by the marshaller for out parameters; the handle is owned.
            /// </summary>
            private SafeInputReaderHandle() : base(true) { }

            /// <summary>
            /// The close call returns void, so the release always reports success.
            /// </summary>
            protected override Boolean ReleaseHandle()
            {
                SCAP_Input_Close(this.handle);
                return true;
            }
        }

        // ----------------------------------------------------------------
        // Device enumeration
        // ----------------------------------------------------------------

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        internal delegate void EnumDeviceCallback(
            IntPtr uid,
            IntPtr manufacturerId,
            IntPtr manufacturerName,
            IntPtr productId,
            IntPtr productName,
            int hasScreen,
            ushort screenWidth,
            ushort screenHeight,
            ScapPixelFormat pixelFormat,
            int ledCount,
            IntPtr userData);

        /// <summary>
        /// Carries the same per-device data as EnumDeviceCallback but adds parent UID, role, USB
        /// vendor and product IDs and the HID path; a nonzero hasUsb means true.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        internal delegate void EnumTopologyDeviceCallback(
            IntPtr uid,
            IntPtr parentUid,
            IntPtr role,
            IntPtr manufacturerId,
            IntPtr manufacturerName,
            IntPtr productId,
            IntPtr productName,
            int hasUsb,
            ushort usbVendorId,
            ushort usbProductId,
            IntPtr hidDevicePath,
            IntPtr userData);

        /// <summary>
        /// Registered with SCAP_Topology_Create, so the delegate instance has to stay reachable for
        /// as long as the watcher is open.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        internal delegate void TopologyChangedCallback(IntPtr userData);

        /// <summary>
        /// The callback is invoked once for each device reported during the call; userData is
        /// handed back to it.
        /// </summary>
        [DllImport(Dll, CallingConvention = CallingConvention.Cdecl)]
        internal static extern ScapDeviceResult SCAP_Device_Enumerate(
            EnumDeviceCallback callback,
            IntPtr userData,
            int timeoutMs);

        /// <summary>
        /// On success the marshaller fills the out parameter with an owned watcher handle.
        /// </summary>
        [DllImport(Dll, CallingConvention = CallingConvention.Cdecl)]
        internal static extern ScapDeviceResult SCAP_Topology_Create(
            out SafeTopologyWatcherHandle watcher,
            TopologyChangedCallback changedCallback,
            IntPtr userData);

        /// <summary>
        /// Private because only ReleaseHandle calls it, passing the raw pointer that is being
        /// released.
        /// </summary>
        [DllImport(Dll, CallingConvention = CallingConvention.Cdecl)]
        private static extern void SCAP_Topology_Close(IntPtr watcher);

        /// <summary>
        /// Passing the SafeHandle keeps its reference count raised for the duration of the call, so
        /// it cannot be released mid-call.
        /// </summary>
        [DllImport(Dll, CallingConvention = CallingConvention.Cdecl)]
        internal static extern ScapDeviceResult SCAP_Topology_Enumerate(
            SafeTopologyWatcherHandle watcher,
            EnumTopologyDeviceCallback callback,
            IntPtr userData);

        // ----------------------------------------------------------------
        // Input state monitoring
        // ----------------------------------------------------------------

        [DllImport(Dll, CallingConvention = CallingConvention.Cdecl)]
        internal static extern ScapDeviceResult SCAP_Input_Create(
            out SafeInputReaderHandle reader);

        /// <summary>
        /// Private; reached only through SafeInputReaderHandle.ReleaseHandle.
        /// </summary>
        [DllImport(Dll, CallingConvention = CallingConvention.Cdecl)]
        private static extern void SCAP_Input_Close(IntPtr reader);

        /// <summary>
        /// Reports the button state through pressed, where nonzero means pressed; both IDs are sent
        /// as UTF-8.
        /// </summary>
        [DllImport(Dll, CallingConvention = CallingConvention.Cdecl)]
        internal static extern ScapDeviceResult SCAP_Input_ReadButton(
            SafeInputReaderHandle reader,
            [MarshalAs(UnmanagedType.LPUTF8Str)] string manufacturerId,
            [MarshalAs(UnmanagedType.LPUTF8Str)] string productId,
            int buttonId,
            out int pressed);

        /// <summary>
        /// Reports the switch's current zone through the out parameter.
        /// </summary>
        [DllImport(Dll, CallingConvention = CallingConvention.Cdecl)]
        internal static extern ScapDeviceResult SCAP_Input_ReadMultiswitch(
            SafeInputReaderHandle reader,
            [MarshalAs(UnmanagedType.LPUTF8Str)] string manufacturerId,
            [MarshalAs(UnmanagedType.LPUTF8Str)] string productId,
            int multiswitchId,
            out int zone);

        /// <summary>
        /// Reports the input's value as a double through the out parameter.
        /// </summary>
        [DllImport(Dll, CallingConvention = CallingConvention.Cdecl)]
        internal static extern ScapDeviceResult SCAP_Input_ReadAnalog(
            SafeInputReaderHandle reader,
            [MarshalAs(UnmanagedType.LPUTF8Str)] string manufacturerId,
            [MarshalAs(UnmanagedType.LPUTF8Str)] string productId,
            int inputId,
            out double value);

        // ----------------------------------------------------------------
        // Device lifecycle and queries
        // ----------------------------------------------------------------

        [DllImport(Dll, CallingConvention = CallingConvention.Cdecl)]
        internal static extern ScapDeviceResult SCAP_Device_Open(
            out SafeDeviceHandle handle,
            [MarshalAs(UnmanagedType.LPUTF8Str)] string uid,
            [MarshalAs(UnmanagedType.LPUTF8Str)] string displayName,
            int timeoutMs);

        /// <summary>
        /// Like SCAP_Device_Open, with enableLedControl passed as 1 or 0.
        /// </summary>
        [DllImport(Dll, CallingConvention = CallingConvention.Cdecl)]
        internal static extern ScapDeviceResult SCAP_Device_OpenEx(
            out SafeDeviceHandle handle,
            [MarshalAs(UnmanagedType.LPUTF8Str)] string uid,
            [MarshalAs(UnmanagedType.LPUTF8Str)] string displayName,
            int timeoutMs,
            int enableLedControl);

        /// <summary>
        /// Private; reached only through SafeDeviceHandle.ReleaseHandle.
        /// </summary>
        [DllImport(Dll, CallingConvention = CallingConvention.Cdecl)]
        private static extern void SCAP_Device_Close(IntPtr handle);

        /// <summary>
        /// A nonzero result means connected.
        /// </summary>
        [DllImport(Dll, CallingConvention = CallingConvention.Cdecl)]
        internal static extern int SCAP_Device_IsConnected(SafeDeviceHandle handle);

        [DllImport(Dll, CallingConvention = CallingConvention.Cdecl)]
        internal static extern ushort SCAP_Device_ScreenWidth(SafeDeviceHandle handle);

        [DllImport(Dll, CallingConvention = CallingConvention.Cdecl)]
        internal static extern ushort SCAP_Device_ScreenHeight(SafeDeviceHandle handle);

        /// <summary>
        /// The native format enum is returned directly.
        /// </summary>
        [DllImport(Dll, CallingConvention = CallingConvention.Cdecl)]
        internal static extern ScapPixelFormat SCAP_Device_ScreenPixelFormat(SafeDeviceHandle handle);

        [DllImport(Dll, CallingConvention = CallingConvention.Cdecl)]
        internal static extern int SCAP_Device_LedCount(SafeDeviceHandle handle);

        // ----------------------------------------------------------------
        // Device screen output
        // ----------------------------------------------------------------

        [DllImport(Dll, CallingConvention = CallingConvention.Cdecl)]
        internal static extern ScapDeviceResult SCAP_Device_OpenStream(SafeDeviceHandle handle);

        /// <summary>
        /// Returns a ScapFrameResult rather than a ScapDeviceResult.
        /// </summary>
        [DllImport(Dll, CallingConvention = CallingConvention.Cdecl)]
        internal static extern ScapFrameResult SCAP_Device_StreamFrame(
            SafeDeviceHandle handle,
            IntPtr pixels,
            ushort width,
            ushort height);

        /// <summary>
        /// rotate180 is 1 to rotate and 0 otherwise.
        /// </summary>
        [DllImport(Dll, CallingConvention = CallingConvention.Cdecl)]
        internal static extern ScapFrameResult SCAP_Device_StreamFrameBgra32(
            SafeDeviceHandle handle,
            IntPtr pixels,
            ushort width,
            ushort height,
            int rotate180);

        /// <summary>
        /// Returns no status, so a failed stop cannot be observed.
        /// </summary>
        [DllImport(Dll, CallingConvention = CallingConvention.Cdecl)]
        internal static extern void SCAP_Device_StopStream(SafeDeviceHandle handle);

        // ----------------------------------------------------------------
        // LED
        // ----------------------------------------------------------------

        [DllImport(Dll, CallingConvention = CallingConvention.Cdecl)]
        internal static extern ScapDeviceResult SCAP_Device_UpdateLeds(
            SafeDeviceHandle handle,
            [In] ScapDeviceLedColor[] colors,
            int count);

        [DllImport(Dll, CallingConvention = CallingConvention.Cdecl)]
        internal static extern ScapDeviceResult SCAP_Device_ClearLeds(SafeDeviceHandle handle);

        [DllImport(Dll, CallingConvention = CallingConvention.Cdecl)]
        internal static extern ScapDeviceResult SCAP_Device_ReleaseLeds(SafeDeviceHandle handle);

        /// <summary>
        /// A null pointer yields an empty string rather than null; otherwise
        /// Marshal.PtrToStringAnsi reads up to the first NUL byte.
        /// </summary>
        internal static string StringFromPointer(IntPtr pointer)
        {
            return pointer == IntPtr.Zero ? String.Empty : Marshal.PtrToStringAnsi(pointer);
        }
    }

    /// <summary>
    /// Pack = 1 with three byte fields makes each element exactly 3 bytes, so an array marshals as
    /// contiguous R, G, B triples; for example, two LEDs occupy 6 bytes.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    internal struct ScapDeviceLedColor
    {
        public byte R;
        public byte G;
        public byte B;

        public ScapDeviceLedColor(byte r, byte g, byte b)
        {
            this.R = r;
            this.G = g;
            this.B = b;
        }
    }
}
