/*
 * Replaces NaN and positive or negative infinity with zero in double and float values, and passes
 * every finite value through unchanged.
 */
namespace SimHub.Plugins.Motion
{ 
    public static class InvalidValuesHelper
    {
        public static double RemoveInvalidValues(double value)
        {
            if (double.IsInfinity(value) || double.IsNaN(value))
                return 0;

            return value;
        }
        public static float RemoveInvalidValues(float value)
        {
            if (float.IsInfinity(value) || float.IsNaN(value))
                return 0;

            return value;
        }
    }
}
