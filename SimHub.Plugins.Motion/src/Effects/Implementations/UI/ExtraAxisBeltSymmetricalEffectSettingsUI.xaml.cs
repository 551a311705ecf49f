/*
 * Exposes two bindable values to the symmetrical belt settings markup: a SettingAdapter of
 * BeltSymmetricalEffectSettings and an untyped ExtraInControl slot. Both default to null and are
 * set independently of each other. The constructor only loads the layout, so a host must set or
 * bind them afterwards.
 */
using SimHub.Plugins.Motion.Effects.Base.Settings;
using System.Windows;
using System.Windows.Controls;

namespace SimHub.Plugins.Motion.Effects.Implementations.UI
{
    /// <summary>
    /// Interaktionslogik für ExtraAxisBeltSymmetricalEffectSettingsUI.xaml
    /// </summary>
    public partial class ExtraAxisBeltSymmetricalEffectSettingsUI : UserControl
    {
        public static readonly DependencyProperty BeltSymmetricalEffectSettingsProperty = DependencyProperty.Register(
            nameof(BeltSymmetricalEffectSettings), typeof(SettingAdapter<BeltSymmetricalEffectSettings>), typeof(ExtraAxisBeltSymmetricalEffectSettingsUI), new PropertyMetadata(default(SettingAdapter<BeltSymmetricalEffectSettings>))
        );

        public SettingAdapter<BeltSymmetricalEffectSettings> BeltSymmetricalEffectSettings
        {
            get => (SettingAdapter<BeltSymmetricalEffectSettings>)GetValue(BeltSymmetricalEffectSettingsProperty);
            set => SetValue(BeltSymmetricalEffectSettingsProperty, value);
        }

        /// <summary>
        /// Typed as object, so any value, whether a control or plain data, is accepted without a
        /// type check, and the getter returns it uncast.
        /// </summary>
        public static readonly DependencyProperty ExtraInControlProperty = DependencyProperty.Register(
            nameof(ExtraInControl), typeof(object), typeof(ExtraAxisBeltSymmetricalEffectSettingsUI), new PropertyMetadata(default(object)));

        public object ExtraInControl
        {
            get => GetValue(ExtraInControlProperty);
            set => SetValue(ExtraInControlProperty, value);
        }

        public ExtraAxisBeltSymmetricalEffectSettingsUI()
        {
            InitializeComponent();
        }
    }
}
