/*
 * Models a device descriptor that is being edited: its identity, schema and version fields, its
 * publication and lock state, five feature objects and the chosen hardware interface, and it turns
 * these into flags for the editor UI to bind to. The constructor passes this object to each
 * feature and to the interface description. ItemChanged and OnDeserialized then keep the interface
 * consistent with the enabled features: they leave Valravo once it no longer fits and fall back to
 * standard serial when the data link needs it. Json.NET reads and writes the object;
 * ShouldSerialize methods leave out disabled features and an unneeded interface, and JsonIgnore
 * marks state that is supplied at load time. Setters skip unchanged values and raise
 * PropertyChanged for the property itself and for each derived property that reads it.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Runtime.Serialization;
using System.Threading.Tasks;
using System.Windows;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SimHub.Plugins.Devices.Registry.DescriptorBuilder.DataCommunication;
using SimHub.Plugins.Devices.Registry.DescriptorBuilder.Fans;
using SimHub.Plugins.Devices.Registry.DescriptorBuilder.Haptics;
using SimHub.Plugins.Devices.Registry.DescriptorBuilder.LEDS;
using SimHub.Plugins.Devices.Registry.DescriptorBuilder.Screens;

namespace SimHub.Plugins.Devices.Registry.DescriptorBuilder
{
    public class DescriptorContent : INotifyPropertyChanged
    {
        /// <summary>
        /// Each new instance gets a fresh id, and the public setter lets a loaded descriptor
        /// replace it.
        /// </summary>
        private Guid descriptorUniqueId = Guid.NewGuid();
        /// <summary>
        /// This is only the stored part: NeedHardwareInterface ORs it with conditions derived from
        /// the features.
        /// </summary>
        private bool needHardwareInterface;
        /// <summary>
        /// New descriptors start at 1.
        /// </summary>
        private int schemaVersion = 1;
        private string directory;
        private DateTime lastModified;
        private string minimumSimHubVersion;
        private bool isPublished;
        private bool isEmbeddedProject;
        private bool isLocked;
        private bool isDeprecated;
        private bool isInstalledPack;

        public DescriptorContent()
        {
            // These are created once here and exposed get-only, so they are never null and each
            // one keeps a back-reference to this descriptor.
            ScreenFeature = new ScreenFeature(this);
            LedsFeature = new LedsFeature(this);
            HapticsFeature = new HapticsFeature(this);
            FansFeature = new FansFeature(this);
            DataCommunicationFeature = new DataCommunicationFeature(this);
            DeviceDescription = new DeviceDescription(this);
            HardwareInterface = new HardwareInterfaceDescription(this);
        }

        public Guid DescriptorUniqueId
        {
            get => descriptorUniqueId;
            set
            {
                if (descriptorUniqueId == value)
                {
                    return;
                }

                descriptorUniqueId = value;
                RaisePropertyChanged(nameof(DescriptorUniqueId));
            }
        }

        [JsonIgnore]
        public DescriptorFeatures EnabledFeatures
        {
            get
            {
                // For example, with LEDs and Fans enabled the result is LEDs | Fans, and with
                // nothing enabled it is None.
                var features = DescriptorFeatures.None;
                if (ScreenFeature.IsEnabled)
                {
                    features |= DescriptorFeatures.Screen;
                }

                if (LedsFeature.IsEnabled)
                {
                    features |= DescriptorFeatures.LEDs;
                }

                if (HapticsFeature.IsEnabled)
                {
                    features |= DescriptorFeatures.Haptics;
                }

                if (FansFeature.IsEnabled)
                {
                    features |= DescriptorFeatures.Fans;
                }

                if (DataCommunicationFeature.IsEnabled)
                {
                    features |= DescriptorFeatures.DataCommunication;
                }

                return features;
            }
        }

        /// <summary>
        /// Json.NET calls ShouldSerialize&lt;Name&gt; to decide whether to write that property, so
        /// HardwareInterface is left out whenever NeedHardwareInterface is false.
        /// </summary>
        public bool ShouldSerializeHardwareInterface()
        {
            return NeedHardwareInterface;
        }

        /// <summary>
        /// The flags are checked in the order embedded, installed, locked: a locked installed pack
        /// reports InstalledDefinition, and an embedded project reports None whatever its other
        /// flags are.
        /// </summary>
        [JsonIgnore]
        public DevicePublicationStatus DevicePublicationStatus =>
            IsEmbeddedProject ? DevicePublicationStatus.None :
            IsInstalledPack ? DevicePublicationStatus.InstalledDefinition :
            IsLocked ? DevicePublicationStatus.UserDefinition :
            DevicePublicationStatus.UserDefinitionDraft;

        /// <summary>
        /// Installed packs count as locked even when IsLocked is false.
        /// </summary>
        [JsonIgnore]
        public bool EffectiveLocked => IsLocked || IsInstalledPack;

        [JsonIgnore]
        public string Directory
        {
            get => directory;
            set
            {
                if (string.Equals(directory, value, StringComparison.Ordinal))
                {
                    return;
                }

                directory = value;
                // DirectoryName and HasDefaultSettings are derived from Directory, so their
                // bindings are notified too.
                RaisePropertyChanged(nameof(DirectoryName));
                RaisePropertyChanged(nameof(HasDefaultSettings));
                RaisePropertyChanged(nameof(Directory));
            }
        }

        /// <summary>
        /// Trailing separators are trimmed first so GetFileName returns the last folder:
        /// "Devices\Wheel\" gives "Wheel" instead of an empty string. A null or blank Directory
        /// gives an empty string.
        /// </summary>
        [JsonIgnore]
        public string DirectoryName => string.IsNullOrWhiteSpace(Directory)
                                           ? string.Empty
                                           : Path.GetFileName(Directory.TrimEnd(Path.DirectorySeparatorChar,
                                                                                Path.AltDirectorySeparatorChar));

        /// <summary>
        /// This checks the disk on every read and is false when Directory is blank.
        /// </summary>
        [JsonIgnore]
        public bool HasDefaultSettings => !string.IsNullOrWhiteSpace(Directory)
                                          && File.Exists(Path.Combine(Directory, "defaults.json"));

        /// <summary>
        /// JsonProperty lets Json.NET use the internal setter when loading.
        /// </summary>
        [JsonProperty]
        public DateTime LastModified
        {
            get => lastModified;
            internal set
            {
                if (DateTime.Equals(lastModified, value))
                {
                    return;
                }

                lastModified = value;
                RaisePropertyChanged(nameof(LastModified));
            }
        }

        public int SchemaVersion
        {
            get => schemaVersion;
            set
            {
                if (schemaVersion == value)
                {
                    return;
                }

                schemaVersion = value;
                RaisePropertyChanged(nameof(SchemaVersion));
            }
        }

        public string MinimumSimHubVersion
        {
            get => minimumSimHubVersion;
            set
            {
                if (string.Equals(minimumSimHubVersion, value, StringComparison.Ordinal))
                {
                    return;
                }

                minimumSimHubVersion = value;
                RaisePropertyChanged(nameof(MinimumSimHubVersion));
            }
        }

        public DeviceDescription DeviceDescription { get; }

        public ScreenFeature ScreenFeature { get; }

        public LedsFeature LedsFeature { get; }

        public HapticsFeature HapticsFeature { get; }

        public FansFeature FansFeature { get; }

        public DataCommunicationFeature DataCommunicationFeature { get; }
        /// <summary>
        /// Each feature is written only while it is enabled, so the settings of a disabled feature
        /// are not saved.
        /// </summary>
        public bool ShouldSerializeLedsFeature()
        {
            return LedsFeature.IsEnabled;
        }

        public bool ShouldSerializeHapticsFeature()
        {
            return HapticsFeature.IsEnabled;
        }

        public bool ShouldSerializeFansFeature()
        {
            return FansFeature.IsEnabled;
        }

        public bool ShouldSerializeDataCommunicationFeature()
        {
            return DataCommunicationFeature.IsEnabled;
        }

        public bool ShouldSerializeScreenFeature()
        {
            return ScreenFeature.IsEnabled;
        }

        public HardwareInterfaceDescription HardwareInterface { get; }

        /// <summary>
        /// StandardHID and the named protocol are both unavailable while the data link is enabled.
        /// </summary>
        [JsonIgnore]
        public bool CanSelectStandardHidHardwareInterface => !IsDataCommunicationFeatureEnabled();

        [JsonIgnore]
        public bool CanSelectNamedProtocolHardwareInterface => !IsDataCommunicationFeatureEnabled();

        /// <summary>
        /// Valravo is allowed only for an LEDs-only device: no fans, haptics, data link, or screen
        /// with a model.
        /// </summary>
        [JsonIgnore]
        public bool CanSelectValravoHardwareInterface => LedsFeature.IsEnabled
                                                          && !FansFeature.IsEnabled
                                                          && !HapticsFeature.IsEnabled
                                                          && !IsDataCommunicationFeatureEnabled()
                                                          && !HasScreen();

        /// <summary>
        /// This requires no data link and a screen that offers LED pass-through.
        /// </summary>
        [JsonIgnore]
        public bool CanSelectScreenPassThroughHardwareInterface => !IsDataCommunicationFeatureEnabled()
                                                                  && ScreenFeature.HasLedsPassThrough;

        [JsonIgnore]
        public bool NeedHardwareInterface
        {
            // The comparison uses the numeric flag value, so whether a combination exceeds LEDs
            // depends on the enum's values. Once the stored flag is true it keeps this true until
            // ItemChanged reassigns it.
            get => needHardwareInterface || EnabledFeatures > DescriptorFeatures.LEDs || HasStandaloneHardwareInterfaceFeature();
            set
            {
                if (needHardwareInterface == value)
                {
                    return;
                }

                needHardwareInterface = value;
                RaisePropertyChanged(nameof(NeedHardwareInterface));
            }
        }

        [JsonIgnore]
        public bool IsPublished
        {
            get => isPublished;
            set
            {
                if (isPublished == value)
                {
                    return;
                }

                isPublished = value;
                // The button label is derived from IsPublished, so its binding is notified as
                // well.
                RaisePropertyChanged(nameof(PublicationActionLabel));
                RaisePropertyChanged(nameof(IsPublished));
            }
        }

        [JsonIgnore]
        public bool CanManagePublication => false;

        [JsonIgnore]
        public string PublicationActionLabel => IsPublished ? "Unpublish" : "Publish";
        [JsonIgnore]
        public bool IsEmbeddedProject
        {
            get => isEmbeddedProject;
            internal set
            {
                if (isEmbeddedProject == value)
                {
                    return;
                }

                isEmbeddedProject = value;
                RaisePropertyChanged(nameof(DevicePublicationStatus));
                RaisePropertyChanged(nameof(IsDraft));
                RaisePropertyChanged(nameof(IsEmbeddedProject));
            }
        }

        /// <summary>
        /// Only IsEmbeddedProject and IsLocked are read here; IsInstalledPack does not affect it.
        /// </summary>
        [JsonIgnore]
        public bool IsDraft => !IsEmbeddedProject && !IsLocked;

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
                // Three derived properties read IsLocked, so each of them is raised.
                RaisePropertyChanged(nameof(DevicePublicationStatus));
                RaisePropertyChanged(nameof(EffectiveLocked));
                RaisePropertyChanged(nameof(IsDraft));
                RaisePropertyChanged(nameof(IsLocked));
            }
        }

        public bool IsDeprecated
        {
            get => isDeprecated;
            set
            {
                if (isDeprecated == value)
                {
                    return;
                }

                isDeprecated = value;
                RaisePropertyChanged(nameof(IsDeprecated));
            }
        }

        /// <summary>
        /// IsDeprecated is written only when true, so a false value is left out of the JSON.
        /// </summary>
        public bool ShouldSerializeIsDeprecated()
        {
            return IsDeprecated;
        }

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
                // IsDraft is not raised here because it does not read IsInstalledPack.
                RaisePropertyChanged(nameof(DevicePublicationStatus));
                RaisePropertyChanged(nameof(EffectiveLocked));
                RaisePropertyChanged(nameof(IsInstalledPack));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void RaisePropertyChanged(string propertyName)
        {
            // The null-conditional call means raising an event with no subscribers does nothing.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// The data link is the only feature checked here.
        /// </summary>
        internal bool HasStandaloneHardwareInterfaceFeature()
        {
            return IsDataCommunicationFeatureEnabled();
        }

        /// <summary>
        /// Order matters. First leave Valravo if it is no longer allowed, then force standard
        /// serial if the data link needs it, then recompute the need, then refresh the
        /// selectability flags. Changing InterfaceType raises events that re-enter this method. The
        /// nested pass sees the new interface, and an unchanged InterfaceType returns early.
        /// </summary>
        internal void ItemChanged(DescriptorItem descriptorItem)
        {
            NormalizeValravoHardwareInterface();

            if (IsDataCommunicationFeatureEnabled() && !HardwareInterface.HardwareInterface.CanReceiveDataCommunication)
            {
                HardwareInterface.InterfaceType = HardwareInterfaceType.StandardSerial;
            }

            // The derived value is written into the stored flag, so a flag set true earlier is
            // cleared once the features no longer require an interface.
            NeedHardwareInterface = EnabledFeatures > DescriptorFeatures.LEDs || HasStandaloneHardwareInterfaceFeature();

            // These flags are computed on read, so they are raised explicitly to make bindings
            // re-read them.
            RaisePropertyChanged(nameof(CanSelectStandardHidHardwareInterface));
            RaisePropertyChanged(nameof(CanSelectNamedProtocolHardwareInterface));
            RaisePropertyChanged(nameof(CanSelectValravoHardwareInterface));
            RaisePropertyChanged(nameof(CanSelectScreenPassThroughHardwareInterface));
        }

        private void NormalizeValravoHardwareInterface()
        {
            if (HardwareInterface.HardwareInterface is ValravoHardwareInterface
                && !CanSelectValravoHardwareInterface)
            {
                // For example, with LEDs on and a screen that offers pass-through the result is
                // ScreenPassThrough; in every other case it is StandardSerial.
                HardwareInterface.InterfaceType = LedsFeature.IsEnabled && ScreenFeature.HasLedsPassThrough
                                                    ? HardwareInterfaceType.ScreenPassThrough
                                                    : HardwareInterfaceType.StandardSerial;
            }
        }

        internal bool IsDataCommunicationFeatureEnabled()
        {
            return DataCommunicationFeature.IsEnabled;
        }

        internal bool CanReceiveDataCommunication()
        {
            // Both the feature and the current interface must accept data communication.
            return IsDataCommunicationFeatureEnabled()
                   && HardwareInterface.HardwareInterface.CanReceiveDataCommunication;
        }

        internal bool HasLegacyDataCommunicationFeature()
        {
            // This is true for a standard serial interface with EnableCustomSerialsCommands set;
            // OnDeserialized turns that into an enabled DataCommunicationFeature.
            return HardwareInterface.HardwareInterface is LedsStandardSerialProtocol standardSerial
                   && standardSerial.EnableCustomSerialsCommands;
        }

        public bool IsScreenPassThroughLeds()
        {
            // All five conditions must hold: LEDs on with at least one physical LED,
            // ScreenPassThrough selected, and an enabled screen that offers pass-through.
            if (LedsFeature.IsEnabled
                && LedsFeature.PhysicalLedsMappings.PhysicalLedCount > 0
                && HardwareInterface.InterfaceType == HardwareInterfaceType.ScreenPassThrough
                && ScreenFeature.IsEnabled
                && ScreenFeature.HasLedsPassThrough)
            {
                return true; // handled through screen device passthrough
            }

            return false;
        }

        public bool HasScreen()
        {
            // An enabled screen feature whose ScreenModel is 0 makes this false.
            return ScreenFeature.IsEnabled && ScreenFeature.ScreenModel != 0;
        }

        internal bool IsStandaloneScreen()
        {
            // A descriptor whose LEDs go through the screen is not standalone, even when it needs
            // an interface.
            return !IsScreenPassThroughLeds() && NeedHardwareInterface;
        }

        internal bool HasValidLeds()
        {
            if (!LedsFeature.IsEnabled)
            {
                return false;
            }

            // A matrix-only LED setup passes without physical LEDs, but only on standard serial.
            return LedsFeature.PhysicalLedsMappings.PhysicalLedCount > 0
                   || (LedsFeature.IsMatrixOnly() && HardwareInterface.HardwareInterface.HardwareInterfaceType == HardwareInterfaceType.StandardSerial);
        }

        internal async Task<bool> InstantiateDevice(FrameworkElement source)
        {
            var devicesPlugin = PluginManager.Instance.GetPlugin<DevicesPlugin>();

            // The list is refreshed before the lookup so that FindDescriptor searches the current
            // descriptors.
            devicesPlugin.RefreshDescriptors();

            // Descriptors are matched with IsSameSource against this descriptor's Directory.
            var descriptor = devicesPlugin
                .FindDescriptor(d => d is IDescriptorBasedDevice udd && udd.IsSameSource(Directory));

            // Returns false when no descriptor matches or when ShowAddDevice returns null.
            if (descriptor != null &&
                (await devicesPlugin.ShowAddDevice(source, descriptor.DeviceTypeID, false, true)) != null)
            {
                // This is not awaited: true is returned at once, and the devices plugin UI opens
                // about 500 ms later on the element's dispatcher.
                source.Dispatcher.InvokeAsync(async () =>
                                              {
                                                  await Task.Delay(500);
                                                  PluginManager.Instance.ShowPluginUI<DevicesPlugin>();
                                              });

                return true;
            }

            return false;
        }

        /// <summary>
        /// Json.NET calls this after it has filled the object from JSON; it is the load-time
        /// counterpart of ItemChanged.
        /// </summary>
        [OnDeserialized]
        internal void OnDeserialized(StreamingContext context)
        {
            // Order matters here too: Valravo is left first, then the legacy flag is migrated, and
            // then the data-link check runs against the migrated state.
            NormalizeValravoHardwareInterface();

            if (HasLegacyDataCommunicationFeature() && HardwareInterface.HardwareInterface is LedsStandardSerialProtocol standardSerial)
            {
                DataCommunicationFeature.IsEnabled = true;
                // The flag is cleared so the migration runs once and the flag no longer triggers
                // it on later loads.
                standardSerial.EnableCustomSerialsCommands = false;
            }

            if (IsDataCommunicationFeatureEnabled()
                && !HardwareInterface.HardwareInterface.CanReceiveDataCommunication)
            {
                HardwareInterface.InterfaceType = HardwareInterfaceType.StandardSerial;
            }
        }
    }
}
