using System;
using System.Linq;
using System.Windows.Media;
using SimHub.Plugins.SimuLight.Models;
using SimHub.Plugins.UI;
using TaltaZa;

namespace SimHub.Plugins.SimuLight.Core.Colors
{
    public class ColorCorrectionSettings
    {
        public bool GrayLevel { get; set; }

        /// <summary>
        /// Minimum value per channel (0..255). Any channel below this is raised to this threshold so LEDs stay
        /// visible in dark scenes; a fully black colour stays off.
        /// </summary>
        public int MinimumColorValue { get; set; }

        public double Brightness { get; set; } = 100;

        public double Gamma { get; set; } = 2.8;

        public DColor ProcessGamma(DColor color)
        {
            // The curve is rebuilt on each call, so a change to Gamma applies to the next colour.
            GammaCurve.SetGamma(Gamma, 255);
            return new DColor(GammaCurve.Gamma(color.R), GammaCurve.Gamma(color.G), GammaCurve.Gamma(color.B));
        }
        
        public DColor ApplyGrayLevel(DColor color)
        {
            if (!GrayLevel)
            {
                return color;
            }

            // Plain channel average, not weighted luminance.
            var gray = (color.R + color.G + color.B) / 3.0;
            
            color = new DColor(gray, gray, gray);
            
            return color;
        }

        /// <summary>
        /// Raises each channel up to MinimumColorValue, unless all channels are below 1.
        /// </summary>
        internal DColor ApplyMinimum(DColor color)
        {

            // Channels under 1 count as off, so near-black below 1 on every channel also becomes
            // pure black.
            if (color.R < 1 && color.G < 1 && color.B < 1) //disable minimum for off
            {
                color = new DColor(0, 0, 0);
            }
            else
            {
                color = new DColor(Math.Max(color.R, MinimumColorValue), Math.Max(color.G, MinimumColorValue), Math.Max(color.B, MinimumColorValue));
            }
            return color;

        }

        internal DColor ApplyBrightness(DColor color)
        {
            return color.Scale(Brightness / 100d);
        }

        private GammaCurve GammaCurve = new GammaCurve();
    }
}
