using System.Drawing;
using System.Drawing.Imaging;
using System.IO;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash.DashTemplatesWizard.Controls
{
    /// <summary>
    /// Dashboard preview thumbnails: a picture file scaled to a width (its proportions kept), and a
    /// picture's PNG bytes. Written from DashTemplatesController's use.
    /// </summary>
    public static class ThumbnailExtensions
    {
        public static Bitmap GetThumbnail(this string imagePath, int width)
        {
            using (var source = Image.FromFile(imagePath))
            {
                var height = System.Math.Max(1, (int)System.Math.Round(source.Height * (double)width / source.Width));
                var thumbnail = new Bitmap(width, height);
                using (var g = Graphics.FromImage(thumbnail))
                {
                    g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
                    g.DrawImage(source, 0, 0, width, height);
                }
                return thumbnail;
            }
        }

        public static byte[] ToByteArray(this Image image)
        {
            using (var ms = new MemoryStream())
            {
                image.Save(ms, ImageFormat.Png);
                return ms.ToArray();
            }
        }
    }
}
