/*
 * Code-behind for a list of dual-fan devices. Both handlers take the clicked device from the
 * button's DataContext and the device collection from the control's own DataContext. Forget
 * removes that device; Identify clears the flag on every device, sets it on the clicked one, and
 * clears it again three seconds later.
 */
using SimHub.Plugins.DataPlugins.ShakeItWind.Outputs;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace SimHub.Plugins.DataPlugins.ShakeItWind.UI.Output.Arduino
{
    public partial class DualFanOutput : UserControl
    {
        public DualFanOutput()
        {
            InitializeComponent();
        }
        private void ForgetFan_Click(object sender, RoutedEventArgs e)
        {
            var fan = (sender as FrameworkElement).DataContext as DualFanDeviceOutputBase;
            (DataContext as DualFansOutputBase).OutputSettings.Devices.Remove(fan);
        }
        private async void IdentifyFan_Click(object sender, RoutedEventArgs e)
        {
            foreach (var device in (DataContext as DualFansOutputBase).OutputSettings.Devices)
            {
                device.Identify = false;
            }
            var fan = (sender as FrameworkElement).DataContext as DualFanDeviceOutputBase;
            fan.Identify = true;
            // The await frees the UI thread; a second Identify click within 3000 ms clears this
            // fan early.
            await Task.Delay(3000);
            fan.Identify = false;
        }
    }
}
