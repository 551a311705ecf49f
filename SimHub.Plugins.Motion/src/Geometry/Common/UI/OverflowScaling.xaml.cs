/*
 * WPF control bound to an IActuatorSafetyRange, whose two preset buttons write fixed safety-range
 * percentages into it.
 */
using System.Windows;
using System.Windows.Controls;

namespace SimHub.Plugins.Motion.Geometry.Common.UI
{
    public partial class OverflowScaling : UserControl
    {
        public static readonly DependencyProperty ActuatorSafetyRangeProperty = DependencyProperty.Register(nameof(ActuatorSafetyRange), typeof(IActuatorSafetyRange), typeof(OverflowScaling), new PropertyMetadata(null));

        public OverflowScaling()
        {
            InitializeComponent();
        }

        public IActuatorSafetyRange ActuatorSafetyRange
        {
            get => (IActuatorSafetyRange)GetValue(ActuatorSafetyRangeProperty);
            set => SetValue(ActuatorSafetyRangeProperty, value);
        }

        /// <summary>
        /// The presets set 7 or 20 percent. ActuatorSafetyRange must be assigned before a click
        /// because both handlers dereference it directly.
        /// </summary>
        private void safetyOnlyPreset_Click(object sender, RoutedEventArgs e)
        {
            ActuatorSafetyRange.ActuatorSafetyRangePercent = 7;
        }

        private void progressivePreset_Click(object sender, RoutedEventArgs e)
        {
            ActuatorSafetyRange.ActuatorSafetyRangePercent = 20;
        }
    }
}
