/*
 * Applies a gamma curve to signal amplitude only: GetOutput takes the absolute value of the input
 * times 100, raises it to the power 1/GammaValue on a 0 to 100 scale, and clamps the result.
 * Setting GammaValue refreshes the cached exponent and calls UpdateResponseCurve.
 */
using System;
using System.Windows.Controls;
using GameReaderCommon;
using SimHub.Plugins.DataPlugins.ShakeItV3.UI.Filters;

namespace SimHub.Plugins.DataPlugins.ShakeItV3.Filters
{
    /// <summary>
    /// Couche Power : agit UNIQUEMENT sur l'amplitude (Power) du signal.
    /// Applique une courbe gamma sur la puissance.
    /// </summary>
    public class SimpleGammaFilter : FilterBase
    {
        private double _gammaValue = 1.0;
        private bool _applyGamma = false;
        private double _invGamma = 1.0;

        /// <summary>
        /// A simulation bound of 1 pairs with the multiplication by 100 in GetOutput, so the top of
        /// the simulated range reaches an output of 100.
        /// </summary>
        public override double HighSimulationBound => 1;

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

        // Constructeur
        public SimpleGammaFilter()
        {
            RecomputeCachedValues();
        }

        public override double GetOutput(double input, bool simulation = false)
        {
            // Abs mirrors negative inputs, so -0.5 and 0.5 both give 50.
            double output = Math.Abs(input * 100.0); // 0..100

            if (_applyGamma)
            {
                // Example: input 0.25 with GammaValue 2 gives 100 × 0.25^0.5 = 50; a gamma below 1
                // lowers mid values instead.
                output = 100.0 * Math.Pow(output / 100.0, _invGamma);
            }

            // Clamping matters for inputs above 1; for example, 1.5 with gamma 2 gives about 122
            // before it is cut to 100.
            return Clamp(output, 0.0, 100.0);
        }

        public void OnGammaValueChanged()
        {
            RecomputeCachedValues();
            UpdateResponseCurve();
        }

        private void RecomputeCachedValues()
        {
            // A tiny or negative gamma uses exponent 1, and a gamma within 0.001 of 1 skips
            // Math.Pow.
            _invGamma = (GammaValue > 0.001) ? (1.0 / GammaValue) : 1.0;
            _applyGamma = Math.Abs(GammaValue - 1.0) > 0.001;
        }

        private static double Clamp(double value, double min, double max)
        {
            if (value < min) return min;
            if (value > max) return max;
            return value;
        }

        protected override UserControl GetEditControl()
        {
            return new SimHub.Plugins.DataPlugins.ShakeItV3.UI.Filters.SimpleGammaFilter
            {
                DataContext = this
            };
        }
    }
}
