/*
 * Drives a fixed 1024 × 600 remote display: each frame is copied into the base's buffer and then
 * drawn, with size and buffer length the same whatever model or display info is passed.
 */
using System.Drawing;
using SimHub.BitmapDisplay.EthTSS;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash.BitmapDisplay.TSS
{
    public class RemoteETHTSSManager : RemoteDisplayManagerBase<EthTSSService, ETHTSSSettings, object>
    {
        public RemoteETHTSSManager(ETHTSSSettings settings) : base(1024, 600, "ETHTSS", settings, 300, 25)
        {
        }

        public override int GetBufferSize(object displayinfo)
        {
            // 1024 × 600 pixels × 4 bytes = 2457600, one 32-bit frame.
            return 2457600;
        }

        protected override Size GetCurrentSize(object CurrentModel)
        {
            return new Size(1024, 600);
        }

        protected override void SendBitmap(byte[] bmp, int width, int height, bool flipDisplay)
        {
            // Width × height × 4 bytes must fit the 2457600 buffer size.
            SetMMFContent(bmp, width * height * 4);
            // Draw comes after SetMMFContent so that it shows the frame just written.
            Draw();
        }
    }
}
