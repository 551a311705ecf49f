/*
 * Declares the P/Invoke surface of the USBD480_lib2 native library: sequential struct layouts it
 * fills or reads, a pixel-format enum, and entry points to query, open, draw to, read touch from
 * and light displays. Per-display calls take a DisplayInfoNX by ref, which can come from the Info
 * field of a DisplayInfoExt fetched by index or by USB path. Check turns a native result into
 * success or an exception, and IsTouchAllowed gates touch on the device name.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash.BitmapDisplay.USBD480
{
    public static class WrapperNX
    {

        /// <summary>
        /// Field order and the fixed array sizes must match the native struct byte for byte,
        /// because marshalling is sequential; with the Ansi char set each char travels as one byte,
        /// so Name takes 32 bytes and SerialNumber 16.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        public struct DisplayInfoNX
        {
            public uint Width;
            public uint Height;
            public uint PixelFormat;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
            public char[] Name;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
            public char[] SerialNumber;
            public uint Handle;
            public uint Version;


            /// <summary>
            /// Every NUL char is dropped, not only trailing ones, so 'A','B',0,'C' gives "ABC"; a
            /// default-constructed struct has a null array, so call this only after the native
            /// library has filled it.
            /// </summary>
            public string GetSerialNumber()
            {
                return string.Concat(from j in SerialNumber
                                     select j == 0 ? "" : j.ToString());
            }
            /// <summary>
            /// Same NUL-dropping rule as GetSerialNumber, applied to the 32-char name.
            /// </summary>
            public string GetName()
            {
                return string.Concat(from j in Name
                                     select j == 0 ? "" : j.ToString());
            }
        }

        /// <summary>
        /// Embeds a whole DisplayInfoNX inline, so any size change there shifts every later field
        /// here.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        public struct DisplayInfoExt
        {
            public uint DisplayInfoVer;
            public DisplayInfoNX Info;
            public uint DeviceID;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
            public byte[] USBPath;
            public byte TouchType;
            public byte DisplayType;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 35)]
            public byte[] Reserved;


            /// <summary>
            /// Unlike the NX getters, this stops at the first zero byte, so bytes 'a','b',0,'c'
            /// give "ab"; each byte is cast straight to char, so values above 127 become Latin-1
            /// code points.
            /// </summary>
            public string GetUSBPath()
            {
                return string.Concat(from i in USBPath.TakeWhile(i => i != 0)
                                     select i != 0 ? ((char)i).ToString() : "");
            }
        }

        /// <summary>
        /// The private Reserved array exists only to pad the struct to its native size.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        public struct TouchReport
        {
            public UInt16 X;
            public UInt16 Y;
            public UInt16 Z1;
            public UInt16 Z2;
            public byte Pen;
            public byte Pressure;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 6)]
            private byte[] Reserved;
        }


        /// <summary>
        /// Ext is private padding that keeps the struct at the size the native call writes.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        public struct LEDInfo
        {
            public uint Version;
            public uint Available;
            public uint BufferSize;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
            private byte[] Ext;
        };

        /// <summary>
        /// An opaque 100-byte block; this file gives no meaning to its contents.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        public struct LEDConfiguration
        {
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 100)]
            public byte[] data;
        }


        /// <summary>
        /// Values count up from 0 in declaration order, so PF_RGB565 is 8 and PF_BGRA32 is 11; the
        /// order must match the native enum, since DrawRect and DrawLine pass these numbers as they
        /// are.
        /// </summary>
        public enum PIXEL_FORMAT
        {
            PF_1BPP = 0,
            PF_1BPP_DS,
            PF_2BPP,
            PF_4BPP,
            PF_8BPP,
            PF_16BPP_RGB565,
            PF_16BPP_BGR565,
            PF_32BPP,
            PF_RGB565,
            PF_BGR565,
            PF_RGBA32,
            PF_BGRA32
        }

        /// <summary>
        /// The path string is marshalled as an ANSI string, matching the Ansi char set of the
        /// structs.
        /// </summary>
        [DllImport("USBD480_lib2.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi)] public static extern Int32 USBD480NX_GetDisplayConfigurationUsingPath(string path, ref DisplayInfoExt di);
        [DllImport("USBD480_lib2.dll")] public static extern Int32 USBD480NX_GetDisplayConfigurationExt(uint index, ref DisplayInfoExt diext);

        [DllImport("USBD480_lib2.dll")] public static extern Int32 USBD480NX_GetLEDConfiguration(ref DisplayInfoNX di, ref LEDInfo ledinfo);

        [DllImport("USBD480_lib2.dll")] public static extern Int32 USBD480NX_GetNumberOfDisplays();
        [DllImport("USBD480_lib2.dll")] public static extern Int32 USBD480NX_GetLEDConfiguration(uint index, ref LEDConfiguration config);
        [DllImport("USBD480_lib2.dll")] public static extern Int32 USBD480NX_GetDisplayConfiguration(uint index, ref DisplayInfoNX di);
        [DllImport("USBD480_lib2.dll")] public static extern Int32 USBD480NX_SetTouchMode(ref DisplayInfoNX di, uint touchMode);
        [DllImport("USBD480_lib2.dll")] public static extern Int32 USBD480NX_GetTouchPosition(ref DisplayInfoNX di, ref uint x, ref uint y);
        [DllImport("USBD480_lib2.dll")] public static extern Int32 USBD480NX_GetTouchReport(ref DisplayInfoNX di, ref TouchReport touch);
        [DllImport("USBD480_lib2.dll")] public static extern Int32 USBD480NX_Open(ref DisplayInfoNX di, uint flags);
        [DllImport("USBD480_lib2.dll")] public static extern Int32 USBD480NX_Close(ref DisplayInfoNX di);
        // array or IntPtr
        [DllImport("USBD480_lib2.dll")] public static extern Int32 USBD480NX_DrawFullScreenRGBA32(ref DisplayInfoNX di, uint[] fb);
        /// <summary>
        /// A managed array is passed as a pointer to its first element for the duration of the
        /// call; the IntPtr overload lets the caller supply unmanaged memory instead.
        /// </summary>
        [DllImport("USBD480_lib2.dll")] public static extern Int32 USBD480NX_DrawFullScreenRGBA32(ref DisplayInfoNX di, byte[] fb);
        [DllImport("USBD480_lib2.dll")] public static extern Int32 USBD480NX_DrawFullScreenRGBA32(ref DisplayInfoNX di, IntPtr fb);

        [DllImport("USBD480_lib2.dll")] public static extern Int32 USBD480NX_DrawFullScreen(ref DisplayInfoNX di, byte[] fb);
        [DllImport("USBD480_lib2.dll")] public static extern Int32 USBD480NX_DrawFullScreen(ref DisplayInfoNX di, IntPtr fb);

        [DllImport("USBD480_lib2.dll")] public static extern Int32 USBD480NX_DrawFullScreenBGRA32(ref DisplayInfoNX di, uint[] fb);
        [DllImport("USBD480_lib2.dll")] public static extern Int32 USBD480NX_DrawFullScreenBGRA32(ref DisplayInfoNX di, byte[] fb);
        [DllImport("USBD480_lib2.dll")] public static extern Int32 USBD480NX_DrawFullScreenBGRA32(ref DisplayInfoNX di, IntPtr fb);

        /// <summary>
        /// The width and height describe the region at x, y, and pf tells the library how to read
        /// the pixels in fb.
        /// </summary>
        [DllImport("USBD480_lib2.dll")] public static extern Int32 USBD480NX_DrawRect(ref DisplayInfoNX di, uint[] fb, uint x, uint y, uint width, uint height, PIXEL_FORMAT pf);
        [DllImport("USBD480_lib2.dll")] public static extern Int32 USBD480NX_DrawRect(ref DisplayInfoNX di, IntPtr fb, uint x, uint y, uint width, uint height, PIXEL_FORMAT pf);
        [DllImport("USBD480_lib2.dll")] public static extern Int32 USBD480NX_DrawLine(ref DisplayInfoNX di, uint[] fb, uint pos, uint size, PIXEL_FORMAT pf);
        [DllImport("USBD480_lib2.dll")] public static extern Int32 USBD480NX_SetBrightness(ref DisplayInfoNX di, uint brightness);

        [DllImport("USBD480_lib2.dll")] public static extern Int32 USBD480NX_UpdateLEDs(ref DisplayInfoNX di, byte[] data, uint brightness);
        /// <summary>
        /// Returns false only for a display whose name is exactly "USBD480-SC-SRH"; null or any
        /// other name yields true.
        /// </summary>
        public static bool IsTouchAllowed(DisplayInfoNX? di)
        {
            if (di != null && di.Value.GetName() == "USBD480-SC-SRH")
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// A result of 0 or below throws, with the code appended to the message, while 1 and above
        /// pass; so -3 produces "... Exception -3".
        /// </summary>
        public static void Check(int result)
        {
            if (result <= 0)
            {
                throw new System.Exception("USBD480 Connection lost Check USB cable, EMI, USB HUBs, make sure to use an USB2.0 port\r\n" +
                        $" Exception {result}");
            }
        }
    }
}
