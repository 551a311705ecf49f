using System.Drawing;
using System.Globalization;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash.LedModules
{
    /// <summary>
    /// Helpers the device registries use to write their default LED colours.
    /// </summary>
    public static partial class LedModules
    {
        /// <summary>
        /// A colour from its hex text, "RRGGBB" or "AARRGGBB", with or without a leading '#'; six digits are opaque.
        /// </summary>
        public static Color Color(string hex)
        {
            hex = hex.TrimStart('#');
            var argb = int.Parse(hex, NumberStyles.HexNumber);
            return System.Drawing.Color.FromArgb(hex.Length <= 6 ? unchecked((int)0xFF000000) | argb : argb);
        }

        public static Color Color(byte r, byte g, byte b)
        {
            return System.Drawing.Color.FromArgb(r, g, b);
        }
    }
}
