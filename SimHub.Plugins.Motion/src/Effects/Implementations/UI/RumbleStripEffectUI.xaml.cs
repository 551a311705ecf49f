/*
 * Code-behind for a WPF control that exposes a SettingAdapter wrapping RumbleStripEffectSettings
 * through one dependency property.
 */
using System.Windows;
using System.Windows.Controls;

using SimHub.Plugins.Motion.Effects.Base.Settings;


namespace SimHub.Plugins.Motion.Effects.Implementations.UI
{
    /// <summary>
    /// Interaction logic for RumbleStripEffectUI.xaml
    /// </summary>
    public partial class RumbleStripEffectUI : UserControl
    {
        /// <summary>
        /// The property is named SimplePulseEffectSettings but typed
        /// SettingAdapter&lt;RumbleStripEffectSettings&gt;; bindings must use this name, and WPF
        /// throws if SetValue receives any other type.
        /// </summary>
        public static readonly DependencyProperty SimplePulseEffectSettingsProperty = DependencyProperty.Register(
            (nameof(SimplePulseEffectSettings)), typeof(SettingAdapter<RumbleStripEffectSettings>), typeof(RumbleStripEffectUI));

        public RumbleStripEffectUI()
        {
            InitializeComponent();
        }

        public SettingAdapter<RumbleStripEffectSettings> SimplePulseEffectSettings
        {
            get => (SettingAdapter<RumbleStripEffectSettings>)GetValue(SimplePulseEffectSettingsProperty);
            set => SetValue(SimplePulseEffectSettingsProperty, value);
        }
    }
}
