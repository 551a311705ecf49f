/*
 * Binds the pitch effect markup to a PitchEffect and adds one action: a click handler that turns
 * on the track profiler in the motion plugin settings of the effect's parent profile.
 */
using System.Windows;
using System.Windows.Controls;

namespace SimHub.Plugins.Motion.Effects.Implementations.UI
{
    /// <summary>
    /// Interaktionslogik für PitchEffectUI.xaml
    /// </summary>
    public partial class PitchEffectUI : UserControl
    {
        public static readonly DependencyProperty SimpleRangeEffectProperty = DependencyProperty.Register(
            nameof(SimpleRangeEffect), typeof(PitchEffect), typeof(PitchEffectUI), new PropertyMetadata(default(PitchEffect))
        );

        public PitchEffect SimpleRangeEffect
        {
            get => (PitchEffect)GetValue(SimpleRangeEffectProperty);
            set => SetValue(SimpleRangeEffectProperty, value);
        }

        public PitchEffectUI()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Reaches the flag by walking from the effect through its settings and parent profile.
        /// SimpleRangeEffect must already be set, because with a null value the walk throws a
        /// NullReferenceException. The handler only ever sets the flag to true and never clears it.
        /// </summary>
        private void enableTrackProfiler_Click(object sender, RoutedEventArgs e)
        {
            SimpleRangeEffect.Settings.Effect.ParentProfile.Settings.MotionPluginSettings.EnableTrackProfiler = true;
        }
    }
}
