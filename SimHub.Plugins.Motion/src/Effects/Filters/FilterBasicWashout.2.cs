/*
 * Washes out sustained input by subtracting a slowly tracking running average from each value, so
 * steady values fade toward zero while quick changes pass through. The strength of the averaging
 * depends on the input's size relative to the input range. When washout is disabled or set to
 * zero, the average is dropped and the value passes through unchanged.
 */
using System;

using SimHub.Plugins.Motion.Contracts;
using SimHub.Plugins.Motion.Effects.Base.Settings;

namespace SimHub.Plugins.Motion.Effects.Filters {
  public class FilterBasicWashout {
    AccelerationSmoothing accelerationSmoothing;

    internal double Process(IWashoutEffectSettings washoutEffectSettings, double value, double maxInput) {
      if(washoutEffectSettings.WashoutSettings.EnableWashout && washoutEffectSettings.WashoutSettings.CurrentWashout.EffectiveWashout > 0) {
        double relativeInput = Math.Abs(value) / Math.Max(maxInput, 0.01); // Previne divisão por zero
        double effectiveWashout = washoutEffectSettings.WashoutSettings.ComputeEffectiveWashout(relativeInput);

        // Effective washout 50 gives 1 - 0.03 = 0.97 and alpha ≈ 0.9985, so the average takes in
        // only about 0.15% of each new value.
        double alpha = AccelerationSmoothing.Sigmoid(1d - effectiveWashout / 100d * 6 / 100);
        accelerationSmoothing ??= new();
        var currentWashout = accelerationSmoothing.SmoothAcceleration(1 - alpha, value);

        return value - currentWashout;
      }
      // Dropping the average means washout, once re-enabled, starts again from zero rather than
      // from an old level.
      Reset();
      return value;
    }
    double Process(IWashoutEffectSettings settings, double value, double maxInputRangePositive, double maxInputRangeNegative) {
      // The larger magnitude of the two bounds serves as a single range for both signs.
      double maxInput = Math.Max(Math.Abs(maxInputRangePositive), Math.Abs(maxInputRangeNegative));
      return Process(settings, value, maxInput);
    }
    internal double Process(IWashoutEffectSettings settings, double value, EffectBounds effectBounds) => Process(settings, value, effectBounds.MaxInputRangePositive, effectBounds.MaxInputRangeNegative);
    internal void Reset() => accelerationSmoothing = null;
  } 
}
