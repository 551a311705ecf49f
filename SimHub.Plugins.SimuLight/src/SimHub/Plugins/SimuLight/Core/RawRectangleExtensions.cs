/*
 * Pixel-sampling helpers for a locked 32-bit BitmapData in blue, green, red, alpha byte order,
 * plus rectangle size and bounds checks. Every sampler walks the rectangle with raw pointers,
 * visiting every stepY-th row and Width / stepX columns per row, and reads without bounds checks,
 * so callers must pass a rectangle that lies inside the locked buffer, which is what
 * IsCaptureAreaValid tests. GetAmbientColorOfRect works in linear light and trims luminance
 * outliers; the other two average raw bytes or HSL luminosity directly.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Linq;
using SharpDX.Mathematics.Interop;
using RawRectangle = SharpDX.Mathematics.Interop.RawRectangle;
using System.Windows.Media;
using Color = System.Windows.Media.Color;

namespace SimHub.Plugins.SimuLight.Core
{
    static class RawRectangleExtensions
    {
        public static int GetWidth(this RawRectangle rect)
        {
            // Example: Left 10 and Right 30 give 20; an inverted rectangle gives a negative width.
            return rect.Right - rect.Left;
        }

        public static int GetHeight(this RawRectangle rect)
        {
            return rect.Bottom - rect.Top;
        }

        // A rectangle is valid when it sits inside the capture buffer (left/top >= 0, right/bottom <= capture
        // dims) and has a positive extent.
        public static bool IsCaptureAreaValid(this Rectangle rect, int captureWidth, int captureHeight)
        {
            if (rect.Left < 0) return false;
            if (rect.Top < 0) return false;
            if (rect.Bottom > captureHeight) return false;
            // Example: for a 1920×1080 capture, a rectangle at x 1900 with width 40 ends at 1940
            // and is rejected.
            if (rect.Right > captureWidth) return false;
            if (rect.Width <= 0) return false;
            if (rect.Height <= 0) return false;
            return true;
        }

        // Inverse sRGB transfer function baked into a 256-entry lookup table, so the sampling loops convert
        // 8-bit sRGB values to linear intensity without calling Math.Pow per pixel.
        private static readonly float[] _srgbToLinear = InitSrgbToLinearLut();

        private static float[] InitSrgbToLinearLut()
        {
            var lut = new float[256];
            for (int i = 0; i < 256; i++)
            {
                float s = i / 255.0f;
                // Example: i = 128 gives s ≈ 0.502 and about 0.216 linear, while i = 10 lies on
                // the straight segment and gives about 0.0030.
                lut[i] = s <= 0.04045f
                    ? s / 12.92f
                    : (float)Math.Pow((s + 0.055f) / 1.055f, 2.4);
            }
            return lut;
        }

        // Encodes a linear intensity in [0, 1] back to an 8-bit sRGB byte, clamped at both ends.
        private static byte LinearToSrgbByte(float l)
        {
            if (l < 0f) l = 0f; else if (l > 1f) l = 1f;
            // Example: linear 0.5 encodes to about 0.735, stored as 188, so averaging in linear
            // light brightens mixes compared with averaging bytes.
            float s = l <= 0.0031308f
                ? 12.92f * l
                : 1.055f * (float)Math.Pow(l, 1.0 / 2.4) - 0.055f;
            // The second clamp absorbs float rounding at the top of the curve before scaling to
            // 0..255 with round-half-up.
            if (s < 0f) s = 0f; else if (s > 1f) s = 1f;
            return (byte)(s * 255.0f + 0.5f);
        }

        private static float Clamp01(float v)
        {
            if (v < 0f) return 0f;
            if (v > 1f) return 1f;
            return v;
        }

        public static unsafe Color GetAmbientColorOfRect(this System.Drawing.Imaging.BitmapData bd, Rectangle rect, int stepY, int stepX, float trimFraction = 0.08f, float blackCutLinear = 0.002f)
        {
            
            if (rect.Width <= 0 || rect.Height <= 0)
            {
                return System.Windows.Media.Colors.Black;
            }

            // Guard against zero or negative steps.
            stepX = Math.Max(1, stepX);
            stepY = Math.Max(1, stepY);

            // stackalloc keeps the 256-bin luminance histogram on the stack.
            Span<int> hist = stackalloc int[256];
            int used = 0;

            // Trailing columns that do not fill a whole step are skipped: width 100 with stepX 8
            // samples 12 columns, and a rectangle narrower than one step returns black.
            int columnsPerRow = rect.Width / stepX;
            if (columnsPerRow <= 0)
            {
                return System.Windows.Media.Colors.Black;
            }
            int pixelStride = stepX * 4;

            // First pass: build the luminance histogram of the sampled pixels (BGRA layout).
            for (int y = rect.Top; y < rect.Bottom; y += stepY)
            {
                // Each row starts from Scan0 plus Stride × y, so padded rows are handled, then
                // moves 4 bytes per pixel to the left edge.
                byte* ptr = (byte*)bd.Scan0 + bd.Stride * y + 4 * rect.Left;
                for (int g = 0; g < columnsPerRow; g++)
                {
                    byte b = *ptr;
                    byte gr = ptr[1];
                    byte r = ptr[2];

                    float rl = _srgbToLinear[r];
                    float gl = _srgbToLinear[gr];
                    float bl = _srgbToLinear[b];
                    float lum = 0.2126f * rl + 0.7152f * gl + 0.0722f * bl;
                    // Rec. 709 luminance of the linear channels, rounded into one of 256 buckets,
                    // so bucket i holds values within half a bucket of i / 255.
                    int bucket = (int)(Clamp01(lum) * 255.0f + 0.5f);
                    ++hist[bucket];
                    ++used;

                    ptr += pixelStride;
                }
            }

            if (used == 0)
            {
                return System.Windows.Media.Colors.Black;
            }

            // Example with the default 0.08 and 1000 samples: lowTrim 80 and highTrim 920, so the
            // kept band runs from the 8th to the 92nd percentile bucket. With fewer than 13
            // samples lowTrim is 0 and percLow is bucket 0.
            int lowTrim = (int)(trimFraction * used);
            int highTrim = (int)((1f - trimFraction) * used);

            int cum = 0;
            int percLow = 0;
            int percHigh = 255;
            for (int i = 0; i < 256; i++)
            {
                cum += hist[i];
                if (cum >= lowTrim) { percLow = i; break; }
            }
            cum = 0;
            for (int i = 0; i < 256; i++)
            {
                cum += hist[i];
                if (cum >= highTrim) { percHigh = i; break; }
            }

            float lower = percLow / 255.0f;
            float upper = percHigh / 255.0f;
            // Widening by one bucket on each side keeps pixels whose luminance lies in the edge
            // buckets but just beyond their centre values.
            lower = Math.Max(0f, lower - (1.0f / 255.0f));
            upper = Math.Min(1f, upper + (1.0f / 255.0f));

            // A region whose upper percentile is at most 2 (out of 255) is treated as black: the black cut is
            // disabled there so its pixels are not all rejected.
            float blackCut = percHigh <= 2 ? 0f : blackCutLinear;

            double sumR = 0, sumG = 0, sumB = 0;
            int n = 0;

            for (int ry = rect.Top; ry < rect.Bottom; ry += stepY)
            {
                byte* ptr = (byte*)bd.Scan0 + bd.Stride * ry + 4 * rect.Left;
                for (int x = 0; x < columnsPerRow; x++)
                {
                    byte b = *ptr;
                    byte gr = ptr[1];
                    byte r = ptr[2];

                    float rl = _srgbToLinear[r];
                    float gl = _srgbToLinear[gr];
                    float bl = _srgbToLinear[b];
                    float lum = 0.2126f * rl + 0.7152f * gl + 0.0722f * bl;

                    // Kept pixels are summed in linear light; anything below the black cut or
                    // outside the widened band is left out.
                    if (lum >= blackCut && lum >= lower && lum <= upper)
                    {
                        sumR += rl;
                        sumG += gl;
                        sumB += bl;
                        ++n;
                    }

                    ptr += pixelStride;
                }
            }

            if (n == 0)
            {
                // When every sample was filtered out, the plain linear mean of all samples is
                // returned instead of black.
                double uR = 0, uG = 0, uB = 0;
                int total = 0;
                for (int y = rect.Top; y < rect.Bottom; y += stepY)
                {
                    byte* ptr2 = (byte*)bd.Scan0 + bd.Stride * y + 4 * rect.Left;
                    for (int g = 0; g < columnsPerRow; g++)
                    {
                        uR += _srgbToLinear[ptr2[2]];
                        uG += _srgbToLinear[ptr2[1]];
                        uB += _srgbToLinear[ptr2[0]];
                        ++total;
                        ptr2 += pixelStride;
                    }
                }
                if (total == 0)
                {
                    return System.Windows.Media.Colors.Black;
                }
                byte uFr = LinearToSrgbByte((float)(uR / total));
                byte uFg = LinearToSrgbByte((float)(uG / total));
                byte uFb = LinearToSrgbByte((float)(uB / total));
                return Color.FromRgb(uFr, uFg, uFb);
            }

            float avgRl = (float)(sumR / n);
            float avgGl = (float)(sumG / n);
            float avgBl = (float)(sumB / n);

            // Re-encode the linear average once into sRGB.
            byte fr = LinearToSrgbByte((float)avgRl);
            byte fg = LinearToSrgbByte((float)avgGl);
            byte fb = LinearToSrgbByte((float)avgBl);
            return Color.FromRgb(fr, fg, fb);
        }

        public static Color GetAverageColorOfRectangularRegion(this System.Drawing.Imaging.BitmapData bitmapData, Rectangle spotRectangle, int stepy, int stepx, bool square)
        {
            int avgb, avgg, avgr, count;
            bitmapData.GetAverageOfRectangularRegion(spotRectangle, stepy, stepx, out avgr, out avgg, out avgb, out count, square);
            if (count > 0)
            {
                // With square set, the inputs are means of squared bytes, so the square root gives
                // a root mean square truncated to a byte: samples 0 and 200 give √20000 ≈ 141
                // rather than the plain mean 100.
                return square ? Color.FromRgb((byte)Math.Sqrt(avgr), (byte)Math.Sqrt(avgg), (byte)Math.Sqrt(avgb)) : Color.FromRgb((byte)avgr, (byte)avgg, (byte)avgb);
            }
            else
            {
                // count is 0 when the rectangle is narrower than one step or has no rows.
                return System.Windows.Media.Colors.Black;
            }
        }

        private static unsafe void GetAverageOfRectangularRegion(this System.Drawing.Imaging.BitmapData bitmapData, Rectangle spotRectangle, int stepy, int stepx, out int sumR, out int sumG, out int sumB, out int count, bool square)
        {

            sumR = 0;
            sumG = 0;
            sumB = 0;
            count = 0;
            long totalR = 0, totalG = 0, totalB = 0;

            // Unlike GetAmbientColorOfRect, steps are not clamped here, so stepy and stepx must be
            // positive.
            int columnsPerRow = spotRectangle.Width / stepx;
            int pixelStride = stepx * 4;

            for (int y = spotRectangle.Top; y < spotRectangle.Bottom; y += stepy)
            {
                byte* ptr = (byte*)bitmapData.Scan0 + bitmapData.Stride * y + 4 * spotRectangle.Left;
                for (int x = 0; x < columnsPerRow; x++)
                {
                    // Squared values reach 65025 per channel sample, so the totals are kept
                    // in long.
                    totalB += square ? ptr[0] * ptr[0] : ptr[0];
                    totalG += square ? ptr[1] * ptr[1] : ptr[1];
                    totalR += square ? ptr[2] * ptr[2] : ptr[2];
                    ptr += pixelStride;
                }
                // count is rows visited × columnsPerRow: height 10 with stepy 3 visits rows Top,
                // Top+3, Top+6 and Top+9, and width 20 with stepx 5 gives 4 columns, so 16
                // samples.
                count += columnsPerRow;
            }

            // The outputs hold the per-sample integer averages of the totals.
            if (count > 0)
            {
                sumR = (int)(totalR / count);
                sumG = (int)(totalG / count);
                sumB = (int)(totalB / count);
            }
        }

        public static unsafe double GetAverageLuminosityOfRectangularRegion(this System.Drawing.Imaging.BitmapData bitmapData, Rectangle spotRectangle, int stepy, int stepx)
        {

            double avgLum = 0;
            int count = 0;

            // Same sampling grid as the colour average, but each sample goes through HSLColor and
            // only its Luminosity is accumulated.
            int columnsPerRow = spotRectangle.Width / stepx;
            int pixelStride = stepx * 4;

            for (int y = spotRectangle.Top; y < spotRectangle.Bottom; y += stepy)
            {
                byte* ptr = (byte*)bitmapData.Scan0 + bitmapData.Stride * y + 4 * spotRectangle.Left;
                for (int x = 0; x < columnsPerRow; x++)
                {
                    TaltaZa.HSLColor color = new TaltaZa.HSLColor(ptr[2], ptr[1], ptr[0]);
                    avgLum += color.Luminosity;
                    ptr += pixelStride;
                }
                count += columnsPerRow;
            }

            if (count == 0)
            {
                // An empty grid yields 0 rather than dividing by zero.
                return 0;
            }

            return avgLum / count;
        }
    }
}
