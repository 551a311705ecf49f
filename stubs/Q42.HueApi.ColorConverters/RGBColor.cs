// Stands in for Q42.HueApi.ColorConverters.RGBColor: a colour as three 0..1 channels, built from 0..255 values and
// compared by value.
using System;

namespace Q42.HueApi.ColorConverters
{
    public struct RGBColor : IEquatable<RGBColor>
    {
        public RGBColor(int red, int green, int blue)
        {
            R = red / 255d;
            G = green / 255d;
            B = blue / 255d;
        }

        public double R { get; }

        public double G { get; }

        public double B { get; }

        public bool Equals(RGBColor other) => R == other.R && G == other.G && B == other.B;

        public override bool Equals(object obj) => obj is RGBColor c && Equals(c);

        public override int GetHashCode() => (R, G, B).GetHashCode();

        public static bool operator ==(RGBColor a, RGBColor b) => a.Equals(b);

        public static bool operator !=(RGBColor a, RGBColor b) => !a.Equals(b);
    }
}
