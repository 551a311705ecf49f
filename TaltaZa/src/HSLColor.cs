using System;
using System.Drawing;

namespace TaltaZa
{
    /// <summary>
    /// A colour as hue, saturation and luminosity, each on a 0-240 scale; converts to and from
    /// System.Drawing.Color.
    /// </summary>
    public class HSLColor
    {
        private const double scale = 240.0;

        private double hue = 1.0;
        private double saturation = 1.0;
        private double luminosity = 1.0;

        public double Luminosity
        {
            get { return luminosity * scale; }
            set { luminosity = CheckRange(value / scale); }
        }

        public HSLColor(Color color)
        {
            SetRGB(color.R, color.G, color.B);
        }

        public HSLColor(int red, int green, int blue)
        {
            SetRGB(red, green, blue);
        }

        private static double CheckRange(double value)
        {
            if (value < 0.0)
                value = 0.0;
            else if (value > 1.0)
                value = 1.0;
            return value;
        }

        public void SetRGB(int red, int green, int blue)
        {
            Color color = Color.FromArgb(red, green, blue);
            hue = color.GetHue() / 360.0;
            saturation = color.GetSaturation();
            luminosity = color.GetBrightness();
        }

        public static implicit operator Color(HSLColor hslColor)
        {
            var c = hslColor.ToDoubleColor();
            return Color.FromArgb((int)Math.Round(c.R), (int)Math.Round(c.G), (int)Math.Round(c.B));
        }

        /// <summary>
        /// The colour as RGB channels on the 0-255 scale, unrounded.
        /// </summary>
        public DColor ToDoubleColor()
        {
            var hslColor = this;
            double r = 0, g = 0, b = 0;
            if (hslColor.luminosity != 0)
            {
                if (hslColor.saturation == 0)
                {
                    r = g = b = hslColor.luminosity;
                }
                else
                {
                    double temp2 = GetTemp2(hslColor);
                    double temp1 = 2.0 * hslColor.luminosity - temp2;

                    r = GetColorComponent(temp1, temp2, hslColor.hue + 1.0 / 3.0);
                    g = GetColorComponent(temp1, temp2, hslColor.hue);
                    b = GetColorComponent(temp1, temp2, hslColor.hue - 1.0 / 3.0);
                }
            }
            return new DColor(255 * r, 255 * g, 255 * b);
        }

        public static implicit operator HSLColor(Color color)
        {
            return new HSLColor(color);
        }

        private static double GetColorComponent(double temp1, double temp2, double temp3)
        {
            temp3 = MoveIntoRange(temp3);
            if (temp3 < 1.0 / 6.0)
                return temp1 + (temp2 - temp1) * 6.0 * temp3;
            if (temp3 < 0.5)
                return temp2;
            if (temp3 < 2.0 / 3.0)
                return temp1 + ((temp2 - temp1) * ((2.0 / 3.0) - temp3) * 6.0);
            return temp1;
        }

        private static double MoveIntoRange(double temp3)
        {
            if (temp3 < 0.0)
                temp3 += 1.0;
            else if (temp3 > 1.0)
                temp3 -= 1.0;
            return temp3;
        }

        private static double GetTemp2(HSLColor hslColor)
        {
            if (hslColor.luminosity < 0.5)
                return hslColor.luminosity * (1.0 + hslColor.saturation);
            return hslColor.luminosity + hslColor.saturation - (hslColor.luminosity * hslColor.saturation);
        }
    }
}
