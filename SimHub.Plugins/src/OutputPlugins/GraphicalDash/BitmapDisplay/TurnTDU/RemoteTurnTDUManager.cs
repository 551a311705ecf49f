/*
 * Sends each 800 by 480 frame to a remote display service. SendBitmap pins the 32-bit pixel array,
 * copies width*height*4 bytes into shared memory through SetMMFContent, then calls Draw. The
 * 1536000 returned by GetBufferSize is 800*480*4, and flipDisplay is ignored.
 */
using SimHub.BitmapDisplay.Turn;
using SimHub.Plugins.OutputPlugins.GraphicalDash.TurnDDU;
using System.Drawing;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash.BitmapDisplay.TurnTDU
{
    public class RemoteTurnTDUManager : RemoteDisplayManagerBase<TurnTDU5Service, TurnTDUSettings, object>
    {
        public RemoteTurnTDUManager(TurnTDUSettings settings) : base(800, 480, "Turn TDU5", settings, 300, 60)
        {
        }

        public override int GetBufferSize(object displayinfo)
        {
            return 1536000;
        }

        protected override Size GetCurrentSize(object CurrentModel)
        {
            return new Size(800, 480);
        }

        unsafe protected override void SendBitmap(byte[] bmp, int width, int height, bool flipDisplay)
        {
            fixed (byte* pinnedPointer = &bmp[0])
            {
                SetMMFContent((System.IntPtr)pinnedPointer, width * height * 4);
            }
            Draw();
        }
    }
}
