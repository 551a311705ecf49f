using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.InteropServices;

namespace TaltaZa.PngQuantitizer
{
    /// <summary>
    /// Reduces a 32-bit image to an 8-bit paletted one (up to 256 colours, alpha kept) with Wu's
    /// colour quantizer: the ARGB histogram, at 16 levels a channel, is split into boxes along the
    /// cut that most reduces the colour variance, and each box gives one palette colour.
    /// </summary>
    public class WuQuantizer : IWuQuantizer
    {
        /// <summary>
        /// Upper bound on palette size, which is also the most an 8bpp indexed bitmap can hold.
        /// </summary>
        private const int MaxColors = 256;
        /// <summary>
        /// Each channel keeps its top 4 bits, so 16 levels a channel.
        /// </summary>
        private const int Shift = 4;
        /// <summary>
        /// 17 cells a side: index 0 is an empty border so that running sums and box volumes can
        /// read the cell before level 1 without a bounds check.
        /// </summary>
        private const int Side = (256 >> Shift) + 1;

        /// <summary>
        /// A box in the histogram: each lower bound is exclusive and each upper bound inclusive, so
        /// (0, 16] covers all 16 levels.
        /// </summary>
        private sealed class Box
        {
            public int A0, A1, R0, R1, G0, G1, B0, B1;

            public int Get0(int dim) => dim == 0 ? A0 : dim == 1 ? R0 : dim == 2 ? G0 : B0;
            public int Get1(int dim) => dim == 0 ? A1 : dim == 1 ? R1 : dim == 2 ? G1 : B1;

            public void Set0(int dim, int value) { if (dim == 0) A0 = value; else if (dim == 1) R0 = value; else if (dim == 2) G0 = value; else B0 = value; }
            public void Set1(int dim, int value) { if (dim == 0) A1 = value; else if (dim == 1) R1 = value; else if (dim == 2) G1 = value; else B1 = value; }

            /// <summary>
            /// Shallow copy; all fields are ints, so the copy is fully independent.
            /// </summary>
            public Box Copy() => (Box)MemberwiseClone();
        }

        /// <summary>
        /// The cumulative moments of the histogram: pixel count, channel sums and sum of squares.
        /// </summary>
        private sealed class Moments
        {
            /// <summary>
            /// 17^4 = 83,521 cells an array; the six arrays take about 4 MB for every image.
            /// </summary>
            public readonly long[,,,] W = new long[Side, Side, Side, Side];
            public readonly long[,,,] A = new long[Side, Side, Side, Side];
            public readonly long[,,,] R = new long[Side, Side, Side, Side];
            public readonly long[,,,] G = new long[Side, Side, Side, Side];
            public readonly long[,,,] B = new long[Side, Side, Side, Side];
            public readonly double[,,,] M2 = new double[Side, Side, Side, Side];
        }

        /// <summary>
        /// Compresses an image to a paletted PNG; the input is any image format GDI+ reads.
        /// </summary>
        public static byte[] OptimizetoPng(byte[] image)
        {
            using (var input = new MemoryStream(image))
            using (var source = Image.FromStream(input))
            using (var argb = new Bitmap(source.Width, source.Height, PixelFormat.Format32bppArgb))
            {
                using (var g = Graphics.FromImage(argb))
                {
                    // Drawing into a 32bpp ARGB bitmap turns any source format (indexed, 24bpp,
                    // CMYK) into one layout for ReadPixels; the explicit rectangle keeps the pixel
                    // size whatever DPI the source has.
                    g.DrawImage(source, new Rectangle(0, 0, source.Width, source.Height));
                }
                using (var quantized = new WuQuantizer().QuantizeImage(argb))
                using (var output = new MemoryStream())
                {
                    quantized.Save(output, ImageFormat.Png);
                    return output.ToArray();
                }
            }
        }

        /// <summary>
        /// Pipeline order matters: the moments must be cumulative before boxes are cut, and tags
        /// are filled only after all cuts.
        /// </summary>
        public Image QuantizeImage(Bitmap image)
        {
            var pixels = ReadPixels(image);
            var moments = BuildMoments(pixels);
            var lookups = SplitIntoColors(moments, out var tags);
            var palette = MapPixels(pixels, lookups, tags);
            return WriteIndexed(image.Width, image.Height, palette);
        }

        private static Pixel[] ReadPixels(Bitmap image)
        {
            var pixels = new Pixel[image.Width * image.Height];
            var data = image.LockBits(new Rectangle(0, 0, image.Width, image.Height), ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
            try
            {
                var row = new byte[image.Width * 4];
                for (int y = 0; y < image.Height; y++)
                {
                    // Rows are copied one at a time because Stride can differ from Width * 4.
                    Marshal.Copy(data.Scan0 + y * data.Stride, row, 0, row.Length);
                    for (int x = 0; x < image.Width; x++)
                    {
                        // Memory order of 32bppArgb is B, G, R, A.
                        pixels[y * image.Width + x] = new Pixel(row[x * 4 + 3], row[x * 4 + 2], row[x * 4 + 1], row[x * 4]);
                    }
                }
            }
            finally
            {
                image.UnlockBits(data);
            }
            return pixels;
        }

        /// <summary>
        /// Maps 0..255 to 1..16, e.g. 200 &gt;&gt; 4 = 12, so cell 13; MapPixels must use the same
        /// mapping as BuildMoments.
        /// </summary>
        private static int Index(byte channel) => (channel >> Shift) + 1;

        private static Moments BuildMoments(Pixel[] pixels)
        {
            var m = new Moments();
            foreach (var p in pixels)
            {
                int a = Index(p.Alpha), r = Index(p.Red), g = Index(p.Green), b = Index(p.Blue);
                m.W[a, r, g, b]++;
                m.A[a, r, g, b] += p.Alpha;
                m.R[a, r, g, b] += p.Red;
                m.G[a, r, g, b] += p.Green;
                m.B[a, r, g, b] += p.Blue;
                // Sum of squares of all four channels, needed later for the variance of a box.
                m.M2[a, r, g, b] += (double)p.Alpha * p.Alpha + (double)p.Red * p.Red + (double)p.Green * p.Green + (double)p.Blue * p.Blue;
            }
            // Running sums along each axis in turn make every cell hold the total of the box from
            // the origin to it.
            for (int dim = 0; dim < 4; dim++)
            {
                // Loops start at 1 so the index-0 border planes stay zero.
                for (int a = 1; a < Side; a++)
                for (int r = 1; r < Side; r++)
                for (int g = 1; g < Side; g++)
                for (int b = 1; b < Side; b++)
                {
                    int pa = a - (dim == 0 ? 1 : 0), pr = r - (dim == 1 ? 1 : 0), pg = g - (dim == 2 ? 1 : 0), pb = b - (dim == 3 ? 1 : 0);
                    m.W[a, r, g, b] += m.W[pa, pr, pg, pb];
                    m.A[a, r, g, b] += m.A[pa, pr, pg, pb];
                    m.R[a, r, g, b] += m.R[pa, pr, pg, pb];
                    m.G[a, r, g, b] += m.G[pa, pr, pg, pb];
                    m.B[a, r, g, b] += m.B[pa, pr, pg, pb];
                    m.M2[a, r, g, b] += m.M2[pa, pr, pg, pb];
                }
            }
            return m;
        }

        /// <summary>
        /// Sum of a moment over the box (lower bounds exclusive), by inclusion and exclusion over
        /// its sixteen corners.
        /// </summary>
        private static double Volume(Box box, Func<int, int, int, int, double> moment)
        {
            double sum = 0;
            for (int corner = 0; corner < 16; corner++)
            {
                // A set bit picks the exclusive lower bound of that axis; corners with an odd
                // count of lower bounds are subtracted. In one dimension this reduces to M[A1] -
                // M[A0].
                int a = (corner & 1) != 0 ? box.A0 : box.A1;
                int r = (corner & 2) != 0 ? box.R0 : box.R1;
                int g = (corner & 4) != 0 ? box.G0 : box.G1;
                int b = (corner & 8) != 0 ? box.B0 : box.B1;
                int lowers = ((corner & 1) + ((corner >> 1) & 1) + ((corner >> 2) & 1) + ((corner >> 3) & 1));
                double value = moment(a, r, g, b);
                sum += (lowers % 2 == 0) ? value : -value;
            }
            return sum;
        }

        private struct Sums
        {
            public double W, A, R, G, B;

            /// <summary>
            /// Squared length of the channel sum divided by the count, i.e. count times squared
            /// mean; zero for an empty box.
            /// </summary>
            public double Spread => W == 0 ? 0 : (A * A + R * R + G * G + B * B) / W;
        }

        private static Sums SumsOf(Box box, Moments m)
        {
            return new Sums
            {
                W = Volume(box, (a, r, g, b) => m.W[a, r, g, b]),
                A = Volume(box, (a, r, g, b) => m.A[a, r, g, b]),
                R = Volume(box, (a, r, g, b) => m.R[a, r, g, b]),
                G = Volume(box, (a, r, g, b) => m.G[a, r, g, b]),
                B = Volume(box, (a, r, g, b) => m.B[a, r, g, b]),
            };
        }

        private static double Variance(Box box, Moments m)
        {
            var sums = SumsOf(box, m);
            if (sums.W == 0)
            {
                return 0;
            }
            // Sum of squares minus count times squared mean: the total squared error of the box's
            // pixels about their mean colour.
            return Volume(box, (a, r, g, b) => m.M2[a, r, g, b]) - sums.Spread;
        }

        /// <summary>
        /// The best cut of the box along one axis: the position whose two halves keep the most of
        /// the colour spread (so leave the least variance); no position when no cut splits it.
        /// </summary>
        private static CubeCut Maximize(Box box, int dim, Sums whole, Moments m)
        {
            byte? position = null;
            float best = 0;
            // Cuts run strictly inside the bounds so that each half keeps at least one cell; a box
            // one cell wide on this axis has no cut.
            for (int cut = box.Get0(dim) + 1; cut < box.Get1(dim); cut++)
            {
                var lower = box.Copy();
                lower.Set1(dim, cut);
                var half = SumsOf(lower, m);
                if (half.W == 0)
                {
                    continue;
                }
                var other = new Sums { W = whole.W - half.W, A = whole.A - half.A, R = whole.R - half.R, G = whole.G - half.G, B = whole.B - half.B };
                if (other.W == 0)
                {
                    continue;
                }
                // The box's sum of squares is fixed, so the cut with the largest summed spread
                // leaves the least variance in the two halves.
                var value = (float)(half.Spread + other.Spread);
                if (value > best)
                {
                    best = value;
                    // The cut is at most 16, so it fits in a byte.
                    position = (byte)cut;
                }
            }
            return new CubeCut(position, best);
        }

        private static bool Cut(Box first, Box second, Moments m)
        {
            var whole = SumsOf(first, m);
            int bestDim = -1;
            CubeCut best = new CubeCut(null, 0);
            for (int dim = 0; dim < 4; dim++)
            {
                var cut = Maximize(first, dim, whole, m);
                // Only axes with a real cut count; among them the largest value wins, the first
                // axis on a tie.
                if (cut.Position.HasValue && (bestDim < 0 || cut.Value > best.Value))
                {
                    best = cut;
                    bestDim = dim;
                }
            }
            if (bestDim < 0)
            {
                return false;
            }
            // Second must take first's bounds before first is shrunk; then first keeps (lo, cut]
            // and second keeps (cut, hi].
            second.A0 = first.A0; second.A1 = first.A1; second.R0 = first.R0; second.R1 = first.R1;
            second.G0 = first.G0; second.G1 = first.G1; second.B0 = first.B0; second.B1 = first.B1;
            first.Set1(bestDim, best.Position.Value);
            second.Set0(bestDim, best.Position.Value);
            return true;
        }

        private static bool IsSingleCell(Box box) =>
            box.A1 - box.A0 <= 1 && box.R1 - box.R0 <= 1 && box.G1 - box.G0 <= 1 && box.B1 - box.B0 <= 1;

        /// <summary>
        /// Splits the histogram into at most 256 boxes, always cutting the box of largest
        /// variance, and returns one colour a box; tags gives the box of each histogram cell.
        /// </summary>
        private static LookupData SplitIntoColors(Moments m, out int[,,,] tags)
        {
            var boxes = new Box[MaxColors];
            var variances = new double[MaxColors];
            // The first box spans the whole histogram, (0, 16] on every axis.
            boxes[0] = new Box { A1 = Side - 1, R1 = Side - 1, G1 = Side - 1, B1 = Side - 1 };
            int count = 1;
            int next = 0;
            while (count < MaxColors)
            {
                boxes[count] = new Box();
                if (Cut(boxes[next], boxes[count], m))
                {
                    // A single-cell box cannot be cut, so a zero variance keeps it from being
                    // picked again.
                    variances[next] = IsSingleCell(boxes[next]) ? 0 : Variance(boxes[next], m);
                    variances[count] = IsSingleCell(boxes[count]) ? 0 : Variance(boxes[count], m);
                    count++;
                }
                else
                {
                    // A box that could not be cut gets variance 0 so the search below moves on to
                    // another box.
                    variances[next] = 0;
                }

                next = 0;
                for (int i = 1; i < count; i++)
                {
                    if (variances[i] > variances[next])
                    {
                        next = i;
                    }
                }
                // Stops early once every box is a single cell, uncuttable or of zero variance.
                if (variances[next] <= 0)
                {
                    break;
                }
            }

            var lookups = new LookupData(Side);
            tags = lookups.Tags;
            for (int k = 0; k < count; k++)
            {
                var box = boxes[k];
                var sums = SumsOf(box, m);
                // Boxes without pixels give no palette colour.
                if (sums.W <= 0)
                {
                    continue;
                }
                lookups.Lookups.Add(new Lookup
                {
                    Alpha = (int)Math.Round(sums.A / sums.W),
                    Red = (int)Math.Round(sums.R / sums.W),
                    Green = (int)Math.Round(sums.G / sums.W),
                    Blue = (int)Math.Round(sums.B / sums.W),
                });
                // Empty boxes are skipped, so the palette index can be lower than the box index k.
                int index = lookups.Lookups.Count - 1;
                for (int a = box.A0 + 1; a <= box.A1; a++)
                for (int r = box.R0 + 1; r <= box.R1; r++)
                for (int g = box.G0 + 1; g <= box.G1; g++)
                for (int b = box.B0 + 1; b <= box.B1; b++)
                {
                    tags[a, r, g, b] = index;
                }
            }
            return lookups;
        }

        private static QuantizedPalette MapPixels(Pixel[] pixels, LookupData lookups, int[,,,] tags)
        {
            var palette = new QuantizedPalette(pixels.Length);
            foreach (var lookup in lookups.Lookups)
            {
                palette.Colors.Add(Color.FromArgb(lookup.Alpha, lookup.Red, lookup.Green, lookup.Blue));
            }
            for (int i = 0; i < pixels.Length; i++)
            {
                var p = pixels[i];
                // Each pixel takes the palette index of the box its histogram cell fell into.
                palette.PixelIndex[i] = tags[Index(p.Alpha), Index(p.Red), Index(p.Green), Index(p.Blue)];
            }
            return palette;
        }

        private static Image WriteIndexed(int width, int height, QuantizedPalette palette)
        {
            var result = new Bitmap(width, height, PixelFormat.Format8bppIndexed);
            // Bitmap.Palette returns a copy; the edited copy has to be assigned back to take
            // effect.
            var entries = result.Palette;
            for (int i = 0; i < entries.Entries.Length; i++)
            {
                // Unused entries are filled with transparent black.
                entries.Entries[i] = i < palette.Colors.Count ? palette.Colors[i] : Color.FromArgb(0, 0, 0, 0);
            }
            result.Palette = entries;

            var data = result.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.WriteOnly, PixelFormat.Format8bppIndexed);
            try
            {
                var row = new byte[width];
                for (int y = 0; y < height; y++)
                {
                    for (int x = 0; x < width; x++)
                    {
                        row[x] = (byte)palette.PixelIndex[y * width + x];
                    }
                    // Written row by row because the 8bpp Stride is padded to a multiple of 4
                    // bytes.
                    Marshal.Copy(row, 0, data.Scan0 + y * data.Stride, width);
                }
            }
            finally
            {
                result.UnlockBits(data);
            }
            return result;
        }
    }
}
