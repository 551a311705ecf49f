using System.IO;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash
{
    /// <summary>
    /// An image a dashboard shows (from its images, a file or a URL): its name and bytes, and the
    /// decoding of such bytes into a picture.
    /// </summary>
    public partial class DashboardImage
    {
        public string Name { get; set; }

        public string Extension { get; set; }

        public byte[] Data { get; set; }

        private ImageSource image;

        /// <summary>
        /// The decoded picture (decoded once, on first use); null without data.
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        public ImageSource Image => image ?? (Data == null ? null : (image = LoadImage(Data)));

        /// <summary>
        /// The picture's size; null without a picture.
        /// </summary>
        public System.Windows.Size? GetSize()
        {
            var source = Image;
            return source == null ? null : new System.Windows.Size(source.Width, source.Height);
        }

        /// <summary>
        /// Decodes image bytes (png, jpg, gif...) fully at once into a frozen picture, so the stream can
        /// be closed and the picture drawn from any thread.
        /// </summary>
        public static ImageSource LoadImage(byte[] data)
        {
            using (var stream = new MemoryStream(data))
            {
                var image = new BitmapImage();
                image.BeginInit();
                image.CacheOption = BitmapCacheOption.OnLoad;
                image.StreamSource = stream;
                image.EndInit();
                image.Freeze();
                return image;
            }
        }
    }
}
