/*
 * Holds an ExtraAxisSurgeEffect for the surge effect markup to bind to. It is null until assigned.
 */
using System.Windows;
using System.Windows.Controls;

namespace SimHub.Plugins.Motion.Effects.Implementations.UI
{
    /// <summary>
    /// Interaktionslogik für ExtraAxisSurgeEffectUI.xaml
    /// </summary>
    public partial class ExtraAxisSurgeEffectUI : UserControl
    {
        public static readonly DependencyProperty EffectProperty = DependencyProperty.Register(
            nameof(Effect), typeof(ExtraAxisSurgeEffect), typeof(ExtraAxisSurgeEffectUI), new PropertyMetadata(default(ExtraAxisSurgeEffect))
        );

        /// <summary>
        /// Only code in this assembly can use the typed wrapper. Elsewhere the value is reachable
        /// through the public EffectProperty with GetValue, which returns it as object.
        /// </summary>
        internal ExtraAxisSurgeEffect Effect
        {
            get => (ExtraAxisSurgeEffect)GetValue(EffectProperty);
            set => SetValue(EffectProperty, value);
        }

        public ExtraAxisSurgeEffectUI()
        {
            InitializeComponent();
        }
    }
}
