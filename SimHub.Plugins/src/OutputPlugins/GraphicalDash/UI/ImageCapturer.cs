using System.IO;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash.UI
{
    /// <summary>
    /// Saves what a laid out element draws as a PNG file (at its actual size, 96 DPI).
    /// </summary>
    public static class ImageCapturer
    {
        public static void SaveToPng(FrameworkElement element, string fileName)
        {
            var bitmap = new RenderTargetBitmap((int)System.Math.Ceiling(element.ActualWidth), (int)System.Math.Ceiling(element.ActualHeight), 96, 96, PixelFormats.Pbgra32);
            bitmap.Render(element);
            var encoder = new PngBitmapEncoder();
            encoder.Frames.Add(BitmapFrame.Create(bitmap));
            using (var stream = File.Create(fileName))
                encoder.Save(stream);
        }
    }
}
