/*
 * Carries what Analyze returns: input and output metrics, the simulated points and their count, or
 * only InsufficientData set.
 */
using System.Collections.Generic;
using PropertyChanged;

namespace SimHub.Plugins.Motion.UI;

[AddINotifyPropertyChangedInterface]
public class EffectAnalyzerModel
{
    public EffectAnalyzerMetric InputEffectAnalyzerMetric { get; set; }
    public EffectAnalyzerMetric OutputEffectAnalyzerMetric { get; set; }
    public bool InsufficientData { get; set; }
    public int RecordCount { get; internal set; }
    public List<EffectAnalyzerCore.AnalizerPoint> Data { get; internal set; }
}
