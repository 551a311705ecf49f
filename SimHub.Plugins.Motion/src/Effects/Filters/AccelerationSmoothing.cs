/*
 * Keeps one running exponential average: each SmoothAcceleration call blends the new sample with
 * the stored value by weight alpha, stores the result and returns it.
 */
using System;

namespace SimHub.Plugins.Motion.Effects.Filters
{
    public class AccelerationSmoothing
    {
        private double smoothedAcceleration;

        public AccelerationSmoothing(double initialValue = 0.0)
        {
            this.smoothedAcceleration = initialValue;
        }

        public double SmoothAcceleration(double alpha, double currentAcceleration)
        {
            smoothedAcceleration = alpha * currentAcceleration + (1 - alpha) * smoothedAcceleration;
            return smoothedAcceleration;
        }

        /// <summary>
        /// Raises x to the power 0.05, which pushes inputs between 0 and 1 close to 1; for example
        /// 0.5 gives about 0.966.
        /// </summary>
        public static double Sigmoid(double x) => Math.Pow(x, 0.05);
    }
}
