/*
 * Shapes a signal envelope on a 0 to 100 scale: GetOutput scales the input by InputGain, bends it
 * with a gamma curve, subtracts a threshold and stretches what remains, then lifts it by a minimum
 * force and clamps it. Each setter acts only when the value really changes, refreshing the cached
 * factors through RecomputeCachedValues and calling UpdateResponseCurve, so GetOutput reads
 * precomputed values on every sample. A result of zero or below after the gain always gives
 * exactly 0.
 */
using System;
using GameReaderCommon;
using System.Windows.Controls;
using SimHub.Plugins.DataPlugins.ShakeItV3;
using SimHub.Plugins.DataPlugins.ShakeItV3.UI.Filters;

namespace SimHub.Plugins.DataPlugins.ShakeItV3.Filters
{
    /// <summary>
    /// Couche Signal : agit sur la forme de l'enveloppe (gamma, input gain, seuil, courbe).
    /// </summary>
    public class GammaFilter : FilterBase
    {
        private double _gammaValue = 1.0;
        private double _inputGain = 100;
        private int _minimumForce = 0;
        private int _threshold = 0;

        // Computed
        private bool _applyGamma = false;
        /// <summary>
        /// Cached 1/GammaValue; a GammaValue above 1 gives an exponent below 1, which raises low
        /// and mid values.
        /// </summary>
        private double _invGamma = 1.0;
        private double _thresholdScale = 1.0;
        private double _minForceFactor = 1.0;

        public double GammaValue
        {
            get => _gammaValue;
            set
            {
                if (_gammaValue == value) return;
                _gammaValue = value;
                OnGammaValueChanged();
                NotifyPropertyChanged(nameof(GammaValue));
            }
        }

        public double InputGain
        {
            get => _inputGain;
            set
            {
                if (_inputGain == value) return;
                _inputGain = value;
                // InputGain has no cached factor because GetOutput reads it directly, so only the
                // curve is refreshed.
                OnInputGainChanged();
                NotifyPropertyChanged(nameof(InputGain));
            }
        }

        public int MinimumForce
        {
            get => _minimumForce;
            set
            {
                if (_minimumForce == value) return;
                _minimumForce = value;
                OnMinimumForceChanged();
                NotifyPropertyChanged(nameof(MinimumForce));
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
                NotifyPropertyChanged(nameof(Threshold));
            }
        }

        // Constructeur
        public GammaFilter()
        {
            // Runs once so the cached factors agree with the field defaults before any setter
            // fires.
            RecomputeCachedValues();
        }

        /// <summary>
        /// Worked example: input 0.5 with gain 100 gives 50, gamma 2 gives 70.7, threshold 20 gives
        /// (70.7 - 20) × 1.25 = 63.4, and minimum force 10 gives 10 + 63.4 × 0.9 = 67.1.
        /// </summary>
        public override double GetOutput(double input, bool simulation = false)
        {
            double output = input * InputGain;

            // Returns before MinimumForce is added, so zero or negative input stays at 0 instead
            // of jumping to the minimum.
            if (output <= 0.0)
                return 0.0;

            if (_applyGamma)
            {
                output = 100.0 * Math.Pow(output / 100.0, _invGamma);
            }

            if (Threshold > 0)
            {
                // Maps the range from Threshold to 100 back onto 0 to 100, and anything at or
                // below the threshold drops to 0.
                output = (output - Threshold) * _thresholdScale;
                if (output <= 0.0)
                    return 0.0;
            }

            if (output > 0.0)
            {
                // Squeezes 0 to 100 into the range from MinimumForce to 100; for example,
                // MinimumForce 10 gives a factor of 0.9, so 50 becomes 55.
                output = MinimumForce + output * _minForceFactor;
            }

            return Clamp(output, 0.0, 100.0);
        }

        private void RecomputeCachedValues()
        {
            // A gamma of 0.001 or less falls back to exponent 1, so the gamma step leaves the
            // value unchanged, and a gamma within 0.001 of 1 skips Math.Pow entirely.
            _invGamma = (GammaValue > 0.001) ? (1.0 / GammaValue) : 1.0;
            _applyGamma = Math.Abs(GammaValue - 1.0) > 0.001;

            // A Threshold of 100 or more would divide by zero or flip the sign, so the scale falls
            // back to 1.
            _thresholdScale = (100 - Threshold > 0) ? (100.0 / (100 - Threshold)) : 1.0;
            _minForceFactor = (100 - MinimumForce) / 100.0;
        }

        public void OnGammaValueChanged()
        {
            RecomputeCachedValues();
            UpdateResponseCurve();
        }

        public void OnInputGainChanged()
        {
            UpdateResponseCurve();
        }

        public void OnMinimumForceChanged()
        {
            RecomputeCachedValues();
            UpdateResponseCurve();
        }

        public void OnThresholdChanged()
        {
            RecomputeCachedValues();
            UpdateResponseCurve();
        }

        protected override UserControl GetEditControl()
        {
            return new SimHub.Plugins.DataPlugins.ShakeItV3.UI.Filters.GammaFilter
            {
                DataContext = this
            };
        }
        static double Clamp(double value, double min, double max)
        {
            if (value < min) return min;
            if (value > max) return max;
            return value;
        }
    }
}
