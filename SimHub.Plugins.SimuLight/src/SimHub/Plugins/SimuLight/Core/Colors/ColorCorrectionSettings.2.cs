/*
 * Holds the per-device color filters and applies them one step at a time to a DColor. Each step
 * returns a new color. The order of the steps is set by the caller.
 */
using ACToolsUtilities;
using System;

namespace Simhub.Plugins.SimuLight.Core.Colors
{

    public class ColorCorrectionSettings
    {
        public bool GrayLevel { get; set; }

        public double Brightness { get; set; } = 100;
        public double Gamma { get; set; } = 2.8;

        public int MinimumColorValue { get; set; } = 0;

        /// <summary>
        /// This curve is shared by every call, and ProcessGamma resets it to the current Gamma each
        /// time, so a changed Gamma takes effect on the next color.
        /// </summary>
        GammaCurve GammaCurve = new GammaCurve();
        public DColor ProcessGamma(DColor color)
        {
            GammaCurve.SetGamma(Gamma, 255);
            return new DColor(
                    GammaCurve.Gamma(color.R),
                    GammaCurve.Gamma(color.G),
                    GammaCurve.Gamma(color.B)
                );
        }

        public DColor ApplyGrayLevel(DColor color)
        {
            if (!GrayLevel)
            {
                return color;
            }
            // The gray level is the plain mean of the three channels. For example, (90, 30, 0)
            // becomes (40, 40, 40).
            var bri = (color.R + color.G + color.B) / 3;
            color = new DColor(bri, bri, bri);
            return color;
        }

        internal DColor ApplyMinimum(DColor color)
        {
            // If every channel is below 1, the color snaps to black, so the floor never lights an
            // LED that should be off. Otherwise each channel is raised to MinimumColorValue. With
            // a minimum of 10, (0, 50, 0) becomes (10, 50, 10).
            if (color.R < 1 && color.G < 1 && color.B < 1)
            {
                color = new DColor(0, 0, 0);
            }
            else
            {
                color = new DColor(
                     Math.Max(color.R, MinimumColorValue),
                     Math.Max(color.G, MinimumColorValue),
                     Math.Max(color.B, MinimumColorValue)
                 );
            }
            return color;
        }
        internal DColor ApplyBrightness(DColor color)
        {
            // Brightness is a percentage, so 50 scales every channel by 0.5.
            return color.Scale(Brightness / 100);
        }
    }
}
