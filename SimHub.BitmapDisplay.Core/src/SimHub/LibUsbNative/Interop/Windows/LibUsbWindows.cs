using System;
using System.Linq;
using System.Runtime.InteropServices;
using SimHub.LibUsbNative.Interop.Windows.Model;

namespace SimHub.LibUsbNative.Interop.Windows
{
    /// <summary>
    /// The USB access the displays use: device scanning by vendor and product id, the port a
    /// device sits on, and the libusb calls on an opened device.
    /// </summary>
    public class LibUsbWindows
    {
        private ILibUsbApi api => LibUsbLibrary.Api;

        /// <summary>
        /// Calls onDevice with each attached device that has these ids and returns how many there
        /// were. No libusb on the machine means no device.
        /// </summary>
        public int libusb_get_device_list(IntPtr context, ushort vendorId, ushort productId, Action<IntPtr> onDevice)
        {
            return libusb_get_device_list(context, vendorId, productId, (device, descriptor) => onDevice(device));
        }

        public int libusb_get_device_list(IntPtr context, ushort vendorId, ushort productId, Action<IntPtr, DeviceDescriptor> onDevice)
        {
            IntPtr list;
            long count;
            try
            {
                count = api.libusb_get_device_list(context, out list).ToInt64();
            }
            catch (DllNotFoundException)
            {
                return 0;
            }
            if (count <= 0)
            {
                return 0;
            }
            var found = 0;
            try
            {
                for (var i = 0; i < count; i++)
                {
                    var device = Marshal.ReadIntPtr(list, i * IntPtr.Size);
                    if (api.libusb_get_device_descriptor(device, out var descriptor) != Result.LIBUSB_SUCCESS)
                    {
                        continue;
                    }
                    if (descriptor.idVendor == vendorId && descriptor.idProduct == productId)
                    {
                        found++;
                        onDevice(device, descriptor);
                    }
                }
            }
            finally
            {
                api.libusb_free_device_list(list, 1);
            }
            return found;
        }

        /// <summary>
        /// The bus and port path of a device ("1-2.4"): stable while the device stays on the same
        /// port, so it names the device across processes.
        /// </summary>
        public string GetPortSignature(IntPtr device)
        {
            var ports = new byte[8];
            var depth = api.libusb_get_port_numbers(device, ports, ports.Length);
            return api.libusb_get_bus_number(device) + "-" + string.Join(".", ports.Take(Math.Max(depth, 0)));
        }

        public Result libusb_open(IntPtr device, out IntPtr handle) => api.libusb_open(device, out handle);

        public void libusb_close(IntPtr handle) => api.libusb_close(handle);

        public Result libusb_claim_interface(IntPtr handle, int interfaceNumber) => api.libusb_claim_interface(handle, interfaceNumber);

        public Result libusb_release_interface(IntPtr handle, int interfaceNumber) => api.libusb_release_interface(handle, interfaceNumber);

        public Result libusb_set_interface_alt_setting(IntPtr handle, int interfaceNumber, int alternateSetting) => api.libusb_set_interface_alt_setting(handle, interfaceNumber, alternateSetting);

        /// <summary>
        /// Returns the number of bytes moved, or a negative error.
        /// </summary>
        public Result libusb_control_transfer(IntPtr handle, byte requestType, byte request, ushort value, ushort index, byte[] data, ushort length, uint timeout)
            => api.libusb_control_transfer(handle, requestType, request, value, index, data, length, timeout);

        public Result libusb_bulk_transfer(IntPtr handle, byte endpoint, IntPtr data, int length, out int transferred, uint timeout)
            => api.libusb_bulk_transfer(handle, endpoint, data, length, out transferred, timeout);

        public unsafe Result libusb_bulk_transfer(IntPtr handle, byte endpoint, byte[] data, int length, out int transferred, uint timeout)
        {
            fixed (byte* p = data)
            {
                return api.libusb_bulk_transfer(handle, endpoint, (IntPtr)p, length, out transferred, timeout);
            }
        }

        public Result libusb_interrupt_transfer(IntPtr handle, byte endpoint, IntPtr data, int length, out int transferred, uint timeout)
            => api.libusb_interrupt_transfer(handle, endpoint, data, length, out transferred, timeout);

        public unsafe Result libusb_interrupt_transfer(IntPtr handle, byte endpoint, byte[] data, int length, out int transferred, uint timeout)
        {
            fixed (byte* p = data)
            {
                return api.libusb_interrupt_transfer(handle, endpoint, (IntPtr)p, length, out transferred, timeout);
            }
        }
    }
}
