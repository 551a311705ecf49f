/*
 * Converts colors between System.Drawing and WPF's System.Windows.Media types in both directions,
 * copying the alpha, red, green and blue bytes unchanged.
 */
namespace SimHub.Plugins.OutputPlugins.Dash.WPFUI
{
    using System.Windows.Media;

    public static class ColorExt
    {
        public static Color ToSWMColor(this System.Drawing.Color color)
        {
            return Color.FromArgb(color.A, color.R, color.G, color.B);
        }

        public static System.Drawing.Color ToSDColor(this Color color)
        {
            return System.Drawing.Color.FromArgb(color.A, color.R, color.G, color.B);
        }
    }
}
