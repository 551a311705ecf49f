/*
 * Root model of a device definition, serialized with Json.NET and bound to the builder UI through
 * change notifications. It owns a screen feature, an LED feature, a device description and a
 * hardware interface description. Each is created with a back-reference, so their changes call
 * ItemChanged and recompute NeedHardwareInterface. Storage flags for embedded, installed pack and
 * locked feed derived properties such as the publication status, and each of those setters also
 * raises notifications for the derived values it affects. ShouldSerialize methods leave disabled
 * features and the hardware interface out of the JSON, and InstantiateDevice hands a saved
 * definition to the device plugin's add-device flow.
 */
using MahApps.Metro.Converters;
using Microsoft.WindowsAPICodePack.Shell.PropertySystem;
using Newtonsoft.Json;
using SimHub.Plugins.Devices.Registry.DescriptorBuilder.LEDS;
using SimHub.Plugins.Devices.Registry.DescriptorBuilder.Screens;
using System;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;

namespace SimHub.Plugins.Devices.Registry.DescriptorBuilder
{
    public class DescriptorContent : INotifyPropertyChanged
    {
        /// <summary>
        /// A new definition gets a fresh GUID at construction; loading from JSON overwrites it
        /// through the public setter.
        /// </summary>
        private Guid descriptorUniqueId = Guid.NewGuid();
        public Guid DescriptorUniqueId
        {
            get => descriptorUniqueId;
            set
            {
                if (descriptorUniqueId == value) return;
                descriptorUniqueId = value;
                RaisePropertyChanged();
            }
        }

        [JsonIgnore]
        public DescriptorFeatures EnabledFeatures
        {
            // Combines the enabled features into flags, giving None when neither is enabled. It is
            // not serialized because it is always recomputed from the features.
            get
            {
                var features = DescriptorFeatures.None;
                if (ScreenFeature.IsEnabled)
                {
                    features |= DescriptorFeatures.Screen;
                }
                if (LedsFeature.IsEnabled)
                {
                    features |= DescriptorFeatures.LEDs;
                }
                return features;
            }
        }

        /// <summary>
        /// Json.NET calls ShouldSerialize methods by naming convention. This one applies the same
        /// test on the combined flags as ItemChanged, so the hardware interface is written under
        /// the same condition that sets NeedHardwareInterface.
        /// </summary>
        public bool ShouldSerializeHardwareInterface()
        {
            return (int)EnabledFeatures > 2;
        }

        /// <summary>
        /// Publication tier of this definition in the device library / UI.
        /// Derived from the storage flags (<see cref="IsEmbeddedProject"/>,
        /// <see cref="IsInstalledPack"/>, <see cref="IsLocked"/>) — see
        /// <see cref="DevicePublicationStatus"/>.
        /// </summary>
        [JsonIgnore]
        public DevicePublicationStatus DevicePublicationStatus
        {
            // Checks run in precedence order. An embedded project is None even if locked, and an
            // installed pack is InstalledDefinition even if locked. Only an unlocked,
            // non-embedded, non-pack definition is a draft.
            get
            {
                if (IsEmbeddedProject) return DevicePublicationStatus.None;
                if (IsInstalledPack) return DevicePublicationStatus.InstalledDefinition;
                if (IsLocked) return DevicePublicationStatus.UserDefinition;
                return DevicePublicationStatus.UserDefinitionDraft;
            }
        }

        /// <summary>
        /// True when this definition is read-only — either explicitly locked
        /// or an installed device pack. Use this for
        /// edit-permission checks; <see cref="IsLocked"/> alone is narrower and
        /// only the explicit "mark as published" switch.
        /// </summary>
        [JsonIgnore]
        public bool EffectiveLocked => IsLocked || IsInstalledPack;

        /// <summary>
        /// Location of the definition on disk. It is not serialized, and IsSameSource matches
        /// devices to this definition by it.
        /// </summary>
        private string directory = null;
        [JsonIgnore]
        public string Directory
        {
            get => directory;
            set
            {
                if (String.Equals(directory, value)) return;
                directory = value;
                RaisePropertyChanged();
            }
        }

        private DateTime lastModified;
        /// <summary>
        /// JsonProperty lets Json.NET restore the value through the internal setter, while code
        /// outside the assembly cannot set it.
        /// </summary>
        [JsonProperty]
        public DateTime LastModified
        {
            get => lastModified;
            internal set
            {
                if (DateTime.Equals(lastModified, value)) return;
                lastModified = value;
                RaisePropertyChanged();
            }
        }

        private int schemaVersion = 1;
        public int SchemaVersion
        {
            get => schemaVersion;
            set
            {
                if (schemaVersion == value) return;
                schemaVersion = value;
                RaisePropertyChanged();
            }
        }

        private string minimumSimHubVersion;
        public string MinimumSimHubVersion
        {
            get => minimumSimHubVersion;
            set
            {
                if (String.Equals(minimumSimHubVersion, value)) return;
                minimumSimHubVersion = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// The constructor replaces these get-only parts. With no setter, Json.NET fills the
        /// existing instances when loading instead of creating new ones.
        /// </summary>
        public DeviceDescription DeviceDescription { get; } = null;

        public ScreenFeature ScreenFeature { get; } = null;
        public LedsFeature LedsFeature { get; } = null;

        /// <summary>
        /// Disabled features are left out of the JSON entirely.
        /// </summary>
        public bool ShouldSerializeLedsFeature()
        {
            return LedsFeature.IsEnabled;
        }

        public bool ShouldSerializeScreenFeature()
        {
            return ScreenFeature.IsEnabled;
        }

        public HardwareInterfaceDescription HardwareInterface { get; } = null;

        /// <summary>
        /// Cached result of the feature test, refreshed by ItemChanged whenever any part raises a
        /// change.
        /// </summary>
        private bool needHardwareInterface = false;

        [JsonIgnore]
        public bool NeedHardwareInterface
        {
            get => needHardwareInterface;
            set
            {
                if (needHardwareInterface == value) return;
                needHardwareInterface = value;
                RaisePropertyChanged();
            }
        }

        private bool isPublished = false;
        [JsonIgnore]
        public bool IsPublished
        {
            get => isPublished;
            set
            {
                if (isPublished == value) return;
                isPublished = value;
                RaisePropertyChanged();
            }
        }

        private bool isEmbeddedProject = false;
        [JsonIgnore]
        public bool IsEmbeddedProject
        {
            get => isEmbeddedProject;
            internal set
            {
                if (isEmbeddedProject == value) return;
                isEmbeddedProject = value;
                // DevicePublicationStatus and IsDraft both read this flag, so both are notified.
                RaisePropertyChanged(nameof(DevicePublicationStatus));
                RaisePropertyChanged(nameof(IsDraft));
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Depends only on the embedded and locked flags. An unlocked installed pack therefore
        /// counts as a draft here, although its publication status is InstalledDefinition.
        /// </summary>
        [JsonIgnore]
        public bool IsDraft => !IsEmbeddedProject && !IsLocked;

        private bool isLocked = false;
        public bool IsLocked
        {
            get => isLocked;
            set
            {
                if (isLocked == value)
                {
                    return;
                }

                isLocked = value;
                // Notifies the three derived properties that read IsLocked before raising its own
                // change.
                RaisePropertyChanged(nameof(DevicePublicationStatus));
                RaisePropertyChanged(nameof(EffectiveLocked));
                RaisePropertyChanged(nameof(IsDraft));
                RaisePropertyChanged();
            }
        }

        // True when this definition comes from an installed device pack;
        // such definitions are treated as read-only.
        private bool isInstalledPack = false;
        [JsonIgnore]
        public bool IsInstalledPack
        {
            get => isInstalledPack;
            internal set
            {
                if (isInstalledPack == value)
                {
                    return;
                }

                isInstalledPack = value;
                // EffectiveLocked and DevicePublicationStatus read this flag, so both are
                // notified.
                RaisePropertyChanged(nameof(DevicePublicationStatus));
                RaisePropertyChanged(nameof(EffectiveLocked));
                RaisePropertyChanged();
            }
        }

        public DescriptorContent()
        {
            // Each part receives this instance so that its change events can reach ItemChanged.
            ScreenFeature = new ScreenFeature(this);
            LedsFeature = new LedsFeature(this);
            DeviceDescription = new DeviceDescription(this);
            HardwareInterface = new HardwareInterfaceDescription(this);
        }

        public bool IsScreenPassThroughLeds()
        {
            // True only when LEDs are enabled with at least one physical LED, the interface type
            // is screen pass-through, and the screen feature is enabled with LED pass-through.
            return LedsFeature.IsEnabled && LedsFeature.PhysicalLedsMappings.PhysicalLedCount > 0 && HardwareInterface.InterfaceType == HardwareInterfaceType.ScreenPassThrough
                && ScreenFeature.IsEnabled && ScreenFeature.HasLedsPassThrough;
        }

        public bool HasScreen()
        {
            return ScreenFeature.IsEnabled && ScreenFeature.ScreenModel != ScreenModels.None;
        }

        internal bool IsStandaloneScreen()
        {
            // A definition counts as a standalone screen when it needs a hardware interface but
            // does not route its LEDs through the screen.
            return !IsScreenPassThroughLeds() && NeedHardwareInterface;
        }

        internal bool HasValidLeds()
        {
            // LEDs are valid when enabled and either have a physical count above zero or are
            // matrix-only on a standard serial interface. Example: enabled, count 0, matrix-only
            // over HID returns false.
            if (!LedsFeature.IsEnabled)
            {
                return false;
            }
            if (LedsFeature.PhysicalLedsMappings.PhysicalLedCount > 0)
            {
                return true;
            }
            if (LedsFeature.IsMatrixOnly() && HardwareInterface.HardwareInterface.HardwareInterfaceType == HardwareInterfaceType.StandardSerial)
            {
                return true;
            }

            return false;
        }

        internal void ItemChanged(DescriptorItem descriptorItem)
        {
            // The item argument is unused; every change, whichever part raised it, reruns the same
            // feature test.
            NeedHardwareInterface = (int)EnabledFeatures > 2;
        }

        internal async Task<bool> InstantiateDevice(FrameworkElement source)
        {
            // Refreshes descriptors first so that a just-saved definition can be found, then picks
            // the one whose source matches Directory. Returns true only when such a descriptor
            // exists and the add-device dialog returns a result. The Devices plugin UI is then
            // shown half a second later on the dispatcher, and that step is not awaited.
            DevicesPlugin devicePlugin = PluginManager.Instance.GetPlugin<DevicesPlugin>();

            devicePlugin.RefreshDescriptors();
            var descriptor = devicePlugin.FindDescriptor(d => (d as DescriptorBasedDevice)?.IsSameSource(Directory) == true);

            if (descriptor != null)
            {                
                if(await devicePlugin.ShowAddDevice(source, descriptor.DeviceTypeID, false, true) != null)
                {
                    _ = source.Dispatcher.InvokeAsync(async () =>
                    {
                        await Task.Delay(500);
                        PluginManager.Instance.ShowPluginUI<DevicesPlugin>();
                    });
                    return true;
                }
            }

            return false;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// CallerMemberName fills in the calling property's name, so setters can call this without
        /// an argument.
        /// </summary>
        protected void RaisePropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
