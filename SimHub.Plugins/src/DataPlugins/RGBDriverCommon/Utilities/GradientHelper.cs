/*
 * Builds a colour gradient between two colours as an array of items, and caches it until the start
 * colour, end colour or length changes. Each item keeps its raw colour, and brightness is applied
 * only when GetColor is called.
 */
using System.Drawing;

using TaltaZa;
using TaltaZa.Extensions;

#nullable enable
namespace SimHub.Plugins.DataPlugins.RGBDriverCommon.Utilities
{
    public class GradientHelper
    {
        public Color StartColor { get; private set; }
        public Color EndColor { get; private set; }
        public int Length { get; private set; }
        /// <summary>
        /// Cached result of the last build; null until the first call.
        /// </summary>
        private GradientItem[] Gradient { get; set; }

        public GradientItem[] GetGradient(Color startColor, Color endColor, int length)
        {
            // Rebuilds on the first call or when any input differs from the cached one; otherwise
            // the same array instance is returned. A length of 0 yields an empty array.
            if ((StartColor != startColor)
                || (EndColor != endColor)
                || (Length != length) || Gradient == null)
            {
                GradientItem[] gradient = new GradientItem[length];
                for (int i = 0; i < length; i++)
                {
                    gradient[i] = new GradientItem(GetGradient(startColor,
                                                               endColor,
                                                               0d.Offset(length - 1, i, true)));
                }

                StartColor = startColor;
                EndColor = endColor;
                Length = length;
                Gradient = gradient;
            }
            return Gradient;
        }
        /// <summary>
        /// Interpolates each ARGB channel linearly and truncates toward zero. For example, R from 0
        /// to 255 at position 0.5 gives 127. A position outside 0 to 1 can push a channel past
        /// 0–255, which makes Color.FromArgb throw.
        /// </summary>
        public static Color GetGradient(Color start, Color stop, double position)
        {
            return Color.FromArgb(
                    (int)(start.A + ((stop.A - start.A) * position)),
                    (int)(start.R + ((stop.R - start.R) * position)),
                    (int)(start.G + ((stop.G - start.G) * position)),
                    (int)(start.B + ((stop.B - start.B) * position)));
        }

        public static Color SetBrightness(Color color, double brightness, HSLPreference hslPreference)
        {
            return ColorBrightness.ApplyBrightness(color, brightness, hslPreference);
        }
    }
    public class GradientItem
    {
        /// <summary>
        /// Stored unchanged; each GetColor call derives a new brightness-adjusted colour from it.
        /// </summary>
        private Color color;
        public GradientItem(Color color)
        {
            this.color = color;
        }

        public Color GetColor(double brightness, HSLPreference hslPreference)
        {
            return GradientHelper.SetBrightness(color, brightness, hslPreference);
        }
    }
}
