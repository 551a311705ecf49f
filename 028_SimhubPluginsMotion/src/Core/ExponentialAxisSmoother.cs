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
        /// Replaces the factor without resetting the stored output or time.
        /// </summary>
        internal void SetFactor(double smoothingFactor)
        {
            this.smoothingFactor = smoothingFactor;
        }
    }
}
