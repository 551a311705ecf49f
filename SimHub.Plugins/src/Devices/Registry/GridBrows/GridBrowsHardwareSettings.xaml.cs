/*
 * Holds the module count for a GRID Brows LED device and turns it into a forced LED count on the
 * LED driver at 9 LEDs per module. The count is applied when it changes and again once the LED
 * driver is initialized, so a value set before the driver exists still takes effect. A WPF user
 * control exposes the settings object through a dependency property.
 */
using System.Windows;
using System.Windows.Controls;

namespace SimHub.Plugins.Devices.Registry.GridBrows
{
    public class GridByAlnonorBrowsLedModuleSettings : OutputPlugins.GraphicalDash.LedModules.LedModuleSettings<OutputPlugins.GraphicalDash.PSE.GridByAlnonorBrows>
    {
        public GridByAlnonorBrowsLedModuleSettings() : base("-", "GRID Brows V2", 18) { }

        /// <summary>
        /// With the default of 2 modules, ForcedLedCount becomes 2 × 9 = 18.
        /// </summary>
        int _modulesCount = 2;
        public int ModulesCount
        {
            get => _modulesCount;
            set
            {
                if (_modulesCount == value) return;
                _modulesCount = value;
                // The forced count is updated before listeners are notified, so anything reacting
                // to the notification already sees the new count.
                OnModulesCountChanged();
                OnPropertyChanged(nameof(ModulesCount));
            }
        }

        public void OnModulesCountChanged()
        {
            // When there is no driver or no driver settings yet, nothing happens.
            // LedDriverInitialized applies the count later.
            if (LedsDriver?.Settings != null)
            {
                // No range check is made, so 3 modules give 27 and 0 gives 0.
                LedsDriver.Settings.ForcedLedCount = ModulesCount * 9;
            }
        }

        public override void LedDriverInitialized()
        {
            // Reapplies the current ModulesCount once the driver exists, covering a value loaded
            // or set earlier.
            OnModulesCountChanged();
        }

        [Newtonsoft.Json.JsonIgnore]
        public override Control ExtraSettingsControl => new GridBrowsHardwareSettings { GridByAlnonorBrowsLedModuleSettings = this };
    }

    /// <summary>
    /// Logique d'interaction pour GridBrowsHardwareSettings.xaml
    /// </summary>
    public partial class GridBrowsHardwareSettings : UserControl
    {
        public GridBrowsHardwareSettings()
        {
            InitializeComponent();
        }


        /// <summary>
        /// Defaults to null until a settings object is assigned, as ExtraSettingsControl does when
        /// it builds this control.
        /// </summary>
        public static readonly DependencyProperty GridByAlnonorBrowsLedModuleSettingsProperty = DependencyProperty.Register(nameof(GridByAlnonorBrowsLedModuleSettings), typeof(GridByAlnonorBrowsLedModuleSettings), typeof(GridBrowsHardwareSettings), new PropertyMetadata(null));
        public GridByAlnonorBrowsLedModuleSettings GridByAlnonorBrowsLedModuleSettings
        {
            get => (GridByAlnonorBrowsLedModuleSettings)GetValue(GridByAlnonorBrowsLedModuleSettingsProperty);
            set => SetValue(GridByAlnonorBrowsLedModuleSettingsProperty, value);
        }
    }
}
