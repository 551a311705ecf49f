using System;
using System.Runtime.InteropServices;
using SimHub.LibUsbNative.Interop.Windows.Model;

namespace SimHub.LibUsbNative.Interop.Windows
{
    /// <summary>
    /// The libusb-1.0 calls bound to libusb-1.0.dll.
    /// </summary>
    internal class LibUsbWindowsApi : ILibUsbApi
    {
        /// <summary>
        /// The library is located and loaded on the first call through any of these imports, not
        /// when the class is created. A missing DLL therefore shows up as a DllNotFoundException at
        /// that first call.
        /// </summary>
        private const string Dll = "libusb-1.0.dll";

        /// <summary>
        /// Each import names its C export through EntryPoint, so the managed names can differ from
        /// it. The calling convention must match how the export was built, or the stack is
        /// unbalanced on return.
        /// </summary>
        [DllImport(Dll, EntryPoint = "libusb_init", CallingConvention = CallingConvention.Cdecl)] private static extern Result Init(out IntPtr context);
        /// <summary>
        /// libusb returns a pointer-sized signed count here, hence IntPtr. A negative value is an
        /// error code; otherwise it is the number of devices in list.
        /// </summary>
        [DllImport(Dll, EntryPoint = "libusb_get_device_list", CallingConvention = CallingConvention.Cdecl)] private static extern IntPtr GetDeviceList(IntPtr context, out IntPtr list);
        /// <summary>
        /// The list must be one that GetDeviceList returned. A nonzero unrefDevices also drops one
        /// reference from each device in it.
        /// </summary>
        [DllImport(Dll, EntryPoint = "libusb_free_device_list", CallingConvention = CallingConvention.Cdecl)] private static extern void FreeDeviceList(IntPtr list, int unrefDevices);
        [DllImport(Dll, EntryPoint = "libusb_get_device_descriptor", CallingConvention = CallingConvention.Cdecl)] private static extern Result GetDeviceDescriptor(IntPtr device, out DeviceDescriptor descriptor);
        [DllImport(Dll, EntryPoint = "libusb_get_bus_number", CallingConvention = CallingConvention.Cdecl)] private static extern byte GetBusNumber(IntPtr device);
        /// <summary>
        /// Byte arrays are blittable, so the buffer is pinned and the native side writes straight
        /// into it. The return is the number of entries filled, or a negative error code when the
        /// buffer is too small.
        /// </summary>
        [DllImport(Dll, EntryPoint = "libusb_get_port_numbers", CallingConvention = CallingConvention.Cdecl)] private static extern int GetPortNumbers(IntPtr device, byte[] portNumbers, int portNumbersLength);
        [DllImport(Dll, EntryPoint = "libusb_open", CallingConvention = CallingConvention.Cdecl)] private static extern Result Open(IntPtr device, out IntPtr handle);
        [DllImport(Dll, EntryPoint = "libusb_close", CallingConvention = CallingConvention.Cdecl)] private static extern void Close(IntPtr handle);
        [DllImport(Dll, EntryPoint = "libusb_claim_interface", CallingConvention = CallingConvention.Cdecl)] private static extern Result ClaimInterface(IntPtr handle, int interfaceNumber);
        [DllImport(Dll, EntryPoint = "libusb_release_interface", CallingConvention = CallingConvention.Cdecl)] private static extern Result ReleaseInterface(IntPtr handle, int interfaceNumber);
        [DllImport(Dll, EntryPoint = "libusb_set_interface_alt_setting", CallingConvention = CallingConvention.Cdecl)] private static extern Result SetInterfaceAltSetting(IntPtr handle, int interfaceNumber, int alternateSetting);
        /// <summary>
        /// On success the native int is the number of bytes transferred. A positive value here may
        /// therefore not match any named Result member.
        /// </summary>
        [DllImport(Dll, EntryPoint = "libusb_control_transfer", CallingConvention = CallingConvention.Cdecl)] private static extern Result ControlTransfer(IntPtr handle, byte requestType, byte request, ushort value, ushort index, byte[] data, ushort length, uint timeout);
        /// <summary>
        /// data is a raw pointer, so the buffer must stay pinned or unmanaged until the call
        /// returns. transferred is written even when the call times out.
        /// </summary>
        [DllImport(Dll, EntryPoint = "libusb_bulk_transfer", CallingConvention = CallingConvention.Cdecl)] private static extern Result BulkTransfer(IntPtr handle, byte endpoint, IntPtr data, int length, out int transferred, uint timeout);
        [DllImport(Dll, EntryPoint = "libusb_interrupt_transfer", CallingConvention = CallingConvention.Cdecl)] private static extern Result InterruptTransfer(IntPtr handle, byte endpoint, IntPtr data, int length, out int transferred, uint timeout);

        /// <summary>
        /// Each public member forwards its arguments unchanged to the matching import.
        /// </summary>
        public Result libusb_init(out IntPtr context) => Init(out context);
        public IntPtr libusb_get_device_list(IntPtr context, out IntPtr list) => GetDeviceList(context, out list);
        public void libusb_free_device_list(IntPtr list, int unrefDevices) => FreeDeviceList(list, unrefDevices);
        public Result libusb_get_device_descriptor(IntPtr device, out DeviceDescriptor descriptor) => GetDeviceDescriptor(device, out descriptor);
        public byte libusb_get_bus_number(IntPtr device) => GetBusNumber(device);
        public int libusb_get_port_numbers(IntPtr device, byte[] portNumbers, int portNumbersLength) => GetPortNumbers(device, portNumbers, portNumbersLength);
        public Result libusb_open(IntPtr device, out IntPtr handle) => Open(device, out handle);
        public void libusb_close(IntPtr handle) => Close(handle);
        public Result libusb_claim_interface(IntPtr handle, int interfaceNumber) => ClaimInterface(handle, interfaceNumber);
        public Result libusb_release_interface(IntPtr handle, int interfaceNumber) => ReleaseInterface(handle, interfaceNumber);
        public Result libusb_set_interface_alt_setting(IntPtr handle, int interfaceNumber, int alternateSetting) => SetInterfaceAltSetting(handle, interfaceNumber, alternateSetting);
        public Result libusb_control_transfer(IntPtr handle, byte requestType, byte request, ushort value, ushort index, byte[] data, ushort length, uint timeout) => ControlTransfer(handle, requestType, request, value, index, data, length, timeout);
        public Result libusb_bulk_transfer(IntPtr handle, byte endpoint, IntPtr data, int length, out int transferred, uint timeout) => BulkTransfer(handle, endpoint, data, length, out transferred, timeout);
        public Result libusb_interrupt_transfer(IntPtr handle, byte endpoint, IntPtr data, int length, out int transferred, uint timeout) => InterruptTransfer(handle, endpoint, data, length, out transferred, timeout);
    }
}
