using SimHub.LibUsbNative.Interop.Windows;
using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;

namespace SimHub.BitmapDisplay.Syvatia
{
    /// <summary>
    /// Definition of general data type for communicate with a Syvatia Ledbar
    /// Note libusb handle is passed.
    /// </summary>
    public class SyvatiaInterface
    {
        /// <summary>
        /// A single libusb wrapper is shared by every SyvatiaInterface instance.
        /// </summary>
        private static SimHub.LibUsbNative.Interop.Windows.LibUsbWindows LibUsbWindows = 
            new SimHub.LibUsbNative.Interop.Windows.LibUsbWindows();

        /// <summary>
        /// Get the device touch event, such as touch or release.
        /// </summary>
        /// <param name="deviceHandle"></param>
        /// The libusb device handle.
        /// <param name="model"></param>
        /// The device information retrieved from GetDeviceInfo.
        /// <returns></returns>
        public TouchData GetTouchData(IntPtr deviceHandle, SyvatiaVersionInfo model)
        {
            // Reads up to 512 bytes from interrupt IN endpoint 0x81 with a 50 ms timeout.
            // ParseTouchData uses only the first 11 bytes.
            byte[] data = new byte[512];
            SimHub.LibUsbNative.Interop.Result result = 
                LibUsbWindows.libusb_interrupt_transfer(
                    deviceHandle, 
                    0x81, 
                    data, 
                    512, 
                    out int transferred, 
                    50);

            // TIMEOUT
            if ((int)result == -7) {
                // A timeout means no report arrived, so it returns two default touch states (state
                // 0 at 0,0) instead of throwing. Polling with no touch therefore does not fail.
                TouchData retval = new TouchData();
                retval.FingerNum = 2;
                retval.TouchStates = new TouchState[2] { new TouchState(), new TouchState() };

                return retval;
            } else {
                // Any other negative result throws before the buffer is parsed.
                CheckResult(result);
                return ParseTouchData(data);
            }
        }

        /// <summary>
        /// Clear the whole screen to black.
        /// </summary>
        /// <param name="deviceHandle"></param>
        /// <param name="model"></param>
        public void ClearScreen(IntPtr deviceHandle, SyvatiaVersionInfo model) {
            // Two bytes per pixel (RGB565). For example, 480×272 gives 261,120 bytes.
            byte[] PCTL = Packer.PackPCtl(Encoding.ASCII.GetBytes("es_sc"), 
                1, new {
                    offset = 0,
                    data_length = model.Height * model.Width * 2
                });

            // An all-zero RGB565 buffer is black.
            byte[] emptyImage = new byte[model.Height * model.Width * 2];

            // The header must go first as a vendor OUT control request (0x40, request 0xB0), so
            // that the pixel bytes sent next on bulk OUT endpoint 0x01 are read against it.
            CheckResult(LibUsbWindows.libusb_control_transfer(deviceHandle,
                0x40,
                0xB0,
                0,
                0,
                PCTL,
                (ushort)PCTL.Length,
                2000));

            CheckResult(LibUsbWindows.libusb_bulk_transfer(deviceHandle,
                0x01, emptyImage, emptyImage.Length, out int tr, 5000));
        }

        /// <summary>
        /// Check usb result.
        /// </summary>
        /// <param name="result"></param>
        /// <exception cref="Exception"></exception>
        public void CheckResult(LibUsbNative.Interop.Result result) {
            // Only negative libusb codes count as errors. Zero and positive values pass.
            if((int)result < 0) {
                throw new Exception("Syvatia LCD USB connection lost : Check USB cable, EMI, USB HUBs, "
                    + "make sure to use an USB2.0 port. Communication error code :" + result.ToString());
            }
        }

        private SyvatiaVersionInfo GetScreenModelId(IntPtr deviceHandle)
        {
            // Vendor IN control request 0 (0xC0) for 7 bytes with a 200 ms timeout, which
            // ParseVersion needs in full.
            byte[] data = new byte[7];
            var result = LibUsbWindows.libusb_control_transfer(
                deviceHandle, 0xC0, 0, 0, 0, data, 7, 200);

            return SyvatiaVersionInfo.ParseVersion(data);
        }

        /// <summary>
        /// Get the model information, only Width and Height for now. 
        /// You should call this when a device is opened to retrieve its basic infos.
        /// </summary>
        /// <param name="deviceHandle"></param>
        /// <returns></returns>
        public SyvatiaInstanceInfo GetInstanceInfos(IntPtr deviceHandle)
        {
            SyvatiaVersionInfo modelInfo = GetScreenModelId(deviceHandle);

            return new SyvatiaInstanceInfo {
                Model = modelInfo
            };
        }

        /// <summary>
        /// Set the screen backlight, valid range 0~255
        /// </summary>
        /// <param name="deviceHandle"></param>
        /// <param name="backlight"></param>
        public void SetBacklight(IntPtr deviceHandle, int backlight)
        {
            // Scales 0 to 255 onto 0 to 100, truncating. For example, 255 gives 100 and 128 gives
            // 50.
            byte[] PCTL = Packer.PackBrightness(Encoding.ASCII.GetBytes("es_sc"), 
                (uint)((double)backlight / 255 * 100));

            CheckResult(LibUsbWindows.libusb_control_transfer(deviceHandle,
                0x40,
                0xB0,
                0,
                0,
                PCTL,
                (ushort)PCTL.Length,
                2000));
        }

        /// <summary>
        /// Get the required screen buffer size. We only need RGB565 for now.
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        public int GetBufferSize(SyvatiaVersionInfo model)
        {
            return model.Width * model.Height * 2;
        }

        #region Native
        internal class Native
        {
            [DllImport("msvcrt.dll", EntryPoint = "memcpy", CallingConvention = CallingConvention.Cdecl)]
            public static extern IntPtr memcpy(IntPtr dest, IntPtr src, UIntPtr count);
            [DllImport("msvcrt.dll", EntryPoint = "memset", CallingConvention = CallingConvention.Cdecl)]
            public static extern IntPtr memset(IntPtr dest, int c, int byteCount);
        }
        #endregion

        #region Private
        /// <summary>
        /// Report layout: byte 0 is the finger count, followed by two 5-byte records of state, X
        /// and Y (16-bit, machine byte order). This needs at least 11 bytes. Both records are
        /// always read, whatever the finger count says.
        /// </summary>
        public TouchData ParseTouchData(byte[] data)
        {
            TouchData retval = new TouchData();
            int i = 0;
            retval.FingerNum = data[i++];
            for(int c = 0; c < 2; c++) {
                TouchState t = new TouchState();
                t.State = data[i++];
                t.X = BitConverter.ToUInt16(data, i);
                i += 2;

                t.Y = BitConverter.ToUInt16(data, i);
                i += 2;

                retval.TouchStates[c] = t;
            }

            return retval;
        }

        #endregion
    }

    public class TouchData
    {
        public byte FingerNum;
        /// <summary>
        /// Sized for the two records every report carries.
        /// </summary>
        public TouchState[] TouchStates = new TouchState[2];
    }

    public class TouchState
    {
        public byte State;
        public UInt16 X;
        public UInt16 Y;
    }
}
