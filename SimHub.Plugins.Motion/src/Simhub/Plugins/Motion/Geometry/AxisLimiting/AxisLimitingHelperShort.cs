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
    internal static class AxisLimitingHelperShort
    {
        private static CubicSpline scaler;

        static AxisLimitingHelperShort()
        {
            List<PointF> points = new List<PointF>();
            points.Add(new PointF(0.0f, 0.0f));
            points.Add(new PointF(0.75f, 0.75f));
            points.Add(new PointF(0.8f, 0.8f));
            points.Add(new PointF(1f, 0.98f));
            points.Add(new PointF(1.5f, 0.985f));
            points.Add(new PointF(2f, 0.99f));
            points.Add(new PointF(2.5f, 1f));
            // Same knots as the medium curve except 1 to 0.98 and 1.5 to 0.985, so output reaches
            // the limit faster around the limit itself.
            scaler = CubicSpline.InterpolateAkima(
                points.Select(i => (double)i.X).ToArray(),
                points.Select(i => (double)i.Y).ToArray());
        }


        public static double Scale(double limit, double value)
        {
            return Scale(scaler, limit, value);
        }

        private static double Scale(CubicSpline spline, double limit, double value)
        {
            // Example: limit 10, value 10 gives ratio 1, curve 0.98, result 9.8. At 25 or beyond
            // the ratio is capped at 2.5 and the result is exactly 10.
            return Math.Min(limit, spline.Interpolate(Math.Min(2.5, Math.Abs(value) / limit)))
                * limit * Math.Sign(value);
        }
    }
}
