using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using HidSharp;
using SimHub.Plugins.Styles;
using SimHub.Plugins.UI;
using TaltaZa;

namespace SimHub.Plugins.Devices.UI
{
    /// <summary>
    /// The devices plugin's main screen: the connected devices that are not added yet, the added devices, the selected
    /// device's header and settings, adding (from the known devices or from an exported .shdevice file) and the installed
    /// device descriptions.
    /// </summary>
    public partial class DevicesPluginMainControl : UserControl
    {
        private DevicesPluginSettings devicesPluginSettings;
        private TaskCompletionSource<DeviceDescriptor> pendingPick;

        public DevicesPluginMainControl()
        {
            InitializeComponent();
            // Re-read on every load, so devices plugged in while the screen was hidden show up.
            Loaded += (s, e) => RefreshConnectedDevices();
        }

        public DevicesPluginSettings DevicesPluginSettings
        {
            get => devicesPluginSettings;
            set
            {
                devicesPluginSettings = value;
                // Every list follows the new settings; with null they empty, and the refresh below
                // returns early.
                manageDescriptions.DataContext = value;
                devicesList.ItemsSource = value?.Devices;
                devicesList.SelectedItem = value?.SelectedDeviceInstance;
                RefreshConnectedDevices();
            }
        }

        private void RefreshConnectedDevices()
        {
            // Without descriptors the previous connected list stays as it was.
            if (DevicesPluginSettings?.DeviceDescriptors == null)
                return;
            // Only HID devices are seen, each reduced to its vendor and product ID.
            var usbIds = DeviceList.Local.GetHidDevices().Select(i => new USBRequest(i.VendorID, i.ProductID));
            connectedDevices.ItemsSource = DevicesPluginSettings.GetConnectedDescriptors(usbIds).ToList();
        }

        /// <summary>
        /// Lets the user pick a known device and adds it; null when cancelled or refused.
        /// </summary>
        public async Task<DeviceInstance> ShowAddDevice(FrameworkElement source)
        {
            // A pick still waiting from an earlier call ends as cancelled, so its caller gets null
            // instead of waiting forever.
            pendingPick?.TrySetResult(null);
            pendingPick = new TaskCompletionSource<DeviceDescriptor>();
            // Deprecated descriptors stay known but cannot be chosen for new devices.
            descriptorsList.ItemsSource = DevicesPluginSettings.DeviceDescriptors.Where(i => !i.IsDeprecated).ToList();
            addPanel.Visibility = Visibility.Visible;
            var descriptor = await pendingPick.Task;
            addPanel.Visibility = Visibility.Collapsed;
            // Neither naming option is set here, so the new device keeps a null custom name.
            return descriptor == null ? null : await AddDevice(source, descriptor, requestName: false, autoName: false, onChange: false);
        }

        /// <summary>
        /// Adds a device of the descriptor; with requestName the user names it (autoName: numbered after its kind).
        /// onChange is passed by callers replacing a device; the new one is selected either way.
        /// </summary>
        public async Task<DeviceInstance> AddDevice(FrameworkElement source, DeviceDescriptor deviceDescriptor, bool requestName, bool autoName, bool onChange)
        {
            string name = null;
            if (autoName)
            {
                // Descriptors are compared by reference. With two devices of this kind already
                // added, the name is "<Name> 3"; with none, the plain name.
                var count = DevicesPluginSettings.Devices.Count(i => i.DeviceDescriptor == deviceDescriptor);
                name = deviceDescriptor.Name + (count > 0 ? " " + (count + 1) : "");
            }
            else if (requestName)
            {
                var dialog = SHTextEditorDialog.Create("Device name", deviceDescriptor.Name);
                // Cancelling the name dialog adds nothing.
                if (await dialog.ShowDialogWindowAsync(source ?? this) != System.Windows.Forms.DialogResult.OK)
                    return null;
                name = dialog.Text;
            }

            var device = await DevicesPluginSettings.AddNewDevice(source ?? this, deviceDescriptor, i =>
            {
                i.CustomName = name;
                // Runs after the name is set, so AfterCreating already sees the custom name.
                i.DeviceDescriptor.AfterCreating(i);
            });
            // The added device leaves the list of connected devices not yet added.
            RefreshConnectedDevices();
            return device;
        }

        /// <summary>
        /// Adds a device from a settings file exported from the device screen (.shdevice).
        /// </summary>
        public async Task ImportDevice()
        {
            var dlg = new Microsoft.Win32.OpenFileDialog { Filter = "SimHub device settings (*.shdevice)|*.shdevice" };
            if (dlg.ShowDialog() != true)
                return;
            var settings = dlg.FileName.FromJsonFile<DeviceSaveSettings>();
            // An unreadable file or an unknown device type imports nothing.
            if (settings == null || DevicesPluginSettings.GetDescriptor(settings.DeviceTypeID) == null)
            {
                await SHMessageBox.Show(this, "This file holds no device known to this version.");
                return;
            }
            await DevicesPluginSettings.Import(this, settings);
        }

        private async void addDevice_Click(object sender, RoutedEventArgs e) => await ShowAddDevice(this);

        private async void importDevice_Click(object sender, RoutedEventArgs e) => await ImportDevice();

        /// <summary>
        /// With nothing selected this completes as a cancel.
        /// </summary>
        private void confirmAdd_Click(object sender, RoutedEventArgs e) => pendingPick?.TrySetResult(descriptorsList.SelectedItem as DeviceDescriptor);

        private void cancelAdd_Click(object sender, RoutedEventArgs e) => pendingPick?.TrySetResult(null);

        private async void connectedDevices_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (connectedDevices.SelectedItem is DeviceDescriptor descriptor)
                await AddDevice(this, descriptor, requestName: false, autoName: false, onChange: false);
        }

        private void manageDescriptions_Click(object sender, RoutedEventArgs e) => new Registry.DescriptorBuilder.DescriptorBuilderInstallManager().ShowDialogWindow(this);

        private void devicesList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Clearing the list selection leaves SelectedDeviceInstance unchanged.
            if (DevicesPluginSettings != null && devicesList.SelectedItem is DeviceInstance device)
                DevicesPluginSettings.SelectedDeviceInstance = device;
            selectedDevice.Content = (object)(devicesList.SelectedItem as DeviceInstance)?.GetEditor(DevicesPluginSettings) ?? noDevices;
        }
    }
}
