using System.Windows;
using System.Windows.Controls;

namespace SimHub.Plugins.Devices.Registry.RacingFuelAcademy.UI
{
    /// <summary>
    /// Interaction logic for SymProjectsGearUPSettingsControl.xaml
    /// </summary>
    public partial class SymProjectsGearUPSettingsControl
    {
        /// <summary>
        /// Registered as a dependency property so the editor can bind to the settings object passed
        /// in by the device settings.
        /// </summary>
        public static readonly DependencyProperty SettingsProperty =
            DependencyProperty.Register(nameof(Settings), typeof(SymProjectsGearUPExtraSettings), typeof(SymProjectsGearUPSettingsControl), new PropertyMetadata(default(SymProjectsGearUPExtraSettings)));

        public SymProjectsGearUPExtraSettings Settings
        {
            get => (SymProjectsGearUPExtraSettings)GetValue(SettingsProperty);
            set => SetValue(SettingsProperty, value);
        }

        public SymProjectsGearUPSettingsControl()
        {
            InitializeComponent();
        }
    }
}
