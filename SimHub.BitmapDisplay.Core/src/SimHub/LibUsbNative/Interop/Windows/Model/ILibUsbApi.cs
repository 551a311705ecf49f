using System;

namespace SimHub.LibUsbNative.Interop.Windows.Model
{
    /// <summary>
    /// The libusb-1.0 functions the displays use, as the native library declares them; one
    /// implementation per platform binary.
    /// </summary>
    public interface ILibUsbApi
    {
        /// <summary>
        /// Every member keeps the native name and argument order, so an implementation only has to
        /// forward each call. Contexts, devices, lists and handles are raw pointers owned by libusb
        /// and must go back to the matching free or close call.
        /// </summary>
        Result libusb_init(out IntPtr context);
        IntPtr libusb_get_device_list(IntPtr context, out IntPtr list);
        void libusb_free_device_list(IntPtr list, int unrefDevices);
        Result libusb_get_device_descriptor(IntPtr device, out DeviceDescriptor descriptor);
        byte libusb_get_bus_number(IntPtr device);
        int libusb_get_port_numbers(IntPtr device, byte[] portNumbers, int portNumbersLength);
        Result libusb_open(IntPtr device, out IntPtr handle);
        void libusb_close(IntPtr handle);
        Result libusb_claim_interface(IntPtr handle, int interfaceNumber);
        Result libusb_release_interface(IntPtr handle, int interfaceNumber);
        Result libusb_set_interface_alt_setting(IntPtr handle, int interfaceNumber, int alternateSetting);
        Result libusb_control_transfer(IntPtr handle, byte requestType, byte request, ushort value, ushort index, byte[] data, ushort length, uint timeout);
        Result libusb_bulk_transfer(IntPtr handle, byte endpoint, IntPtr data, int length, out int transferred, uint timeout);
        Result libusb_interrupt_transfer(IntPtr handle, byte endpoint, IntPtr data, int length, out int transferred, uint timeout);
    }
}
