/*
 * WPF control code-behind that holds a SpinAndLockHapticsEffect in a dependency property so the
 * control's markup can reach the effect.
 */
using System.Windows;
using System.Windows.Controls;

namespace SimHub.Plugins.Motion.Effects.Implementations.UI
{
    /// <summary>
    /// Interaction logic for SpinAndLockHapticsEffectSettingsUI.xaml
    /// </summary>
    public partial class SpinAndLockHapticsEffectSettingsUI : UserControl
    {
        /// <summary>
        /// Registered without metadata: the default is null and no change callback runs when the
        /// effect is replaced.
        /// </summary>
        public static readonly DependencyProperty SpinAndLockHapticsEffectProperty = DependencyProperty.Register(
            (nameof(SpinAndLockHapticsEffect)), typeof(SpinAndLockHapticsEffect), typeof(SpinAndLockHapticsEffectSettingsUI));

        public SpinAndLockHapticsEffectSettingsUI()
        {
            InitializeComponent();
        }


        public SpinAndLockHapticsEffect SpinAndLockHapticsEffect
        {
            // When nothing has been assigned, GetValue returns null and the cast passes it through
            // unchanged.
            get => (SpinAndLockHapticsEffect)GetValue(SpinAndLockHapticsEffectProperty);
            set => SetValue(SpinAndLockHapticsEffectProperty, value);
        }
    }
}
