/*
 * Soft-limits a value near a limit. Magnitudes up to (1 - range) of the limit pass through
 * unchanged, and the outer band is bent through a natural cubic spline so the output eases toward
 * the limit instead of clipping. The spline is built once in the static constructor and shared by
 * every call.
 */
using MathNet.Numerics.Interpolation;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using SD = System.Math;

namespace SimHub.Plugins.Motion.Geometry.AxisLimiting
{
    public static class AxisLimitingHelper
    {
        private static float maxScaler2;
        private static readonly CubicSpline scaler2;

        #region Scalers

        static AxisLimitingHelper()
        {
            List<PointF> lastPayload = new List<PointF>
            {
                new PointF(0.0f, 0.0f),
                new PointF(0.1f, 0.1f),
                new PointF(2.0f, 0.95f),
                new PointF(4.0f, 1.0f),
                new PointF(5.0f, 1.0f)
            };

            // Largest spline input, 5; Scale2 clamps its argument to this so the spline is not
            // read past its last point.
            maxScaler2 = lastPayload.Last().X;
            scaler2 = CubicSpline.InterpolateNatural(
                lastPayload.Select(i => (double)i.X).ToArray(), lastPayload.Select(i => (double)i.Y).ToArray());
        }

        public static double ScaleShort(double limit, double value)
        {
            return ScaleWithRange(0.1, limit, value);
        }

        public static double ScaleMedium(double limit, double value)
        {
            return ScaleWithRange(0.15, limit, value);
        }

        public static double ScaleWithRange(double range, double limit, double value)
        {
            double percent = SD.Abs(value / limit);

            if (SD.Abs(percent) <= 1 - range)
            {
                return value;
            }

            // Example with range 0.15, limit 10 and value -20: percent is 2, and the band position
            // is (2 - 0.85) / 0.15, about 7.67. That is clamped to 5, where the spline gives 1.0,
            // so the result is (0.15 + 0.85) * 10 * -1 = -10. At percent 0.85 the spline gives 0,
            // which matches the pass-through branch.
            return ((Scale2(1.0, (percent - (1 - range)) / range) * range + (1 - range)) * limit * SD.Sign(value));
        }

        private static double Scale2(double limit, double value)
        {
            return SD.Min(limit, scaler2.Interpolate(SD.Min(maxScaler2, SD.Abs(value) / limit))) * limit * SD.Sign(value);
        }
        #endregion
    }
}
