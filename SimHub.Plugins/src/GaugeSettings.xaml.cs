/*
 * Code-behind for a tach calibration panel in which checking one toggle button writes a test RPM
 * into the settings' TachTestingValue. When the DataContext changes, the new value is cast to
 * SerialDashPluginSettings, wrapped in a fresh HardwareSettingsModel and handed to sv. The point
 * buttons and the max button act as one exclusive group through oldRpmTest: checking a button
 * unchecks the previous one first. Unchecking any button resets the test value to 0. Model stays
 * null until the first DataContext change.
 */
using SerialDash;
using SimHub.Plugins.OutputPlugins.Dash;
using SimHub.Plugins.OutputPlugins.Dash.WPFUI;
using System.Windows;
using System.Windows.Controls;

namespace SimHub.Plugins
{
    public partial class GaugeSettings : UserControl
    {
        public SimHub.Plugins.OutputPlugins.Dash.WPFUI.HardwareSettingsModel Model { get; private set; }

        public GaugeSettings()
        {
            InitializeComponent();
            DataContextChanged += DisplaySettings_DataContextChanged;
        }

        /// <summary>
        /// Last toggle button checked in either handler; it is shared so that point buttons and the
        /// max button exclude each other.
        /// </summary>
        FrameworkElement oldRpmTest = null;

        private void ToggleButton_Checked(object sender, RoutedEventArgs e)
        {
            // The previous button is unchecked before the new value is written, because its
            // Unchecked handler sets the value to 0 and would otherwise wipe the new RPM.
            if (oldRpmTest != null && oldRpmTest != sender as FrameworkElement)
            {
                (oldRpmTest as System.Windows.Controls.Primitives.ToggleButton).IsChecked = false;
            }
            // Uses the RPM of the calibration point bound to the clicked button.
            Model.Settings.TachTestingValue = (((sender as FrameworkElement).DataContext as TachCalibrationPoint).RPM);
            oldRpmTest = sender as FrameworkElement;
        }

        private void DisplaySettings_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            Model = new SimHub.Plugins.OutputPlugins.Dash.WPFUI.HardwareSettingsModel() { Settings = e.NewValue as SerialDashPluginSettings };
            sv.DataContext = Model;
        }

        private void ToggleButton_Unchecked(object sender, RoutedEventArgs e)
        {
            Model.Settings.TachTestingValue = 0;
        }

        private void testMax_Checked(object sender, RoutedEventArgs e)
        {
            if (oldRpmTest != null && oldRpmTest != sender as FrameworkElement)
            {
                (oldRpmTest as System.Windows.Controls.Primitives.ToggleButton).IsChecked = false;
            }
            oldRpmTest = sender as FrameworkElement;
            // The maximum is stored in thousands of RPM, so 7.5 becomes 7500.
            Model.Settings.TachTestingValue = (int)(Model.Settings.TachMaxkRPM * 1000);
        }

        private void testMax_Unchecked(object sender, RoutedEventArgs e)
        {
            Model.Settings.TachTestingValue = 0;
        }
    }
}
