// Written for GSIReader: the angle conversion its IL-2 manager calls; no TaltaZa file declared it.
using System;

namespace TaltaZa.Extensions
{
    public static partial class MathExtensions
    {
        /// <summary>
        /// Radians to degrees: 0.5 gives about 28.65.
        /// </summary>
        public static double RadianToDegree(this double radians)
        {
            return radians * 180.0 / Math.PI;
        }
    }
}
