/*
 * WPF control whose XAML content is built by InitializeComponent; it exposes the pulse effect
 * settings, wrapped in a SettingAdapter, as a dependency property for binding.
 */
using System.Windows;
using System.Windows.Controls;
using SimHub.Plugins.Motion.Effects.Base.Settings;

namespace SimHub.Plugins.Motion.Effects.Implementations.UI
{
    /// <summary>
    /// Interaction logic for SimplePulseEffectUI.xaml
    /// </summary>
    public partial class SimplePulseEffectUI : UserControl
    {
        public SimplePulseEffectUI()
        {
            this.InitializeComponent();
        }
        
        /// <summary>
        /// The value is the SettingAdapter wrapper rather than the bare settings, so bindings
        /// inside this control go through the adapter. The default is null.
        /// </summary>
        public static readonly DependencyProperty SimplePulseEffectSettingsProperty =
            DependencyProperty.Register(nameof(SimplePulseEffectSettings), typeof(SettingAdapter<SimplePulseEffectSettings>), typeof(SimplePulseEffectUI), new PropertyMetadata(default(SettingAdapter<SimplePulseEffectSettings>)));

        public SettingAdapter<SimplePulseEffectSettings> SimplePulseEffectSettings
        {
            get => (SettingAdapter<SimplePulseEffectSettings>)this.GetValue(SimplePulseEffectSettingsProperty);
            set => this.SetValue(SimplePulseEffectSettingsProperty, value);
        }
    }
}
