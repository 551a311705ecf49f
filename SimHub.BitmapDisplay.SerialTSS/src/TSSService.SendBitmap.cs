using System;
using System.Runtime.InteropServices;

namespace SimHub.BitmapDisplay.SerialTSS
{
    public partial class TSSService
    {
        /// <summary>
        /// Rows per dirty region: the frame is compared and sent in bands of this height.
        /// </summary>
        private const int DirtyRegionSize = 16;

        private byte[] DirtyRegions = null;

        /// <summary>
        /// Converts the BGRA frame to 565 into SendBuffer, where the converter marks each band of
        /// DirtyRegionSize rows that differs from the frame sent before, then sends only those bands.
        /// </summary>
        private unsafe void SendBitmap2(IntPtr source, bool flip, int width, int height)
        {
            var regions = (height + DirtyRegionSize - 1) / DirtyRegionSize;
            if (SendBuffer == null || SendBuffer.Length != width * height * 2)
            {
                // A new buffer holds no earlier frame, so every band comes out dirty.
                SendBuffer = new byte[width * height * 2];
                CopyBitmap = new byte[width * DirtyRegionSize * 2];
                DirtyRegions = new byte[regions];
            }

            fixed (byte* target = SendBuffer)
            fixed (byte* dirty = DirtyRegions)
            {
                ToTSS_565WithDirtyRegions(source, width, height, flip, (IntPtr)target, DirtyRegionSize, (IntPtr)dirty);
            }

            for (int r = 0; r < regions; r++)
            {
                if (DirtyRegions[r] == 0)
                {
                    continue;
                }
                var y = r * DirtyRegionSize;
                var bandHeight = Math.Min(DirtyRegionSize, height - y);
                Buffer.BlockCopy(SendBuffer, y * width * 2, CopyBitmap, 0, bandHeight * width * 2);
                OpenedDisplay.SendRawPixels(CopyBitmap, 0, (short)y, (short)width, (short)bandHeight);
            }
        }
    }
}
