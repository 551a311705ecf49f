/*
 * Applies an optional color filter to a color and then reorders its red, green and blue channels
 * into the order a given LED expects, returning the result.
 */
using System.Drawing;

namespace LanleLio.Mapper
{
    internal class ColorHelper
    {
        public static Color MixColors(ColorOrder ColorOrder, Color color, IColorFilter colorfilter = null)
        {
            // The filter runs before the reordering, so it always sees the color in normal RGB
            // order.
            if (colorfilter != null)
            {
                color = colorfilter.Filter(color);
            }
            // Each case moves the channels into the R, G and B slots the LED expects: GRB turns
            // (10,20,30) into (20,10,30) and BGR into (30,20,10), with alpha set to 255. RGB and
            // any unlisted value return the filtered color unchanged, alpha included.
            switch (ColorOrder)
            {
                case ColorOrder.RBG:
                    color = Color.FromArgb(color.R, color.B, color.G);
                    break;
                case ColorOrder.GRB:
                    color = Color.FromArgb(color.G, color.R, color.B);
                    break;
                case ColorOrder.GBR:
                    color = Color.FromArgb(color.G, color.B, color.R);
                    break;
                case ColorOrder.BRG:
                    color = Color.FromArgb(color.B, color.R, color.G);
                    break;
                case ColorOrder.BGR:
                    color = Color.FromArgb(color.B, color.G, color.R);
                    break;
                default:
                    break;
            }

            return color;
        }
    }
}
