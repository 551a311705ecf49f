namespace SimHub.Plugins.Motion.Core
{
    public class MovingRangeHelper
    {
                /// <summary>
        /// Calculates a limited range for motion effects while maintaining the center point.
        /// </summary>
        /// <param name="globalMin">The minimum value of the overall range</param>
        /// <param name="globalMax">The maximum value of the overall range</param>
        /// <param name="rangeLimit">The length of the range to Calculate</param>
        /// <param name="offset">Permits to shift the center point. Use it if you want a specific part of the range to be maximised. IE: You have a limit of 13cm, 2cm are within the safe spot, 11cm are outside. You can use offset to add/remove a few cms but also remain within the physical travel limit. </param>
        /// <returns>A LimitedRangeResult containing the lower and upper bounds of the limited range</returns>
        public static LimitedRangeResult GetLimitedRange(
            double globalMin,
            double globalMax,
            double rangeLimit,
            double offset)
        {
            // Calculate original center point
            double center = globalMin + (globalMax - globalMin) / 2.0 + offset;

            // Calculate half of limited range
            double halfRange = rangeLimit / 2.0;

            // Initial calculation of bounds
            double lowerBound = center - halfRange;
            // Example: global 0..100, limit 20, offset 0 gives center 50 and a range of 40..60.
            // With offset 45, the center is 95 and the upper bound 105, so the range shifts to
            // 80..100.
            double upperBound = center + halfRange;

            // Adjust bounds if they exceed the global range
            // Shift the range but keep its size
            if (lowerBound < globalMin)
            {
                // Lower bound is too small, shift range up
                lowerBound = globalMin;
                // Only one side is corrected. When rangeLimit exceeds globalMax - globalMin, the
                // shifted range ends past globalMax.
                upperBound = lowerBound + rangeLimit;
            }
            else if (upperBound > globalMax)
            {
                // Upper bound is too large, shift range down
                upperBound = globalMax;
                // The range keeps its length; only its position moves.
                lowerBound = upperBound - rangeLimit;
            }

            // Return the result
            return new LimitedRangeResult(lowerBound, upperBound);
        }

        // Holds both bounds
        public class LimitedRangeResult
        {
            public double Lower { get; }
            public double Upper { get; }

            public LimitedRangeResult(double lower, double upper)
            {
                Lower = lower;
                Upper = upper;
            }
        }
    }
}
