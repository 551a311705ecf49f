/*
 * A WPF list control that shows light devices and lets the user add them from Bluetooth, Govee or
 * Hue scanners or as a single Razer entry, or delete them. Adding goes through the
 * BluetoothSettings of the SimuLightSettings found in the DataContext. Deleting edits the bound
 * Devices collection, disposes the device and moves the selection to the first remaining entry.
 * Every click handler except searchClick first calls ResetFocus, which clears the settings'
 * FocusedArea. Each scanner dialog returns a DialogResult and a SelectedDevice, which the handlers
 * cast to the listed type they expect.
 */
using Govee;
using Govee.Models;
using Q42.HueApi.Models.Bridge;
using Q42.HueApi.Models.Groups;
using SimHub.Bluetooth;
using SimHub.Plugins.SimuLight.Core.Colors;
using SimHub.Plugins.SimuLight.HUE;
using SimHub.Plugins.SimuLight.Models;
using SimHub.Plugins.SimuLight.UI;
using SimHub.Plugins.Styles;
using SimHub.Plugins.UI;
using SimHub.Plugins.UI.DeviceScannerModels;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;

namespace SimHub.Plugins.SimuLight.UI
{
	public partial class BluetoothDevicesList : System.Windows.Controls.UserControl
	{
		/// <summary>
		/// Binds two-way by default, so a selection made in this control flows back to the bound
		/// source without Mode=TwoWay in XAML.
		/// </summary>
		public static readonly DependencyProperty SelectedDeviceProperty = DependencyProperty.Register("SelectedDevice", typeof(ILightDevice), typeof(BluetoothDevicesList), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));
		/// <summary>
		/// The default is null, so the delete handlers rely on a collection being bound before they
		/// call Devices.Remove.
		/// </summary>
		public static readonly DependencyProperty DevicesProperty = DependencyProperty.Register("Devices", typeof(ObservableCollection<ILightDevice>), typeof(BluetoothDevicesList), new PropertyMetadata(null));

		public BluetoothDevicesList()
		{
			InitializeComponent();
		}

		public ObservableCollection<ILightDevice> Devices
		{
			get
			{
				return (ObservableCollection<ILightDevice>)GetValue(DevicesProperty);
			}
			set
			{
				SetValue(DevicesProperty, value);
			}
		}

		public ILightDevice SelectedDevice
		{
			get
			{
				return (ILightDevice)GetValue(SelectedDeviceProperty);
			}
			set
			{
				SetValue(SelectedDeviceProperty, value);
			}
		}

		private void removeSelected_Click(object sender, RoutedEventArgs e)
		{
			// Uses the blocking WPF message box, unlike deleteDevice_Click, which awaits
			// SHMessageBox; any answer other than Yes leaves the list untouched.
			if (System.Windows.MessageBox.Show("Are you sure you want to delete this device ?", "Confirm delete", System.Windows.MessageBoxButton.YesNo) != MessageBoxResult.Yes)
			{
				return;
			}
			ResetFocus();
			// Acts on the current selection rather than on a row's data context; a null selection
			// is passed to Remove but is not disposed.
			ILightDevice selectedDevice = SelectedDevice;
			Devices.Remove(selectedDevice);
			if (selectedDevice != null)
			{
				selectedDevice.Dispose();
			}
			// Selects the first remaining device, or null once the list is empty.
			SelectedDevice = Devices.FirstOrDefault();
		}

		private void searchBluetoothDevices_Click(object sender, RoutedEventArgs e)
		{
			ResetFocus();
			// Passes the Descriptions of already associated Bluetooth devices to the lister as the
			// set of existing entries.
			DeviceScanner scanner = new DeviceScanner(new BluetoothLister(new LightDeviceLister(), from i in this.GetDataContext<SimuLightSettings>().BluetoothSettings.Devices.OfType<AssociatedBTDevice>() select i.Description));
			scanner.ShowDialogWindow(this, delegate
			{
				if (scanner.DialogResult == DialogResult.OK && scanner.SelectedDevice != null)
				{
					// Runs only after the dialog closes, and only on OK with a selection; it casts
					// that selection to ListedDevice<BTDevice> and stores the inner device.
					this.GetDataContext<SimuLightSettings>().BluetoothSettings.AddBtDevice(((scanner.SelectedDevice) as ListedDevice<BTDevice>).Device);
				}
			});
		}

		private void searchGoveeDevices_Click(object sender, RoutedEventArgs e)
		{
			ResetFocus();

			// Govee entries are handed to the lister by ID rather than by Description.
			var scanner = new DeviceScanner(new GoveeLister(this.GetDataContext<SimuLightSettings>().BluetoothSettings.Devices.OfType<AssociatedGoveeDevice>().Select(i => i.ID)));

			scanner.ShowDialogWindow(this, delegate
			{
				if (scanner.DialogResult == DialogResult.OK && scanner?.SelectedDevice != null)
				{
					this.GetDataContext<SimuLightSettings>().BluetoothSettings.AddGoveeDevice((scanner.SelectedDevice) as ListedDevice<GoveeDevice>);
				}
			});
		}

		private void ResetFocus(object sender = null)
		{
			// With no sender, area is null, and no call in this class passes one; so if
			// FocusedArea is set, it differs from null and is cleared, and if it is already null,
			// nothing changes.
			var area = (sender as FrameworkElement)?.GetDataContext<CaptureArea>();
			if (area != this.GetDataContext<SimuLightSettings>().BluetoothSettings.FocusedArea)
			{
				this.GetDataContext<SimuLightSettings>().BluetoothSettings.FocusedArea = null;
			}
		}

		private async void searchHueDevices_Click(object sender, RoutedEventArgs e)
		{
			ResetFocus();

			// Three steps run in order: choose a bridge, obtain its credential, then choose a
			// group on it. Cancelling, or a null credential, stops the flow without adding
			// anything, and both listers get an empty list of existing entries.
			var scanner = new DeviceScanner(new HueBridgeLister(new string[0]));
			if (await scanner.ShowDialogAsync(this) == DialogResult.OK && scanner.SelectedDevice != null)
			{
				var bridge = scanner.SelectedDevice as ListedDevice<LocatedBridge>;
				if (await HueBridgeCredentialsStore.GetCredential(this, bridge.Device.BridgeId, bridge.Device.IpAddress, true, false) != null)
				{
					// The group lister needs the bridge ID and IP address from the first dialog's
					// choice.
					var scanner2 = new DeviceScanner(new HueGroupLister(new string[0], bridge.Device.BridgeId, bridge.Device.IpAddress));
					if (await scanner2.ShowDialogAsync(this) == DialogResult.OK && scanner2.SelectedDevice != null)
					{
						var d = scanner2.SelectedDevice as ListedDevice<Group>;
						this.GetDataContext<SimuLightSettings>().BluetoothSettings.AddHueDevice(bridge, d);
					}
				}
			}
		}

		/// <summary>
		/// Places the button's context menu below the button and toggles it, so one click opens it
		/// and the next closes it.
		/// </summary>
		private void searchClick(object sender, RoutedEventArgs e)
		{
			(sender as FrameworkElement).ContextMenu.IsEnabled = true;
			(sender as FrameworkElement).ContextMenu.PlacementTarget = (sender as System.Windows.Controls.Button);
			(sender as FrameworkElement).ContextMenu.Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom;
			(sender as FrameworkElement).ContextMenu.IsOpen = !(sender as FrameworkElement).ContextMenu.IsOpen;
		}

		private async void deleteDevice_Click(object sender, RoutedEventArgs e)
		{
			// Takes the device from the clicked element's data context, so a row's own button
			// deletes that row even when it is not the selected one.
			ILightDevice device = (sender as FrameworkElement).GetDataContext<ILightDevice>();
			if (await SHMessageBox.Show("Are you sure you want to delete this device ?", "Confirm delete", System.Windows.MessageBoxButton.YesNo, System.Windows.MessageBoxImage.Question) == DialogResult.Yes)
			{
				ResetFocus();
				Devices.Remove(device);
				device?.Dispose();
				SelectedDevice = Devices.FirstOrDefault();
			}
		}

		private async void addRazer_Click(object sender, RoutedEventArgs e)
		{
			// Only one Chroma device may exist; a second attempt shows a message and returns
			// without adding.
			if (this.GetDataContext<SimuLightSettings>().BluetoothSettings.Devices.Any((ILightDevice i) => i is AssociatedChromaDevice))
			{
				await SHMessageBox.Show("You already have a Razer device configured.", "Razer Device", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Asterisk);
				return;
			}
			this.GetDataContext<SimuLightSettings>().BluetoothSettings.AddRazer();
		}
	}
}
