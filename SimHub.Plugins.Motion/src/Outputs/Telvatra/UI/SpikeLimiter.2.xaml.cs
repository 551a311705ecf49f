/*
 * User control for one SpikeSettings object, exposed as a dependency property so XAML can bind a
 * settings group into it.
 */
using SimHub.Plugins.Motion.Logging;
using System.Windows;
using System.Windows.Controls;

namespace SimHub.Plugins.Motion.Outputs.Telvatra.UI
{
    /// <summary>
    /// Interaction logic for SpikeLimiter.xaml
    /// </summary>
    public partial class SpikeLimiter : UserControl
    {
        public SpikeLimiter()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Registered without metadata, so the default is null and no callback runs when the value
        /// changes.
        /// </summary>
        public static readonly DependencyProperty SpikeSettingsProperty =
            DependencyProperty.Register(
                nameof(SpikeSettings),
                typeof(SpikeSettings),
                typeof(SpikeLimiter));

        public SpikeSettings SpikeSettings
        {
            get => (SpikeSettings)GetValue(SpikeSettingsProperty);
            set => SetValue(SpikeSettingsProperty, value);
        }
    }
}
