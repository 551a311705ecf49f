using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace TaltaZa.Extensions
{
    /// <summary>
    /// Picture helpers: GDI+ images to WPF image sources (plugin icons, pictures), PNG bytes, and
    /// scaling a picture into a box.
    /// </summary>
    public static class Images
    {
        public static ImageSource ToIcon(this Bitmap bitmap)
        {
            return ByteToImage(bitmap.ImageToByte());
        }

        public static ImageSource ToIcon(this byte[] picture)
        {
            return ByteToImage(picture);
        }

        /// <summary>
        /// A frozen WPF image of the encoded picture held in the stream (the map renderer's PNG).
        /// </summary>
        public static BitmapSource StreamToImage(this MemoryStream stream)
        {
            return ByteToImage(stream.ToArray());
        }

        /// <summary>
        /// A frozen WPF image of encoded picture bytes (PNG, JPEG, …), usable from any thread.
        /// </summary>
        public static BitmapImage ByteToImage(this byte[] picture)
        {
            var image = new BitmapImage();
            using (var stream = new MemoryStream(picture))
            {
                image.BeginInit();
                image.CacheOption = BitmapCacheOption.OnLoad;
                image.StreamSource = stream;
                image.EndInit();
            }
            image.Freeze();
            return image;
        }

        /// <summary>
        /// The image encoded as PNG.
        /// </summary>
        public static byte[] ImageToByte(this System.Drawing.Image image)
        {
            using (var stream = new MemoryStream())
            {
                image.Save(stream, ImageFormat.Png);
                return stream.ToArray();
            }
        }

        /// <summary>
        /// The picture scaled to fit inside width x height, centred, the rest filled with
        /// background.
        /// </summary>
        public static Bitmap FitImage(int width, int height, Stream picture, System.Drawing.Color background)
        {
            return Scale(width, height, picture, background, fill: false);
        }

        /// <summary>
        /// The picture scaled to cover width x height, centred, what overflows cut off.
        /// </summary>
        public static System.Drawing.Image FillImage(int width, int height, Stream picture, System.Drawing.Color background)
        {
            return Scale(width, height, picture, background, fill: true);
        }

        public static ImageCodecInfo GetEncoder(ImageFormat format)
        {
            return ImageCodecInfo.GetImageEncoders().FirstOrDefault(codec => codec.FormatID == format.Guid);
        }

        private static Bitmap Scale(int width, int height, Stream picture, System.Drawing.Color background, bool fill)
        {
            using (var source = System.Drawing.Image.FromStream(picture))
            {
                double scaleX = (double)width / source.Width;
                double scaleY = (double)height / source.Height;
                double scale = fill ? Math.Max(scaleX, scaleY) : Math.Min(scaleX, scaleY);
                int drawWidth = (int)Math.Round(source.Width * scale);
                int drawHeight = (int)Math.Round(source.Height * scale);

                var result = new Bitmap(width, height, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
                using (var g = Graphics.FromImage(result))
                {
                    g.Clear(background);
                    g.InterpolationMode = InterpolationMode.HighQualityBicubic;
                    g.PixelOffsetMode = PixelOffsetMode.HighQuality;
                    // Mirrored edges keep the resampling from fading the border into the background.
                    using (var attributes = new ImageAttributes())
                    {
                        attributes.SetWrapMode(WrapMode.TileFlipXY);
                        g.DrawImage(source, new Rectangle((width - drawWidth) / 2, (height - drawHeight) / 2, drawWidth, drawHeight), 0, 0, source.Width, source.Height, GraphicsUnit.Pixel, attributes);
                    }
                }
                return result;
            }
        }
    }
}
