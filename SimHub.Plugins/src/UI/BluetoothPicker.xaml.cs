/*
 * A WPF control holds one picked Bluetooth device in a two-way bindable property; clearing sets it
 * to null, and editing opens a scanner dialog over heart-rate devices, seeded with the current
 * device's address description.
 */
using SimHub.Bluetooth;
using SimHub.Plugins.SimuLight.UI;
using SimHub.Plugins.UI.DeviceScannerModels;
using System.Windows;
using System.Windows.Controls;

namespace SimHub.Plugins.UI
{
    /// <summary>
    /// Interaction logic for BluetoothPicker.xaml
    /// </summary>
    public partial class BluetoothPicker : System.Windows.Controls.UserControl
    {
        /// <summary>Identifies the <see cref="PickedBTDevice"/> dependency property.</summary>
        public static readonly DependencyProperty PickedBTDeviceProperty =
            DependencyProperty.Register(nameof(PickedBTDevice), typeof(PickedBTDevice), typeof(BluetoothPicker),
                new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));
        /// <summary>
        /// Defaults to null and binds two-way by default, so picks and clears flow back to the
        /// bound source.
        /// </summary>
        public PickedBTDevice PickedBTDevice
        {
            get => (PickedBTDevice)GetValue(PickedBTDeviceProperty);
            set => SetValue(PickedBTDeviceProperty, value);
        }
        public virtual DeviceLister CreateLister() => null;
        public BluetoothPicker()
        {
            InitializeComponent();
        }
        private void ButtonClear_Click(object sender, RoutedEventArgs e)
        {
            this.PickedBTDevice = null;
        }
        private void ButtonEdit_Click(object sender, RoutedEventArgs e)
        {
            // When nothing is picked, the array holds a single null entry.
            var scanner = new DeviceScanner(
                new BluetoothLister(
                    new HeartRateDeviceLister(),
                    new[] { PickedBTDevice?.AddressDescription }));
            scanner.ShowDialogWindow(this, () =>
            {
                // A cancelled dialog or an empty selection leaves the current pick unchanged;
                // otherwise the chosen device is wrapped in a new PickedBTDevice.
                if (scanner.DialogResult == System.Windows.Forms.DialogResult.OK && scanner.SelectedDevice != null)
                    this.PickedBTDevice = new PickedBTDevice((scanner.SelectedDevice as ListedDevice<BTDevice>).Device);
            });
        }
    }
}
