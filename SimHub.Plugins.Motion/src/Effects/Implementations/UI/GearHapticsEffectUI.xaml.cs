/*
 * Supplies the gear haptics markup with a bindable SettingAdapter of GearEffectSettings, which
 * stays null until a host sets or binds it after construction.
 */
using SimHub.Plugins.Motion.Effects.Base.Settings;
using System.Windows;
using System.Windows.Controls;

namespace SimHub.Plugins.Motion.Effects.Implementations.UI
{
    /// <summary>
    /// Interaktionslogik für GearHapticsEffectUI.xaml
    /// </summary>
    public partial class GearHapticsEffectUI : UserControl
    {
        /// <summary>
        /// Bindings and styles write through this registration rather than the setter below, so
        /// validation or side effects belong in metadata callbacks, not in the wrapper.
        /// </summary>
        public static readonly DependencyProperty GearEffectSettingsProperty = DependencyProperty.Register(
            nameof(GearEffectSettings), typeof(SettingAdapter<GearEffectSettings>), typeof(GearHapticsEffectUI), new PropertyMetadata(default(SettingAdapter<GearEffectSettings>))
        );

        public SettingAdapter<GearEffectSettings> GearEffectSettings
        {
            get => (SettingAdapter<GearEffectSettings>)GetValue(GearEffectSettingsProperty);
            set => SetValue(GearEffectSettingsProperty, value);
        }

        public GearHapticsEffectUI()
        {
            InitializeComponent();
        }
    }
}
