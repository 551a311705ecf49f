/*
 * Drives one TDU5 screen with an 800 by 480 RGBA frame and a strip of 20 RGB LEDs. ConnectToScreen
 * must run first: it collects the attached serials and stores the handle that every later native
 * call uses. SendLeds only fills the 60-byte LED buffer, and Draw then sends that buffer followed
 * by a frame read in place from shared memory. Failed native statuses become exceptions through
 * CheckResult, except in ConnectToScreen and CloseDisplay, which swallow them.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO.MemoryMappedFiles;
using System.Runtime.InteropServices;

using SimHub.BitmapDisplay.Core;

namespace SimHub.BitmapDisplay.Turn
{
    public class TurnTDU5Service : BitmapDisplayServiceBase, IBitmapDisplayService
    {
        /// <summary>
        /// Zero until ConnectToScreen opens a device.
        /// </summary>
        IntPtr _handle;
        /// <summary>
        /// 20 LEDs times 3 bytes (R, G, B) gives 60.
        /// </summary>
        byte[] ledData = new byte[60];
        internal class Native
        {
            [DllImport("msvcrt.dll", CallingConvention = CallingConvention.Cdecl)]
            public static extern IntPtr memcpy(IntPtr dest, IntPtr src, UIntPtr count);
        }


        MemoryMappedViewAccessor accessor;
        MemoryMappedFile mmf;


        public bool NoPicture()
        {
            return true;
        }

        public int DisplayWidth { get; private set; }
        public int DisplayHeight { get; private set; }

        /// <summary>
        /// Sends 60 zero bytes for the LEDs and an all-zero frame of 800 * 480 * 4 = 1,536,000
        /// bytes.
        /// </summary>
        public bool ClearScreen()
        {
            CheckResult(Tdu5Wrapper.TDU_setLEDColors(_handle, new byte[60]));
            CheckResult(Tdu5Wrapper.TDU_sendFrameRGBA8888(_handle, new byte[800 * 480 * 4]));
            return true;
        }

        public bool IsOpen()
        {
            return true;
        }

        /// <summary>
        /// Errors are swallowed, so the result is true whether or not the close succeeded.
        /// </summary>
        public bool CloseDisplay()
        {
            try
            {
                Tdu5Wrapper.TDU_Close(_handle);
            }
            catch { }
            return true;
        }

        MMFHelper MMFHelper = new MMFHelper();

        /// <summary>
        /// A null screenId takes the first device that opens; if opening fails, the loop moves on
        /// to the next matching serial. On failure, or on any exception, cr is returned with only
        /// DiscoveredIds filled.
        /// </summary>
        public ConnectionResult ConnectToScreen(ConnectRequest request)
        {
            ConnectionResult cr = new ConnectionResult();
            try
            {
                Tdu5Wrapper.DEVICE_INFO_LIST dil;
                var nbDevice = Tdu5Wrapper.TDU_GetAttachedDeviceSerialNumbers(out dil);
                for (int i = 0; i < nbDevice; i++)
                {
                    cr.DiscoveredIds.Add(new String(dil.device_infos[i].serial_number).Trim());
                }
                if (nbDevice > 0)
                {
                    for (int i = 0; i < nbDevice; i++)
                    {
                        string ss = new String(dil.device_infos[i].serial_number).Trim();
                        if (request.screenId == null || ss == request.screenId)
                        {
                            // Comparing with 0 means TDU_FT_STATUS.TDU_OK.
                            if (Tdu5Wrapper.TDU_OpenBySerialNumber(out _handle, ss) == 0)
                            {
                                cr.DisplayWidth = 800;
                                cr.DisplayHeight = 480;
                                cr.Connected = true;
                                cr.DisplayId = ss;
                                cr.ExtraInfos = "";
                                cr.AvailableLedCount = 20;
                                cr.ModelName = "TDU5";
                                return cr;
                            }
                        }
                    }
                }
            }
            catch { }

            return cr;
        }

        byte[] buffer = new byte[800 * 480 * 4];
        /// <summary>
        /// LEDs go first, so if that call fails CheckResult throws and no frame is sent; the frame
        /// pointer comes from the memory-mapped file named in the request.
        /// </summary>
        public unsafe bool Draw(DrawRequest drawRequest)
        {
            CheckResult(Tdu5Wrapper.TDU_setLEDColors(_handle, ledData));
            CheckResult(Tdu5Wrapper.TDU_sendFrameRGBA8888(_handle, (IntPtr)(void*)MMFHelper.GetPointer(drawRequest.MMFName)));
            return true;
        }

        /// <summary>
        /// The status name is appended to the message, for example "TDU 5 communication
        /// errorTDU_TIMEOUT".
        /// </summary>
        private static void CheckResult(Tdu5Wrapper.TDU_FT_STATUS res)
        {
            if (res != Tdu5Wrapper.TDU_FT_STATUS.TDU_OK)
                throw new Exception("TDU 5 communication error" + res.ToString());
        }

        /// <summary>
        /// Only fills the buffer; Draw does the transmitting. With 5 colors, LEDs 5 to 19 become
        /// black; colors past the 20th are ignored.
        /// </summary>
        public bool SendLeds(Color[] colors)
        {
            for (int i = 0; i < 20; i++)
            {
                var c = i < colors.Length ? colors[i] : Color.Black;
                ledData[i * 3] = c.R;
                ledData[i * 3 + 1] = c.G;
                ledData[i * 3 + 2] = c.B;
            }
            return true;
        }

        public bool PollTouch()
        {
            return true;
        }

        public bool SetBrightness(int brightness)
        {
            return true;
        }
    }
}
