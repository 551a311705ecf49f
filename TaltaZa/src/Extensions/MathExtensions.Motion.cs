// Written for the motion plugin: the magnitude helpers its geometries and transitions call; no TaltaZa file declared them.
using System;

namespace TaltaZa.Extensions
{
    public static partial class MathExtensions
    {
        /// <summary>
        /// The value with its magnitude limited to |limit|, keeping its sign: 8.MinAbs(5) gives 5, -8.MinAbs(5) gives -5.
        /// </summary>
        public static double MinAbs(this double value, double limit)
        {
            return Math.Sign(value) * Math.Min(Math.Abs(value), Math.Abs(limit));
        }

        /// <summary>
        /// Whichever of the two has the larger magnitude, with its own sign: 2.MaxAbs(-5) gives -5.
        /// </summary>
        public static double MaxAbs(this double value, double other)
        {
            return Math.Abs(value) >= Math.Abs(other) ? value : other;
        }
    }
}
