/*
 * A WPF user control that exposes one EffectAnalyzerMetric as a dependency property, so it can
 * take part in data binding and change notification; the constructor only loads the control's
 * markup.
 */
using System.Windows;
using System.Windows.Controls;

namespace SimHub.Plugins.Motion.UI.Analyzer;

public partial class StatisticsKeyValues : UserControl
{
    public EffectAnalyzerMetric EffectAnalyzerMetric
    {
        get => (EffectAnalyzerMetric)GetValue(EffectAnalyzerMetricProperty);
        set => SetValue(EffectAnalyzerMetricProperty, value);
    }

    /// <summary>
    /// Registered with a null default, so the getter returns null until a value is set or bound.
    /// </summary>
    public static readonly DependencyProperty EffectAnalyzerMetricProperty =
        DependencyProperty.Register(nameof(EffectAnalyzerMetric), typeof(EffectAnalyzerMetric), typeof(StatisticsKeyValues), new PropertyMetadata(null));


    public StatisticsKeyValues()
    {
        InitializeComponent();
    }
}
