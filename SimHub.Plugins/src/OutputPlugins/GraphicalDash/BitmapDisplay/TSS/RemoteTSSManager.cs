/*
 * Drives TSS screens at a fixed 480x320 frame whatever display info is supplied. Each frame is
 * rotated 90 degrees by a native routine directly into the shared buffer, then a draw is
 * requested.
 */
using System;
using SimHub.BitmapDisplay.SerialTSS;
using SimHub.Plugins.OutputPlugins.GraphicalDash.BitmapDisplay;
using System.Drawing;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash.BitmapDisplay.TSS
{
    public class RemoteTSSManager : RemoteDisplayManagerBase<TSSService, TSSSettings, object>
    {
        public RemoteTSSManager(TSSSettings settings)
            : base(800, 480, "TSS", settings, 300, 25)
        {
        }

        [System.Runtime.InteropServices.DllImport("SimHub.BitmapDisplay.Maths.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        public static extern void RotateARGB(IntPtr sourcePointer, int sourceWidth, int sourceHeight, 
            IntPtr target, int rotationAngle);

        public override int GetBufferSize(object displayinfo)
        {
            // Fixed 480 * 320 * 4 = 614,400 bytes.
            return 480 * 320 * 4;
        }

        protected override Size GetCurrentSize(object CurrentModel)
        {
            return new Size(480,320);
        }

        protected override void SendBitmap(byte[] bmp, int width, int height, bool flipDisplay)
        {
            unsafe
            {
                // The native rotation writes straight into the mapped buffer instead of copying
                // through SetMMFContent. The buffer must already be allocated, or GetMMFPointer
                // gives zero.
                fixed (byte* ptr = bmp) RotateARGB(new IntPtr(ptr), width, height, GetMMFPointer(), 90);
            }
            Draw();
        }
    }
}
