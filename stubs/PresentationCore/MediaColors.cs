// Run-time stand-in for the Windows-only PresentationCore (WPF's System.Windows.Media colour types),
// so the program's code can run under Mono in the tests: Color (A/R/G/B bytes, FromArgb/FromRgb,
// equality, "#AARRGGBB" text), the Colors the code names, and ColorConverter.ConvertFromString for
// "#RGB", "#ARGB", "#RRGGBB", "#AARRGGBB" and those colour names.
using System;
using System.Collections.Generic;
using System.Globalization;

namespace System.Windows.Media
{
    public struct Color : IFormattable, IEquatable<Color>
    {
        private byte a, r, g, b;

        public byte A { get { return a; } set { a = value; } }
        public byte R { get { return r; } set { r = value; } }
        public byte G { get { return g; } set { g = value; } }
        public byte B { get { return b; } set { b = value; } }

        public static Color FromArgb(byte a, byte r, byte g, byte b)
        {
            return new Color { a = a, r = r, g = g, b = b };
        }

        public static Color FromRgb(byte r, byte g, byte b)
        {
            return FromArgb(255, r, g, b);
        }

        public static bool Equals(Color color1, Color color2)
        {
            return color1.a == color2.a && color1.r == color2.r && color1.g == color2.g && color1.b == color2.b;
        }

        public bool Equals(Color color)
        {
            return Equals(this, color);
        }

        public override bool Equals(object o)
        {
            return o is Color && Equals(this, (Color)o);
        }

        public override int GetHashCode()
        {
            return (a << 24) | (r << 16) | (g << 8) | b;
        }

        public static bool operator ==(Color color1, Color color2)
        {
            return Equals(color1, color2);
        }

        public static bool operator !=(Color color1, Color color2)
        {
            return !Equals(color1, color2);
        }

        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "#{0:X2}{1:X2}{2:X2}{3:X2}", a, r, g, b);
        }

        public string ToString(string format, IFormatProvider provider)
        {
            return ToString();
        }
    }

    public static class Colors
    {
        public static Color Black { get { return Color.FromRgb(0x00, 0x00, 0x00); } }
        public static Color White { get { return Color.FromRgb(0xFF, 0xFF, 0xFF); } }
        public static Color Transparent { get { return Color.FromArgb(0x00, 0xFF, 0xFF, 0xFF); } }
        public static Color Red { get { return Color.FromRgb(0xFF, 0x00, 0x00); } }
        public static Color DarkGray { get { return Color.FromRgb(0xA9, 0xA9, 0xA9); } }
        public static Color LightBlue { get { return Color.FromRgb(0xAD, 0xD8, 0xE6); } }

        internal static readonly Dictionary<string, Color> Named = new Dictionary<string, Color>(StringComparer.OrdinalIgnoreCase)
        {
            { "Black", Black },
            { "White", White },
            { "Transparent", Transparent },
        };
    }

    public class ColorConverter
    {
        /// <summary>
        /// Parses colour text as WPF does for the forms the code uses: "#" followed by 3, 4, 6 or 8
        /// hex digits (alpha first; short forms repeat each digit), or a known colour name.
        /// A null text gives null; anything else that cannot be read throws a FormatException.
        /// </summary>
        public static object ConvertFromString(string value)
        {
            if (value == null)
                return null;
            var text = value.Trim();
            if (text.StartsWith("#", StringComparison.Ordinal))
            {
                var hex = text.Substring(1);
                uint n;
                if (!uint.TryParse(hex, NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out n))
                    throw new FormatException("Token is not valid: " + value);
                switch (hex.Length)
                {
                    case 3:
                        return Color.FromArgb(0xFF, Twice(n >> 8), Twice(n >> 4), Twice(n));
                    case 4:
                        return Color.FromArgb(Twice(n >> 12), Twice(n >> 8), Twice(n >> 4), Twice(n));
                    case 6:
                        return Color.FromArgb(0xFF, (byte)(n >> 16), (byte)(n >> 8), (byte)n);
                    case 8:
                        return Color.FromArgb((byte)(n >> 24), (byte)(n >> 16), (byte)(n >> 8), (byte)n);
                }
                throw new FormatException("Token is not valid: " + value);
            }
            Color named;
            if (Colors.Named.TryGetValue(text, out named))
                return named;
            throw new FormatException("Token is not valid: " + value);
        }

        private static byte Twice(uint nibble)
        {
            return (byte)((nibble & 0xF) * 0x11);
        }
    }
}
