/*
 * Holds the device instances the user has added, the known descriptors, and the selection, and
 * creates new instances. HasDevices and CanManageDescriptions are derived flags, recomputed when
 * the device collection or the descriptor list changes. Every add goes through the four-argument
 * AddNewDevice: an instance-limit check against similar descriptors, the factory, extensions, a
 * settings callback, Init, an optional beforeAdding callback, then insertion and selection. The
 * three-argument overload supplies a settings callback that applies the descriptor's defaults.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using GameReaderCommon;
using Newtonsoft.Json;
using PropertyChanged;
using SimHub.Plugins.Devices.DeviceExtensions;
using SimHub.Plugins.Devices.Extensions;
using SimHub.Plugins.Styles;
using TaltaZa;
using static SimHub.Plugins.Devices.Extensions.ConverterExtensions;
using System.Collections.ObjectModel;
using System.Threading.Tasks;

namespace SimHub.Plugins.Devices
{
	public class DevicesPluginSettings : INotifyPropertyChanged
	{
		private bool hasDevices;
		private IReadOnlyList<DeviceDescriptor> deviceDescriptors;
		private bool canManageDescriptions;
		private List<IDeviceExtensionFilter> deviceExtensionsFilters;

		/// <summary>
		/// Always reads as null. Setting any non-null value raises PropertyChanged for it, while
		/// null raises nothing.
		/// </summary>
		public object FakeSelection
		{
			get => null;
			set
			{
				if (Equals(FakeSelection, value))
					return;

				OnPropertyChanged();
			}
		}

		public ObservableCollection<DeviceInstance> Devices { get; } = new ObservableCollection<DeviceInstance>();

		public DevicesPluginSettings()
		{
			// Keeps HasDevices in step with every add or remove.
			Devices.CollectionChanged += Devices_CollectionChanged;
		}

		private void Devices_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
		{
			HasDevices = Devices.Any();
		}

		[DoNotCheckEquality]
		public bool HasDevices
		{
			get => hasDevices;
			private set
			{
				if (hasDevices == value)
					return;

				hasDevices = value;

				OnPropertyChanged();
			}
		}

		public IReadOnlyList<DeviceDescriptor> DeviceDescriptors
		{
			get => deviceDescriptors;
			internal set
			{
				if (Equals(deviceDescriptors, value))
					return;

				deviceDescriptors = value;

				OnDeviceDescriptorsChanged();

				OnPropertyChanged();
			}
		}

		private void OnDeviceDescriptorsChanged()
		{
			// Comparing with true makes a null descriptor list give false instead of throwing.
			CanManageDescriptions = DeviceDescriptors?.OfType<IDeviceDescriptor>().Any(i => i.PublicationStatus == DevicePublicationStatus.InstalledDefinition) == true;
		}

		/// <summary>
		/// Is it possible to manage device descriptions (delete, export and import)
		/// </summary>
		public bool CanManageDescriptions
		{
			get => canManageDescriptions;
			private set
			{
				if (canManageDescriptions == value)
					return;

				canManageDescriptions = value;

				OnPropertyChanged();
			}
		}

		public List<IDeviceExtensionFilter> DeviceExtensionsFilters
		{
			get => deviceExtensionsFilters;
			internal set
			{
				if (Equals(deviceExtensionsFilters, value))
					return;

				deviceExtensionsFilters = value;

				OnPropertyChanged();
			}
		}

		/// <summary>
		/// The selection is stored as an ID, not an instance reference.
		/// </summary>
		public Guid? SelectedDeviceInstanceID;

		[DoNotCheckEquality]
		public DeviceInstance SelectedDeviceInstance
		{
			// Falls back to the first device when the ID is null or matches no device, and gives
			// null when the collection is empty.
			get => Devices?.FirstOrDefault(i => i.InstanceId == SelectedDeviceInstanceID) ?? Devices.FirstOrDefault();
			set
			{
				SelectedDeviceInstanceID = value?.InstanceId;

				OnPropertyChanged();
			}
		}

		internal async Task<DeviceInstance> AddNewDevice(FrameworkElement element, DeviceDescriptor deviceDescriptor, Action<DeviceInstance> beforeAdding)
		{
			return await AddNewDevice(element, deviceDescriptor, instance =>
			{
				// A defaults file's settings are applied with isDefault true. Forced settings then
				// win over them, and the extension settings from the same file (possibly null)
				// load last.
				var defaults = deviceDescriptor.GetDefaultSettings();

				if (defaults?.Settings != null)
				{
					instance.SetSettings(defaults.Settings, true);
				}
				else
				{
					instance.LoadDefaultSettings();
				}

				// Ensure forced settings
				instance.DeviceDescriptor.EnsureForcedSettings(instance);
				instance.LoadExtensionsSettings(defaults?.ExtensionSettings, updateSettingsProperties: true);
			}, beforeAdding);
		}

		private bool FilterSimilarDescriptors(DeviceDescriptor source, DeviceDescriptor candidate)
		{
			// The parent relations count only when the source has a parent. For example, an
			// existing type "A" with parent "P" and a new type "B" with parent "P" are similar. A
			// parentless existing "P" and a new "B" with parent "P" are not similar when checked
			// in that order.
			return candidate.DeviceTypeID == source.DeviceTypeID ||
				(source.ParentDeviceTypeID != null &&
				(source.ParentDeviceTypeID == candidate.ParentDeviceTypeID ||
				source.ParentDeviceTypeID == candidate.DeviceTypeID ||
				source.DeviceTypeID == candidate.ParentDeviceTypeID));
		}

		internal async Task<DeviceInstance> AddNewDevice(FrameworkElement element, DeviceDescriptor deviceDescriptor, Action<DeviceInstance> settingsAction, Action<DeviceInstance> beforeAdding)
		{
			var instances = Devices.Where(i => FilterSimilarDescriptors(i.DeviceDescriptor, deviceDescriptor)).ToList();
			var descriptors = DeviceDescriptors.Where(i => FilterSimilarDescriptors(i, deviceDescriptor));

			// The limit counts instances of every similar type, not only this exact type, and the
			// message names each similar descriptor.
			if (instances.Count >= deviceDescriptor.MaximumInstances)
			{
				await SHMessageBox.Show($"You can only add {deviceDescriptor.MaximumInstances} instances of {string.Join("/", descriptors.Select(i => i.Name))}, the device won't be added.");
				return null;
			}

			var device = deviceDescriptor.Factory();

			device.DeviceDescriptor = deviceDescriptor;
			device.Enabled = true;

			// Extensions are attached before settingsAction, which loads extension settings into
			// them, and Init runs only after settings are in place.
			device.DeviceExtensions.AddRange(ConverterExtensions.CreateExtensions(this, device));

			settingsAction(device);

			device.Init(PluginManager.Instance);
			// Runs after Init but before the device enters the collection and becomes selected.
			beforeAdding?.Invoke(device);

			Logging.Current.Info($"Added device : {device.MainDisplayName} ({device.DeviceDescriptor.Name}, {device.DeviceDescriptor.DeviceTypeID})");
			// Triggers Devices_CollectionChanged, which updates HasDevices.
			Devices.Add(device);

			SelectedDeviceInstance = device ?? Devices.FirstOrDefault();

			return device;
		}

		internal async Task Import(FrameworkElement element, DeviceSaveSettings deviceSaveSettings)
		{
			// First throws if no known descriptor has the saved type ID.
			var deviceDescriptor = DeviceDescriptors.First(i => i.DeviceTypeID == deviceSaveSettings.DeviceTypeID);

			deviceSaveSettings.InstanceId = Guid.NewGuid();

			// With three arguments, this call resolves to the overload whose third parameter is
			// beforeAdding. The descriptor defaults are therefore applied and Init runs first, and
			// this callback then overwrites the name, picture, settings and extension settings
			// before the device joins the collection.
			await AddNewDevice(element, deviceDescriptor, instance =>
			{
				instance.CustomName = deviceSaveSettings.CustomName;
				instance.CustomPicture = deviceSaveSettings.CustomPicture;

				instance.SetSettings(deviceSaveSettings.Settings, isDefault: false);

				// Ensure forced settings
				instance.DeviceDescriptor.EnsureForcedSettings(instance);

				instance.LoadExtensionsSettings(deviceSaveSettings.ExtensionSettings, updateSettingsProperties: false);
			});
		}

		/// <summary>
		/// The known devices that one of the connected USB ids (vendor/product) detects, and of which no device is added yet.
		/// </summary>
		internal IEnumerable<DeviceDescriptor> GetConnectedDescriptors(IEnumerable<USBRequest> connected)
		{
			// Materialised once, because it is scanned again for each detection descriptor of each
			// known descriptor.
			var ids = connected.ToList();
			// A descriptor qualifies if any of its valid detection ids shares PID and VID with a
			// connected id. Descriptors whose object is already used by an added device are
			// excluded.
			return DeviceDescriptors
				.Where(i => i.DetectionDescriptors != null && i.DetectionDescriptors.Any(d => d != null && d.IsValid && ids.Any(d.SamePidVid)))
				.Where(i => !Devices.Any(d => d.DeviceDescriptor == i));
		}

		internal DeviceDescriptor GetDescriptor(string deviceTypeID)
		{
			// Returns null when no descriptor has that ID.
			return DeviceDescriptors.FirstOrDefault(i => i.DeviceTypeID == deviceTypeID);
		}

		public event PropertyChangedEventHandler PropertyChanged;

		protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}
	}
}
