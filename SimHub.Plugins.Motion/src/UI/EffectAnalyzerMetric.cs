/*
 * Holds summary statistics for one side of an effect, input or output, and the PropertyChanged
 * weaver adds change notification to every property so bound views refresh.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using PropertyChanged;

namespace SimHub.Plugins.Motion.UI;

[AddINotifyPropertyChangedInterface]
public class EffectAnalyzerMetric
{
    public double Max { get; set; }
    public double Min { get; set; }
    public double Average { get; set; }
    public double SelectedPercentile { get; set; }
    public double SelectedPercentilePositive { get; set; }
    public double SelectedPercentileNegative { get; set; }
    public ObservableCollection<KeyValuePair<double, double>> Percentiles { get; set; } = new ObservableCollection<KeyValuePair<double, double>>();
}
