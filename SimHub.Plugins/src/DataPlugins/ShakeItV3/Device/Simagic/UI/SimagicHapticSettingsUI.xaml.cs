/*
 * Code-behind for the haptic settings panel. The bound settings object is held in a dependency
 * property, and the handlers work on it: a test button starts a short test on the pedal row it
 * belongs to, and the serial dropdown reloads the available serials each time it opens.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using SimHub.Plugins.Styles;

namespace SimHub.Plugins.DataPlugins.ShakeItV3.Device.Simagic.UI
{
    /// <summary>
    /// Logique d'interaction pour SimagicHapticSettingsUI.xaml
    /// </summary>
    public partial class SimagicHapticSettingsUI : UserControl
    {
        public SimagicHapticSettingsUI()
        {
            InitializeComponent();
        }

        public SimagicHapticSettings SimagicHapticSettings
        {
            get { return (SimagicHapticSettings)GetValue(SimagicHapticSettingsProperty); }
            set { SetValue(SimagicHapticSettingsProperty, value); }
        }

        // Using a DependencyProperty as the backing store for SimagicHapticSettings.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty SimagicHapticSettingsProperty =
            DependencyProperty.Register("SimagicHapticSettings", typeof(SimagicHapticSettings), typeof(SimagicHapticSettingsUI), new PropertyMetadata(null));

        private void SHButtonPrimary_Click(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// The button's data context must be a PedalSettings row; StartTest makes the output loop
        /// send that channel's test gain for the next half second.
        /// </summary>
        private void TestNow(object sender, RoutedEventArgs e)
        {
            var cDataContext = (sender as FrameworkElement).GetDataContext<PedalSettings>();
            cDataContext.StartTest();
        }

        /// <summary>
        /// The list is rebuilt on every opening, so newly attached devices appear without reopening
        /// the panel; the lookup goes through the settings object's attached provider.
        /// </summary>
        private void ComboBox_DropDownOpened(object sender, System.EventArgs e)
        {
            var t = sender as ComboBox;
            var serials = new List<string>();
            foreach (var cSerial in SimagicHapticSettings.GetSerialNumbers())
            {
                serials.Add(cSerial);
            }

            t.ItemsSource = serials;
        }
    }
}
