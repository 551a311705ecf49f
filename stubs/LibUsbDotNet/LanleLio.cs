// Stand-in for LibUsbDotNet (USB device access through the native libusb driver), holding only what
// LanleLio calls. There is no USB backend here: OpenUsbDevice finds no device, so the drivers that
// rely on it report none connected.
using LibUsbDotNet.Main;
using System;

namespace LibUsbDotNet.Main
{
    /// <summary>
    /// Selects a USB device by vendor and product id.
    /// </summary>
    public class UsbDeviceFinder
    {
        public UsbDeviceFinder(int vid, int pid)
        {
        }
    }

    /// <summary>
    /// Setup packet of a control transfer.
    /// </summary>
    public struct UsbSetupPacket
    {
        public byte RequestType;
        public byte Request;
        public short Length;
    }
}

namespace LibUsbDotNet
{
    /// <summary>
    /// An open USB device.
    /// </summary>
    public abstract class UsbDevice
    {
        /// <summary>
        /// The open device that the finder selects, or null when none is found; with no USB backend
        /// behind this stand-in, none is.
        /// </summary>
        public static UsbDevice OpenUsbDevice(UsbDeviceFinder finder)
        {
            if (finder == null)
            {
                throw new ArgumentNullException(nameof(finder));
            }
            return null;
        }

        public abstract bool ControlTransfer(ref UsbSetupPacket setupPacket, object buffer, int bufferLength, out int lengthTransferred);

        public abstract bool Close();
    }
}

namespace LibUsbDotNet.LibUsb
{
    /// <summary>
    /// A device opened through the libusb driver.
    /// </summary>
    public abstract class LibUsbDevice : UsbDevice
    {
        public abstract bool SetConfiguration(byte config);

        public abstract bool ClaimInterface(int interfaceID);

        public abstract bool ReleaseInterface(int interfaceID);
    }
}
