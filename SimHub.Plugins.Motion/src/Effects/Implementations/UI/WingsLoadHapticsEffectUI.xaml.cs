/*
 * Holds a WingsLoadHapticsEffect so the wings load markup can bind to it. It is null until
 * assigned.
 */
using System.Windows;
using System.Windows.Controls;

namespace SimHub.Plugins.Motion.Effects.Implementations.UI
{
    /// <summary>
    /// Interaktionslogik für WingsLoadHapticsEffectUI.xaml
    /// </summary>
    public partial class WingsLoadHapticsEffectUI : UserControl
    {
        public static readonly DependencyProperty WingsLoadHapticsEffectProperty = DependencyProperty.Register(
            nameof(WingsLoadHapticsEffect), typeof(WingsLoadHapticsEffect), typeof(WingsLoadHapticsEffectUI), new PropertyMetadata(default(WingsLoadHapticsEffect))
        );

        /// <summary>
        /// The wrapper is internal while the registration is public, so a caller outside the
        /// assembly must use WingsLoadHapticsEffectProperty directly. The property shares its name
        /// with its type, and the cast still resolves to the type.
        /// </summary>
        internal WingsLoadHapticsEffect WingsLoadHapticsEffect
        {
            get => (WingsLoadHapticsEffect)GetValue(WingsLoadHapticsEffectProperty);
            set => SetValue(WingsLoadHapticsEffectProperty, value);
        }

        public WingsLoadHapticsEffectUI()
        {
            InitializeComponent();
        }
    }
}
