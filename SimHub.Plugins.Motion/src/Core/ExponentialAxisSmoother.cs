namespace SimHub.Plugins.Motion.Core
{
    /// <summary>
    /// Keeps a factor and last output for one axis.
    /// </summary>
    public class ExponentialAxisSmoother
    {
        private double smoothingFactor;
        private double lastSmoothedValue;

        private double lastUpdateTime;

        public ExponentialAxisSmoother(double smoothingFactor)
        {
            this.smoothingFactor = smoothingFactor;
            this.lastUpdateTime = 0;
        }

        /// <summary>
        /// Moves the output toward the value by the factor (0: holds, 1: follows at once); the first
        /// call takes the value.
        /// </summary>
        public double SmoothValue(double value, double currentTime)
        {
            if (lastUpdateTime == 0)
            {
                lastSmoothedValue = value;
            }
            else
            {
                lastSmoothedValue += (value - lastSmoothedValue) * System.Math.Max(0, System.Math.Min(1, smoothingFactor));
            }
            lastUpdateTime = currentTime;
            return lastSmoothedValue;
        }

        /// <summary>
        /// Replaces the factor without resetting the stored output or time.
        /// </summary>
        internal void SetFactor(double smoothingFactor)
        {
            this.smoothingFactor = smoothingFactor;
        }
    }
}
