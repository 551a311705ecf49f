/*
 * WPF control whose XAML content is built by InitializeComponent; it exposes a range effect as a
 * dependency property, so XAML bindings can supply the effect.
 */
using System.Windows;
using System.Windows.Controls;
using SimHub.Plugins.Motion.Effects.Base;

namespace SimHub.Plugins.Motion.Effects.Implementations.UI
{
    /// <summary>
    /// Interaction logic for SimpleRangeEffectUI.xaml
    /// </summary>
    public partial class SimpleRangeEffectUI : UserControl
    {
        public SimpleRangeEffectUI()
        {
            InitializeComponent();
        }
        /// <summary>
        /// Typed as the ISimpleRangeEffect interface, so any implementing effect can be bound; the
        /// default is null.
        /// </summary>
        public static readonly DependencyProperty SimpleRangeEffectProperty =
            DependencyProperty.Register(nameof(SimpleRangeEffect), typeof(ISimpleRangeEffect), typeof(SimpleRangeEffectUI), new PropertyMetadata(default(ISimpleRangeEffect)));

        public ISimpleRangeEffect SimpleRangeEffect
        {
            get => (ISimpleRangeEffect)GetValue(SimpleRangeEffectProperty);
            set => SetValue(SimpleRangeEffectProperty, value);
        }
    }
}
