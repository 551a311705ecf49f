/*
 * Drives AX206 screens through the shared remote-display base. The buffer size and frame size both
 * come from the ScreenData the device reports. Each frame is copied unchanged into the shared
 * memory buffer, then a draw is requested.
 */
using System;
using System.Drawing;
using SimHub.BitmapDisplay.AX206;
using SimHub.BitmapDisplay.AX206.AX206Interface;
using SimHub.Plugins.OutputPlugins.GraphicalDash.AX206;
using SimHub.Plugins.OutputPlugins.GraphicalDash.BitmapDisplay;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash.BitmapDisplay.AX206
{
    public class RemoteAX206Manager : RemoteDisplayManagerBase<AX206Service, AX206Settings, ScreenData>
    {
        public RemoteAX206Manager(AX206Settings settings)
            : base(800, 480, "AX206", settings, 300, 25)
        {

        }
        public override int GetBufferSize(ScreenData displayinfo)
        {
            // Four bytes per pixel, so an 800x480 screen needs 800 * 480 * 4 = 1,536,000 bytes.
            return displayinfo.Size.Width * displayinfo.Size.Height * 4;
        }

        protected override Size GetCurrentSize(ScreenData CurrentModel)
        {
            return new Size(CurrentModel.Size.Width, CurrentModel.Size.Height);
        }

        public override bool ForceRender(ScreenData CurrentModel)
        {
            // Whether rendering is forced depends only on the device's AllowJpeg flag.
            return CurrentModel.AllowJpeg;
        }

        protected override void SendBitmap(byte[] bmp, int width, int height, bool flipDisplay)
        {
            unsafe
            {
                // Pinning keeps the array from moving during the raw copy. The byte count matches
                // GetBufferSize only while width and height equal the reported ScreenData size.
                fixed (byte* ptr = bmp) SetMMFContent((IntPtr)ptr, width * height * 4);
            }

            Draw();
        }


    }
}
