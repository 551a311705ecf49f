// Written for the output plugins: the colour comparison that the wheel device profiles
// compare their LED colours with; no TaltaZa file declared it.
using System.Collections.Generic;
using System.Drawing;

namespace TaltaZa.Extensions
{
    /// <summary>
    /// Colours are equal when their ARGB values are, whatever their names: Color.Red equals
    /// Color.FromArgb(255, 0, 0), which Color.Equals does not give.
    /// </summary>
    public class ColorEqualityComparer : IEqualityComparer<Color>
    {
        public static ColorEqualityComparer Instance { get; } = new ColorEqualityComparer();

        public bool Equals(Color x, Color y)
        {
            return x.ToArgb() == y.ToArgb();
        }

        public int GetHashCode(Color obj)
        {
            return obj.ToArgb();
        }
    }
}
