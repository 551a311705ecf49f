using System.Linq;
using System;
using static TaltaZa.Extensions.MathExtensions;

namespace SimHub.Plugins.Motion.Transitions
{
    /// <summary>
    /// Centralized easing functions for consistent transitions across UI and effects.
    /// </summary>
    internal class TransitionHelpers
    {
        /// <summary>
        /// Smoothly interpolates between start and end using a cubic ease-in/out curve.
        /// </summary>
        /// <param name="t">Normalized timeline position [0..1]</param>
        /// <param name="start">Start value</param>
        /// <param name="end">End value</param>
        /// <returns>Interpolated value between start and end</returns>
        /// <remarks>
        /// The ease-in/out function starts slow, accelerates in the middle, 
        /// and slows down again at the end, giving a smooth transition.
        /// </remarks>
        public static double EaseInOut(double t, double start, double end)
        {
            // Clamp t to ensure it stays within [0..1]
            t = Math.Max(0, Math.Min(1, t));

            // Apply cubic ease-in/out formula: 3t² - 2t³ shaped curve
            return start + (end - start) * (t * t * (3 - 2 * t));
        }

        /// <summary>
        /// Ease-out smooth interpolation (ease-out cubic by default)
        /// </summary>
        public static double EaseOut(double t, double start, double end)
        {
            // Clamping t keeps the result between start and end.
            t = t.Clamp(0, 1);

            // ease-out cubic
            double easedT = 1 - Math.Pow(1 - t, 3);

            return start + (end - start) * easedT;
        }
    }
}
