using System;

namespace TaltaZa
{
    /// <summary>
    /// A colour whose red, green and blue channels are doubles on the 0-255 scale, so that a chain of
    /// corrections (gamma, minimum, brightness) loses nothing to rounding until the colour is turned back
    /// into a Media colour.
    /// </summary>
    public struct DColor
    {
        public DColor(double r, double g, double b)
        {
            R = r;
            G = g;
            B = b;
        }

        public DColor(System.Windows.Media.Color color) : this(color.R, color.G, color.B)
        {
        }

        public double R { get; }

        public double G { get; }

        public double B { get; }

        public DColor Scale(double factor) => new DColor(R * factor, G * factor, B * factor);

        public System.Windows.Media.Color ToMediaColor() => System.Windows.Media.Color.FromRgb(ToByte(R), ToByte(G), ToByte(B));

        private static byte ToByte(double value) => (byte)Math.Round(Math.Max(0, Math.Min(255, value)));
    }
}
