namespace TaltaZa.Extensions
{
    /// <summary>
    /// Conversions between the WinForms/GDI colour and the WPF colour, alpha included.
    /// </summary>
    public static class ColorExtensions
    {
        public static System.Windows.Media.Color ToMediaColor(this System.Drawing.Color color)
        {
            return System.Windows.Media.Color.FromArgb(color.A, color.R, color.G, color.B);
        }
    }
}
