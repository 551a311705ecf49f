/*
 * WPF control code-behind that exposes an ITractionLossEffectSettings object as the dependency
 * property Settings.
 */
using System.Windows;
using System.Windows.Controls;
using SimHub.Plugins.Motion.Effects.Base.Settings;

namespace SimHub.Plugins.Motion.Effects.Implementations.UI
{  
    /// <summary>
    /// Interaction logic for TractionLossInputSettings.xaml
    /// </summary>
    public partial class TractionLossInputSettings : UserControl
    {
        /// <summary>
        /// TractionLossTurnRateSettings registers the same name and type separately; each owner
        /// type keeps its own registration, so the two do not clash.
        /// </summary>
        public static readonly DependencyProperty SettingsProperty = DependencyProperty.Register(
            nameof(Settings), typeof(ITractionLossEffectSettings), typeof(TractionLossInputSettings));

        public TractionLossInputSettings()
        {
            InitializeComponent();
        }

        public ITractionLossEffectSettings Settings
        {
            get => (ITractionLossEffectSettings)GetValue(SettingsProperty);
            set => SetValue(SettingsProperty, value);
        }
    }
}
