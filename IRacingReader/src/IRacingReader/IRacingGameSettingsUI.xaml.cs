/*
 * Settings panel that switches the session-info text encoding between ISO-8859-1 and UTF-8. Each
 * button calls SetMode, which writes the choice through the configuration object, shows any
 * failure message, refreshes the button states and, when a simulator process is found, asks the
 * user to restart iRacing. RefreshMode reads the current mode back each time, hides the button for
 * the active mode and shows its label instead. Both buttons are disabled when the configuration
 * reports it is unavailable.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Diagnostics;
using System.Threading.Tasks;
using SimHub.Plugins.Styles;

namespace IRacingReader
{
    public partial class IRacingGameSettingsUI : UserControl
    {
        private static readonly string[] IRacingSimulatorProcessNames = { "iRacingSim64", "iRacingSim", "iRacingSimDX11", "iRacingSim64DX11" };
        private readonly IRacingSessionEncodingConfiguration configuration = new IRacingSessionEncodingConfiguration(null);

        public IRacingGameSettingsUI()
        {
            InitializeComponent();
            // Must run after InitializeComponent, since it sets the named controls.
            RefreshMode();
        }

        private async void UseIso_Click(object sender, RoutedEventArgs e)
        {
            await SetMode(IRacingSessionEncodingMode.Iso88591);
        }

        private async void UseUtf8_Click(object sender, RoutedEventArgs e)
        {
            await SetMode(IRacingSessionEncodingMode.Utf8);
        }

        private async Task SetMode(IRacingSessionEncodingMode mode)
        {
            bool success = configuration.TrySetMode(mode, out string message);
            // The message is cleared on success; the colour is set either way.
            ResultText.Text = success ? string.Empty : message;
            ResultText.Foreground = Brushes.OrangeRed;
            RefreshMode();
            if (success && IsIRacingRunning())
            {
                await SHMessageBox.Show(this,
                    "Restart iRacing to apply this change.",
                    "iRacing is running",
                    MessageBoxButton.OK,
                    MessageBoxImage.Information);
            }
        }

        private void RefreshMode()
        {
            // If the mode cannot be read, currentMode is null, so both buttons stay visible and
            // neither selected label appears.
            IRacingSessionEncodingMode? currentMode = configuration.TryGetMode(out var mode, out var error) ? mode : null;
            bool isIso = currentMode == IRacingSessionEncodingMode.Iso88591;
            bool isUtf8 = currentMode == IRacingSessionEncodingMode.Utf8;

            UseIsoButton.IsEnabled = configuration.IsAvailable && !isIso;
            UseUtf8Button.IsEnabled = configuration.IsAvailable && !isUtf8;
            // Hidden rather than Collapsed keeps the button's layout space.
            UseIsoButton.Visibility = isIso ? Visibility.Hidden : Visibility.Visible;
            UseUtf8Button.Visibility = isUtf8 ? Visibility.Hidden : Visibility.Visible;

            IsoSelectedText.Visibility = isIso ? Visibility.Visible : Visibility.Collapsed;
            Utf8SelectedText.Visibility = isUtf8 ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// Checks each known simulator process name in turn and returns true on the first match.
        /// Enumeration errors are swallowed and treated as not found, and the finally block
        /// disposes every returned Process even on the early return.
        /// </summary>
        private static bool IsIRacingRunning()
        {
            foreach (var name in IRacingSimulatorProcessNames)
            {
                Process[] processes = null;
                try
                {
                    processes = Process.GetProcessesByName(name);
                    if (processes.Length > 0)
                        return true;
                }
                catch
                {
                    // ignore process enumeration issues
                }
                finally
                {
                    if (processes != null)
                    {
                        foreach (var process in processes)
                            process.Dispose();
                    }
                }
            }

            return false;
        }
    }
}
