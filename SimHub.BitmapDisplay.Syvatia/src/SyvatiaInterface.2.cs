/*
 * Talks to the screen through libusb on a handle that the caller has already opened and claimed.
 * It reads the 7-byte model block into a SyvatiaVersionInfo. It blanks the screen by sending a
 * setup frame as a vendor control request, then a bulk transfer of zeroed pixels. Negative libusb
 * results are turned into exceptions by CheckResult.
 */
using SimHub.LibUsbNative.Interop;
using SimHub.LibUsbNative.Interop.Windows;
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Text;

namespace SimHub.BitmapDisplay.Syvatia
{
    public class SyvatiaInterface
    {
        /// <summary>
        ///  清空屏幕
        /// </summary>
        public void ClearScreen(nint deviceHandle, SyvatiaVersionInfo model)
        {
            var args = new { offset = 0, data_length = model.Height * model.Width * 2 };
            var setupData = Packer.PackPCtl(Encoding.ASCII.GetBytes("es_sc"), 1, args);
            // The size is 2 bytes per pixel, so an 854 by 480 model needs 819,840 bytes. The new
            // array is all zeros, and that is what blanks every pixel.
            var bmpData = new byte[model.Height * model.Width * 2];
            // Request type 64 (0x40) is a host-to-device vendor request. The setup frame must
            // arrive before the bulk data it describes is sent on endpoint 1.
            CheckResult(LibUsbWindows.libusb_control_transfer(deviceHandle, 64, 0xB0, 0, 0, setupData, (ushort)setupData.Length, 2000));
            CheckResult(LibUsbWindows.libusb_bulk_transfer(deviceHandle, 1, bmpData, bmpData.Length, out var transferred, 5000));
        }

        /// <summary>
        ///  检查操作结果
        /// </summary>
        public void CheckResult(Result result)
        {
            // libusb reports errors as negative codes, and the code is appended to the message;
            // zero and positive results pass.
            if (result < 0)
            {
                throw new Exception("Syvatia LCD USB connection lost : Check USB cable, EMI, USB HUBs, make sure to use an USB2.0 port. Communication error code :" + result.ToString());
            }
        }

        private static LibUsbWindows LibUsbWindows = new LibUsbWindows();


        private SyvatiaVersionInfo GetScreenModelId(nint deviceHandle)
        {
            var buff = new byte[0x7];
            // Request type 0xC0 reads from the device. The return code is not checked, so a failed
            // read leaves the buffer zeroed, and ParseVersion then yields zero for every field.
            LibUsbWindows.libusb_control_transfer(
                deviceHandle,
                0xC0, 0, 0, 0, buff, (ushort)0x7, 200);
            return SyvatiaVersionInfo.ParseVersion(buff);
        }

        public SyvatiaInstanceInfo GetInstanceInfos(nint deviceHandle)
        {
            var modelId = GetScreenModelId(deviceHandle);

            return new SyvatiaInstanceInfo() { Model = modelId };
        }

        internal class Native
        {
            [DllImport("msvcrt.dll", CallingConvention = CallingConvention.Cdecl)]
            public static extern IntPtr memcpy(IntPtr dest, IntPtr src, UIntPtr count);

            [DllImport("msvcrt.dll", CallingConvention = CallingConvention.Cdecl)]
            public static extern IntPtr memset(IntPtr dest, int c, int byteCount);
        }

        public void SetBacklight(nint deviceHandle, int backlight)
        {
        }


        public int GetBufferSize(SyvatiaVersionInfo model)
        {
            // Two bytes per pixel, for example 854 × 480 × 2 = 819,840.
            return model.Width * model.Height * 2;
        }
    }
}
