/*
 * Measures a PNG's alpha channel: it finds the box enclosing pixels above an alpha threshold,
 * derives margins around that box, checks for see-through pixels inside it, and can write a copy
 * cropped to the box. Analyze opens the file and runs the bounding-box scan first. Only when a box
 * exists does it go on to the margins, the inner scan and the optional crop. Both scans lock the
 * bitmap, read the fourth byte of each pixel as alpha and unlock in finally blocks.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
namespace SimHub.Plugins.Devices.Registry.DescriptorBuilder
{
    /// <summary>
    /// Filled in by Analyze; margins, percentages and the cropping flag stay at zero or false when
    /// no content box was found.
    /// </summary>
    public class ImageQualityResult : INotifyPropertyChanged
    {
        public int Width { get; set; }
        public int Height { get; set; }
        public bool HasTransparency { get; set; }
        public bool HasInnerTransparency { get; set; }
        public bool IsProperlyCropped { get; set; }
        public int MinCropMarginPx { get; set; }
        public double HorizontalCropMarginPercent { get; set; }
        public double VerticalCropMarginPercent { get; set; }
        public double MinCropMarginPercent { get; set; }
        public Rectangle? ContentBounds { get; set; }

        public event PropertyChangedEventHandler PropertyChanged;

        public override string ToString()
        {
            return $"Size: {Width}x{Height}, Transparent: {HasTransparency}, InnerTransparent: {HasInnerTransparency}, "
                   + $"ProperlyCropped: {IsProperlyCropped}, MarginPx: {MinCropMarginPx}, "
                   + $"H%: {HorizontalCropMarginPercent:F2}, V%: {VerticalCropMarginPercent:F2}, Min%: {MinCropMarginPercent:F2}, "
                   + $"Bounds: {ContentBounds}";
        }
    }
    public static class ImageQualityAnalyzer
    {
        /// <summary>
        /// Analyze PNG with alpha transparency. Returns info about transparency and cropping.
        /// If autoCrop = true and not properly cropped → saves corrected PNG as name_cropped.png
        /// </summary>
        public static ImageQualityResult Analyze(string path, bool autoCrop = false, byte alphaThreshold = 10)
        {
            if (!File.Exists(path))
                throw new FileNotFoundException(path);
            using (var bmp = new Bitmap(path))
            {
                var result = new ImageQualityResult
                {
                    Width = bmp.Width,
                    Height = bmp.Height,
                };
                var content = ComputeNonTransparentBoundingBox(bmp, alphaThreshold);
                result.ContentBounds = content;
                // With a box, the image counts as transparent when the box is smaller than the
                // full image; without one, the pixel format alone decides.
                result.HasTransparency = content.HasValue
                    ? content.Value != new Rectangle(0, 0, bmp.Width, bmp.Height)
                    : ((bmp.PixelFormat & PixelFormat.Alpha) != 0 || bmp.PixelFormat == PixelFormat.Format32bppArgb);
                // No box means either a format without alpha or every pixel at or below the
                // threshold; margins stay zero and IsProperlyCropped stays false.
                if (!content.HasValue)
                    return result;
                var r = content.Value;
                int leftMargin = r.Left;
                int topMargin = r.Top;
                // Rectangle.Right is exclusive, so a box ending at the last column gives a right
                // margin of 0.
                int rightMargin = bmp.Width - r.Right;
                int bottomMargin = bmp.Height - r.Bottom;
                result.MinCropMarginPx = Math.Min(Math.Min(leftMargin, rightMargin), Math.Min(topMargin, bottomMargin));
                result.HorizontalCropMarginPercent = (double)Math.Min(leftMargin, rightMargin) / bmp.Width * 100.0;
                result.VerticalCropMarginPercent = (double)Math.Min(topMargin, bottomMargin) / bmp.Height * 100.0;
                result.MinCropMarginPercent = Math.Min(result.HorizontalCropMarginPercent, result.VerticalCropMarginPercent);
                // Only the tighter axis must be within 3%. Example: a 512x512 image with 20px left
                // and right margins and 0px top and bottom gives 3.91% horizontally and 0%
                // vertically, so the minimum is 0 and it counts as properly cropped.
                result.IsProperlyCropped = result.MinCropMarginPercent <= 3.0;
                result.HasInnerTransparency = DetectInnerTransparency(bmp, r, alphaThreshold);
                result.HasTransparency = result.HasTransparency || result.HasInnerTransparency;
                // Cropping clones only the content box in the source pixel format and writes it
                // beside the source, so logo.png becomes logo_cropped.png; the source stays
                // untouched and the returned result still describes the uncropped image.
                if (autoCrop && !result.IsProperlyCropped)
                {
                    using (var cropped = bmp.Clone(r, bmp.PixelFormat))
                    {
                        string outPath = Path.Combine(Path.GetDirectoryName(path),
                            Path.GetFileNameWithoutExtension(path) + "_cropped.png");
                        cropped.Save(outPath, ImageFormat.Png);
                        Console.WriteLine("[AutoCrop] Saved: " + outPath);
                    }
                }
                return result;
            }
        }
        private static Rectangle? ComputeNonTransparentBoundingBox(Bitmap bmp, byte alphaThreshold)
        {
            if ((bmp.PixelFormat & PixelFormat.Alpha) == 0 && bmp.PixelFormat != PixelFormat.Format32bppArgb)
                return null;
            // Minimums start at the image size and maximums at zero, so the first qualifying pixel
            // sets all four.
            int minX = bmp.Width, minY = bmp.Height, maxX = 0, maxY = 0;
            bool found = false;
            var rect = new Rectangle(0, 0, bmp.Width, bmp.Height);
            BitmapData data = bmp.LockBits(rect, ImageLockMode.ReadOnly, bmp.PixelFormat);
            try
            {
                int bytesPerPixel = Image.GetPixelFormatSize(bmp.PixelFormat) / 8;
                unsafe
                {
                    byte* basePtr = (byte*)data.Scan0;
                    for (int y = 0; y < data.Height; y++)
                    {
                        byte* row = basePtr + y * data.Stride;
                        for (int x = 0; x < data.Width; x++)
                        {
                            byte a = row[x * bytesPerPixel + 3];
                            // A pixel counts as content only when its alpha is strictly greater
                            // than the threshold.
                            if (a > alphaThreshold)
                            {
                                found = true;
                                if (x < minX) minX = x;
                                if (y < minY) minY = y;
                                if (x > maxX) maxX = x;
                                if (y > maxY) maxY = y;
                            }
                        }
                    }
                }
            }
            finally
            {
                bmp.UnlockBits(data);
            }
            if (!found) return null;
            // Width and height are inclusive, so a lone qualifying pixel at (5,7) yields
            // Rectangle(5,7,1,1).
            return new Rectangle(minX, minY, maxX - minX + 1, maxY - minY + 1);
        }
        private static bool DetectInnerTransparency(Bitmap bmp, Rectangle bounds, byte alphaThreshold)
        {
            // Locking only the bounds makes Scan0 point at the box's top-left corner, so x and y
            // are relative to the box.
            BitmapData data = bmp.LockBits(bounds, ImageLockMode.ReadOnly, bmp.PixelFormat);
            try
            {
                int bytesPerPixel = Image.GetPixelFormatSize(bmp.PixelFormat) / 8;
                unsafe
                {
                    byte* basePtr = (byte*)data.Scan0;
                    for (int y = 0; y < data.Height; y++)
                    {
                        byte* row = basePtr + y * data.Stride;
                        for (int x = 0; x < data.Width; x++)
                        {
                            byte a = row[x * bytesPerPixel + 3];
                            // Alpha at or above the threshold is skipped, and any pixel below it
                            // returns true at once. A pixel whose alpha equals the threshold is
                            // therefore neither content for the box nor a hole here.
                            if (a < 255 && a >= alphaThreshold) continue;
                            if (a < alphaThreshold) return true;
                        }
                    }
                }
            }
            finally
            {
                bmp.UnlockBits(data);
            }
            return false;
        }
    }
}
