/*
 * WPF control whose XAML content is built by InitializeComponent; it exposes the traction loss
 * haptics effect it shows as a dependency property.
 */
using System.Windows;
using System.Windows.Controls;
using SimHub.Plugins.Motion.Effects.Base;
using SimHub.Plugins.Motion.Effects.Base.Settings;

namespace SimHub.Plugins.Motion.Effects.Implementations.UI
{
    /// <summary>
    /// Interaction logic for TractionLossHapticsEffectUI.xaml
    /// </summary>
    public partial class TractionLossHapticsEffectUI : UserControl
    {
        public TractionLossHapticsEffectUI()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// The key is public while the wrapper property is internal, so code outside this assembly
        /// must use GetValue or SetValue with this key, or a binding, to reach the effect. The
        /// default is null.
        /// </summary>
        public static readonly DependencyProperty TractionLossHapticsEffectProperty =
            DependencyProperty.Register(nameof(TractionLossHapticsEffect), typeof(TractionLossHapticsEffect), typeof(TractionLossHapticsEffectUI), new PropertyMetadata(default(TractionLossHapticsEffect)));

        internal TractionLossHapticsEffect TractionLossHapticsEffect
        {
            get => (TractionLossHapticsEffect)GetValue(TractionLossHapticsEffectProperty);
            set => SetValue(TractionLossHapticsEffectProperty, value);
        }
    }
}
