/*
 * Turns axis readings into a normalized 0–1 value. DetectMovement compares two averaged readings
 * and picks the direction the axis travelled. MapAxisValue then rescales a live reading along that
 * direction. Correct scales a raw value into a calibrated min/max window and can reshape it
 * through an optional filter.
 */
using SimHub.Plugins.GenericResponseFilters;
using SimHub.Plugins.OutputPlugins.ControlRemapper.Models;
using TaltaZa;
using TaltaZa.Extensions;

namespace SimHub.Plugins.OutputPlugins.ControlRemapper.Helpers
{
    internal class AxisHelper
    {
        public static Movement DetectMovement(double oldAvg, double newAvg)
        {
            // A move must exceed 0.2 either way to count. For example, old 0.5 and new 0.8 gives
            // CenterToMax because 0.8 > 0.7.
            var threshold = 0.2; // umbral significativo

            // The start ranges do not overlap. An old average between 0.25 and 0.4, or between 0.6
            // and 0.75, always yields None, so old 0.3 and new 0.9 gives None.
            if (oldAvg > 0.4 && oldAvg < 0.6 && newAvg > oldAvg + threshold)
                return Movement.CenterToMax;
            else if (oldAvg > 0.4 && oldAvg < 0.6 && newAvg < oldAvg - threshold)
                return Movement.CenterToMinimum;
            else if (oldAvg < 0.25 && newAvg > oldAvg + threshold)
                return Movement.MinToMax;
            else if (oldAvg > 0.75 && newAvg < oldAvg - threshold)
                return Movement.MaxToMin;
            else
                return Movement.None;
        }

        public static double MapAxisValue(double currentValue, Movement movement)
        {
            switch (movement)
            {
                case Movement.MinToMax:
                    return currentValue;
                case Movement.MaxToMin:
                    return MathExtensions.Offset(1, 0, currentValue, true);
                case Movement.CenterToMinimum:
                    return MathExtensions.Offset(0.5, 0, currentValue, true);
                case Movement.CenterToMax:
                    return MathExtensions.Offset(0.5, 1, currentValue, true);
                // An undetected movement maps every reading to 0.
                case Movement.None:
                default:
                    return 0d;
            }
        }
        internal static double Correct(double value, double minVal, double maxVal, FilterBase? splineFilter)
        {
            // minVal and maxVal are percentages, so 20 and 80 become a 0.2–0.8 window.
            var offsetPercentage = MathExtensions.Offset(minVal / 100d, maxVal / 100d, value, true);
            if (splineFilter != null)
            {
                // Only the filtered result is clamped to 0–1; the unfiltered result is returned as
                // Offset produced it.
                return ((splineFilter.GetOutput(offsetPercentage)).Clamp(0, 1));
            }
            else
            {
                return offsetPercentage;
            }
        }
    }
}
