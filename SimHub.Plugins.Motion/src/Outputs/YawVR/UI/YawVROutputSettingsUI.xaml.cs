/*
 * Settings panel for a YawVROutput, which the output binds through a dependency property.
 * Auto-detect runs a network scan behind a spinner and writes the address it finds into the
 * output's settings. The logging checkbox asks for confirmation before it stays checked. A button
 * opens the logging window when the settings support logging.
 */
using SimHub.Plugins.Styles;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using System;

namespace SimHub.Plugins.Motion.Outputs.YawVR.UI
{
    /// <summary>
    /// Logique d'interaction pour YawVROutputSettingsUI.xaml
    /// </summary>
    public partial class YawVROutputSettingsUI : UserControl
    {
        /// <summary>
        /// Set by the output when it builds this control. The click handlers read Settings from it
        /// without a null check.
        /// </summary>
        public static readonly DependencyProperty YawVROutputProperty = DependencyProperty.Register(nameof(YawVROutput), typeof(YawVROutput), typeof(YawVROutputSettingsUI), new PropertyMetadata(null));

        public YawVROutputSettingsUI()
        {
            InitializeComponent();
        }

        public YawVROutput YawVROutput
        {
            get => (YawVROutput)GetValue(YawVROutputProperty);
            set => SetValue(YawVROutputProperty, value);
        }

        private async void AutoDetect_Click(object sender, RoutedEventArgs e)
        {
            YawDevice result = null;
            // The spinner is owned by the host window's owner and closes when the using block
            // ends, whether the scan finishes or throws.
            using (var spinner = SHSpinnerWindow.CreateSpinner(Window.GetWindow(this)!.Owner, label: "Scanning ..."))
            {
                using (var yawVRPing = new YawVRPing())
                {
                    // If several devices report in, each one overwrites result, so the last
                    // reported device is the one kept.
                    yawVRPing.DeviceFound += (_, args) =>
                    {
                        result = args.YawDevice;
                    };

                    await yawVRPing.Scan();
                }
            }

            if (result == null)
            {
                await SHMessageBox.Show($"Could not find any YawVR simulator, please check your firewall and motion platform connectivity.");
            }
            else
            {
                // Once an address is stored, later starts probe only that address instead of
                // scanning the whole network.
                YawVROutput.Settings.TargetIPAddress = result.IPAddress;
                await SHMessageBox.Show($"YawVR simulator found at {result.IPAddress.ToString()} ({result.DeviceType}).");
            }
        }

        private async void SHToggleCheckbox_Click(object sender, RoutedEventArgs e)
        {
            if (YawVROutput.Settings is ILoggableOutputSettings { } settings)
            {
                if (sender is CheckBox cb)
                {
                    if (cb.IsChecked == true)
                    {
                        // Checking is undone at once and the event is marked handled. The
                        // confirmation is queued on the dispatcher so it runs after this handler
                        // returns, and only an OK answer checks the box again. Unchecking passes
                        // through with no prompt.
                        _ = Dispatcher.InvokeAsync(async () =>
                        {
                            if ((await SHMessageBox.Show("Do you really want to enable serial logging ?\r\n\r\nLogging can generate heavy files, and eventually slow down execution.\r\n\r\nIt's only recommended for troubleshooting.", "Enable logging", System.Windows.MessageBoxButton.OKCancel, System.Windows.MessageBoxImage.Warning)) != System.Windows.Forms.DialogResult.OK)
                            {
                                cb.IsChecked = false;
                            }
                            else
                            {
                                cb.IsChecked = true;
                            }
                        });
                        cb.IsChecked = false;
                        e.Handled = true;
                    }
                }
            }
        }

        private void logwindow_click(object sender, RoutedEventArgs e)
        {
            // The button does nothing when the settings do not implement ILoggableOutputSettings.
            if (YawVROutput.Settings is ILoggableOutputSettings { } settings)
            {
                settings.ShowLoggingWindow();
            }
        }
    }
}
