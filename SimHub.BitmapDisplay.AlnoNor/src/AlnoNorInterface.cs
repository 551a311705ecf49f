/*
 * Speaks the display's vendor-specific USB protocol through libusb control and bulk transfers, on
 * a handle the caller has already opened and claimed. Device queries follow one pattern: a 5-byte
 * request is written with vendor request 0xB5, one byte is read back with 0xB6, then the answer is
 * read with 0xB7. GetInstanceInfos combines the model-id and firmware queries and maps the id onto
 * KnownModels, whose width and height then size every frame. A frame is a 6-byte header carrying
 * the byte count, followed by a bulk transfer of that many bytes to endpoint 0x02.
 */
using SimHub.LibUsbNative.Interop;
using SimHub.LibUsbNative.Interop.Windows;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;

namespace SimHub.BitmapDisplay.AlnoNor
{
    public class AlnoNorInterface
    {
        /// <summary>
        /// P/Invoke bindings to the C runtime's memcpy and memset with the cdecl calling
        /// convention.
        /// </summary>
        internal class Native
        {
            [DllImport("msvcrt.dll", CallingConvention = CallingConvention.Cdecl)]
            public static extern IntPtr memcpy(IntPtr dest, IntPtr src, UIntPtr count);

            [DllImport("msvcrt.dll", CallingConvention = CallingConvention.Cdecl)]
            public static extern IntPtr memset(IntPtr dest, int c, int byteCount);
        }

        /// <summary>
        /// Models the display may report, keyed by ScreenModelId; an unmatched id falls back to the
        /// first entry, and all four entries here are 800x480.
        /// </summary>
        static readonly List<AlnoNorLCDModel> KnownModels = new List<AlnoNorLCDModel>
        {
            new AlnoNorLCDModel(0x00, "6.8inch, 800x480x16, D680FPC930G-A", 800, 480),
            new AlnoNorLCDModel(0x01, "5inch, 800x480x16, DLC0500ACP12RF-2", 800, 480),
            new AlnoNorLCDModel(0x02, "6.8inch, 800x480x16, DLC0675ADP27RF-1", 800, 480),
            new AlnoNorLCDModel(0x07, "4.3inch, 800x480x16, DLC0430DDP10RF-2", 800, 480),
        };


        /// <summary>
        /// One libusb wrapper shared by every instance of this class.
        /// </summary>
        static LibUsbWindows LibUsbWindows = new LibUsbWindows();


        /// <summary>
        /// Overwrites the whole frame with zero bytes: the header announces Width*Height*2 bytes,
        /// and the freshly allocated array, which .NET zero-fills, is sent as that frame.
        /// </summary>
        public void ClearScreen(IntPtr deviceHandle, AlnoNorLCDModel model)
        {
            var cmdHeader = GetBitmapStreamCommandHeader(model);            
            var buffer = new byte[GetBufferSize(model)];

            // 0x40 is a vendor, host-to-device control request; a negative result throws through
            // CheckResult.
            CheckResult(LibUsbWindows.libusb_control_transfer(deviceHandle, 0x40, 0xB0, 0x0000, 0x0000, cmdHeader, 6, 200));

            int transferred;            
            LibUsbWindows.libusb_bulk_transfer(deviceHandle, 0x02, buffer, model.Width * model.Height * 2, out transferred, 4000);
        }

        /// <summary>
        /// libusb reports failures as negative codes; zero and positive values, such as byte
        /// counts, pass.
        /// </summary>
        public void CheckResult(Result result)
        {
            if(result < 0)
            {
                throw new Exception("AlnoNor LCD USB connection lost : Check USB cable, EMI, USB HUBs, make sure to use an USB2.0 port. Communication error code :"+ result.ToString());
            }
        }

        /// <summary>
        /// Sends a fixed 8-byte command through vendor request 0xB0 with a 2000 ms timeout.
        /// </summary>
        public void ResetDefaults(IntPtr deviceHandle)
        {
            var pkg = new byte[] { 0x00, 0x51, 0x04, 0x00, 0x00, 0x00, 0x00, 0x00 };
            LibUsbWindows.libusb_control_transfer(deviceHandle, 0x40, 0xB0, 0x0000, 0x0000, pkg, 0x8, 2000);
        }
        /// <summary>
        /// Returns bytes 1 to 4 of the 5-byte answer as an integer, skipping byte 0; on a
        /// little-endian host the answer 00 07 00 00 00 yields 7, the 4.3-inch entry.
        /// </summary>
        uint GetScreenModelId(IntPtr deviceHandle)
        {
            var data = new byte[] { 0x51, 0x02, 0x04, 0x1f, 0xfc };
            LibUsbWindows.libusb_control_transfer(deviceHandle, 0x40, 0xB5, 0x0000, 0x0000, data, 5, 200);
            // The request array is reused for the read-back, so the device's answer overwrites the
            // request bytes.
            LibUsbWindows.libusb_control_transfer(deviceHandle, 0xC0, 0xB6, 0x0000, 0x0000, data, 1, 200);
            LibUsbWindows.libusb_control_transfer(deviceHandle, 0xC0, 0xB7, 0x0000, 0x0000, data, 5, 200);
            var modelId = BitConverter.ToInt32(data, 1);
            return (uint)modelId;
        }

        /// <summary>
        /// Reads up to five version bytes and joins them with dots, stopping at the first 0xFF:
        /// bytes 01 02 03 FF FF give "1.2.3", and a leading 0xFF gives an empty string.
        /// </summary>
        string GetFirmwareVersion(IntPtr deviceHandle)
        {
            var data = new byte[] { 0x51, 0x02, 0x04, 0x1f, 0xf8 };
            var verBuffer = new byte[5];
            LibUsbWindows.libusb_control_transfer(deviceHandle, 0x40, 0xB5, 0x0000, 0x0000, data, 5, 200);
            LibUsbWindows.libusb_control_transfer(deviceHandle, 0xC0, 0xB6, 0x0000, 0x0000, data, 1, 200);
            LibUsbWindows.libusb_control_transfer(deviceHandle, 0xC0, 0xB7, 0x0000, 0x0000, verBuffer, 5, 200);
            var verMinor = BitConverter.ToInt32(data, 1);
            var version = string.Join(".", verBuffer.TakeWhile(i => i != 0xff).Select(i => i.ToString()));

            return version;
        }

        /// <summary>
        /// Reads the model id first and the firmware version second. An id missing from KnownModels
        /// still yields a model, the first entry, while Screen keeps the raw id as at least two hex
        /// digits, e.g. 7 becomes "07".
        /// </summary>
        public AlnoNorInstanceInfo GetInstanceInfos(IntPtr deviceHandle)
        {
            var modelId = GetScreenModelId(deviceHandle);
            var model = KnownModels.FirstOrDefault(i => i.ScreenModelId == modelId) ?? KnownModels.FirstOrDefault();
            return new AlnoNorInstanceInfo
            {
                Screen = modelId.ToString("X2"),
                FirmwareVersion = GetFirmwareVersion(deviceHandle),
                Model = model
            };

        }

        /// <summary>
        /// Returns bytes 1 to 8 of a 9-byte answer as dash-separated hex pairs; ConnectToScreen
        /// matches this string against the requested screen id.
        /// </summary>
        public string GetScreenId(IntPtr deviceHandle)
        {            
            var data = new byte[] { 0x51, 0x02, 0x08, 0x1f, 0xf0 };
            var serial = new byte[9];
            var r0 = LibUsbWindows.libusb_control_transfer(deviceHandle, 0x40, 0xB5, 0x0000, 0x0000, data, 5, 100);
            var r1 = LibUsbWindows.libusb_control_transfer(deviceHandle, 0xC0, 0xB6, 0x0000, 0x0000, data, 1, 100);
            var r2 = LibUsbWindows.libusb_control_transfer(deviceHandle, 0xC0, 0xB7, 0x0000, 0x0000, serial, 9, 100);
            var mac = BitConverter.ToString(serial, 1);
            return mac;
        }

        /// <summary>
        /// Writes the level into byte 6 of the command; the cast keeps only the low 8 bits, so 255
        /// is the largest value sent as is and 256 arrives as 0.
        /// </summary>
        public void SetBacklight(IntPtr deviceHandle, int backlight)
        {
            var pkg = new byte[] { 0x00, 0x51, 0x02, 0x00, 0x00, 0x00, 0x00, 0x00 };
            pkg[6] = (byte)backlight;
            LibUsbWindows.libusb_control_transfer(deviceHandle, 0x40, 0xB0, 0x0000, 0x0000, pkg, 0x8, 2000);
        }

        /// <summary>
        /// Two bytes per pixel: 800x480 gives 768000 bytes.
        /// </summary>
        public int GetBufferSize(AlnoNorLCDModel model)
        {
            return model.Width * model.Height * 2;
        }

        /// <summary>
        /// The byte count goes into bytes 2 to 4, least significant first, so at most 16777215
        /// bytes fit. For 800x480, 768000 is 0x0BB800, which gives the header 00 2C 00 B8 0B 00.
        /// </summary>
        public byte[] GetBitmapStreamCommandHeader(AlnoNorLCDModel model)
        {
            int dataLen = model.Width * model.Height * 2;
            return new byte[] { 0x00, 0x2c, (byte)(dataLen & 0xff), (byte)((dataLen >> 8) & 0xff), (byte)((dataLen >> 16) & 0xff), 0x00 };
       }
    }
}
