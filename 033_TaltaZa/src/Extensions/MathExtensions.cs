namespace TaltaZa.Extensions
{
    public static class MathExtensions
    {
        /// <summary>
        /// Where value stands between min and max, as a fraction: 0 at min, 1 at max (min may be
        /// above max); with clamp the result is kept within 0..1. Equal bounds give 0.
        /// </summary>
        public static double Offset(double min, double max, double value, bool clamp = false)
        {
            if (max == min)
            {
                return 0;
            }
            var result = (value - min) / (max - min);
            if (clamp)
            {
                if (result < 0) result = 0;
                else if (result > 1) result = 1;
            }
            return result;
        }
    }
}
