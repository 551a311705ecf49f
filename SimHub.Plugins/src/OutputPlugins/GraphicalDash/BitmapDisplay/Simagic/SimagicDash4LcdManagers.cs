/*
 * Two Simagic managers that differ only in the service they drive and the name they pass to the
 * base. Each takes its size from the version info's Width and Height, pins the frame and copies
 * it, four bytes per pixel, into the shared buffer with SetMMFContent, then calls Draw. Both turn
 * on touch polling, and neither adds extra parameters to its connection request.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Runtime.InteropServices;
using SimHub.BitmapDisplay.Altavia;
using SimHub.BitmapDisplay.Altavia.AirLink;
using SimHub.BitmapDisplay.Altavia.Dash4;
using SimHub.Plugins.Devices.UI;
using SimHub.Plugins.OutputPlugins.GraphicalDash.BitmapDisplay.DALRATRA;
using TaltaZa.DeviceInformations;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash.BitmapDisplay.Simagic
{
    public class RemoteSimagicAirLinkLCDManager : RemoteDisplayManagerBase<SimagicAirLinkLCDService, SimagicLCDSettings,SimagicVersionInfo>
    {
        [DllImport("SimHub.BitmapDisplay.Maths.dll", EntryPoint = "ConvertToRGB635", CallingConvention = CallingConvention.Cdecl)]
        public static extern void ConvertToRGB635(IntPtr sourcePointer, int sourceWidth, int sourceHeight,
            IntPtr target, int targetMargin, bool flip);
        [DllImport("SimHub.BitmapDisplay.Maths.dll", EntryPoint = "Rotate90AndConvertToRGB635", CallingConvention = CallingConvention.Cdecl)]
        public static extern void Rotate90AndConvertToRGB635(IntPtr sourcePointer, int sourceWidth, int sourceHeight, IntPtr target, int targetMargin, bool flip);

        public RemoteSimagicAirLinkLCDManager(SimagicLCDSettings settings) : base(800, 480, "SimagicAirLinkLCD", settings, 300, 60)
        {

        }

        public override int GetBufferSize(SimagicVersionInfo displayinfo)
        {
            // Width and Height are cast to int before multiplying; for 800 by 480 the result is
            // 1,536,000 bytes.
            return (int)displayinfo.Width * (int)displayinfo.Height * 4;
        }

        protected override Size GetCurrentSize(SimagicVersionInfo CurrentModel)
        {
            // The reported size follows the version info, not the 800 and 480 passed to the base
            // constructor.
            return new Size((int)CurrentModel.Width, (int) CurrentModel.Height);
        }

        protected override unsafe void SendBitmap(byte[] bmp, int width, int height, bool flipDisplay)
        {
            fixed (byte* sourcePointer = bmp)
            {
                // Copies exactly width × height × 4 bytes, which equals GetBufferSize when the
                // frame has the model's size.
                SetMMFContent((IntPtr)sourcePointer, width * height * 4);
            }

            // Called after the copy, so the buffer already holds the full frame.
            Draw();
        }

        protected override bool PollTouch => true;

        public override Dictionary<string, object> GetExtraConnectionRequestParameters()
        {
            // The returned dictionary is always empty, so the connection request gets no extra
            // keys.
            var res = new Dictionary<string, object>();
            var list = DeviceInformation.GetDeviceInformation()
                .FindByVidPid(0x3514, 0x1000)
                .Where(i => i.DeviceService == "WINUSB").ToList();
            return res;
        }
    }

    public class RemoteSimagicLCDManager : RemoteDisplayManagerBase<SimagicDash4LCDService, SimagicLCDSettings,SimagicVersionInfo>
    {
        [DllImport("SimHub.BitmapDisplay.Maths.dll", EntryPoint = "ConvertToRGB635", CallingConvention = CallingConvention.Cdecl)]
        public static extern void ConvertToRGB635(IntPtr sourcePointer, int sourceWidth, int sourceHeight,
            IntPtr target, int targetMargin, bool flip);
        [DllImport("SimHub.BitmapDisplay.Maths.dll", EntryPoint = "Rotate90AndConvertToRGB635", CallingConvention = CallingConvention.Cdecl)]
        public static extern void Rotate90AndConvertToRGB635(IntPtr sourcePointer, int sourceWidth, int sourceHeight, IntPtr target, int targetMargin, bool flip);

        public RemoteSimagicLCDManager(SimagicLCDSettings settings) : base(800, 480, "SimagicLCD", settings, 300, 60)
        {

        }

        public override int GetBufferSize(SimagicVersionInfo displayinfo)
        {
            // Same formula as the AirLink manager: both dimensions are cast to int and then
            // multiplied, four bytes per pixel.
            return (int)displayinfo.Width * (int)displayinfo.Height * 4;
        }

        protected override Size GetCurrentSize(SimagicVersionInfo CurrentModel)
        {
            return new Size((int)CurrentModel.Width, (int) CurrentModel.Height);
        }

        protected override unsafe void SendBitmap(byte[] bmp, int width, int height, bool flipDisplay)
        {
            fixed (byte* sourcePointer = bmp)
            {
                // The pinned address stays fixed during the copy; flipDisplay does not change what
                // is copied.
                SetMMFContent((IntPtr) sourcePointer, width * height * 4);
            }

            Draw();
        }

        protected override bool PollTouch => true;

        public override Dictionary<string, object> GetExtraConnectionRequestParameters()
        {
            // Returns an empty dictionary, as the AirLink manager does.
            var res = new Dictionary<string, object>();
            var list = DeviceInformation.GetDeviceInformation()
                .FindByVidPid(0x3514, 0x1000)
                .Where(i => i.DeviceService == "WINUSB").ToList();
            return res;
        }
    }
}
