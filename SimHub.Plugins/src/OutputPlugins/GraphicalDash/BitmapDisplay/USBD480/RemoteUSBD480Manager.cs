/*
 * Drives USBD480 screens, with the frame size taken from the device's DisplayInfo and touch
 * polling enabled. Each frame is either copied unchanged into the shared buffer or rotated 180
 * degrees into it by a native routine, depending on the flip flag. Either way, a draw follows.
 */
using System;
using System.Drawing;
using SimHub.BitmapDisplay.AX206;
using SimHub.BitmapDisplay.USBD480;
using SimHub.Plugins.OutputPlugins.GraphicalDash.USBD480;
using SimHub.Plugins.OutputPlugins.GraphicalDash.BitmapDisplay.TSS;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash.BitmapDisplay.USBD480
{
    public class RemoteUSBD480Manager : RemoteDisplayManagerBase<USBD480Service, USBD480Settings, Wrapper.DisplayInfo>
    {
        public RemoteUSBD480Manager(USBD480Settings settings)
            : base(480, 272, "USBD480",settings,300,60)
        {
        }

        [System.Runtime.InteropServices.DllImport("SimHub.BitmapDisplay.Maths.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        private static extern void Rotate180ARGB(IntPtr sourcePointer, int sourceWidth, int sourceHeight, IntPtr target);

        /// <summary>
        /// Turns on touch polling in the base manager for this display.
        /// </summary>
        protected override bool PollTouch => true;

        public override int GetBufferSize(Wrapper.DisplayInfo displayinfo)
        {
            // Width and height are multiplied before the cast, then four bytes per pixel: 480x272
            // gives 130,560 pixels and 522,240 bytes.
            return (int)(displayinfo.Width * displayinfo.Height) * 4;
        }

        protected override Size GetCurrentSize(Wrapper.DisplayInfo displayinfo)
        {
            return new Size((int)displayinfo.Width, (int)displayinfo.Height);
        }

        protected override void SendBitmap(byte[] bmp, int width, int height, bool flipDisplay)
        {
            unsafe
            {
                fixed (byte* ptr = bmp)
                {
                    // Unflipped frames are copied byte for byte, width * height * 4 bytes. Flipped
                    // frames are written rotated straight into the mapped buffer, skipping the
                    // copy.
                    if (!flipDisplay)
                    {
                        SetMMFContent(new IntPtr(ptr), width * height * 4);
                        Draw();
                    }
                    else
                    {
                        Rotate180ARGB(new IntPtr(ptr), width, height, GetMMFPointer());
                        Draw();
                    }
                }
            }
        }


    }
}
