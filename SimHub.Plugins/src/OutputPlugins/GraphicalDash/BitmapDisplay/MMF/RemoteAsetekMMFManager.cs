/*
 * Manager that copies each frame, four bytes per pixel, unchanged into the shared buffer with
 * SetMMFContent and then calls Draw. The frame is not converted or flipped.
 */
using System;
using System.Drawing;
using SimHub.BitmapDisplay.MMF;
using SimHub.BitmapDisplay.MMF.Asetek;
using SimHub.BitmapDisplay.MMF.Asetek.Models;
using SimHub.Plugins.OutputPlugins.GraphicalDash.MMF;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash.BitmapDisplay.MMF
{
    public class RemoteAsetekMMFManager : RemoteDisplayManagerBase<AsetekMMFService, AsetekMMFSettings, SteeringWheelIdentifier?>
    {
        public RemoteAsetekMMFManager(AsetekMMFSettings settings) : base(800, 480, "MMF", settings, 300, 60)
        {

        }
        public override int GetBufferSize(SteeringWheelIdentifier? displayinfo)
        {
            // The size ignores the model and is always 800 × 480 × 4 = 1,536,000 bytes.
            return 800*480*4;
        }
        protected override Size GetCurrentSize(SteeringWheelIdentifier? CurrentModel)
        {
            return new Size(800, 480);
        }

        protected override unsafe void SendBitmap(byte[] bmp, int width, int height,bool flipDisplay)
        {
            fixed (byte* sourcePointer = bmp)
            {
                // Copies width × height × 4 bytes from the pinned frame, so an 800 by 480 frame
                // fills the whole buffer.
                SetMMFContent((IntPtr)sourcePointer, width*height*4);
            }

            Draw();
        }

        public override bool SendNoPicture => true;
    }
}
