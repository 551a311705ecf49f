/*
 * Describes one device type: its identity and parent type, a factory for its instances, the USB
 * ids that detect it, and its place in a tree of variants. Each settable property raises
 * PropertyChanged only when the new value differs from the current one. The logo and the default
 * settings are found by probing candidate files in a fixed order, from the type's own ID to its
 * parent ID. SetParentVariant keeps the parent's private child list in step with
 * ParentVariantDescriptor. SerialPortCanBeScanned is a serial-scan handler that claims any port
 * whose USB ids match this descriptor.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using SimHub.Plugins.Devices.DeviceExtensions;
using Newtonsoft.Json;
using PropertyChanged;
using System.Windows;
using System.Windows.Media.Imaging;
using SerialDash;
using SimHub.Plugins.Devices.Extensions;
using TaltaZa.Serial;
using System.Collections;

namespace SimHub.Plugins.Devices
{
	[DebuggerDisplay("{Name}, {DeviceTypeID}, Deprecated {IsDeprecated}")]
	public class DeviceDescriptor : IDeviceDescriptor, INotifyPropertyChanged
	{
		public event EventHandler DescritorUpdated;

		/// <summary>
		/// The base class reports None; DevicesPluginSettings enables description management only
		/// when some descriptor reports InstalledDefinition.
		/// </summary>
		public virtual DevicePublicationStatus PublicationStatus => DevicePublicationStatus.None;
		/// <summary>
		/// A separate notification from PropertyChanged, available to subclasses and carrying no
		/// property name.
		/// </summary>
		protected void RaiseDescritorUpdated() => DescritorUpdated?.Invoke(this, new EventArgs());

		public virtual bool IsUserDefinition => false;

		public bool CanSkipVariant
		{
			get => canSkipVariant;
			set
			{
				// Same pattern in every setter here: an equal value returns early, so no change
				// notification fires for it.
				if (canSkipVariant == value)
					return;

				canSkipVariant = value;

				OnPropertyChanged();
			}
		}

		private bool canSkipVariant = true;

		/// <summary>
		/// Can the device definition be exported and imported as an user preset
		/// </summary>
		public virtual bool CanExportAsPreset
		{
			get => canExportAsPreset;
			set
			{
				if (canExportAsPreset == value)
					return;

				canExportAsPreset = value;

				OnPropertyChanged();
			}
		}

		public bool CanDefineDefaults
		{
			get => canDefineDefaults;
			set
			{
				if (canDefineDefaults == value)
					return;

				canDefineDefaults = value;

				OnPropertyChanged();
			}
		}

		public bool HasPowerSettings
		{
			get => hasPowerSettings;
			set
			{
				if (hasPowerSettings == value)
					return;

				hasPowerSettings = value;

				OnPropertyChanged();
			}
		}

		public IEnumerable<Type> RequiredPlugins
		{
			get => requiredPlugins;
			set
			{
				if (Equals(requiredPlugins, value))
					return;

				requiredPlugins = value;

				OnPropertyChanged();
			}
		}

		public virtual BitmapImage Icon
		{
			get
			{
				// Rebuilt on every read. With DeviceTypeID "X" and parent "P", the probe order is
				// DevicesLogos\X.png, X.jpg, P.png, P.jpg, and then the placeholder image.
				// FileInfo resolves the relative path against the current directory.
				var deviceLogoFile = GetDeviceLogoFiles().FirstOrDefault(File.Exists) ?? @"DevicesLogos\nopicture.png";

				return new BitmapImage(new Uri(new FileInfo(deviceLogoFile).FullName));
			}
		}

		internal virtual DeviceSaveSettings GetDefaultSettings()
		{
			// Returns null when no candidate file exists; AddNewDevice then falls back to the
			// instance's own LoadDefaultSettings.
			var deviceDefaultsFile = GetDeviceDefaultFiles().FirstOrDefault(File.Exists);

			if (deviceDefaultsFile != null)
			{
				return TaltaZa.JsonExtensions.FromJsonFile<DeviceSaveSettings>(deviceDefaultsFile);
			}
			else
			{
				//If a default settings was not found then we just return null.
				return null;
			}
		}

		private IEnumerable<string> GetDeviceLogoFiles()
		{
			yield return $@"DevicesLogos\{DeviceTypeID}.png";
			yield return $@"DevicesLogos\{DeviceTypeID}.jpg";

			yield return $@"DevicesLogos\{ParentDeviceTypeID}.png";
			yield return $@"DevicesLogos\{ParentDeviceTypeID}.jpg";
		}

		private IEnumerable<string> GetDeviceDefaultFiles()
		{
			// Override files take precedence over shipped defaults, and within each folder the own
			// type comes before the parent. Parent candidates are yielded only when inheritance is
			// allowed and the parent ID is not blank.
			yield return $@"DevicesDefaults\Overrides\{DeviceTypeID}.shdevice";

			if (AllowParentDeviceSettingsInheritence && !string.IsNullOrWhiteSpace(ParentDeviceTypeID))
				yield return $@"DevicesDefaults\Overrides\{ParentDeviceTypeID}.shdevice";

			yield return $@"DevicesDefaults\{DeviceTypeID}.shdevice";

			if (AllowParentDeviceSettingsInheritence && !string.IsNullOrWhiteSpace(ParentDeviceTypeID))
				yield return $@"DevicesDefaults\{ParentDeviceTypeID}.shdevice";
		}

		internal void SerialPortCanBeScanned(object sender, SerialDashController.ScanArgs e)
		{
			var desc = e.SerialPortDescription;

			if (desc != null)
			{
				// Matches on both PID and VID. A descriptor flagged IgnoreForArduino leaves the
				// port free for the scan.
				var matchingTarget = DetectionDescriptors.FirstOrDefault(i => i.iPID == desc.iPID && i.iVID == desc.iVID);

				if (matchingTarget != null && !matchingTarget.IgnoreForArduino)
				{
					// Only ever sets the port to busy, never clears it, so a busy mark set by
					// another handler is kept.
					e.BusyReason = Name;
					e.PortIsBusy = true;
				}
			}
		}

		private bool allowParentDeviceSettingsInheritence = true;

		public bool AllowParentDeviceSettingsInheritence
		{
			get => allowParentDeviceSettingsInheritence;
			set
			{
				if (allowParentDeviceSettingsInheritence == value)
					return;

				allowParentDeviceSettingsInheritence = value;

				OnPropertyChanged();
			}
		}

		private bool hasPowerSettings = true;
		private IEnumerable<Type> requiredPlugins;
		private bool canExportAsPreset;
		private bool canDefineDefaults;

		/// <summary>
		/// AddNewDevice refuses a new device once the similar instances reach this count. At the
		/// default 0, every add is refused.
		/// </summary>
		public int MaximumInstances
		{
			get => maximumInstances;
			set
			{
				if (maximumInstances == value)
					return;

				maximumInstances = value;

				OnPropertyChanged();
			}
		}

		public virtual string Name
		{
			get => name;
			set
			{
				if (string.Equals(name, value, StringComparison.Ordinal))
					return;

				name = value;

				OnPropertyChanged();
			}
		}

		public string DeviceTypeID
		{
			get => deviceTypeID;
			set
			{
				if (string.Equals(deviceTypeID, value, StringComparison.Ordinal))
					return;

				deviceTypeID = value;

				OnPropertyChanged();
			}
		}


		/// <summary>
		/// Invoked by DevicesPluginSettings.AddNewDevice to create each new instance.
		/// </summary>
		public virtual Func<DeviceInstance> Factory
		{
			get => factory;
			set
			{
				if (Equals(factory, value))
					return;

				factory = value;

				OnPropertyChanged();
			}
		}

		public string ParentDeviceTypeID
		{
			get => parentDeviceTypeID;
			set
			{
				if (string.Equals(parentDeviceTypeID, value, StringComparison.Ordinal))
					return;

				parentDeviceTypeID = value;

				OnPropertyChanged();
			}
		}

		public List<USBRequest> DetectionDescriptors
		{
			get => detectionDescriptors;
			set
			{
				if (Equals(detectionDescriptors, value))
					return;

				detectionDescriptors = value;

				OnPropertyChanged();
			}
		}

		/// <summary>
		/// Write-only shortcut: a non-null value replaces the list with a one-element list, while
		/// null empties the existing list in place.
		/// </summary>
		public USBRequest DetectionDescriptor
		{
			set
			{
				if (value != null)
				{
					DetectionDescriptors = new List<USBRequest> { value };
				}
				else
				{
					DetectionDescriptors.Clear();
				}
			}
		}

		/// <summary>
		/// Delegates cannot be serialized to JSON, so they are excluded.
		/// </summary>
		[JsonIgnore]
		public Func<bool> Available
		{
			get => available;
			set
			{
				if (Equals(available, value))
					return;

				available = value;

				OnPropertyChanged();
			}
		}

		private int maximumInstances;
		private string name;
		private string deviceTypeID;
		private Func<DeviceInstance> factory;
		private string parentDeviceTypeID;
		/// <summary>
		/// Starts as an empty list, so lookups over it work before any descriptor is assigned.
		/// </summary>
		private List<USBRequest> detectionDescriptors = new List<USBRequest>();
		private Func<bool> available;

		public bool IsDeprecated
		{
			get => isDeprecated;
			set
			{
				if (isDeprecated == value)
					return;

				isDeprecated = value;

				OnPropertyChanged();
			}
		}

		public bool IsOEM
		{
			get => isOEM;
			set
			{
				if (isOEM == value)
					return;

				isOEM = value;

				OnPropertyChanged();
			}
		}

		public bool IsGeneric
		{
			get => isGeneric;
			set
			{
				if (isGeneric == value)
					return;

				isGeneric = value;

				OnPropertyChanged();
			}
		}

		public virtual string Brand
		{
			get => brand;
			set
			{
				if (string.Equals(brand, value, StringComparison.Ordinal))
					return;

				brand = value;

				OnPropertyChanged();
			}
		}


		private bool isDeprecated;
		private bool isOEM;
		private bool isGeneric;
		private string brand;
		private string variantGroup;
		private bool primaryVariant = true;

		public string VariantGroup
		{
			get => variantGroup;
			set
			{
				if (string.Equals(variantGroup, value, StringComparison.Ordinal))
					return;

				variantGroup = value;

				OnPropertyChanged();
			}
		}

		public bool PrimaryVariant
		{
			get => primaryVariant;
			set
			{
				if (primaryVariant == value)
					return;

				primaryVariant = value;

				OnPropertyChanged();
			}
		}


		private string variantDescription;
		private bool skipVariantOnDetection;
		private bool isRecommendedVariant;
		private Func<bool> compatibilityTest;
		private ScreenUSBRequest screenDetectionDescriptor;
		private DeviceDescriptor parentVariantDescriptor;

		public string VariantDescription
		{
			get => variantDescription;
			set
			{
				if (string.Equals(variantDescription, value, StringComparison.Ordinal))
					return;

				variantDescription = value;

				OnPropertyChanged();
			}
		}

		public bool SkipVariantOnDetection
		{
			get => skipVariantOnDetection;
			set
			{
				if (skipVariantOnDetection == value)
					return;

				skipVariantOnDetection = value;

				OnPropertyChanged();
			}
		}

		public bool IsRecommendedVariant
		{
			get => isRecommendedVariant;
			internal set
			{
				if (isRecommendedVariant == value)
					return;

				isRecommendedVariant = value;

				OnPropertyChanged();
			}
		}

		[JsonIgnore]
		private List<DeviceDescriptor> childVariantDescriptors { get; } = new List<DeviceDescriptor>();

		public Func<bool> CompatibilityTest
		{
			get => compatibilityTest;
			set
			{
				if (Equals(compatibilityTest, value))
					return;

				compatibilityTest = value;

				OnPropertyChanged();
			}
		}

		public ScreenUSBRequest ScreenDetectionDescriptor
		{
			get => screenDetectionDescriptor;
			set
			{
				if (Equals(screenDetectionDescriptor, value))
					return;

				screenDetectionDescriptor = value;

				OnPropertyChanged();
			}
		}

		public ValravoDetectionRequest ValravoDetectionDescriptor { get; set; }

		[JsonIgnore]
		public DeviceDescriptor ParentVariantDescriptor
		{
			get => parentVariantDescriptor;
			internal set
			{
				if (Equals(parentVariantDescriptor, value))
					return;

				parentVariantDescriptor = value;

				OnPropertyChanged();
			}
		}

		private void AddChildVariant(DeviceDescriptor deviceDescriptor)
		{
			// The Contains check keeps a child from being listed twice when it is re-attached to
			// the same parent.
			if (!childVariantDescriptors.Contains(deviceDescriptor))
				childVariantDescriptors.Add(deviceDescriptor);
		}

		internal void SetParentVariant(DeviceDescriptor parentVariantDescriptor)
		{
			// Detaching from the old parent first means a descriptor is listed under at most one
			// parent. Passing null just detaches it.
			if (ParentVariantDescriptor != null)
				ParentVariantDescriptor.childVariantDescriptors.Remove(this);

			ParentVariantDescriptor = parentVariantDescriptor;

			parentVariantDescriptor?.AddChildVariant(this);
		}

		public virtual List<string> GetDefaultSettingsPaths()
		{
			return null;
		}

		/// <summary>
		/// Hook for subclasses; the base does nothing.
		/// </summary>
		public virtual void AfterCreating(DeviceInstance instance)
		{

		}

		/// <summary>
		/// Called by DevicesPluginSettings after settings are applied and before extension settings
		/// load, so a subclass can override values the user or the defaults set.
		/// </summary>
		public virtual void EnsureForcedSettings(DeviceInstance instance)
		{

		}

		public event PropertyChangedEventHandler PropertyChanged;

		protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
		{
			// CallerMemberName fills in the calling property's name.
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}
	}
}
