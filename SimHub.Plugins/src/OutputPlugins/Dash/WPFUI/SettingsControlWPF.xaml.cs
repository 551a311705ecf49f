using System.Windows;
using System.Windows.Controls;
using SimHub.Plugins.UI;

namespace SimHub.Plugins.OutputPlugins.Dash.WPFUI
{
    /// <summary>
    /// The serial dash plugin's screen; its DataContext is the plugin. It holds the hardware settings (DisplaySettings, over
    /// the plugin's settings) and opens the LED editors of the plugin's LED profiles, the RGB matrix settings and the RGB emulator.
    /// </summary>
    public partial class SettingsControlWPF : UserControl
    {
        public SettingsControlWPF()
        {
            InitializeComponent();
        }

        private SerialDashPluginSettings Settings => (DataContext as SerialDashPlugin)?.Settings;

        private void editRGBLeds_Click(object sender, RoutedEventArgs e) => Settings.RGBLedsDriver.ShowEditorWindow(this, "Arduino RGB LEDs");

        private void editTM1638Leds_Click(object sender, RoutedEventArgs e) => Settings.TM1638LedsDriver.ShowEditorWindow(this, "Arduino TM1638 LEDs");

        private void editRGBMatrix_Click(object sender, RoutedEventArgs e) => Settings.RGBMatrixDriver.ShowEditorWindow(this, "Arduino RGB matrix");

        private void rgbMatrixSettings_Click(object sender, RoutedEventArgs e) => new ArduinoRGBMatrixSettings.ArduinoRGBMatrixRotationSettings { SerialDashPluginSettings = Settings }.ShowDialogWindow(this);

        private void rgbEmulator_Click(object sender, RoutedEventArgs e) => new RgbEmulator().Show();
    }
}
