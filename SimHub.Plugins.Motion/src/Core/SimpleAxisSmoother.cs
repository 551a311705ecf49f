/*
 * Keeps an exponential moving average whose previous value starts at zero, so early results are
 * scaled down: factor 0.5 and a first input of 10 give 5.
 */
namespace SimHub.Plugins.Motion.Core
{
    public class SimpleAxisSmoother
    {
        private double lastSmoothedValue;

        public double SmoothValue(double rawValue, double smoothingFactor)
        {
            // EMA: newValue = alpha * rawValue + (1 - alpha) * previousValue
            double smoothed = smoothingFactor * rawValue + (1.0 - smoothingFactor) * lastSmoothedValue;

            lastSmoothedValue = smoothed;

            return smoothed;
        }
    }
}
