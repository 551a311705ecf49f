using System;
using System.Drawing;
using System.Management;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Threading;
using TaltaZa.Extensions;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash.BitmapDisplay.DALRATRA
{
    internal class LibUSBNative
    {
        // Init libusb module
        [DllImport("libusb-1.0.dll")]
        public static extern int libusb_init(out IntPtr ctx);
        // Close libusb module
        [DllImport("libusb-1.0.dll")]
        public static extern void libusb_exit(IntPtr ctx);
        // Open special usb device
        [DllImport("libusb-1.0.dll")]
        public static extern IntPtr libusb_open_device_with_vid_pid(IntPtr ctx, UInt16 vendor_id, UInt16 product_id);

        // Switch usb interface devices to work in alterative mode
        [DllImport("libusb-1.0.dll")]
        public static extern int libusb_set_interface_alt_setting(IntPtr dev_handle, int interface_number, int alternate_setting);
        // Close device
        [DllImport("libusb-1.0.dll")]
        public static extern void libusb_close(IntPtr dev_handle);
        // Configure device. Normally you just need this thing when after initial open.
        [DllImport("libusb-1.0.dll")]
        public static extern int libusb_set_configuration(IntPtr dev_handle, int configuration);
        // Claim interface on device.
        [DllImport("libusb-1.0.dll")]
        public static extern int libusb_claim_interface(IntPtr dev_handle, int interface_number);
        // Release claimed interface on device.
        [DllImport("libusb-1.0.dll")]
        public static extern int libusb_release_interface(IntPtr dev_handle, int interface_number);

        // Bulk transfer packets to/from device. Endpoint defines who will be the receiver. For send packet endpoint is an address of your device endpoint, for receive packet you should mask it by 0x80 to zero.
        [DllImport("libusb-1.0.dll")]
        public static extern int libusb_bulk_transfer(IntPtr dev_handle, byte endpoint, byte[] data, int length, out int transferred, int timeout);
        // Bulk transfer packets to/from device. Endpoint defines who will be the receiver. For send packet endpoint is an address of your device endpoint, for receive packet you should mask it by 0x80 to zero.
        [DllImport("libusb-1.0.dll")]
        public static extern int libusb_bulk_transfer(IntPtr dev_handle, byte endpoint, short[] data, int length, out int transferred, int timeout);
        // Bulk transfer packets to/from device. Endpoint defines who will be the receiver. For send packet endpoint is an address of your device endpoint, for receive packet you should mask it by 0x80 to zero.
        [DllImport("libusb-1.0.dll")]
        public static extern int libusb_bulk_transfer(IntPtr dev_handle, byte endpoint, IntPtr data, int length, out int transferred, int timeout);

        // Control packet transfer to/from device. Let headers be. If you are still curio why we cannot just open device endpoint and simple read/write into it, just to know that libusb uses these functions underhood. You can think about endpoint as devices hardware port, or a file descriptor in the terms of file system.
        [DllImport("libusb-1.0.dll")]
        public static extern int libusb_control_transfer(IntPtr dev_handle, byte request_type, byte bRequest, UInt16 wValue, UInt16 wIndex, byte[] data, UInt16 wLength, UInt32 timeout);

        // Interrupt transfer, one way send command or receive response from device.
        [DllImport("libusb-1.0.dll")]
        public static extern int libusb_interrupt_transfer(IntPtr deviceHandle, byte endpoint, byte[] data, int length, out int transferred, UInt32 timeout);

    }



    public static class DALRATRAInterface
    {
        /// <summary>
        /// This buffer holds one full 800x480 frame at two bytes per pixel. It is all zeros and is
        /// sent as is to blank the panel.
        /// </summary>
        static byte[] blackscreen = new byte[800 * 480 * 2];

        /// <summary>
        /// Buffers are keyed per sender and weakly held, so each manager reuses its own frame
        /// buffer. Entries are released along with that sender.
        /// </summary>
        static ConditionalWeakTable<object, Bitmap> RotateBitmaps = new ConditionalWeakTable<object, Bitmap>();
        static ConditionalWeakTable<object, short[]> RotateArrays = new ConditionalWeakTable<object, short[]>();

        /// <summary>
        /// The control packet that precedes a frame is sent first, then the blank frame follows on
        /// bulk endpoint 0x02. A negative libusb result throws.
        /// </summary>
        public static void ClearScreen(IntPtr handle)
        {
            var data = new byte[] { 0x00, 0x2C, 0x00, 0xB8, 0x0B, 0x00 };
            CheckResult(LibUSBNative.libusb_control_transfer(handle, 0x40, 0xB0, 0, 0, data, 6, 100));
            var woot = 0;
            CheckResult(LibUSBNative.libusb_bulk_transfer(handle, 0x02, blackscreen, 800 * 480 * 2, out woot, 100));
        }

        public static void SetBacklight(IntPtr deviceHandle, int backlight)
        {
            var data = new byte[] { 0x00, 0x51, 0x02, 0x00, 0x00, 0x00, 0x00, 0x00 };
            // Brightness is cast to one byte, so values outside 0..255 wrap. The result of this
            // transfer is not checked.
            data[6] = (byte)backlight;
            LibUSBNative.libusb_control_transfer(deviceHandle, 0x40, 0xB0, 0, 0, data, 8, 100);
        }

        public static void CheckResult(int result)
        {
            if (result < 0)
                throw new Exception("Dalratra Communcation Error");
        }

        public static Tuple<bool,Point?> GetTouchData(IntPtr deviceHandle)
        {
            // Waits up to 50 ms for one interrupt report. -7 is the libusb timeout code and means
            // there was no report this time. Item1 tells the caller whether a report arrived.
            byte[] data = new byte[128];
            int transferredBytes = 0;
            var result = LibUSBNative.libusb_interrupt_transfer(deviceHandle, 0x81, data, 128, out transferredBytes, 50);
            if (result != -7)
            {
                CheckResult(result);
                // The top two bits of byte 3 hold the touch state. Each coordinate is 10 bits,
                // with its high 2 bits in bytes 5 and 3 and its low byte in bytes 6 and 4.
                var touchState = (uint)data[3] >> 6;

                var touchX = (uint)((data[5] & 0x03) << 8) + data[6];
                var touchY = (uint)((data[3] & 0x03) << 8) + data[4];

                if(touchState == 0 || touchState == 2)
                {
                    // 0 = Press, 1 = Hover, 2 = Drag
                    return new Tuple<bool, Point?>(true, new Point(800 - (int)touchX, (int)touchY));
                }
                else
                {
                    return new Tuple<bool, Point?>(true, null);
                }
            }
                return new Tuple<bool, Point?>(false, null);
        }

        /// <summary>
        /// Sends the frame-start control packet, then rotates and converts the bitmap into the
        /// sender's cached buffer and bulk-sends 800*480*2 bytes. Throws on any negative libusb
        /// result.
        /// </summary>
        public static void SendBitmap<T>(T sender, IntPtr deviceHandle, Bitmap bmp, bool flip)
        {
            var rotated = RotateArrays.GetOrAdd(sender, () => new short[800 * 480]);
            var data = new byte[] { 0x00, 0x2C, 0x00, 0xB8, 0x0B, 0x00 };
            CheckResult(LibUSBNative.libusb_control_transfer(deviceHandle, 0x40, 0xB0, 0, 0, data, 6, 200));
            FastBitmapUtilities.Rotate90(bmp, rotated, flip, (b) =>
            {
                var transferred = 0;
                CheckResult(LibUSBNative.libusb_bulk_transfer(deviceHandle, 0x02, b, 800 * 480 * 2, out transferred, 1000));
            });
        }
    }

    /// <summary>
    /// Drives the 800x480 panel over libusb. Touch input is read by a dedicated thread instead of
    /// through GetTouchPoint.
    /// </summary>
    public class DALRATRAManager : BitmapDisplayBase<DALRATRASettings>, IDisposable
    {
        private Thread touchThread;
        private bool isClosing;
        private IntPtr Context = IntPtr.Zero;

        public DALRATRAManager(DALRATRASettings settings, PluginManager pm) : base(800, 480, "DALRATRA", settings, 300, 25)
        {
        }

        private IntPtr OpenedDisplay { get; set; }

        protected override bool IsLCDOpen() => OpenedDisplay != IntPtr.Zero;

        protected override void OpenDisplay()
        {
            try
            {
                // A context created here must be exited again. That happens below when no device
                // is found, and in CloseDisplay otherwise.
                LibUSBNative.libusb_init(out Context);
                // Opens only the first device that matches this vendor and product id.
                var devHandle = LibUSBNative.libusb_open_device_with_vid_pid(Context, 0xC872, 0x1004);
                if (devHandle != IntPtr.Zero)
                {
                    DALRATRAInterface.CheckResult(LibUSBNative.libusb_claim_interface(devHandle, 0));
                    DALRATRAInterface.CheckResult(LibUSBNative.libusb_set_interface_alt_setting(devHandle, 0, 0));

                    // This one-off control command is sent before the handle is published and
                    // before the touch thread starts.
                    var data = new byte[] { 0x00, 0x29 };
                    DALRATRAInterface.CheckResult(LibUSBNative.libusb_control_transfer(devHandle, 0x40, 0xB0, 0, 0, data, 2, 100));

                    // The handle must be set before the thread starts, because the polling loop
                    // exits as soon as OpenedDisplay is zero.
                    OpenedDisplay = devHandle;
                    touchThread = new Thread(pollTouch) { Name = "DalratraTouchThread" };
                    touchThread.Start();
                }
                else
                {
                    LibUSBNative.libusb_exit(Context);
                    Context = IntPtr.Zero;
                }
            }
            catch
            {

            }
        }

        protected override void ProcessTouch()
        {
        }

        /// <summary>
        /// Loops until closing or until the handle is cleared. The 50 ms read timeout bounds how
        /// long a close waits. Any error ends the thread for good until the display is reopened.
        /// </summary>
        private void pollTouch()
        {
            while (OpenedDisplay != IntPtr.Zero && !isClosing)
            {
                try
                {
                    var touchData = DALRATRAInterface.GetTouchData(OpenedDisplay);
                    if (touchData.Item1)
                    {
                        if (touchData.Item2.HasValue)
                            ProcessTouch(touchData.Item2.Value);
                        else
                            ProcessTouch(null);
                    }
                }
                catch (Exception ex)
                {
                    Logging.Current.Info("DALRATRA touch thread unexpextectedly exited " + ex.ToString());
                    break;
                }
            }
        }

        protected override void CloseDisplay()
        {
            // The flag is set before the join so that the polling thread leaves its loop. The
            // interface is released only after the thread can no longer use the handle.
            isClosing = true;
            try
            {
                touchThread.Join();
                LibUSBNative.libusb_release_interface(OpenedDisplay, 0);
                LibUSBNative.libusb_close(OpenedDisplay);
                LibUSBNative.libusb_exit(Context);
            }
            catch
            {

            }
            finally
            {
                // Both values are reset even if a libusb call threw, so a later OpenDisplay starts
                // from scratch.
                OpenedDisplay = IntPtr.Zero;
                isClosing = false;
            }

        }
        protected override void ClearScreen() => DALRATRAInterface.ClearScreen(OpenedDisplay);
        protected override void SetBrightness(int brightness) => DALRATRAInterface.SetBacklight(OpenedDisplay, brightness);
        protected override void SendBitmap(Bitmap bmp, bool flip) => DALRATRAInterface.SendBitmap(this, OpenedDisplay, bmp, flip);

        /// <summary>
        /// Always returns null, because touch arrives through pollTouch.
        /// </summary>
        protected override Point? GetTouchPoint()
        {
            return null;
        }
    }
}
