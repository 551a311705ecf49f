// Written for GameReaderCommon (issue 4): the colour conversion its callers use; no TaltaZa file declared it.
namespace TaltaZa.Extensions
{
    public static class ColorExtensions
    {
        public static System.Drawing.Color ToDrawingColor(this System.Windows.Media.Color color)
        {
            return System.Drawing.Color.FromArgb(color.A, color.R, color.G, color.B);
        }
    }
}
