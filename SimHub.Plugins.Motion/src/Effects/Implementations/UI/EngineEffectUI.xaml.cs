/*
 * Holds an EngineEffect as a dependency property so the EngineEffectUI markup can bind to it once
 * InitializeComponent has built the layout. It is null until set.
 */
using System.Windows;
using System.Windows.Controls;

namespace SimHub.Plugins.Motion.Effects.Implementations.UI
{
    /// <summary>
    /// Interaktionslogik für EngineEffectUI.xaml
    /// </summary>
    public partial class EngineEffectUI : UserControl
    {
        public static readonly DependencyProperty EffectProperty = DependencyProperty.Register(
            nameof(Effect), typeof(EngineEffect), typeof(EngineEffectUI), new PropertyMetadata(default(EngineEffect))
        );

        /// <summary>
        /// The wrapper is internal but EffectProperty is public, so other assemblies can still read
        /// or write the value through GetValue and SetValue.
        /// </summary>
        internal EngineEffect Effect
        {
            get => (EngineEffect)GetValue(EffectProperty);
            set => SetValue(EffectProperty, value);
        }

        public EngineEffectUI()
        {
            InitializeComponent();
        }
    }
}
