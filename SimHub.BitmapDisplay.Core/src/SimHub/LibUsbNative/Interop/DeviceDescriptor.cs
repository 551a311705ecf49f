/*
 * Mirrors the 18-byte standard USB device descriptor so that libusb_get_device_descriptor can fill
 * it in place. Pack = 1 keeps each field at the byte offset the standard defines.
 */
using System.Runtime.InteropServices;

namespace SimHub.LibUsbNative.Interop
{
    /// <summary>
    /// The standard USB device descriptor, laid out as libusb fills it.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct DeviceDescriptor
    {
        public byte bLength;
        public byte bDescriptorType;
        public ushort bcdUSB;
        public byte bDeviceClass;
        public byte bDeviceSubClass;
        public byte bDeviceProtocol;
        public byte bMaxPacketSize0;
        /// <summary>
        /// LibUsbWindows compares this field and idProduct with the requested ids when it scans the
        /// device list. Devices whose descriptor cannot be read are skipped.
        /// </summary>
        public ushort idVendor;
        public ushort idProduct;
        public ushort bcdDevice;
        public byte iManufacturer;
        public byte iProduct;
        public byte iSerialNumber;
        public byte bNumConfigurations;
    }
}
