/*
 * Shapes the input with a gamma curve above a dead-zone threshold, with an optional sign flip and
 * a minimum output for non-zero results. With Threshold 0 the plain curve is used. Otherwise the
 * result is the average of the curve sampled at several points at and just below the input, which
 * softens the jump out of the dead zone, and then the minimum lift is applied. Every property
 * setter ignores equal values, then refreshes the response curve, notifies the owning settings and
 * raises PropertyChanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Newtonsoft.Json;
using SimHub.Plugins.Motion.Effects.PostProcessing.UI;
using SimHub.Plugins.Motion.Effects.Base.Settings;
using SimHub.Plugins.Styles;
using TaltaZa.Extensions;

namespace SimHub.Plugins.Motion.Effects.PostProcessing
{
    public class GammaFilter : FilterBase
    {
        private double _gammaValue = 1.0;

        private int _threshold = 0;
        private int _minimumValue;
        private double _deadZoneSmoothing = 40;
        private bool _negate = false;

        public double GammaValue
        {
            get => _gammaValue;
            set
            {
                if (_gammaValue == value) return;
                _gammaValue = value;
                OnGammaValueChanged();
                RaisePropertyChanged(nameof(GammaValue));
            }
        }

        public int Threshold
        {
            get => _threshold;
            set
            {
                if (_threshold == value) return;
                _threshold = value;
                OnThresholdChanged();
                RaisePropertyChanged(nameof(Threshold));
            }
        }

        public int MinimumValue
        {
            get => _minimumValue;
            set
            {
                if (_minimumValue == value) return;
                _minimumValue = value;
                OnMinimumValueChanged();
                RaisePropertyChanged(nameof(MinimumValue));
            }
        }

        public double DeadZoneSmoothing
        {
            get => _deadZoneSmoothing;
            set
            {
                if (_deadZoneSmoothing == value) return;
                _deadZoneSmoothing = value;
                OnDeadZoneSmoothingChanged();
                RaisePropertyChanged(nameof(DeadZoneSmoothing));
            }
        }

        public bool Negate
        {
            get => _negate;
            set
            {
                if (_negate == value) return;
                _negate = value;
                OnNegateChanged();
                RaisePropertyChanged(nameof(Negate));
            }
        }

        public void OnNegateChanged()
        {
            UpdateResponseCurve();
            Settings?.RaiseSettingsChanged();
        }

        public void OnMinimumValueChanged()
        {
            UpdateResponseCurve();
            Settings?.RaiseSettingsChanged();
        }

        public void OnDeadZoneSmoothingChanged()
        {
            UpdateResponseCurve();
            Settings?.RaiseSettingsChanged();
        }

        public override double GetOutput(double input)
        {
            // With no threshold, both MinimumValue and the dead-zone averaging are skipped.
            if (Threshold == 0)
            {
                return GetOutputBase(input);
            }

            // Negative inputs reuse the positive path and flip the result, so the curve is
            // symmetric about the origin.
            if (input < 0)
            {
                return -GetOutput(-input);
            }

            var outputs = new List<double>();
            var deadZoneSmoothing = DeadZoneSmoothing / 100.0;
            var precision = 0.005;
            // Each slice is one 0.005 step below the input. DeadZoneSmoothing 40 gives 0.4 / 0.005
            // = 80 slices, and there is always at least 1.
            var slices = Math.Max(1, (int)(deadZoneSmoothing / precision));
            // The weight, which sets how many slices are averaged, comes from Map applied to the
            // magnitude clamped to [0, 1], with 0.4 and 1 as one pair of bounds and slices and 1
            // as the other.
            var weight = Math.Abs(input).Clamp(0, 1).Map(0.4, 1, slices, 1, true);
            var step = input;

            // The loop runs once per whole or partial unit of weight. Steps at or below zero count
            // as zero output, which pulls the average down near the origin.
            for (var i = 0; i < weight; i++)
            {
                var weightedStep = step - (precision * i);
                if (weightedStep <= 0)
                {
                    outputs.Add(0);
                    continue;
                }

                outputs.Add(GetOutputBase(weightedStep));
            }

            var average = outputs.Average();
            if (Threshold > 0 && average != 0)
            {
                // Lifts the magnitude of any non-zero result into [MinimumValue, 1], keeping its sign;
                // minimum 10 maps 0.5 to 0.55. An exact zero stays zero.
                return average * (1 - (MinimumValue / 100.0)) + Math.Sign(average) * (MinimumValue / 100.0);
            }

            return average;
        }

        private double GetOutputBase(double input)
        {
            // Threshold is a percentage, and inputs below it fall in the dead zone and yield 0.
            var threshold = Threshold / 100.0;

            if (input < 0)
            {
                return -GetOutputBase(-input);
            }

            // For Threshold 20, GammaValue 2 and input 0.6, the result is ((0.6 − 0.2) /
            // 0.8)^(1/2) = 0.5^0.5 ≈ 0.707. The rescaling makes the output start at 0 at the
            // threshold and reach 1 at input 1.
            var adjustedInput = input;
            if (input < threshold)
            {
                return 0;
            }

            // Apply the gamma correction formula
            adjustedInput = Math.Pow((adjustedInput - threshold) / (1 - threshold), 1 / GammaValue);

            // Handle edge cases where the output should always be zero
            if (!(adjustedInput > 0))
            {
                // The negated test also catches NaN, for example 0/0 when Threshold is 100 and the
                // input is exactly 1.
                adjustedInput = 0;
            }

            // Ensure the result is within [0, 1]
            adjustedInput = Math.Max(0, adjustedInput);
            // Clamping happens before Negate, so a negated result lies in [−1, 0].
            adjustedInput = Math.Min(1, adjustedInput);

            // Apply negation if necessary
            return Negate ? -adjustedInput : adjustedInput;
        }

        public void OnGammaValueChanged()
        {
            UpdateResponseCurve();
            Settings?.RaiseSettingsChanged();
        }

        public void OnInputGainChanged()
        {
            UpdateResponseCurve();
            Settings?.RaiseSettingsChanged();
        }

        public void OnMinimumForceChanged()
        {
            UpdateResponseCurve();
            Settings?.RaiseSettingsChanged();
        }

        public void OnThresholdChanged()
        {
            UpdateResponseCurve();
            Settings?.RaiseSettingsChanged();
        }

        /// <summary>
        /// The editor control's DataContext is this filter instance, so its bindings resolve
        /// against these properties.
        /// </summary>
        protected override UserControl GetEditControl()
        {
            return new UI.GammaFilter
            {
                DataContext = this
            };
        }
    }
}
