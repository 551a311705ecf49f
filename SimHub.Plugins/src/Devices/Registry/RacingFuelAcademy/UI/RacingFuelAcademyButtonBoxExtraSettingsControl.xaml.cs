using ACToolsUtilities.UI;
using System.Windows;

namespace SimHub.Plugins.Devices.Registry.RacingFuelAcademy.UI
{
    /// <summary>
    /// Interaction logic for RacingFuelAcademyButtonBoxExtraSettingsControl.xaml
    /// </summary>
    public partial class RacingFuelAcademyButtonBoxExtraSettingsControl
    {
        /// <summary>
        /// Registered as a dependency property so XAML bindings see the settings object when it is
        /// set.
        /// </summary>
        public static readonly DependencyProperty SettingsProperty =
            DependencyProperty.Register(nameof(Settings), typeof(RacingFuelAcademyButtonBoxModuleExtraSettings), typeof(RacingFuelAcademyButtonBoxExtraSettingsControl), new PropertyMetadata(default(RacingFuelAcademyButtonBoxModuleExtraSettings)));

        /// <summary>
        /// Null until the owner sets it; GetExtraSectionEditor assigns it when it creates the
        /// control.
        /// </summary>
        public RacingFuelAcademyButtonBoxModuleExtraSettings Settings
        {
            get => (RacingFuelAcademyButtonBoxModuleExtraSettings)GetValue(SettingsProperty);
            set => SetValue(SettingsProperty, value);
        }

        public RacingFuelAcademyButtonBoxExtraSettingsControl()
        {
            InitializeComponent();
        }
    }
}
