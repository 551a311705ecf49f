/*
 * Carries a SettingAdapter wrapping BeltEffectSettings as a dependency property so the belt
 * settings markup can bind to it. The value is null until a host sets or binds it.
 */
using SimHub.Plugins.Motion.Effects.Base.Settings;
using System.Windows;
using System.Windows.Controls;

namespace SimHub.Plugins.Motion.Effects.Implementations.UI
{
    /// <summary>
    /// Interaktionslogik für ExtraAxisBeltEffectSettingsUI.xaml
    /// </summary>
    public partial class ExtraAxisBeltEffectSettingsUI : UserControl
    {
        /// <summary>
        /// nameof ties the registered name to the wrapper property. Bindings go straight through
        /// this registration, so any logic added to the wrapper's setter would be skipped by them.
        /// </summary>
        public static readonly DependencyProperty BeltEffectSettingsProperty = DependencyProperty.Register(
            nameof(BeltEffectSettings), typeof(SettingAdapter<BeltEffectSettings>), typeof(ExtraAxisBeltEffectSettingsUI), new PropertyMetadata(default(SettingAdapter<BeltEffectSettings>))
        );

        public SettingAdapter<BeltEffectSettings> BeltEffectSettings
        {
            get => (SettingAdapter<BeltEffectSettings>)GetValue(BeltEffectSettingsProperty);
            set => SetValue(BeltEffectSettingsProperty, value);
        }

        public ExtraAxisBeltEffectSettingsUI()
        {
            InitializeComponent();
        }
    }
}
