// The colour conversions GameReaderCommon, TaltaZa's converters and the plugins call; no TaltaZa file declared them.
namespace TaltaZa.Extensions
{
    /// <summary>
    /// Conversions between the WinForms/GDI colour and the WPF colour, alpha included.
    /// </summary>
    public static class ColorExtensions
    {
        public static System.Drawing.Color ToDrawingColor(this System.Windows.Media.Color color)
        {
            return System.Drawing.Color.FromArgb(color.A, color.R, color.G, color.B);
        }

        public static System.Windows.Media.Color ToMediaColor(this System.Drawing.Color color)
        {
            return System.Windows.Media.Color.FromArgb(color.A, color.R, color.G, color.B);
        }
    }
}
