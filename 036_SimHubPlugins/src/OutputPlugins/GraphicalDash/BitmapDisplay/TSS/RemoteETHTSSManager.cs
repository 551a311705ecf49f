using System.Drawing;
using System.Drawing.Imaging;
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

        protected override void SendBitmap(Bitmap bmp, bool flipDisplay)
        {
            // Locking as 32bppArgb gives 4 bytes per pixel, whatever the bitmap's own format.
            var bits = bmp.LockBits(new Rectangle(0, 0, bmp.Width, bmp.Height), ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
            try
            {
                // Width × height × 4 bytes must fit the 2457600 buffer size.
                SetMMFContent(bits.Scan0,bmp.Width * bmp.Height * 4);
                Draw();
            }
            finally
            {
                // Unlock even if copying or drawing throws, so the bitmap stays usable.
                bmp.UnlockBits(bits);
            }
        }
    }
}
