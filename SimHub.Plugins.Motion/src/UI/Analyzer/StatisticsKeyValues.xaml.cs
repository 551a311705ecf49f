/*
 * Code-behind for a user control with one bindable dependency property that carries an
 * EffectAnalyzerMetric, so markup or a parent can supply the metric to it.
 */
using System.Windows;
using System.Windows.Controls;

namespace SimHub.Plugins.Motion.UI.Analyzer
{

    /// <summary>
    /// Interaction logic for StatisticsKeyValues.xaml
    /// </summary>
    public partial class StatisticsKeyValues : UserControl
    {
        public StatisticsKeyValues()
        {
            this.InitializeComponent();
        }


        public EffectAnalyzerMetric EffectAnalyzerMetric
        {
            get { return (EffectAnalyzerMetric)GetValue(EffectAnalyzerMetricProperty); }
            set { SetValue(EffectAnalyzerMetricProperty, value); }
        }

        /// <summary>
        /// Registered with a null default, so the getter returns null until a value is set or
        /// bound.
        /// </summary>
        public static readonly DependencyProperty EffectAnalyzerMetricProperty =
            DependencyProperty.Register(nameof(EffectAnalyzerMetric), typeof(EffectAnalyzerMetric), typeof(StatisticsKeyValues), new PropertyMetadata(null));
    }
}
