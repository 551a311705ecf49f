/*
 * Code-behind for a list of fans held in HSROutputSettings.Devices of the HRSFanOutput output.
 * Forget removes the clicked row's device; Identify flags one fan for three seconds.
 */
using SimHub.Plugins.DataPlugins.ShakeItWind.Outputs;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace SimHub.Plugins.DataPlugins.ShakeItWind.UI.Output.Arduino
{
    /// <summary>
    /// Interaction logic for HRSFanOutput.xaml
    /// </summary>
    public partial class HRSFanOutput : UserControl
    {
        public HRSFanOutput()
        {
            InitializeComponent();
        }
        private void ForgetFan_Click(object sender, RoutedEventArgs e)
        {
            // The type is fully qualified on the next line because this control itself is also
            // named HRSFanOutput.
            var fan = (sender as FrameworkElement).DataContext as HSROutputDevice;
            (DataContext as DataPlugins.ShakeItWind.Outputs.HRSFanOutput).HSROutputSettings.Devices.Remove(fan);
        }
        private async void IdentifyFan_Click(object sender, RoutedEventArgs e)
        {
            // Clearing every device first leaves only the clicked fan flagged when the delay
            // starts.
            foreach (var device in (DataContext as DataPlugins.ShakeItWind.Outputs.HRSFanOutput).HSROutputSettings.Devices)
            {
                device.Identify = false;
            }
            var fan = (sender as FrameworkElement).DataContext as HSROutputDevice;
            fan.Identify = true;
            // The handler is async void so the UI keeps running during the 3000 ms wait.
            await Task.Delay(3000);
            fan.Identify = false;
        }
    }
}
