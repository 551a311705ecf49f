/*
 * Keeps one running exponential average; each call blends the new sample in with weight alpha and
 * returns the updated average.
 */
using System;

namespace SimHub.Plugins.Motion.Effects.Filters {
  public class AccelerationSmoothing {
    private double smoothedAcceleration;

    public AccelerationSmoothing(double initialValue = 0.0) => smoothedAcceleration = initialValue;

    public double SmoothAcceleration(double alpha, double currentAcceleration) {
      smoothedAcceleration = alpha * currentAcceleration + (1.0 - alpha) * smoothedAcceleration;
      return smoothedAcceleration;
    }
    /// <summary>
    /// Raises x to the power 0.05, so 0.5 gives about 0.966 and 1 gives 1.
    /// </summary>
    public static double Sigmoid(double x) => Math.Pow(x, 0.05);
  }
}
