/*
 * Generic manager that copies each frame unchanged into the shared buffer, four bytes per pixel,
 * and then calls Draw. The model is a plain object that is never read, because size and buffer
 * length are constants.
 */
using System;
using System.Drawing;
using SimHub.BitmapDisplay.AX206;
using SimHub.Plugins.OutputPlugins.GraphicalDash.MMF;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash.BitmapDisplay.MMF
{
    public class RemoteGenericMMFManager : RemoteDisplayManagerBase<GenericMMFService, GenericMMFSettings,object>
    {
        public RemoteGenericMMFManager(GenericMMFSettings settings) : base(800, 480, "MMF", settings, 300, 25)
        {

        }
        public override int GetBufferSize(object displayinfo)
        {
            // 800 × 480 × 4 = 1,536,000 bytes, whatever displayinfo holds.
            return 800*480*4;
        }
        protected override Size GetCurrentSize(object CurrentModel)
        {
            return new Size(800, 480);
        }

        protected override unsafe void SendBitmap(byte[] bmp, int width, int height, bool flipDisplay)
        {
            fixed (byte* sourcePointer = bmp)
            {
                SetMMFContent((IntPtr)sourcePointer, width * height * 4);
            }

            Draw();
        }
    }
}
