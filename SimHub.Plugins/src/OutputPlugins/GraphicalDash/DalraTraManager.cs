/*
 * Drives a USB display with touch input through native libusb calls. DALRATRAInterface holds
 * stateless transfer helpers that take a device handle. DALRATRAManager plugs those helpers into
 * BitmapDisplayBase: OpenDisplay opens the device, claims interface 0 and starts a background
 * thread that polls touch reports, while the frame, clear and brightness calls reuse the same
 * handle. A non-zero OpenedDisplay marks the device as open, and CloseDisplay stops the thread
 * before it releases the handle and the context.
 */
using System;
using System.Drawing;
using System.Linq;
using TaltaZa.Extensions;
using WPFUtilities;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash
{
    public static class DALRATRAInterface
    {
        /// <summary>
        /// Sends the same control header as SendBitmap, then a whole frame of zeros over bulk
        /// endpoint 2, so every pixel of the screen is overwritten.
        /// </summary>
        public static void ClearScreen(IntPtr handle)
        {
            var versionMetadata = new byte[] { 0, 0x2C, 0, 0xB8, 0x0B, 0 };
            CheckResult(LibUSBNative.libusb_control_transfer(handle, 0x40, 0xB0, 0, 0, versionMetadata, versionMetadata.Length, 100));

            int trans;

            CheckResult(LibUSBNative.libusb_bulk_transfer(handle, 2, blackscreen, 768000, out trans, 100));
        }

        /// <summary>
        /// 768000 bytes equals the 384000 16-bit pixels of an 800 by 480 frame, which matches the
        /// bulk length used in SendBitmap.
        /// </summary>
        static byte[] blackscreen = new byte[768000];

        public static void SetBacklight(IntPtr deviceHandle, int backlight)
        {
            var versionMetadata = new byte[] { 0, 0x51, 2, 0, 0, 0, 0, 0 };
            // The int is narrowed to a byte, so values above 255 wrap; for example, 300 becomes
            // 44.
            versionMetadata[6] = (byte)backlight;
            LibUSBNative.libusb_control_transfer(deviceHandle, 0x40, 0xB0, 0, 0, versionMetadata, versionMetadata.Length, 100);
        }
        /// <summary>
        /// libusb returns negative codes on failure and zero or a byte count on success, so only
        /// negative results throw.
        /// </summary>
        public static void CheckResult(int result)
        {
            if (result < 0)
            {
                throw new Exception("Dalratra Communcation Error");
            }
        }


        public static Point? GetTouchData(IntPtr deviceHandle)
        {
            int trans = 0;

            var data = new byte[128];
            // Waits at most 50 ms (0x32) on interrupt endpoint 0x81 for a touch report.
            var result = LibUSBNative.libusb_interrupt_transfer(deviceHandle, 0x81, data, 128, out trans, 0x32);
            // -7 is libusb's timeout code, meaning no report arrived; it returns null instead of
            // throwing, so the poll loop keeps running.
            if (result != -7)
            {
                CheckResult(result);

                // The phase is the top two bits of byte 3. Each coordinate is a 10-bit value built
                // from the low two bits of byte 3 or 5 plus the following byte; for example, bytes
                // 0x01 and 0x2C give 256 + 44 = 300.
                var phase_val = data[3] >> 6;

                //XP indicates the proportion of the screen traveled. It’s in fixed-point notation.
                var XP_val = ((data[3] & 0x03) << 8) + data[4];

                //YP indicates the proportion of the screen traveled. It’s in fixed-point notation.
                var YP_val = ((data[5] & 0x03) << 8) + data[6];


                // Only phases 0 and 3 produce a point, and other phases return null. The axes are
                // swapped and YP is mirrored against 800, so YP 300 and XP 120 give the point
                // (500, 120).
                if (phase_val == 0 || phase_val == 3)
                {
                    var x = 800 - (int)YP_val;

                    var y = (int)XP_val;
                    return new Point(x, y);
                }
            }

            return null;
        }

       

        static System.Runtime.CompilerServices.ConditionalWeakTable<object, Bitmap> RotateBitmaps = new System.Runtime.CompilerServices.ConditionalWeakTable<object, Bitmap>();

        /// <summary>
        /// Holds one 384000-element buffer per sender object, keyed weakly, so each sender reuses
        /// its own buffer for the life of that sender.
        /// </summary>
        static System.Runtime.CompilerServices.ConditionalWeakTable<object, short[]> RotateArrays = new System.Runtime.CompilerServices.ConditionalWeakTable<object, short[]>();

        public static void SendBitmap<T>(T sender, IntPtr deviceHandle, Bitmap bmp, bool flip)
        {
            var rotatedBitmap = RotateArrays.GetOrAdd(sender, () =>
            {
                return new short[384000];
            });

            var versionMetadata = new byte[] { 0, 0x2C, 0, 0xB8, 0x0B, 0 };
            CheckResult(LibUSBNative.libusb_control_transfer(deviceHandle, 0x40, 0xB0, 0, 0, versionMetadata, versionMetadata.Length, 100));

            // The bulk send runs inside Rotate90's callback because the pointer it receives comes
            // from pinning the short buffer, and that pointer is valid only until Rotate90
            // returns; 768000 bytes covers all 384000 packed RGB565 pixels.
            FastBitmapUtilities.Rotate90(bmp, rotatedBitmap, flip, (scan0Pointer) =>
            {
                int trans;
                CheckResult(LibUSBNative.libusb_bulk_transfer(deviceHandle, 2, scan0Pointer, 768000, out trans, 100));
            });
        }
    }

    
    public class DALRATRAManager : BitmapDisplayBase<BitmapDisplaySettings>, IDisposable
    {
        /// <summary>
        /// 800 by 480 matches the frame buffer and black-screen sizes used in DALRATRAInterface.
        /// </summary>
        public DALRATRAManager(BitmapDisplaySettings settings, PluginManager pm) : base(800, 480, "DALRATRA", settings, pm, 300, 25)
        {

        }

        /// <summary>
        /// Background reader of touch reports, started by OpenDisplay and joined by CloseDisplay.
        /// </summary>
        private System.Threading.Thread touchThread;

        /// <summary>
        /// CloseDisplay sets this to make pollTouch leave its loop, then clears it so a later open
        /// can poll again.
        /// </summary>
        bool isClosing;
        IntPtr Context = IntPtr.Zero;

        /// <summary>
        /// Non-zero only after the device has been opened, claimed and sent its init command; both
        /// IsLCDOpen and the touch loop test it.
        /// </summary>
        private IntPtr OpenedDisplay { get; set; }

        protected override bool IsLCDOpen()
        {
            return OpenedDisplay != IntPtr.Zero;
        }

        protected override void OpenDisplay()
        {
            try
            {
                LibUSBNative.libusb_init(out Context);
                var handle = LibUSBNative.libusb_open_device_with_vid_pid(Context, 0xC872, 0x1004);
                if (handle != IntPtr.Zero)
                {
                    DALRATRAInterface.CheckResult(LibUSBNative.libusb_claim_interface(handle, 0));
                    DALRATRAInterface.CheckResult(LibUSBNative.libusb_set_interface_alt_setting(handle, 0, 0));
                    var versionMetadata = new byte[] { 0, 0x29 };
                    DALRATRAInterface.CheckResult(LibUSBNative.libusb_control_transfer(handle, 0x40, 0xB0, 0, 0, versionMetadata, versionMetadata.Length, 100));
                    // The handle is set before the thread starts, because pollTouch exits at once
                    // while OpenedDisplay is zero.
                    OpenedDisplay = handle;
                    touchThread = new System.Threading.Thread(pollTouch);
                    touchThread.Name = "DalratraTouchThread";
                    touchThread.Start();
                }
                else
                {
                    // When no matching device is found, the libusb context is released so that the
                    // next attempt starts from a fresh libusb_init.
                    LibUSBNative.libusb_exit(Context);
                    Context = IntPtr.Zero;
                }
            }
            catch
            {

            }
        }

        private void pollTouch()
        {
            // Each GetTouchData call blocks for up to 50 ms, so a close request is noticed within
            // about that interval.
            while (OpenedDisplay != IntPtr.Zero && !isClosing)
            {
                try
                {
                    var result = DALRATRAInterface.GetTouchData(OpenedDisplay);
                    if (result.HasValue)
                    {
                        ProcessTouch(result.Value);
                    }
                }
                catch (Exception ex)
                {
                    // Any communication error ends the thread after logging, and touch input stays
                    // off until OpenDisplay starts a new thread.
                    SimHub.Logging.Current.Info("DALRATRA touch thread unexpextectedly exited "+ex.ToString());
                    break;
                }
            }
        }

        protected override void CloseDisplay()
        {
            isClosing = true;
            try {

                // Joining first ensures the poll thread no longer uses the handle when it is
                // released and closed. If the display was never opened, touchThread is null, the
                // exception is caught, and the finally block still resets the state.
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
                Context = IntPtr.Zero;
                OpenedDisplay = IntPtr.Zero;
                isClosing = false;
            }
        }
        protected override void ClearScreen()
        {
            DALRATRAInterface.ClearScreen(OpenedDisplay);
        }

        protected override void SetBrightness(int brightness)
        {
            DALRATRAInterface.SetBacklight(OpenedDisplay, brightness);
        }


        protected override void SendBitmap(Bitmap bmp, bool flip)
        {
            DALRATRAInterface.SendBitmap(this, OpenedDisplay, bmp, flip);
        }
        protected override Point? GetTouchPoint()
        {
            // Touches reach the base class through ProcessTouch calls on the poll thread instead
            // of through this method.
            return null;
        }


    }
}
