/*
 * Turns a loaded DescriptorContent into a device definition. The constructor works out the type
 * ID, the lock state, the instance limit and the USB detection requests from the content's
 * hardware interface and enabled features. BuildDevice, exposed through Factory, then assembles a
 * CompositeDeviceInstance from up to seven parts: a screen, a serial and a HID connection device,
 * an LED module, a serial data extension, fans and motors. The held DescriptorContent is the
 * shared state that most members read, and BuildDevice may overwrite the detection requests the
 * constructor set. AfterCreating and EnsureForcedSettings later adjust a built instance's LED
 * buttons preset and screen rotation.
 */
using LanleLio.Mapper;
using LanleLio.Reports;
using MahApps.Metro.IconPacks;
using Newtonsoft.Json;
using SimHub.Plugins.DataPlugins.ShakeItV3.Device;
using SimHub.Plugins.DataPlugins.ShakeItWind.Device;
using SimHub.Plugins.DataPlugins.ShakeItWind.Outputs.Devices;
using SimHub.Plugins.OutputPlugins.CommonDevices.Devices;
using SimHub.Plugins.OutputPlugins.GraphicalDash;
using SimHub.Plugins.OutputPlugins.GraphicalDash.BitmapDisplay;
using SimHub.Plugins.OutputPlugins.GraphicalDash.LedModules;
using SimHub.Plugins.OutputPlugins.GraphicalDash.PSE;
using SimHub.Plugins.OutputPlugins.SerialComm;
using SimHub.Plugins.Devices;
using SimHub.Plugins.Devices.Registry.DescriptorBuilder;
using SimHub.Plugins.Devices.Registry.DescriptorBuilder.Screens;
using SimHub.Plugins.Devices.Registry.DescriptorBuilder.UI;
using SimHub.Plugins.Devices.Registry.DescriptorBuilder.LEDS;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using TaltaZa;
using ScreenRotation = SimHub.Plugins.OutputPlugins.GraphicalDash.ScreenRotation;
// using SimHub.Plugins.OutputPlugins.GraphicalDash.ScreenPickerLegacy;

namespace SimHub.Plugins.Devices.Descriptors
{
    /// <summary>
    /// Definition backed by one descriptor folder. It also answers IDescriptorBasedDevice queries
    /// that match descriptors by folder or by unique ID.
    /// </summary>
    internal class DeviceDescriptorImplementation : DeviceDescriptor, IDescriptorBasedDevice
    {
        /// <summary>
        /// Content loaded from the descriptor folder. The constructor assigns it and nothing in
        /// this class reassigns it, so every later build reads the same object.
        /// </summary>
        private DescriptorContent DescriptorContent;

        /// <summary>
        /// True when the content is locked, when it comes from an installed pack, or when the
        /// creator forces it. It turns off defining defaults, turns off built-in LED profiles, and
        /// is passed negated to StandardHIDLedManager.
        /// </summary>
        private bool LockDefaultSettings { get; }

        /// <summary>
        /// Hands out the JsonClone result rather than the held content. Directory is then assigned
        /// explicitly on the copy, so the copy points at the same folder as the held content.
        /// </summary>
        public DescriptorContent GetDescriptorContent()
        {
            DescriptorContent clon = DescriptorContent.JsonClone();
            clon.Directory = DescriptorContent.Directory;
            return clon;
        }

        #region DeviceDescriptor

        /// <summary>
        /// Runs on a freshly created instance. Every step uses null-conditional access or a null
        /// check, so an instance with no LED module or no bitmap display simply skips that step.
        /// </summary>
        public override void AfterCreating(DeviceInstance instance)
        {
            #region Fix before first save for LEDs and buttons
            // Only the first LED module found is touched; its buttons colour manager is reset to
            // its first preset.
            instance.GetInstances<LedModuleDevice>()?.FirstOrDefault()?.ledModuleSettings?.ButtonsColorManager?.ResetFirstPreset();

            IBitmapDisplayDevice bitmapDisplayDevice = instance.GetInstances<IBitmapDisplayDevice>()?.FirstOrDefault();

            // The default rotation is applied only when the screen feature is enabled and the
            // screen descriptor is a USBScreenDescriptorBase; other screen descriptors keep
            // whatever rotation the display already has.
            if (bitmapDisplayDevice != null && DescriptorContent.ScreenFeature.IsEnabled)
            {
                if (DescriptorContent.ScreenFeature.ScreenDescriptor is USBScreenDescriptorBase screenDescriptor)
                {
                    // DefaultScreenRotation is cast straight to the GraphicalDash ScreenRotation
                    // enum, so the two must share numeric values.
                    bitmapDisplayDevice.SetRotation((ScreenRotation)screenDescriptor.DefaultScreenRotation);
                }
            }
            #endregion

        }

        /// <summary>
        /// Reuses the creation fix-ups after the definition changes, so the first buttons preset is
        /// reset and the default rotation is reapplied.
        /// </summary>
        public void AfterDefinitionChange(DeviceInstance instance)
        {
            AfterCreating(instance);
        }

        /// <summary>
        /// Unlike AfterCreating, this writes the rotation only when the screen descriptor sets
        /// LockRotation. In that case a user-chosen rotation is replaced by the default every time
        /// this runs.
        /// </summary>
        public override void EnsureForcedSettings(DeviceInstance instance)
        {
            IBitmapDisplayDevice bitmapDisplayDevice = instance.GetInstances<IBitmapDisplayDevice>()?.FirstOrDefault();

            if (bitmapDisplayDevice != null && DescriptorContent.ScreenFeature.IsEnabled)
            {
                if (DescriptorContent.ScreenFeature.ScreenDescriptor is USBScreenDescriptorBase screenDescriptor && screenDescriptor.LockRotation)
                {
                    bitmapDisplayDevice.SetRotation((ScreenRotation)screenDescriptor.DefaultScreenRotation);
                }
            }
        }

        /// <summary>
        /// Assigned once in the constructor: any content that is not an embedded project counts as
        /// a user definition.
        /// </summary>
        public override bool IsUserDefinition { get; }
        /// <summary>
        /// Read from the content on every access, not cached.
        /// </summary>
        public override DevicePublicationStatus PublicationStatus => DescriptorContent.DevicePublicationStatus;

        #endregion

        #region Constructor

        /// <summary>
        /// forceLock lets the caller lock defaults even when the content itself is unlocked and not
        /// an installed pack.
        /// </summary>
        public DeviceDescriptorImplementation(DescriptorContent descriptorContent, bool forceLock)
        {
            DescriptorContent = descriptorContent;
            IsUserDefinition = !descriptorContent.IsEmbeddedProject;
            IsDeprecated = descriptorContent.IsDeprecated;
            // CanDefineDefaults is the negation of this value, so for any locked source the user
            // cannot define defaults.
            LockDefaultSettings = descriptorContent.IsLocked || descriptorContent.IsInstalledPack || forceLock;
            CanDefineDefaults = !LockDefaultSettings;

            // The suffix keeps one GUID apart by source. Installed pack is tested first, so
            // content flagged both as installed pack and as embedded gets "_InstalledPack";
            // content that is neither gets "_UserProject".
            if (descriptorContent.IsInstalledPack)
            {
                DeviceTypeID = descriptorContent.DescriptorUniqueId.ToString() + "_InstalledPack";
            }
            else if (descriptorContent.IsEmbeddedProject)
            {
                DeviceTypeID = descriptorContent.DescriptorUniqueId.ToString() + "_Embedded";
            }
            else
            {
                DeviceTypeID = descriptorContent.DescriptorUniqueId.ToString() + "_UserProject";
            }

            //Max instances
            bool canHaveMultipleInstances = true;

            // Hardware interface
            if (descriptorContent.NeedHardwareInterface)
            {
                var hardwareInterface = descriptorContent.HardwareInterface.HardwareInterface;
                // Every applicable feature can only narrow the result, because each check is
                // AND-ed into a flag that starts true.
                canHaveMultipleInstances &= hardwareInterface.CanHaveMultipleInstances();

                if (hardwareInterface is LedsNamedProtocol namedProtocol)
                {
                    // For this one named interface ID, multiple instances also need the
                    // serial-number visibility check from LedModuleSettings_Extensions to return
                    // true. A null InterfaceId falls to false and leaves the flag unchanged.
                    if (namedProtocol.InterfaceId?.Equals("gsisimos", StringComparison.OrdinalIgnoreCase) ?? false)
                    {
                        canHaveMultipleInstances &= LedModuleSettings_Extensions.ShowGSISerialNumbers();
                    }
                }
            }

            //Screen feature
            if (descriptorContent.ScreenFeature.IsEnabled)
            {
                // An enabled screen feature gets the final say from its screen descriptor; a
                // disabled one adds no limit.
                canHaveMultipleInstances &= descriptorContent.ScreenFeature.ScreenDescriptor.CanHaveMultipleInstances();
            }

            // Example: a hardware interface allows several instances but the enabled screen
            // descriptor does not, so the flag becomes false and the limit is 1. With no
            // restricting feature the limit is 99.
            MaximumInstances = canHaveMultipleInstances ? 99 : 1;

            // This is set for every descriptor. It is ScreenUSBRequest.NoScreen when the screen
            // feature is off.
            ScreenDetectionDescriptor = GetScreenDetectionDescriptor();

            // A standard HID interface can be detected by two VID/PID pairs, so it fills the
            // DetectionDescriptors list. Every other interface gets the single request from
            // GetDetectionDescriptor.
            if (descriptorContent.HardwareInterface.HardwareInterface is LedsStandardHIDProtocol standardHidProtocol)
            {
                SetStandardHidDetectionDescriptors(standardHidProtocol);
            }
            else
            {
                DetectionDescriptor = GetDetectionDescriptor();
            }
            // This is set for every descriptor, and is null when neither a Valravo screen nor
            // Valravo LEDs apply.
            ValravoDetectionDescriptor = GetValravoDetectionDescriptor();
        }

        /// <summary>
        /// Reports one candidate path, defaults.json in the descriptor folder, whether or not that
        /// file exists.
        /// </summary>
        public override List<string> GetDefaultSettingsPaths()
        {
            return new List<string>() { System.IO.Path.Combine(DescriptorContent.Directory, "defaults.json") };
        }

        /// <summary>
        /// Loads the same defaults.json path. A missing file gives null instead of an exception.
        /// </summary>
        internal override DeviceSaveSettings GetDefaultSettings()
        {
            var path = System.IO.Path.Combine(DescriptorContent.Directory, "defaults.json");

            if (System.IO.File.Exists(path))
            {
                return path.FromJsonFile<DeviceSaveSettings>();
            }

            return null;
        }

        /// <summary>
        /// The standalone-screen flag from the content is passed through, so the screen descriptor
        /// can build a different request for a screen-only device.
        /// </summary>
        private ScreenUSBRequest GetScreenDetectionDescriptor()
        {
            if (DescriptorContent.ScreenFeature.IsEnabled)
            {
                return DescriptorContent.ScreenFeature.ScreenDescriptor.GetScreenDetection(DescriptorContent.IsStandaloneScreen());
            }
            else
            {
                return ScreenUSBRequest.NoScreen;
            }
        }

        /// <summary>
        /// Replaces DetectionDescriptors with a new list. The HID VID/PID always comes first.
        /// Example: HID 0x1234/0x0001 with a legacy serial 0x1234/0x0002 gives two entries; if the
        /// legacy pair equals the HID pair, only one entry is added.
        /// </summary>
        private void SetStandardHidDetectionDescriptors(LedsStandardHIDProtocol hidProtocol)
        {
            List<USBRequest> list = new List<USBRequest>() { new USBRequest(hidProtocol.DeviceDetection.Vid, hidProtocol.DeviceDetection.Pid) };

            if (hidProtocol.IsLegacySerialFallbackEnabled)
            {
                if (hidProtocol.LegacySerialDeviceDetection.Vid != hidProtocol.DeviceDetection.Vid ||
                    hidProtocol.LegacySerialDeviceDetection.Pid != hidProtocol.DeviceDetection.Pid)
                {
                    list.Add(new USBRequest(hidProtocol.LegacySerialDeviceDetection.Vid, hidProtocol.LegacySerialDeviceDetection.Pid));
                }
            }

            DetectionDescriptors = list;
        }

        /// <summary>
        /// Builds the Valravo-specific request. A Valravo screen takes priority over Valravo LEDs,
        /// and the screen case carries the screen's own manufacturer and product IDs, not the
        /// interface's.
        /// </summary>
        private ValravoDetectionRequest GetValravoDetectionDescriptor()
        {
            //Detection for USB screen
            if (DescriptorContent.ScreenFeature.IsEnabled && DescriptorContent.ScreenFeature.ScreenDescriptor is ValravoScreen screenDescriptor)
            {
                // Pass-through LEDs count as a wheelbase on their own. Otherwise the hardware
                // interface must be a Valravo one whose manufacturer and product IDs match the
                // screen's, ignoring case.
                bool isValravoWheelbase = DescriptorContent.IsScreenPassThroughLeds() ? true : DescriptorContent.HardwareInterface.HardwareInterface is ValravoHardwareInterface valravoHardwareInterface && string.Equals(screenDescriptor.ManufacturerId, valravoHardwareInterface.ManufacturerId, StringComparison.OrdinalIgnoreCase) && string.Equals(screenDescriptor.ProductId, valravoHardwareInterface.ProductId, StringComparison.OrdinalIgnoreCase);

                // The third argument marks a screen request. The fourth tells detection whether
                // the screen belongs to a matching wheelbase.
                return new ValravoDetectionRequest(screenDescriptor.ManufacturerId, screenDescriptor.ProductId, true, isValravoWheelbase);
            }

            // With no Valravo screen, only a Valravo LED interface gives a request, and that
            // request is flagged as not a screen. Anything else gives null.
            if (DescriptorContent.HasValidLeds())
            {
                if (DescriptorContent.HardwareInterface.HardwareInterface is ValravoHardwareInterface valravoHardwareInterface)
                {
                    return new ValravoDetectionRequest(valravoHardwareInterface.ManufacturerId, valravoHardwareInterface.ProductId, false);
                }
            }

            return null;
        }

        #endregion

        #region Device properties

        /// <summary>
        /// Name and Brand come straight from the device description on every read.
        /// </summary>
        public override string Name => DescriptorContent.DeviceDescription.Label;

        public override string Brand => DescriptorContent.DeviceDescription.BrandName;
        /// <summary>
        /// Thumbnail picture, falling back to the base icon.
        /// </summary>
        public override BitmapImage Icon
        {
            get
            {
                // Any exception while reading the thumbnail, for example a null description or
                // thumbnail, is logged and swallowed. Both that case and a null picture end at the
                // base icon.
                try
                {
                    var picture = DescriptorContent.DeviceDescription.Thumbnail.Picture;
                    if (picture != null) { return picture; }
                }
                catch (Exception e)
                {
                    SimHub.Logging.Current.Error(e.ToString());
                }

                return base.Icon;
            }
        }

        #endregion

        #region Device extensions

        /// <summary>
        /// Translates the logical LED sections into a fresh LedModuleOptions. EnableSerialNumbers
        /// starts true here, and BuildDevice overwrites it, and the driver and VID/PID, for each
        /// interface type.
        /// </summary>
        private LedModuleOptions CreateLedsModuleOptions(LedsFeature ledsFeature)
        {
            LedModuleOptions ledModuleOptions = new LedModuleOptions
            {
                DeviceName = Name,
                EnableSerialNumbers = true,
                MakeBuiltInAllowed = !LockDefaultSettings,
                DefaultSettingsRootDirectory = System.IO.Path.Combine(DescriptorContent.Directory, "BuiltInLedsProfiles"),
            };

            // #0 Handle telemetry leds label and LED count
            if (ledsFeature.LogicalTelemetryLeds.IsEnabled)
            {
                // A negative count is replaced with int.MinValue, which is also what a disabled
                // telemetry section gets. Example: LedCount -1 gives int.MinValue, while 0 and 24
                // pass through unchanged.
                int telemetryCount = ledsFeature.LogicalTelemetryLeds.LedCount;

                ledModuleOptions.TelemetryLedsLabel = ledsFeature.LogicalTelemetryLeds.TitleOverride;
                ledModuleOptions.LedCount = telemetryCount >= 0 ? telemetryCount : int.MinValue;
                ledModuleOptions.LedSplit = ledsFeature.LogicalTelemetryLeds.LedSplit;
            }
            else
            {
                ledModuleOptions.LedCount = int.MinValue;
            }

            // #1 Handle buttons led edition
            if (ledsFeature.LogicalButtonsSection.IsEnabled)
            {
                ledModuleOptions.ButtonsColorLabel = ledsFeature.LogicalButtonsSection.TitleOverride;
                ledModuleOptions.ButtonsCount = ledsFeature.LogicalButtonsSection.LedCount;

                // The editor factory captures this descriptor, so each editor created later sees
                // the same DescriptorContent. Default colours are only supplied when the editor is
                // enabled.
                if (ledsFeature.LogicalButtonsSection.IsButtonEditorEnabled)
                {
                    ledModuleOptions.DefaultButtonsColorEditorFactory = () => new ButtonsEditorRunTime(this);
                    ledModuleOptions.DefaultButtonsColor = ledsFeature.LogicalButtonsSection.GetDefaultColors();
                }
            }

            // #2 Handle extra section
            if (ledsFeature.LogicalExtraSection.IsEnabled)
            {
                // A null TitleOverride falls back to the fixed label "Extra leds"; the telemetry
                // and buttons labels have no such fallback.
                ledModuleOptions.EncodersColorLabel = ledsFeature.LogicalExtraSection.TitleOverride ?? "Extra leds";
                ledModuleOptions.EncodersCount = ledsFeature.LogicalExtraSection.LedCount;
            }

            // #3 Individual leds editor
            if (ledsFeature.IsIndividualLedsSectionEnabled)
            {
                // The individual LED editor sizes itself from the physical LED count, not from any
                // logical section's count.
                ledModuleOptions.RawLedCount = ledsFeature.PhysicalLedsMappings.PhysicalLedCount;
            }

            // Only a standard serial protocol can request the HSL brightness setting. Any other
            // interface type, or a null interface, leaves it off.
            if ((ledsFeature.Descriptor.HardwareInterface.HardwareInterface as LedsStandardSerialProtocol)?.ShowHSLBrightnessSetting ?? false)
            {
                ledModuleOptions.ShowHSLSetting = true;
            }

            if (ledsFeature.Matrix8x8Section.IsEnabled)
            {
                ledModuleOptions.RGBMatrix = true;
            }

            return ledModuleOptions;
        }

        /// <summary>
        /// Returns the first request that matches, in this order: pass-through screen, LED
        /// interface, screen-only device, fans, haptics, data communication. It returns null when
        /// none applies. The constructor uses it for every interface except standard HID.
        /// </summary>
        public USBRequest GetDetectionDescriptor()
        {
            // Pass-through LEDs are driven through the screen, so an automatically detectable
            // screen is detected as itself before any LED interface is looked at.
            if (DescriptorContent.IsScreenPassThroughLeds() && DescriptorContent.ScreenFeature.IsEnabled && DescriptorContent.ScreenFeature.ScreenDescriptor.CanBeDetectedAutomatically())
            {
                return DescriptorContent.ScreenFeature.ScreenDescriptor.GetScreenDetection(DescriptorContent.IsStandaloneScreen());
            }

            // The LED path builds the options and the physical mapper but discards both. Only the
            // VID/PID of the matching interface type decides the result.
            if (DescriptorContent.HasValidLeds())
            {
                LedsFeature ledsFeature = DescriptorContent.LedsFeature;
                CreateLedsModuleOptions(ledsFeature);
                ledsFeature.GetPhysicalMapper();

                if (DescriptorContent.HardwareInterface.HardwareInterface is LedsStandardSerialProtocol ledsSerialProtocol)
                {
                    return new USBRequest(ledsSerialProtocol.DeviceDetection.Vid, ledsSerialProtocol.DeviceDetection.Pid);
                }
                if (DescriptorContent.HardwareInterface.HardwareInterface is LedsStandardHIDProtocol ledsHIDProtocol)
                {
                    return new USBRequest(ledsHIDProtocol.DeviceDetection.Vid, ledsHIDProtocol.DeviceDetection.Pid);
                }
                // A named protocol gives a request only for the listed interface IDs, compared
                // ignoring case. An unrecognised ID is logged, and the method goes on to the
                // screen, fans, haptics and data checks below.
                if (DescriptorContent.HardwareInterface.HardwareInterface is LedsNamedProtocol ledsNamedProtocol)
                {
                    if ((ledsNamedProtocol.InterfaceId?.Equals("fennovik", StringComparison.OrdinalIgnoreCase) ?? false) ||
                        (ledsNamedProtocol.InterfaceId?.Equals("fennovikvendor", StringComparison.OrdinalIgnoreCase) ?? false) ||
                        (ledsNamedProtocol.InterfaceId?.Equals("simlabuniversalhid", StringComparison.OrdinalIgnoreCase) ?? false) ||
                        (ledsNamedProtocol.InterfaceId?.Equals("gsisimos", StringComparison.OrdinalIgnoreCase) ?? false))
                    {
                        return new USBRequest(ledsNamedProtocol.DeviceDetection.Vid, ledsNamedProtocol.DeviceDetection.Pid);
                    }
                    else if (ledsNamedProtocol.InterfaceId?.Equals("ascherracingartura", StringComparison.OrdinalIgnoreCase) ?? false)
                    {
                        return new USBRequest(ledsNamedProtocol.DeviceDetection.Vid, ledsNamedProtocol.DeviceDetection.Pid);
                    }
                    else if (ledsNamedProtocol.InterfaceId?.Equals("cubecontrolsphoenix", StringComparison.OrdinalIgnoreCase) ?? false)
                    {
                        return new USBRequest(ledsNamedProtocol.DeviceDetection.Vid, ledsNamedProtocol.DeviceDetection.Pid);
                    }
                    else if (ledsNamedProtocol.InterfaceId?.Equals("vpgmissionsim", StringComparison.OrdinalIgnoreCase) ?? false)
                    {
                        return new USBRequest(ledsNamedProtocol.DeviceDetection.Vid, ledsNamedProtocol.DeviceDetection.Pid);
                    }
                    else
                    {
                        SimHub.Logging.Current.Error("Unknown named LED protocol interface ID: " + ledsNamedProtocol.InterfaceId);
                    }
                }
            }

            // This is an exact equality test, so it fires only when the screen is the one enabled
            // feature. A screen combined with any other feature does not match here.
            if (DescriptorContent.EnabledFeatures == DescriptorFeatures.Screen && DescriptorContent.ScreenFeature.ScreenDescriptor.CanBeDetectedAutomatically())
            {
                return DescriptorContent.ScreenFeature.ScreenDescriptor.GetScreenDetection(DescriptorContent.IsStandaloneScreen());
            }

            // Fans, haptics and data communication are detectable only through a standard serial
            // protocol's VID/PID. Other interface types fall through to null.
            if (DescriptorContent.FansFeature.IsEnabled)
            {
                if (DescriptorContent.HardwareInterface.HardwareInterface is LedsStandardSerialProtocol serial)
                {
                    return new USBRequest(serial.DeviceDetection.Vid, serial.DeviceDetection.Pid);
                }
            }

            if (DescriptorContent.HapticsFeature.IsEnabled)
            {
                if (DescriptorContent.HardwareInterface.HardwareInterface is LedsStandardSerialProtocol serial)
                {
                    return new USBRequest(serial.DeviceDetection.Vid, serial.DeviceDetection.Pid);
                }
            }

            if (DescriptorContent.CanReceiveDataCommunication())
            {
                if (DescriptorContent.HardwareInterface.HardwareInterface is LedsStandardSerialProtocol serial)
                {
                    return new USBRequest(serial.DeviceDetection.Vid, serial.DeviceDetection.Pid);
                }
            }

            return null;
        }

        /// <summary>
        /// Assembles one composite device from the enabled features. The locals start null, each
        /// feature section fills its own, and the final section adds only the non-null ones. Later
        /// sections test earlier results, so the order of the sections matters.
        /// </summary>
        public DeviceInstance BuildDevice()
        {
            // The screen, the serial connection device and the fans device are typed as the shared
            // base so that different concrete parts can go in one list.
            List<CompositableDeviceInstance> list = new List<CompositableDeviceInstance>();
            CompositableDeviceInstance screenInstance = null;
            LedModuleDevice ledsDeviceInstance = null;
            LedSerialDeviceExtension serialDataInstance = null;
            CompositableDeviceInstance fansDevice = null;
            StandardProtocolMotorsDeviceExtension motorsDevice = null;
            StandardProtocolConnectionDevice standardProtocolConnectionDevice = null;
            StandardProtocolConnectionDevice standardHidConnectionDevice = null;

            // Pixel count
            int pixelCount = 0;

            // Pass-through LEDs live on the screen, so the screen must be told the physical LED
            // count; without pass-through it gets 0.
            if (DescriptorContent.IsScreenPassThroughLeds())
            {
                pixelCount = DescriptorContent.LedsFeature.PhysicalLedsMappings.PhysicalLedCount;
            }

            if (DescriptorContent.HasScreen())
            {
                // The screen is created before the LEDs because the pass-through LED driver below
                // needs this instance.
                screenInstance = DescriptorContent.ScreenFeature.ScreenDescriptor.Create(pixelCount);

                // A blank or whitespace-only message is not sent. A screen that is not an
                // IBitmapDisplayDevice silently skips the message.
                if (!string.IsNullOrWhiteSpace(DescriptorContent.ScreenFeature.ScreenDescriptor.InformationMessage))
                {
                    (screenInstance as IBitmapDisplayDevice)?.SetInformationMessage(DescriptorContent.ScreenFeature.ScreenDescriptor.InformationMessage);
                }
            }

            // A separate LED module is built for each kind of hardware interface. The options
            // object is created once here and then filled in by the branch that matches.
            if (DescriptorContent.HasValidLeds())
            {
                LedsFeature ledsFeature = DescriptorContent.LedsFeature;
                LedModuleOptions ledModuleOptions = CreateLedsModuleOptions(ledsFeature);
                IPhysicalMapper physicalMapper = ledsFeature.GetPhysicalMapper();

                #region Creates the driver instance for leds related hardware interfaces
                // Standard serial protocol: one StandardProtocolManager drives the LEDs and, when
                // fans or haptics are enabled, also backs a shared connection device.
                if (DescriptorContent.HardwareInterface.HardwareInterface is LedsStandardSerialProtocol ledsSerialProtocol)
                {
                    ledModuleOptions.VID = ledsSerialProtocol.DeviceDetection.Vid;
                    ledModuleOptions.PID = ledsSerialProtocol.DeviceDetection.Pid;

                    // Fans or haptics mean several parts share one serial link, and this flag
                    // switches the LED module into shared mode.
                    bool motorsOrFans = DescriptorContent.FansFeature.IsEnabled || DescriptorContent.HapticsFeature.IsEnabled;

                    StandardProtocolManager standardProtocol = new StandardProtocolManager(ledsFeature.GetPhysicalMapper());

                    // The VID/PID is set on the manager itself as well as on the options.
                    standardProtocol.SetVIDPID(ledsSerialProtocol.DeviceDetection.Vid, ledsSerialProtocol.DeviceDetection.Pid);

                    if (motorsOrFans)
                    {
                        // For other devices, they will have a connection device which will create the common connection and will create "sub connections" for leds or other compatible device
                        // But in some cases (for example board that only expose extra commands through serial), there will be no connection device, so the driver is used for connection directly
                        // It might clean more to also use a connection device for the common serial case, but it means migration for all boards (risk to break) and all drivers use an interface
                        // or too much codes to change
                        standardProtocolConnectionDevice = new StandardProtocolConnectionDevice(standardProtocol, ledsSerialProtocol.DeviceDetection.Vid, ledsSerialProtocol.DeviceDetection.Pid,
                            ledsSerialProtocol.IsSerialNumberPickerEnabled);
                    }

                    ledModuleOptions.LedDriver = standardProtocol;
                    // Serial-number picking moves to the connection device when the link is
                    // shared. Example: picker enabled with haptics on gives false here, while the
                    // connection device receives the picker flag.
                    ledModuleOptions.EnableSerialNumbers = !motorsOrFans && ledsSerialProtocol.IsSerialNumberPickerEnabled;

                    ledsDeviceInstance = new LedModuleDevice(new LedModuleSettings<StandardProtocolManager>(ledModuleOptions));

                    if (motorsOrFans)
                    {
                        // With a shared link, the LED module is not the primary device and uses
                        // the shared connection instead of opening its own.
                        ledsDeviceInstance.DisablePrimary();
                        ledsDeviceInstance.UseSharedConnection();
                    }

                    if (DescriptorContent.CanReceiveDataCommunication())
                    {
                        // Definition-shipped commands go in with the last flag false. UserEditable
                        // and any other mode use the constructor that takes only the LED device.
                        serialDataInstance = ledsSerialProtocol.CustomSerialsCommandsMode switch
                        {
                            SerialCustomMessagesMode.ShipInDefinition => new LedSerialDeviceExtension(ledsDeviceInstance, ledsSerialProtocol.CustomSerialsCommands, false),
                            SerialCustomMessagesMode.UserEditable => new LedSerialDeviceExtension(ledsDeviceInstance),
                            _ => new LedSerialDeviceExtension(ledsDeviceInstance),
                        };
                    }

                    if (DescriptorContent.HapticsFeature.IsEnabled)
                    {
                        if (standardProtocolConnectionDevice != null)
                        {
                            // The connection device is queried for its driver through a lambda on
                            // each call, so the motors always reach whatever driver the connection
                            // currently holds.
                            motorsDevice = new StandardProtocolMotorsDeviceExtension(() => standardProtocolConnectionDevice.GetDriverInstance(), DescriptorContent.HapticsFeature.MotorsCount,
                                DescriptorContent.HapticsFeature.HasFrequency, DescriptorContent.HapticsFeature.MinimumFrequency, DescriptorContent.HapticsFeature.MaximumFrequency);
                        }
                        else
                        {
                            // Will create a default connection device to handle connect and calibrations
                            motorsDevice = new StandardProtocolMotorsDeviceExtension(ledsDeviceInstance, DescriptorContent.HapticsFeature.MotorsCount,
                                DescriptorContent.HapticsFeature.HasFrequency, DescriptorContent.HapticsFeature.MinimumFrequency, DescriptorContent.HapticsFeature.MaximumFrequency);

                        }
                    }

                    // Overwrites the request from the constructor with the same serial VID/PID;
                    // VID and PID were assigned a few lines above, so .Value is never called on an
                    // empty value here.
                    DetectionDescriptor = new USBRequest(ledModuleOptions.VID.Value, ledModuleOptions.PID.Value);
                }
                else
                {
                    // Every interface other than the standard serial protocol starts its 8x8
                    // matrix with rotation 0.
                    ledModuleOptions.Initial8x8Rotation = 0;
                }

                // Named protocols: the interface ID, compared ignoring case, selects the driver.
                // An unknown ID is logged and leaves no LED module from this branch.
                if (DescriptorContent.HardwareInterface.HardwareInterface is LedsNamedProtocol ledsNamedProtocol)
                {
                    ledModuleOptions.VID = ledsNamedProtocol.DeviceDetection.Vid;
                    ledModuleOptions.PID = ledsNamedProtocol.DeviceDetection.Pid;

                    // The two Fennovik variants differ only in the two trailing constructor
                    // arguments.
                    if (ledsNamedProtocol.InterfaceId?.Equals("fennovik", StringComparison.OrdinalIgnoreCase) ?? false)
                    {
                        var fennovikManager = new GenericFennovikManager(ledsNamedProtocol.DeviceDetection.Vid, ledsNamedProtocol.DeviceDetection.Pid, physicalMapper, 1, 4);
                        ledModuleOptions.LedDriver = fennovikManager;
                        ledsDeviceInstance = new LedModuleDevice(new LedModuleSettings<GenericFennovikManager>(ledModuleOptions));
                    }
                    else if (ledsNamedProtocol.InterfaceId?.Equals("fennovikvendor", StringComparison.OrdinalIgnoreCase) ?? false)
                    {
                        var fennovikManager = new GenericFennovikManager(ledsNamedProtocol.DeviceDetection.Vid, ledsNamedProtocol.DeviceDetection.Pid, physicalMapper, 255, 1);
                        ledModuleOptions.LedDriver = fennovikManager;
                        ledsDeviceInstance = new LedModuleDevice(new LedModuleSettings<GenericFennovikManager>(ledModuleOptions));
                    }
                    else if (ledsNamedProtocol.InterfaceId?.Equals("simlabuniversalhid", StringComparison.OrdinalIgnoreCase) ?? false)
                    {
                        // This LEDs driver needs to know the steering wheel product ID for correct colors
                        // Both value are null for setting the first steering wheel, else they are set. If the VID isn't null and the PID is null means "no controller attached"
                        int? expectedControllerVid = ledsNamedProtocol.GetMetadataInt("ControllerVid");
                        int? expectedControllerPid = ledsNamedProtocol.GetMetadataInt("ControllerPid");

                        var universalHidManager = new GenericAlnoNorUniversalHIDManager(ledsNamedProtocol.DeviceDetection.Vid, ledsNamedProtocol.DeviceDetection.Pid, expectedControllerVid, expectedControllerPid, physicalMapper);
                        ledModuleOptions.LedDriver = universalHidManager;
                        // Serial-number picking follows only the protocol's picker flag, replacing
                        // the default of true.
                        ledModuleOptions.EnableSerialNumbers = ledsNamedProtocol.IsSerialNumberPickerEnabled;
                        ledsDeviceInstance = new LedModuleDevice(new LedModuleSettings<GenericAlnoNorUniversalHIDManager>(ledModuleOptions));
                    }
                    else if (ledsNamedProtocol.InterfaceId?.Equals("gsisimos", StringComparison.OrdinalIgnoreCase) ?? false)
                    {
                        var gsiHidManager = new GenericGSISimOSManager(ledsNamedProtocol.DeviceDetection.Vid, ledsNamedProtocol.DeviceDetection.Pid, physicalMapper);
                        ledModuleOptions.LedDriver = gsiHidManager;
                        // Both the picker flag and the serial-number visibility check from
                        // LedModuleSettings_Extensions must be true.
                        ledModuleOptions.EnableSerialNumbers = ledsNamedProtocol.IsSerialNumberPickerEnabled && LedModuleSettings_Extensions.ShowGSISerialNumbers();
                        ledsDeviceInstance = new LedModuleDevice(new LedModuleSettings<GenericGSISimOSManager>(ledModuleOptions));
                    }
                    else if (ledsNamedProtocol.InterfaceId?.Equals("cubecontrolsphoenix", StringComparison.OrdinalIgnoreCase) ?? false)
                    {
                        var cubeControlsPhoenixLedsManager = new CubeControlsPhoenixLedsManager(ledsNamedProtocol.DeviceDetection.Vid, ledsNamedProtocol.DeviceDetection.Pid, physicalMapper);
                        ledModuleOptions.LedDriver = cubeControlsPhoenixLedsManager;
                        ledsDeviceInstance = new LedModuleDevice(new LedModuleSettings<CubeControlsPhoenixLedsManager>(ledModuleOptions));
                    }
                    else if (ledsNamedProtocol.InterfaceId?.Equals("ascherracingartura", StringComparison.OrdinalIgnoreCase) ?? false)
                    {
                        var renvenexArturaLedsManager = new RenvenexRacingArturaManager(ledsNamedProtocol.DeviceDetection.Vid, ledsNamedProtocol.DeviceDetection.Pid, physicalMapper);
                        ledModuleOptions.LedDriver = renvenexArturaLedsManager;
                        ledsDeviceInstance = new LedModuleDevice(new LedModuleSettings<RenvenexRacingArturaManager>(ledModuleOptions));
                    }
                    else if (ledsNamedProtocol.InterfaceId?.Equals("vpgmissionsim", StringComparison.OrdinalIgnoreCase) ?? false)
                    {
                        // Declared null before the report lambdas so they can capture the
                        // variable. Until it is assigned below, the brightness field sends 0.
                        LedModuleSettings<StandardHIDLedManager> vpgMissionSimSettings = null;

                        var led8x8Report = 113;
                        var engineWorking = 2;

                        // Every report built from this provider is 64 bytes long.
                        ReportBuilderProvider vpgMissionSimReportProvider = new ReportBuilderProvider
                        {
                            FrequencyMode = default(ReportFrequency),
                            ReportLength = 64,
                        };

                        List<IReportProvider> vpgMissionSim8x8ReportBuilder = new List<IReportProvider>();
                        // Field order: the led8x8Report constant, running and paused flags, the
                        // gear as a 16-bit value, two floats for speed and RPM, the engineWorking
                        // constant, ignition and started flags, then the brightness float. Each
                        // lambda reads LastData when it runs; missing data gives 0, false or gear
                        // "N".
                        vpgMissionSim8x8ReportBuilder.Add(vpgMissionSimReportProvider.AddConst((byte)led8x8Report)
                                .AddByte(() => (byte)((PluginManager.Instance.LastData?.GameRunning ?? false) ? 1 : 0))
                                .AddByte(() => (byte)((PluginManager.Instance.LastData?.GamePaused ?? false) ? 1 : 0))
                                .AddInt16(() => (sbyte)GameReaderCommon.GameManagerBaseMaths.GearToInt(PluginManager.Instance.LastData?.NewData?.Gear ?? "N"))
                                .AddFloat(() => (float)((PluginManager.Instance.LastData?.NewData?.SpeedKmh ?? 0) * 3.6))
                                .AddFloat(() => (float)(PluginManager.Instance.LastData?.NewData?.Rpms ?? 0))
                                .AddConst((byte)engineWorking)
                                .AddByte(() => (byte)((PluginManager.Instance.LastData?.NewData?.EngineIgnitionOn == 1) ? 1 : 0))
                                .AddByte(() => (byte)((PluginManager.Instance.LastData?.NewData?.EngineStarted == 1) ? 1 : 0))
                                .AddFloat(() => (float)(vpgMissionSimSettings?.GlobalBrightnessPreset?.BrightnessPercent ?? 0))
                            );

                        // The report builder list made above is passed in, next to the fixed
                        // report parameters.
                        var vpgMissionSimLedsManager = new StandardHIDLedManager(ledsNamedProtocol.DeviceDetection.Vid, ledsNamedProtocol.DeviceDetection.Pid, physicalMapper, 64, 104, 65280, 119, true, vpgMissionSim8x8ReportBuilder, false, false, 105, 106, 0, 0);

                        ledModuleOptions.LedDriver = vpgMissionSimLedsManager;
                        // This assignment is what the brightness lambda reads later, so it must
                        // stay the same object that is given to the LED module.
                        vpgMissionSimSettings = new LedModuleSettings<StandardHIDLedManager>(ledModuleOptions);
                        ledsDeviceInstance = new LedModuleDevice(vpgMissionSimSettings);
                    }
                    else
                    {
                        SimHub.Logging.Current.Error("Unknown named LED protocol interface ID: " + ledsNamedProtocol.InterfaceId);
                    }
                }

                // Standard HID: one StandardHIDLedManager carries LEDs, fans and motors. Fan and
                // motor counts are 0 when their feature is off.
                if (DescriptorContent.HardwareInterface.HardwareInterface is LedsStandardHIDProtocol ledsHIDProtocol)
                {
                    ledModuleOptions.VID = ledsHIDProtocol.DeviceDetection.Vid;
                    ledModuleOptions.PID = ledsHIDProtocol.DeviceDetection.Pid;

                    bool motorsOrFans = DescriptorContent.FansFeature.IsEnabled || DescriptorContent.HapticsFeature.IsEnabled;

                    StandardHIDLedManager standardHIDLedManager = new StandardHIDLedManager(
                        ledsHIDProtocol.DeviceDetection.Vid,
                        ledsHIDProtocol.DeviceDetection.Pid,
                        physicalMapper,
                        ledsHIDProtocol.HIDReportSize,
                        ledsHIDProtocol.HIDReportId,
                        ledsHIDProtocol.HIDUsagePage,
                        ledsHIDProtocol.HIDUsage,
                        !LockDefaultSettings,
                        null,
                        ledsHIDProtocol.EnableShutdownReport,
                        ledsHIDProtocol.EnableConnectReport,
                        ledsHIDProtocol.HIDFansReportId,
                        ledsHIDProtocol.HIDMotorsReportId,
                        DescriptorContent.FansFeature.IsEnabled ? DescriptorContent.FansFeature.FansCount : 0,
                        DescriptorContent.HapticsFeature.IsEnabled ? DescriptorContent.HapticsFeature.MotorsCount : 0

                        );

                    // Held as the interface type so that it can be replaced by a wrapper when the
                    // legacy serial fallback is on.
                    ILedDeviceManager ledDeviceManager = standardHIDLedManager;

                    // The wrapper combines the HID manager with a serial manager fixed to the
                    // legacy VID/PID, so the LEDs can also run over the fallback link.
                    if (ledsHIDProtocol.IsLegacySerialFallbackEnabled)
                    {
                        ledDeviceManager = new MultipleManagersWrap(standardHIDLedManager,
                            new FixedPIDVIDStandardProtocolManager(ledsFeature.GetPhysicalMapper(), ledsHIDProtocol.LegacySerialDeviceDetection.Vid,
                            ledsHIDProtocol.LegacySerialDeviceDetection.Pid));
                    }

                    ledModuleOptions.LedDriver = ledDeviceManager;
                    ledModuleOptions.EnableSerialNumbers = !motorsOrFans && ledsHIDProtocol.IsSerialNumberPickerEnabled;

                    // The generic settings type must match the driver actually stored in the
                    // options: the wrapper when the fallback is on, the plain HID manager
                    // otherwise.
                    ledsDeviceInstance = ledsHIDProtocol.IsLegacySerialFallbackEnabled ? new LedModuleDevice(new LedModuleSettings<MultipleManagersWrap>(ledModuleOptions)) : new LedModuleDevice(new LedModuleSettings<StandardHIDLedManager>(ledModuleOptions));

                    // As in the serial branch, fans or motors make the LED module non-primary and
                    // shared. A HID connection device is created around the same driver.
                    if (motorsOrFans)
                    {
                        ledsDeviceInstance.DisablePrimary();
                        ledsDeviceInstance.UseSharedConnection();

                        standardHidConnectionDevice = new StandardProtocolConnectionDevice(ledDeviceManager, ledsHIDProtocol.DeviceDetection.Vid, ledsHIDProtocol.DeviceDetection.Pid,
                            ledsHIDProtocol.IsSerialNumberPickerEnabled);
                    }

                    if (DescriptorContent.FansFeature.IsEnabled)
                    {
                        // With a connection device, the fans get the raw driver through an
                        // as-cast, which yields null when that driver does not implement
                        // IFansDriver. Without one they attach to the LED module.
                        fansDevice = standardHidConnectionDevice != null ? new StandardProtocolFansDeviceExtension(() => standardHidConnectionDevice.GetRawDriverInstance() as LanleLio.Interfaces.IFansDriver, DescriptorContent.FansFeature.FansCount) : new StandardProtocolFansDeviceExtension(ledsDeviceInstance, DescriptorContent.FansFeature.FansCount);
                    }

                    if (DescriptorContent.HapticsFeature.IsEnabled)
                    {
                        motorsDevice = standardHidConnectionDevice != null ? new StandardProtocolMotorsDeviceExtension(() => standardHidConnectionDevice.GetRawDriverInstance() as LanleLio.Interfaces.IMotorsDriver,
                            DescriptorContent.HapticsFeature.MotorsCount, DescriptorContent.HapticsFeature.HasFrequency, DescriptorContent.HapticsFeature.MinimumFrequency, DescriptorContent.HapticsFeature.MaximumFrequency) : new StandardProtocolMotorsDeviceExtension(ledsDeviceInstance, DescriptorContent.HapticsFeature.MotorsCount,
                                DescriptorContent.HapticsFeature.HasFrequency, DescriptorContent.HapticsFeature.MinimumFrequency, DescriptorContent.HapticsFeature.MaximumFrequency);

                    }

                    // Rebuilds the HID detection list, matching what the constructor produced for
                    // this interface.
                    SetStandardHidDetectionDescriptors(ledsHIDProtocol);
                }

                if (DescriptorContent.HardwareInterface.HardwareInterface is ValravoHardwareInterface valravoHardwareInterface)
                {
                    // Valravo LEDs always offer serial numbers.
                    ledModuleOptions.EnableSerialNumbers = true;
                    // The driver is addressed by the interface's manufacturer and product IDs.
                    ledModuleOptions.LedDriver = new ValravoLedsManager(valravoHardwareInterface.ManufacturerId, valravoHardwareInterface.ProductId, physicalMapper);
                    ledsDeviceInstance = new LedModuleDevice(new LedModuleSettings<ValravoLedsManager>(ledModuleOptions));
                }

                // Runs after all interface branches, so pass-through LEDs replace any driver and
                // module set above. The screen instance is cast to IExternalLedsControl, and that
                // cast yields null if the screen does not implement it.
                if (DescriptorContent.IsScreenPassThroughLeds())
                {
                    ledModuleOptions.LedDriver = new BitmapDisplayLedsManager((screenInstance as IExternalLedsControl), physicalMapper);
                    ledModuleOptions.EnableSerialNumbers = false;
                    ledsDeviceInstance = new LedModuleDevice(new GenericScreenThroughLedModuleSettings(ledModuleOptions));
                    // The screen owns the connection, so the pass-through LED module is never
                    // primary and never shows serial numbers.
                    ledsDeviceInstance.DisablePrimary();
                }

                #endregion

            }

            #region Fans and motors if no LEDs

            // Fans or motors on a HID interface still need a driver when there are no valid LEDs.
            // NeutralLedsMapper(0) stands in as the mapper, since there are no LEDs to map.
            if (ledsDeviceInstance == null)
            {
                if (DescriptorContent.FansFeature.IsEnabled || DescriptorContent.HapticsFeature.IsEnabled)
                {
                    if (DescriptorContent.HardwareInterface.HardwareInterface is LedsStandardHIDProtocol ledsHIDProtocol)
                    {
                        StandardHIDLedManager standardHIDLedManager = new StandardHIDLedManager(
                        ledsHIDProtocol.DeviceDetection.Vid,
                        ledsHIDProtocol.DeviceDetection.Pid,
                        new NeutralLedsMapper(0),
                        ledsHIDProtocol.HIDReportSize,
                        ledsHIDProtocol.HIDReportId,
                        ledsHIDProtocol.HIDUsagePage,
                        ledsHIDProtocol.HIDUsage,
                        !LockDefaultSettings,
                        null,
                        ledsHIDProtocol.EnableShutdownReport,
                        ledsHIDProtocol.EnableConnectReport,
                        ledsHIDProtocol.HIDFansReportId,
                        ledsHIDProtocol.HIDMotorsReportId,
                        DescriptorContent.FansFeature.IsEnabled ? DescriptorContent.FansFeature.FansCount : 0,
                        DescriptorContent.HapticsFeature.IsEnabled ? DescriptorContent.HapticsFeature.MotorsCount : 0

                        );

                        ILedDeviceManager ledDeviceManager = standardHIDLedManager;

                        if (ledsHIDProtocol.IsLegacySerialFallbackEnabled)
                        {
                            ledDeviceManager = new MultipleManagersWrap(standardHIDLedManager,
                                new FixedPIDVIDStandardProtocolManager(new NeutralLedsMapper(0), ledsHIDProtocol.LegacySerialDeviceDetection.Vid,
                                ledsHIDProtocol.LegacySerialDeviceDetection.Pid));
                        }

                        // This connection device is always created here and is asked to generate
                        // devices for the other features, because no LED module exists to carry
                        // them.
                        standardHidConnectionDevice = new StandardProtocolConnectionDevice(ledDeviceManager, ledsHIDProtocol.DeviceDetection.Vid, ledsHIDProtocol.DeviceDetection.Pid,
                            ledsHIDProtocol.IsSerialNumberPickerEnabled, generateDeviceForOtherFeatures: true);

                        SetStandardHidDetectionDescriptors(ledsHIDProtocol);

                        if (DescriptorContent.FansFeature.IsEnabled)
                        {
                            fansDevice = new StandardProtocolFansDeviceExtension(() => standardHidConnectionDevice.GetRawDriverInstance() as LanleLio.Interfaces.IFansDriver, DescriptorContent.FansFeature.FansCount);
                        }

                        if (DescriptorContent.HapticsFeature.IsEnabled)
                        {
                            motorsDevice = new StandardProtocolMotorsDeviceExtension(() => standardHidConnectionDevice.GetRawDriverInstance() as LanleLio.Interfaces.IMotorsDriver,
                                DescriptorContent.HapticsFeature.MotorsCount, DescriptorContent.HapticsFeature.HasFrequency, DescriptorContent.HapticsFeature.MinimumFrequency, DescriptorContent.HapticsFeature.MaximumFrequency);

                        }
                    }

                }
            }

            #endregion

            #region Data sharing for non hid

            // Serial-protocol sharing when no connection device exists yet: fans, haptics, or data
            // communication with no LED module. When an LED module exists, serial data was already
            // attached in the serial branch.
            if (standardProtocolConnectionDevice == null)
            {
                if (DescriptorContent.FansFeature.IsEnabled || DescriptorContent.HapticsFeature.IsEnabled || ((ledsDeviceInstance == null) && DescriptorContent.CanReceiveDataCommunication()))
                {
                    if (DescriptorContent.HardwareInterface.HardwareInterface is LedsStandardSerialProtocol ledsSerialProtocol)
                    {
                        //The standard serial protocol is used here, but it could be anything as no driver communication is done
                        StandardProtocolManager standardProtocol = new StandardProtocolManager(new NeutralLedsMapper());

                        standardProtocolConnectionDevice = new StandardProtocolConnectionDevice(standardProtocol,
                            ledsSerialProtocol.DeviceDetection.Vid, ledsSerialProtocol.DeviceDetection.Pid,
                            ledsSerialProtocol.IsSerialNumberPickerEnabled,
                            generateDeviceForOtherFeatures: true);

                        // The detection request is set from the same serial VID/PID, overwriting
                        // the constructor's result.
                        DetectionDescriptor = new USBRequest(ledsSerialProtocol.DeviceDetection.Vid, ledsSerialProtocol.DeviceDetection.Pid);

                        if (DescriptorContent.CanReceiveDataCommunication())
                        {
                            // Both editing flags are true only in UserEditable mode. The custom
                            // commands from the definition are passed in every mode.
                            serialDataInstance = new LedSerialDeviceExtension(() => standardProtocolConnectionDevice.GetDriverInstance(), ledsSerialProtocol.CustomSerialsCommands,
                                customUserMessagesEnabled: ledsSerialProtocol.CustomSerialsCommandsMode == SerialCustomMessagesMode.UserEditable,
                                editableMessagesEnabled: ledsSerialProtocol.CustomSerialsCommandsMode == SerialCustomMessagesMode.UserEditable
                                );
                        }
                    }

                }
            }

            #endregion

            #region Fans and motors if no connection device defined

            // Fans on a standard serial protocol attach, in order of preference, to the connection
            // device, to the LED module, or to a standalone wind device.
            if (DescriptorContent.FansFeature.IsEnabled)
            {
                if (DescriptorContent.HardwareInterface.HardwareInterface is LedsStandardSerialProtocol ledsSerialProtocol)
                {
                    // GetFanCombo clamps the count to 1..3 before mapping it to a FanCombo; only
                    // the standalone wind device uses it.
                    FanCombo fanCombo = GetFanCombo(DescriptorContent.FansFeature.FansCount);

                    if (standardProtocolConnectionDevice != null)
                    {
                        fansDevice = new StandardProtocolFansDeviceExtension(() => standardProtocolConnectionDevice.GetDriverInstance(), DescriptorContent.FansFeature.FansCount);
                    }
                    else if (ledsDeviceInstance != null)
                    {
                        fansDevice = new StandardProtocolFansDeviceExtension(ledsDeviceInstance, DescriptorContent.FansFeature.FansCount);
                    }
                    else
                    {
                        StandardWindDevice standardWindDevice = new StandardWindDevice(new GenericWindBoxManager());
                        // SetInfos takes the PID before the VID, the reverse of the USBRequest
                        // constructor's order.
                        standardWindDevice.SetInfos(ledsSerialProtocol.DeviceDetection.Pid, ledsSerialProtocol.DeviceDetection.Vid, fanCombo);

                        fansDevice = standardWindDevice;
                        DetectionDescriptor = new USBRequest(ledsSerialProtocol.DeviceDetection.Vid, ledsSerialProtocol.DeviceDetection.Pid);
                    }
                }
            }

            // Motors built in an earlier section are kept. Only haptics on a standard serial
            // protocol with no motors device yet reach this code.
            if (motorsDevice == null)
            {
                if (DescriptorContent.HapticsFeature.IsEnabled)
                {
                    if (DescriptorContent.HardwareInterface.HardwareInterface is LedsStandardSerialProtocol ledsSerialProtocol)
                    {
                        if (standardProtocolConnectionDevice != null)
                        {
                            motorsDevice = new StandardProtocolMotorsDeviceExtension(() => standardProtocolConnectionDevice.GetDriverInstance(), DescriptorContent.HapticsFeature.MotorsCount,
                                DescriptorContent.HapticsFeature.HasFrequency, DescriptorContent.HapticsFeature.MinimumFrequency, DescriptorContent.HapticsFeature.MaximumFrequency);
                        }
                        else
                        {
                            // With no connection device, the motors extension is given the VID/PID
                            // directly.
                            motorsDevice = new StandardProtocolMotorsDeviceExtension(ledsSerialProtocol.DeviceDetection.Vid, ledsSerialProtocol.DeviceDetection.Pid,
                                DescriptorContent.HapticsFeature.MotorsCount, DescriptorContent.HapticsFeature.HasFrequency, DescriptorContent.HapticsFeature.MinimumFrequency,
                                DescriptorContent.HapticsFeature.MaximumFrequency);
                        }

                        // The motors path also resets DetectionDescriptor to the serial VID/PID.
                        DetectionDescriptor = new USBRequest(ledsSerialProtocol.DeviceDetection.Vid, ledsSerialProtocol.DeviceDetection.Pid);
                    }
                }
            }
            #endregion

            #region Devices generation

            // Parts are added in a fixed order: screen, serial connection, HID connection, LEDs,
            // serial data, fans, motors. If no feature applies, the composite is built from an
            // empty array.
            if (screenInstance != null)
            {
                list.Add(screenInstance);
            }

            if (standardProtocolConnectionDevice != null)
            {
                list.Add(standardProtocolConnectionDevice);
            }

            if (standardHidConnectionDevice != null)
            {
                list.Add(standardHidConnectionDevice);
            }

            if (ledsDeviceInstance != null)
            {
                list.Add(ledsDeviceInstance);
            }

            if (serialDataInstance != null)
            {
                list.Add(serialDataInstance);
            }

            if (fansDevice != null)
            {
                list.Add(fansDevice);
            }
            if (motorsDevice != null)
            {
                list.Add(motorsDevice);
            }

            #endregion

            return new CompositeDeviceInstance(list.ToArray());
        }

        /// <summary>
        /// Clamps then maps. Example: 0 or -2 gives 1, which is One; 2 is Two; 5 clamps to 3, which
        /// is Three.
        /// </summary>
        private static FanCombo GetFanCombo(int fansCount) => Math.Max(1, Math.Min(3, fansCount)) switch
        {
            1 => FanCombo.One,
            2 => FanCombo.Two,
            _ => FanCombo.Three,
        };

        /// <summary>
        /// Folder paths are compared ignoring case.
        /// </summary>
        public bool IsSameSource(string directory)
        {
            return this.DescriptorContent.Directory.Equals(directory, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// The GUID's default string form is compared ignoring case, so upper- and lower-case hex
        /// IDs match.
        /// </summary>
        public bool IsSameDescriptorContentGuid(string deviceId)
        {
            return this.DescriptorContent.DescriptorUniqueId.ToString().Equals(deviceId, StringComparison.InvariantCultureIgnoreCase);
        }

        /// <summary>
        /// Each call of the factory runs BuildDevice again, giving a new composite and possibly
        /// resetting the detection requests.
        /// </summary>
        public override Func<DeviceInstance> Factory => BuildDevice;


        #endregion
    }
}
