/*
 * Code-behind for a WPF control that carries an ITractionLossEffectSettings object in one
 * dependency property and adds no behaviour of its own.
 */
using System.Windows;
using System.Windows.Controls;
using Newtonsoft.Json.Linq;
using SimHub.Plugins.Motion.Effects.Base.Settings;



namespace SimHub.Plugins.Motion.Effects.Implementations.UI
{
    /// <summary>
    /// Interaction logic for TractionLossTurnRateSettings.xaml
    /// </summary>
    public partial class TractionLossTurnRateSettings : UserControl
    {
        /// <summary>
        /// With no metadata the default is null, and WPF throws if SetValue is given an object that
        /// does not implement ITractionLossEffectSettings.
        /// </summary>
        public static readonly DependencyProperty SettingsProperty = DependencyProperty.Register(
            nameof(Settings), typeof(ITractionLossEffectSettings), typeof(TractionLossTurnRateSettings));

        public TractionLossTurnRateSettings()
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
