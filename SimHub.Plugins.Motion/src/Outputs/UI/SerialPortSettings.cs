/*
 * Backs the serial port settings view with an ISerialPortSettings object held in a bindable
 * dependency property. That object filters the port list, and when it also implements
 * ILoggableOutputSettings, the log window button and logging toggle act on it. Turning logging on
 * asks for confirmation before the box stays checked.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using SimHub.Plugins.Styles;
using SimHub.Plugins.UI;
using CheckBox = System.Windows.Controls.CheckBox;
using MessageBox = SimHub.Plugins.Styles.SHMessageBox;

namespace SimHub.Plugins.Motion.Outputs.UI
{
    /// <summary>
    /// Interaction logic for SerialPortSettings.xaml
    /// </summary>
    public partial class SerialPortSettings
    {
        public static readonly DependencyProperty SettingsProperty =
            DependencyProperty.Register(nameof(Settings), typeof(ISerialPortSettings), typeof(SerialPortSettings));

        public SerialPortSettings()
        {
            InitializeComponent();
        }

        public ISerialPortSettings Settings
        {
            get => (ISerialPortSettings)GetValue(SettingsProperty);
            set => SetValue(SettingsProperty, value);
        }

        private void SerialPortComboBox_OnApplyFilter(object sender, SerialPortDescriptionFilterEventArgs e)
        {
            // With no settings bound every port is shown; otherwise the settings object decides
            // port by port.
            e.Display = Settings?.FilterSerialPort(e.Port) ?? true;
        }

        private void logwindow_click(object sender, RoutedEventArgs e)
        {
            if (Settings is ILoggableOutputSettings loggableSettings)
            {
                loggableSettings.ShowLoggingWindow();
            }
        }

        private async void SHToggleCheckbox_Click(object sender, RoutedEventArgs e)
        {
            if (!(Settings is ILoggableOutputSettings)) return;
            var cb = sender as CheckBox;
            if (cb == null) return;
            if (cb.IsChecked.GetValueOrDefault())
            {
                // The confirmation runs later on the dispatcher, after this handler has returned;
                // only an OK answer re-checks the box, any other answer leaves it unchecked.
                this.Dispatcher.InvokeAsync(async () =>
                {
                    if (await MessageBox.Show("Do you really want to enable serial logging ?\r\n\r\nLogging can generate heavy files, and eventually slow down execution.\r\n\r\nIt's only recommended for troubleshooting.", "Enable logging",
                        MessageBoxButton.OKCancel,
                        MessageBoxImage.Exclamation) != DialogResult.OK)
                    {
                        cb.IsChecked = false;
                    }
                    else
                    {
                        cb.IsChecked = true;
                    }
                });
                // Unchecking at once keeps the bound setting from turning on before the user
                // confirms, and marking the event handled stops it from bubbling further.
                cb.IsChecked = false; // Prevent direct bind
                e.Handled = true;
            }
        }

    }
}
