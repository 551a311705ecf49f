/*
 * Maps a signal to a 0–100 output through a gamma curve, and holds a Randomization setting that
 * raises change notifications; GetEditControl supplies an editor view bound to this filter.
 */
using SimHub.Plugins.DataPlugins.ShakeItV3.UI.Filters;
using System;
using System.Windows.Controls;
using TaltaZa.Extensions;
using static TaltaZa.Extensions.MathExtensions;

namespace SimHub.Plugins.DataPlugins.ShakeItV3.Filters
{
    public class SimpleGammaNoiseFilter : SimpleGammaFilter
    {
        public double Randomization
        {
            get => _Randomization;
            set
            {
                // Equal values return early, so DoUpdate fires only on a real change.
                if (_Randomization == value) return;
                _Randomization = value;
                DoUpdate(PropertyNames.Randomization);
            }
        }
        double _Randomization = 50;

        public override double GetOutput(double input, bool simulation = false)
        {
            double _input = Math.Abs(input * 100).Clamp(0, 100);
            // For example, input 0.25 with GammaValue 2 becomes 25, then 100 * 0.25^0.5 = 50.
            _input = 100 * Math.Pow(_input / 100, 1 / GammaValue);
            return Math.Max(Math.Min(100, _input), 0);
        }

        protected override UserControl GetEditControl() => new UI.Filters.SimpleGammaNoiseFilter()
            { DataContext = this };
    }
}
