/*
 * Washes out sustained input by subtracting a slowly tracking average from the value, so a held
 * value decays toward zero while quick changes pass through. How fast the average tracks comes
 * from the washout settings, evaluated on the input magnitude normalised by maxInput. When washout
 * is disabled or its effective value is not positive, the smoother is dropped and the value passes
 * through unchanged.
 */
using SimHub.Plugins.Motion.Contracts;
using SimHub.Plugins.Motion.Effects.Base.Settings;
using System;

namespace SimHub.Plugins.Motion.Effects.Filters
{
    public class FilterBasicWashout
    {
        private AccelerationSmoothing accelerationSmoothing;

        internal double Process(IWashoutEffectSettings washoutEffectSettings, double value, double maxInput)
        {
            if (!washoutEffectSettings.WashoutSettings.EnableWashout || washoutEffectSettings.WashoutSettings.CurrentWashout.EffectiveWashout <= 0)
            {
                Reset();
                return value;
            }

            // maxInput is floored at 0.01 so a zero or tiny range cannot divide by zero.
            double multiplier = washoutEffectSettings.WashoutSettings.ComputeEffectiveWashout(Math.Abs(value / Math.Max(maxInput, 0.01)));
            // Example: multiplier 100 gives Sigmoid(0.94) ≈ 0.9969, so the average takes about
            // 0.3% of each new sample; larger multipliers track faster and wash out sooner.
            double rampAlpha = AccelerationSmoothing.Sigmoid(1 - multiplier / 100.0 * 6.0 / 100.0);

            // Created fresh at zero after a Reset, so the first output after re-enabling is almost
            // the full value.
            this.accelerationSmoothing ??= new AccelerationSmoothing();

            double newResultValue = this.accelerationSmoothing.SmoothAcceleration(1 - rampAlpha, value);

            return value - newResultValue;
        }

        /// <summary>
        /// The larger magnitude of the positive and negative ranges serves as the single
        /// normalising range.
        /// </summary>
        private double Process(IWashoutEffectSettings settings, double value, double maxInputRangePositive, double maxInputRangeNegative) => Process(settings, value, Math.Max(Math.Abs(maxInputRangePositive), Math.Abs(maxInputRangeNegative)));
        internal double Process(IWashoutEffectSettings settings, double value, EffectBounds effectBounds) => Process(settings, value, effectBounds.MaxInputRangePositive, effectBounds.MaxInputRangeNegative);

        internal void Reset() => accelerationSmoothing = null;
    }
}
