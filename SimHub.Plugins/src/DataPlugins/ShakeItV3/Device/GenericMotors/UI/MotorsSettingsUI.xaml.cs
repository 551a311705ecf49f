/*
 * Hosts settings for haptic motors in a WPF user control: it exposes a bindable HapticSettings
 * property, starts a test on the PedalSettings taken from a clicked element, and refills a combo
 * box with serial numbers from HapticSettings whenever its drop-down opens.
 */
using SimHub.Plugins.DataPlugins.ShakeItV3.Device.HapticDevices;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace SimHub.Plugins.DataPlugins.ShakeItV3.Device.GenericMotors.UI
{
    /// <summary>
    /// Interaction logic for MotorsSettingsUI.xaml
    /// </summary>
    public partial class MotorsSettingsUI : System.Windows.Controls.UserControl
    {
        public MotorsSettingsUI()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The default is null, so HapticSettings must be bound or set before the drop-down opens.
        /// </summary>
        public static readonly DependencyProperty HapticSettingsProperty =
            DependencyProperty.Register("HapticSettings", typeof(HapticSettingsBase), typeof(MotorsSettingsUI), new PropertyMetadata(null));

        public HapticSettingsBase HapticSettings
        {
            get { return (HapticSettingsBase)GetValue(HapticSettingsProperty); }
            set { SetValue(HapticSettingsProperty, value); }
        }

        private void SHButtonPrimary_Click(object sender, RoutedEventArgs e)
        {
        }

        private void TestNow(object sender, RoutedEventArgs e)
        {
            var handle = sender as FrameworkElement;
            // The settings come from the sender rather than from HapticSettings, so the test
            // targets that element's own item.
            var settings = handle.GetDataContext<PedalSettings>();
            settings.StartTest();
        }

        private void ComboBox_DropDownOpened(object sender, System.EventArgs e)
        {
            var comboBox = sender as ComboBox;
            // A new list is built on each opening, so the drop-down lists the serial numbers
            // current at that moment.
            List<string> serialNumbers = new List<string>();

            foreach (string serialNumber in this.HapticSettings.GetSerialNumbers())
            {
                serialNumbers.Add(serialNumber);
            }

            comboBox.ItemsSource = serialNumbers;
        }
    }
}
