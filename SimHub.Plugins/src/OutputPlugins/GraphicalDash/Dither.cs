namespace SimHub.Plugins.OutputPlugins.GraphicalDash
{
    /// <summary>
    /// Ordered (4x4 Bayer) dithering of a 32-bit frame for screens that show 15-bit colour: each channel is
    /// brought to 5 bits with the threshold of its pixel's place in the matrix, so flat gradients do not band.
    /// The result stays 32-bit (the 5 bits spread back over 8), alpha is kept.
    /// </summary>
    public static class Dither
    {
        private static readonly int[] Bayer4 = { 0, 8, 2, 10, 12, 4, 14, 6, 3, 11, 1, 9, 15, 7, 13, 5 };

        public static unsafe void makeDitherBayerRgb15bpp(byte* src, byte* dst, int width, int height)
        {
            for (int y = 0; y < height; y++)
            {
                for (int x = 0; x < width; x++)
                {
                    // One step of 5 bits is 8 levels of 8 bits; the threshold spreads 0..7 over the matrix.
                    int threshold = Bayer4[(y & 3) * 4 + (x & 3)] / 2;
                    int i = (y * width + x) * 4;
                    for (int c = 0; c < 3; c++)
                    {
                        int v = (src[i + c] + threshold) >> 3;
                        if (v > 31) v = 31;
                        dst[i + c] = (byte)((v << 3) | (v >> 2));
                    }
                    dst[i + 3] = src[i + 3];
                }
            }
        }
    }
}
