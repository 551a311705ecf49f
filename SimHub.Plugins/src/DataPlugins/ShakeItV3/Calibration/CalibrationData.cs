using System;
using System.Linq;

namespace SimHub.Plugins.DataPlugins.ShakeItV3.Calibration
{
    /// <summary>
    /// Recording side of the auto-calibration: magnitudes are counted per rounded value, and
    /// percentiles are read back from the counts.
    /// </summary>
    public partial class CalibrationData
    {
        public void AddValue(double value)
        {
            if (double.IsNaN(value) || double.IsInfinity(value)) return;
            var magnitude = Math.Round(Math.Abs(value), 4);
            Values[magnitude] = Values.TryGetValue(magnitude, out var count) ? count + 1 : 1;
            Sum += magnitude;
            Count++;
            Max = Math.Max(Max, magnitude);
            CalibrationPointsAdded++;
            // The cached reads are stale once a value is added.
            Percentiles.Clear();
            Average.Clear();
        }

        public double GetPercentile(double percentile, bool includeZero = false)
        {
            return GetPercentileInternal(percentile, includeZero) ?? 0;
        }

        public double GetBound(double value, double basePercentile)
        {
            return GetPercentile(basePercentile) * value / 100.0;
        }

        /// <summary>
        /// Null with no recorded value; zero magnitudes count only when includeZero is set.
        /// </summary>
        private double? GetPercentileValue(double percentile, bool includeZero)
        {
            var items = Values.Where(i => includeZero || i.Key != 0).OrderBy(i => i.Key).ToList();
            if (items.Count == 0) return null;
            var total = items.Sum(i => i.Value);
            var index = (int)Math.Round(total * Math.Min(Math.Max(percentile, 0), 100) / 100.0);
            return GetSequence(index, items);
        }
    }
}
