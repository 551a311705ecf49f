/*
 * Gives the speed limiter markup a bindable ITractionLossEffectSettings value named Settings.
 */
using SimHub.Plugins.Motion.Effects.Base.Settings;
using System.Windows;
using System.Windows.Controls;

namespace SimHub.Plugins.Motion.Effects.Implementations.UI
{
    /// <summary>
    /// Interaktionslogik für TLSpeedLimiterSettings.xaml
    /// </summary>
    public partial class TLSpeedLimiterSettings : UserControl
    {
        /// <summary>
        /// The metadata is created without a default value, so the property starts as null, the
        /// same result as passing the type's default.
        /// </summary>
        public static readonly DependencyProperty SettingsProperty = DependencyProperty.Register(
            nameof(Settings), typeof(ITractionLossEffectSettings), typeof(TLSpeedLimiterSettings), new PropertyMetadata()
          );

        public ITractionLossEffectSettings Settings
            {
            get => (ITractionLossEffectSettings)GetValue(SettingsProperty);
            set => SetValue(SettingsProperty, value);
        }

        public TLSpeedLimiterSettings()
        {
            InitializeComponent();
        }
    }
}
