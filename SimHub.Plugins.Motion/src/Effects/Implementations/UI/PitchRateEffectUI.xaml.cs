/*
 * Exposes a PitchRateEffect named SimpleRangeEffect for the pitch rate markup to bind to. It
 * starts null, and the constructor only loads the layout.
 */
using System.Windows;
using System.Windows.Controls;

namespace SimHub.Plugins.Motion.Effects.Implementations.UI
{
    /// <summary>
    /// Interaktionslogik für PitchRateEffectUI.xaml
    /// </summary>
    public partial class PitchRateEffectUI : UserControl
    {
        /// <summary>
        /// The registered name must stay equal to the wrapper's name, and nameof keeps the two in
        /// step if the property is renamed.
        /// </summary>
        public static readonly DependencyProperty SimpleRangeEffectProperty = DependencyProperty.Register(
            nameof(SimpleRangeEffect), typeof(PitchRateEffect), typeof(PitchRateEffectUI), new PropertyMetadata(default(PitchRateEffect))
        );

        public PitchRateEffect SimpleRangeEffect
        {
            get => (PitchRateEffect)GetValue(SimpleRangeEffectProperty);
            set => SetValue(SimpleRangeEffectProperty, value);
        }

        public PitchRateEffectUI()
        {
            InitializeComponent();
        }
    }
}
