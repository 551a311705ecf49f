// Run-time stand-in for the Windows-only PresentationCore (WPF's font weight and style types), so the
// dashboard text items load under Mono in the tests: FontWeight/FontWeights and FontStyle/FontStyles
// as values that compare equal by weight or style.
namespace System.Windows
{
    public struct FontWeight : IEquatable<FontWeight>
    {
        private readonly int weight;

        internal FontWeight(int weight)
        {
            this.weight = weight;
        }

        public int ToOpenTypeWeight() => weight == 0 ? 400 : weight;

        public bool Equals(FontWeight other) => ToOpenTypeWeight() == other.ToOpenTypeWeight();

        public override bool Equals(object obj) => obj is FontWeight other && Equals(other);

        public override int GetHashCode() => ToOpenTypeWeight();

        public static bool operator ==(FontWeight a, FontWeight b) => a.Equals(b);

        public static bool operator !=(FontWeight a, FontWeight b) => !a.Equals(b);

        /// <summary>
        /// Weights other than 400 and 700 print as their number in this stub, while WPF names each
        /// of its predefined weights, such as 300 as "Light".
        /// </summary>
        public override string ToString() => ToOpenTypeWeight() == 700 ? "Bold" : ToOpenTypeWeight() == 400 ? "Normal" : ToOpenTypeWeight().ToString();
    }

    public static class FontWeights
    {
        public static FontWeight Normal => new FontWeight(400);
        public static FontWeight Bold => new FontWeight(700);
    }

    public struct FontStyle : IEquatable<FontStyle>
    {
        private readonly int style;

        internal FontStyle(int style)
        {
            this.style = style;
        }

        public bool Equals(FontStyle other) => style == other.style;

        public override bool Equals(object obj) => obj is FontStyle other && Equals(other);

        public override int GetHashCode() => style;

        public static bool operator ==(FontStyle a, FontStyle b) => a.Equals(b);

        public static bool operator !=(FontStyle a, FontStyle b) => !a.Equals(b);

        public override string ToString() => style == 1 ? "Italic" : style == 2 ? "Oblique" : "Normal";
    }

    public static class FontStyles
    {
        public static FontStyle Normal => new FontStyle(0);
        public static FontStyle Italic => new FontStyle(1);
        public static FontStyle Oblique => new FontStyle(2);
    }
}
