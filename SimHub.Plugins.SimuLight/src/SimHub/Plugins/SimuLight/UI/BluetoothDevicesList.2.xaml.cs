/*
 * Lists light devices for two-way selection and handles the clicks and mouse events for devices
 * and capture areas. Removing a device disposes it and selects the first remaining one. The two
 * search buttons open a DeviceScanner and, when it closes with OK and a selection, add the chosen
 * device to the BluetoothSettings of the SimuLightSettings data context. Capture-area handlers
 * read the CaptureArea from the sender's data context to set its pressed state, focus it, copy or
 * paste its placement, or set its group. Most handlers first call ResetFocus, which clears the
 * focused area unless the sender's area already holds the focus.
 */
using GameReaderCommon;
using Govee;
using SimHub.Bluetooth;
using SimHub.Logging;
using SimHub.Plugins.UI;
using SimHub.Plugins.UI.DeviceScannerModels;
using Simhub.Plugins.SimuLight.Core.Colors;
using Simhub.Plugins.SimuLight.Models;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Simhub.Plugins.SimuLight.UI
{
    /// <summary>
    /// Interaction logic for BluetoothDevicesList.xaml
    /// </summary>
    public partial class BluetoothDevicesList : UserControl
    {
        /// <summary>
        /// SelectedDevice binds two-way by default, so the removal and reselection done here flow
        /// back to the bound source without Mode=TwoWay in XAML.
        /// </summary>
        public static readonly DependencyProperty SelectedDeviceProperty = DependencyProperty.Register("SelectedDevice", typeof(ILightDevice), typeof(BluetoothDevicesList),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));
        /// <summary>
        /// Devices defaults to null, and removeSelected_Click reads it directly.
        /// </summary>
        public static readonly DependencyProperty DevicesProperty = DependencyProperty.Register("Devices", typeof(ObservableCollection<ILightDevice>), typeof(BluetoothDevicesList), new PropertyMetadata(null));

        public BluetoothDevicesList()
        {
            InitializeComponent();
        }

        public ObservableCollection<ILightDevice> Devices
        {
            get { return (ObservableCollection<ILightDevice>)GetValue(DevicesProperty); }
            set { SetValue(DevicesProperty, value); }
        }

        public ILightDevice SelectedDevice
        {
            get { return (ILightDevice)GetValue(SelectedDeviceProperty); }
            set { SetValue(SelectedDeviceProperty, value); }
        }

        /// <summary>
        /// Removes the selected device and disposes it once it is out of the list, then selects the
        /// first remaining device. With an empty list SelectedDevice becomes null, and with nothing
        /// selected the null-conditional call skips Dispose.
        /// </summary>
        private void removeSelected_Click(object sender, RoutedEventArgs e)
        {
            ResetFocus();
            var selected = SelectedDevice;
            Devices.Remove(selected);
            selected?.Dispose();
            SelectedDevice = Devices.FirstOrDefault();
        }

        private void searchBluetoothDevices_Click(object sender, RoutedEventArgs e)
        {
            ResetFocus();
            // The lister is given the descriptions of the Bluetooth devices already associated in
            // the settings, read from the data context at click time.
            var scanner = new DeviceScanner(new BluetoothLister(new LightDeviceLister(), this.GetDataContext<SimuLightSettings>().BluetoothSettings.Devices.OfType<AssociatedBTDevice>().Select(i => i.Description)));

            // The callback adds a device only when the dialog ended with OK and a device was
            // picked, so Cancel or no selection leaves the settings unchanged.
            scanner.ShowDialog(this, () =>
            {

                if (scanner.DialogResult == System.Windows.Forms.DialogResult.OK && scanner.SelectedDevice != null)
                {
                    // The scanner entry is unwrapped to its BTDevice before it is added.
                    this.GetDataContext<SimuLightSettings>().BluetoothSettings.AddBtDevice(((scanner.SelectedDevice as ListedDevice<BTDevice>)).Device);
                }
            });
        }

        private void searchGoveeDevices_Click(object sender, RoutedEventArgs e)
        {
            ResetFocus();
            // Govee devices that are already associated are passed by ID rather than by
            // description.
            var scanner = new DeviceScanner(new GoveeLister(this.GetDataContext<SimuLightSettings>().BluetoothSettings.Devices.OfType<AssociatedGoveeDevice>().Select(i => i.ID)));

            scanner.ShowDialog(this, () =>
            {

                if (scanner.DialogResult == System.Windows.Forms.DialogResult.OK && scanner.SelectedDevice != null)
                {
                    // Unlike the Bluetooth path, the whole listed entry goes to AddGoveeDevice,
                    // not its inner device.
                    this.GetDataContext<SimuLightSettings>().BluetoothSettings.AddGoveeDevice(scanner.SelectedDevice as ListedDevice<Govee.Models.GoveeDevice>);
                }
            });
        }

        /// <summary>
        /// A single press marks the area as pressed, and a double click (ClickCount 2) also makes
        /// it the focused area. ResetFocus runs first, so pressing a different area drops the
        /// current focus.
        /// </summary>
        private void Border_MouseDown(object sender, MouseButtonEventArgs e)
        {
            ResetFocus(sender);
            (sender as FrameworkElement).GetDataContext<CaptureArea>().IsMouseDown = true;
            if (e.ClickCount == 2)
            {
                this.GetDataContext<SimuLightSettings>().BluetoothSettings.FocusedArea = (sender as FrameworkElement).GetDataContext<CaptureArea>();
            }
        }

        private void Border_MouseUp(object sender, MouseButtonEventArgs e)
        {
            ResetFocus(sender);
            (sender as FrameworkElement).GetDataContext<CaptureArea>().IsMouseDown = false;
        }

        /// <summary>
        /// Clearing the pressed flag on leave keeps an area from staying pressed when the button is
        /// released outside it.
        /// </summary>
        private void Border_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            (sender as FrameworkElement).GetDataContext<CaptureArea>().IsMouseDown = false;
        }

        private void copyAreaSizeAndPlacement_Click(object sender, RoutedEventArgs e)
        {
            (sender as FrameworkElement).GetDataContext<CaptureArea>().CopyToClipboard();
        }

        private void pasteAreaSizeAndPlacement_Click(object sender, RoutedEventArgs e)
        {
            (sender as FrameworkElement).GetDataContext<CaptureArea>().PasteFromClipboard();
        }

        /// <summary>
        /// Sets the focus directly, without the double click the border needs.
        /// </summary>
        private void focusArea_Click(object sender, RoutedEventArgs e)
        {
            this.GetDataContext<SimuLightSettings>().BluetoothSettings.FocusedArea = (sender as FrameworkElement).GetDataContext<CaptureArea>();
        }

        /// <summary>
        /// Compares the sender's CaptureArea with the focused one and clears the focus when they
        /// differ. With no sender, as from the device buttons, curr is null, so any focused area is
        /// cleared and a null focus stays null.
        /// </summary>
        private void ResetFocus(object sender = null)
        {
            var curr = sender is FrameworkElement ? (sender as FrameworkElement).GetDataContext<CaptureArea>() : null;
            if (curr != this.GetDataContext<SimuLightSettings>().BluetoothSettings.FocusedArea)
            {
                this.GetDataContext<SimuLightSettings>().BluetoothSettings.FocusedArea = null;
            }
        }

        /// <summary>
        /// Pastes the placement from the clipboard, making the same call as the paste handler.
        /// </summary>
        private void replicateAreaSizeAndPlacement_Click(object sender, RoutedEventArgs e)
        {
            (sender as FrameworkElement).GetDataContext<CaptureArea>().PasteFromClipboard();
        }

        /// <summary>
        /// The group handlers set the area's GroupId to 2, to 1, or to null for no group.
        /// </summary>
        private void Group2_Click(object sender, RoutedEventArgs e)
        {
            (sender as FrameworkElement).GetDataContext<CaptureArea>().GroupId = 2;

        }

        private void Group1_Click(object sender, RoutedEventArgs e)
        {
            (sender as FrameworkElement).GetDataContext<CaptureArea>().GroupId = 1;
        }

        private void UnGroup_Click(object sender, RoutedEventArgs e)
        {
            (sender as FrameworkElement).GetDataContext<CaptureArea>().GroupId = null;
        }
    }
}
