/*
 * User control for choosing serial ports, exposing a Settings dependency property that the port
 * combo box consults to decide which ports to list.
 */
using System.Windows;
using System.Windows.Controls;
using SimHub.Plugins.UI;

namespace SimHub.Plugins.Motion.Outputs.UI
{
    /// <summary>
    /// Interaction logic for MultipleSerialPortSettings.xaml
    /// </summary>
    public partial class MultipleSerialPortSettings : UserControl
    {
        public MultipleSerialPortSettings()
        {
            InitializeComponent();
        }

        public IMultipleSerialPortSettings Settings
        {
            get { return (IMultipleSerialPortSettings) GetValue(SettingsProperty); }
            set { SetValue(SettingsProperty, value); }
        }

        public static readonly DependencyProperty SettingsProperty =
            DependencyProperty.Register(nameof(Settings), typeof(IMultipleSerialPortSettings), typeof(MultipleSerialPortSettings));

        private void SerialPortComboBox_OnApplyFilter(object sender, SerialPortDescriptionFilterEventArgs e)
        {
            // With no Settings assigned every port is shown; otherwise FilterSerialPort decides
            // for each port.
            e.Display = Settings?.FilterSerialPort(e.Port) ?? true;
        }
    }
}
