/*
 * WPF control code-behind that holds a Surge6DofsEffect in a dependency property named Effect.
 */
using System.Windows;
using System.Windows.Controls;


namespace SimHub.Plugins.Motion.Effects.Implementations.UI
{
    public partial class Surge6DofsEffectUI : UserControl
    {
        public static readonly DependencyProperty EffectProperty = DependencyProperty.Register(
            nameof(Effect), typeof(Surge6DofsEffect), typeof(Surge6DofsEffectUI));

        public Surge6DofsEffectUI()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The CLR wrapper is internal, but EffectProperty is public, so outside code can still
        /// read or set the value through GetValue and SetValue.
        /// </summary>
        internal Surge6DofsEffect Effect
        {
            get => (Surge6DofsEffect)GetValue(EffectProperty);
            set => SetValue(EffectProperty, value);
        }
    }
}
