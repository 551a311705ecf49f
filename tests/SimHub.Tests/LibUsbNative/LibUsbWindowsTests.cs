using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using SimHub.LibUsbNative.Interop;
using SimHub.LibUsbNative.Interop.Windows;
using SimHub.LibUsbNative.Interop.Windows.Model;
using Xunit;

namespace SimHub.Tests.LibUsbNative
{
    public class LibUsbWindowsTests
    {
        /// <summary>
        /// Stands in for the libusb binary: three attached devices on bus 2.
        /// </summary>
        private class FakeLibUsb : ILibUsbApi
        {
            public readonly Dictionary<IntPtr, (ushort vid, ushort pid, byte[] ports)> Devices = new Dictionary<IntPtr, (ushort, ushort, byte[])>
            {
                [(IntPtr)0x10] = (0xC873, 0x1005, new byte[] { 1, 4 }),
                [(IntPtr)0x20] = (0xC873, 0x9999, new byte[] { 2 }),
                [(IntPtr)0x30] = (0xC873, 0x1005, new byte[] { 3 }),
            };
            public bool Freed;

            public IntPtr libusb_get_device_list(IntPtr context, out IntPtr list)
            {
                list = Marshal.AllocHGlobal(IntPtr.Size * (Devices.Count + 1));
                var i = 0;
                foreach (var device in Devices.Keys)
                    Marshal.WriteIntPtr(list, IntPtr.Size * i++, device);
                Marshal.WriteIntPtr(list, IntPtr.Size * i, IntPtr.Zero);
                return (IntPtr)Devices.Count;
            }

            public void libusb_free_device_list(IntPtr list, int unrefDevices)
            {
                Freed = unrefDevices == 1;
                Marshal.FreeHGlobal(list);
            }

            public Result libusb_get_device_descriptor(IntPtr device, out DeviceDescriptor descriptor)
            {
                descriptor = new DeviceDescriptor { idVendor = Devices[device].vid, idProduct = Devices[device].pid };
                return Result.LIBUSB_SUCCESS;
            }

            public byte libusb_get_bus_number(IntPtr device) => 2;

            public int libusb_get_port_numbers(IntPtr device, byte[] portNumbers, int portNumbersLength)
            {
                Devices[device].ports.CopyTo(portNumbers, 0);
                return Devices[device].ports.Length;
            }

            public Result libusb_init(out IntPtr context) => throw new NotSupportedException();
            public Result libusb_open(IntPtr device, out IntPtr handle) => throw new NotSupportedException();
            public void libusb_close(IntPtr handle) => throw new NotSupportedException();
            public Result libusb_claim_interface(IntPtr handle, int interfaceNumber) => throw new NotSupportedException();
            public Result libusb_release_interface(IntPtr handle, int interfaceNumber) => throw new NotSupportedException();
            public Result libusb_set_interface_alt_setting(IntPtr handle, int interfaceNumber, int alternateSetting) => throw new NotSupportedException();
            public Result libusb_control_transfer(IntPtr handle, byte requestType, byte request, ushort value, ushort index, byte[] data, ushort length, uint timeout) => throw new NotSupportedException();
            public Result libusb_bulk_transfer(IntPtr handle, byte endpoint, IntPtr data, int length, out int transferred, uint timeout) => throw new NotSupportedException();
            public Result libusb_interrupt_transfer(IntPtr handle, byte endpoint, IntPtr data, int length, out int transferred, uint timeout) => throw new NotSupportedException();
        }

        [Fact]
        public void ScanCallsBackOnlyForTheIdsAskedAndNamesEachByItsPort()
        {
            var api = new FakeLibUsb();
            var usb = new LibUsbWindows(api);
            var ports = new List<string>();

            var found = usb.libusb_get_device_list(IntPtr.Zero, 0xC873, 0x1005, device => ports.Add(usb.GetPortSignature(device)));

            Assert.Equal(2, found);
            Assert.Equal(new[] { "2-1.4", "2-3" }, ports);
            Assert.True(api.Freed);
        }
    }
}
