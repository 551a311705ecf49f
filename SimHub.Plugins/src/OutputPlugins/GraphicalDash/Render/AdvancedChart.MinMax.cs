using System.Collections.Generic;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash.Render
{
    // Written here (nothing declared it): the bounds over several series, called when the series share one Y scale;
    // and Series as the XAML content of the chart (the screens list the series inside the chart element).
    [System.Windows.Markup.ContentProperty(nameof(Series))]
    public partial class AdvancedChart
    {
        /// <summary>
        /// Starts from Minimum and Maximum; each series with points then widens the bounds whose Auto flag is set.
        /// </summary>
        private void GetMinMax(List<AdvancedChartSeries> series, out double min, out double max)
        {
            min = Minimum;
            max = Maximum;
            bool first = true;
            foreach (var item in series)
            {
                double itemMin = min, itemMax = max;
                GetMinMax(ref itemMin, ref itemMax, item);
                if (item.DataPoints?.Points?.Count > 0)
                {
                    if (AutoMinimum) min = first ? itemMin : System.Math.Min(min, itemMin);
                    if (AutoMaximum) max = first ? itemMax : System.Math.Max(max, itemMax);
                    first = false;
                }
            }
        }
    }
}
