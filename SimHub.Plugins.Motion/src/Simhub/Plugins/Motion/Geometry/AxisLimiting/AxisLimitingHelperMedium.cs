using MathNet.Numerics.Interpolation;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace SimHub.Plugins.Motion.Geometry.AxisLimiting
{
    /// <summary>
    /// Scales a value to a limit while keeping the movement as smooth as possible.
    /// The values are continuous.
    /// </summary>
    /// <remarks>
    /// Inputs up to 2.5x the limit follow the curve. Beyond 2.5x the limit the output stays at the limit.
    /// </remarks>
    internal static class AxisLimitingHelperMedium
    {
        private static CubicSpline scaler;

        static AxisLimitingHelperMedium()
        {
            List<PointF> points = new List<PointF>();
            points.Add(new PointF(0.0f, 0.0f));
            points.Add(new PointF(0.75f, 0.75f));
            points.Add(new PointF(0.8f, 0.8f));
            points.Add(new PointF(1f, 0.95f));
            points.Add(new PointF(1.5f, 0.98f));
            points.Add(new PointF(2f, 0.99f));
            points.Add(new PointF(2.5f, 1f));
            // Knots must stay in ascending X order for the Akima spline. Below 0.8 the curve is
            // the identity, so small inputs pass through unchanged.
            scaler = CubicSpline.InterpolateAkima(
                points.Select(i => (double)i.X).ToArray(),
                points.Select(i => (double)i.Y).ToArray());
        }


        /// <summary>
        /// Limit is expected to be positive, since it is the divisor of the input ratio.
        /// </summary>
        public static double Scale(double limit, double value)
        {
            return Scale(scaler, limit, value);
        }

        private static double Scale(CubicSpline spline, double limit, double value)
        {
            // The input ratio is capped at 2.5, the last knot, so the spline is never
            // extrapolated. Sign is restored after scaling. Example: limit 10, value -10 gives
            // ratio 1, curve 0.95, result -9.5.
            return Math.Min(limit, spline.Interpolate(Math.Min(2.5, Math.Abs(value) / limit)))
                * limit * Math.Sign(value);
        }
    }
}
