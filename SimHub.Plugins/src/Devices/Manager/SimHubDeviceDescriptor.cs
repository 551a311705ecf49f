/*
 * Turns a loaded device descriptor into a device type that can be registered, detected over USB
 * and built into a runnable device. The constructor fixes identity, locking and the instance
 * limit, then works out the USB detection requests. BuildDevice composes up to three parts from
 * the descriptor's screen and LED features: a screen, an LED module and an optional serial
 * extension. LED options come from CreateLedsModuleOptions, and the LED driver is picked by the
 * type of hardware interface. AfterCreating and EnsureForcedSettings then apply the descriptor's
 * screen rotation to the built instance.
 */
using LanleLio;
using GameReaderCommon;
using log4net.Layout;
using SimHub.Plugins.Devices;
using SimHub.Plugins.Devices.Registry.DescriptorBuilder;
using SimHub.Plugins.Devices.Registry.DescriptorBuilder.LEDS;
using SimHub.Plugins.Devices.Registry.DescriptorBuilder.Screens;
using SimHub.Plugins.Devices.Registry.DescriptorBuilder.UI;
using SimHub.Plugins.OutputPlugins.GraphicalDash;
using SimHub.Plugins.OutputPlugins.GraphicalDash.BitmapDisplay;
using SimHub.Plugins.OutputPlugins.GraphicalDash.LedModules;
using SimHub.Plugins.OutputPlugins.GraphicalDash.PSE;
using SimHub.Plugins.OutputPlugins.GraphicalDash.PSE.BasicHid;
using SimHub.Plugins.OutputPlugins.SerialComm;
using SimHub.WPF.UIEditor.Wizards.ScreenDeviceCreator;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Media.Imaging;
using TaltaZa;

namespace SimHub.Plugins.Devices.Manager
{
    internal class SimHubDeviceDescriptor : DeviceDescriptor
    {
        /// <summary>
        /// Every member reads from this content; it is set once in the constructor and not
        /// replaced.
        /// </summary>
        private DescriptorContent DescriptorContent;

        /// <summary>
        /// True when the content is locked, is an installed pack, or the constructor was given
        /// forceLock; it blocks user-defined defaults and built-in LED profiles.
        /// </summary>
        private bool LockDefaultSettings { get; }

        internal DescriptorContent GetDescriptorContent()
        {
            // Callers get a copy made by JsonClone, not the held instance.
            var result = DescriptorContent.JsonClone();
            // Directory is copied from the source after cloning, so the copy points at the same
            // folder even if the JSON round trip does not carry it.
            result.Directory = DescriptorContent.Directory;
            return result;
        }

        public override void AfterCreating(DeviceInstance instance)
        {
            // Resets the button colours to their first preset on the first LED module, if there is
            // one; every step is null-conditional, so a device without LEDs or a colour manager is
            // skipped silently.
            instance.GetInstances<LedModuleDevice>()?.FirstOrDefault()?.ledModuleSettings?.ButtonsColorManager?.ResetFirstPreset();
            var screen = instance.GetInstances<IBitmapDisplayDevice>()?.FirstOrDefault();
            // The default rotation is applied only for USB screen descriptors; other screen
            // descriptor types keep whatever rotation the instance already has.
            if (screen != null && DescriptorContent.ScreenFeature.IsEnabled)
            {
                if (DescriptorContent.ScreenFeature.ScreenDescriptor is USBScreenDescriptorBase usbDescriptor)
                {
                    screen.SetRotation((ScreenRotation)usbDescriptor.DefaultScreenRotation);
                }
            }
        }

        internal void AfterDefinitionChange(DeviceInstance instance)
        {
            // A definition change runs the same steps as creation, so it also resets the button
            // preset and the screen rotation.
            AfterCreating(instance);
        }

        public override void EnsureForcedSettings(DeviceInstance instance)
        {
            var screen = instance.GetInstances<IBitmapDisplayDevice>()?.FirstOrDefault();
            if (screen != null && DescriptorContent.ScreenFeature.IsEnabled)
            {
                // Unlike AfterCreating, the rotation is forced here only when LockRotation is set,
                // so a user's chosen rotation survives unless the descriptor locks it.
                if (DescriptorContent.ScreenFeature.ScreenDescriptor is USBScreenDescriptorBase usbDescriptor && usbDescriptor.LockRotation)
                {
                    screen.SetRotation((ScreenRotation)usbDescriptor.DefaultScreenRotation);
                }
            }
        }

        public override bool IsUserDefinition { get; }

        public override DevicePublicationStatus PublicationStatus => DescriptorContent.DevicePublicationStatus;

        public SimHubDeviceDescriptor(DescriptorContent descriptorContent, bool forceLock)
        {
            DescriptorContent = descriptorContent;
            // An installed pack that is not an embedded project counts as a user definition here.
            IsUserDefinition = !descriptorContent.IsEmbeddedProject;
            // Must be set before the detection lookups below, because CreateLedsModuleOptions
            // reads it through MakeBuiltInAllowed.
            LockDefaultSettings = descriptorContent.IsLocked || descriptorContent.IsInstalledPack || forceLock;
            CanDefineDefaults = !LockDefaultSettings;
            // The installed-pack check comes first, so content flagged as both an installed pack
            // and an embedded project gets the "_InstalledPack" suffix. The suffix keeps type IDs
            // apart when the same descriptor id exists in more than one source.
            if (descriptorContent.IsInstalledPack)
            {
                DeviceTypeID = descriptorContent.DescriptorUniqueId + "_InstalledPack";
            }
            else if(descriptorContent.IsEmbeddedProject)
            {
                DeviceTypeID = descriptorContent.DescriptorUniqueId + "_Embedded";
            }
            else{
                DeviceTypeID = descriptorContent.DescriptorUniqueId + "_UserProject";
            }
            // Starts permissive and is narrowed by each enabled part. For example, a hardware
            // interface that allows many instances plus a screen that allows only one gives false,
            // so MaximumInstances is 1.
            var maxInstances = true;
            if (descriptorContent.NeedHardwareInterface)
            {
                maxInstances = maxInstances && descriptorContent.HardwareInterface.HardwareInterface.CanHaveMultipleInstances();
            }
            if (descriptorContent.ScreenFeature.IsEnabled)
            {
                maxInstances = maxInstances && descriptorContent.ScreenFeature.ScreenDescriptor.CanHaveMultipleInstances();
            }
            MaximumInstances = maxInstances ? 99 : 1;
            // Both detection requests depend on DescriptorContent and LockDefaultSettings, so they
            // are computed last.
            ScreenDetectionDescriptor = GetScreenDetectionDescriptor();
            DetectionDescriptor = GetDetectionDescriptor();
        }

        public override List<string> GetDefaultSettingsPaths()
        {
            // The same file that GetDefaultSettings reads.
            return new List<string>() { Path.Combine(DescriptorContent.Directory,"defaults.json")};
        }

        internal override DeviceSaveSettings GetDefaultSettings()
        {
            var defaultsFile = Path.Combine(DescriptorContent.Directory, "defaults.json");
            if (File.Exists(defaultsFile))
            {
                return defaultsFile.FromJsonFile<DeviceSaveSettings>();
 
            }
            // Null means the descriptor has no defaults file.
            return null;
        }

        private ScreenUSBRequest GetScreenDetectionDescriptor()
        {
            if (DescriptorContent.ScreenFeature.IsEnabled)
            {
                return DescriptorContent.ScreenFeature.ScreenDescriptor.GetScreenDetection(DescriptorContent.IsStandaloneScreen());
            }
            // Descriptors without an enabled screen report NoScreen rather than null.
            return ScreenUSBRequest.NoScreen;
        }

        public override string Name => DescriptorContent.DeviceDescription.Label;

        public override string Brand => DescriptorContent.DeviceDescription.BrandName;

        public override BitmapImage Icon
        {
            get
            {
                // Any exception while reading the thumbnail is logged and treated like a missing
                // picture.
                try
                {
                    var icon = DescriptorContent.DeviceDescription.Thumbnail.Picture;
                    if (icon != null)
                    {
                        return icon;
                    }
                }
                catch(Exception ex)
                {
                    Logging.Current.Error(ex.ToString());
                }
                // Reached when the picture is null or reading it failed.
                return base.Icon;
            }
        }

        private LedModuleOptions CreateLedsModuleOptions(LedsFeature ledsFeature)
        {
            // Serial numbers and built-in profiles start from general values; BuildDevice later
            // overrides EnableSerialNumbers per protocol. Built-in LED profiles are read from the
            // descriptor's "BuiltInLedsProfiles" subfolder.
            var options = new LedModuleOptions()
            {
                DeviceName = Name,
                EnableSerialNumbers = true,
                MakeBuiltInAllowed = !LockDefaultSettings,
                DefaultSettingsRootDirectory = Path.Combine(DescriptorContent.Directory, "BuiltInLedsProfiles"),
            };
            if (ledsFeature.LogicalTelemetryLeds.IsEnabled)
            {
                var ledsCount = ledsFeature.LogicalTelemetryLeds.LedCount;
                options.TelemetryLedsLabel = ledsFeature.LogicalTelemetryLeds.TitleOverride;
                // A negative configured count, and a disabled telemetry section, both become
                // int.MinValue, e.g. a LedCount of -1 gives int.MinValue.
                options.LedCount = ledsCount >= 0 ? ledsCount : int.MinValue;
                options.LedSplit = ledsFeature.LogicalTelemetryLeds.LedSplit;
            }
            else
            {
                options.LedCount = int.MinValue;
            }

            if (ledsFeature.LogicalButtonsSection.IsEnabled)
            {
                options.ButtonsColorLabel = ledsFeature.LogicalButtonsSection.TitleOverride;
                options.ButtonsCount = ledsFeature.LogicalButtonsSection.LedCount;
                if (ledsFeature.LogicalButtonsSection.IsButtonEditorEnabled)
                {
                    // The editor factory captures this descriptor, so each editor it creates works
                    // against this descriptor.
                    options.DefaultButtonsColorEditorFactory = () => new ButtonsEditorRunTime(this);
                    options.DefaultButtonsColor = ledsFeature.LogicalButtonsSection.GetDefaultColors();
                }
            }

            if (ledsFeature.LogicalExtraSection.IsEnabled)
            {
                // Falls back to "Extra leds" when no title override is set.
                options.EncodersColorLabel = ledsFeature.LogicalExtraSection.TitleOverride ?? "Extra leds";
                options.EncodersCount = ledsFeature.LogicalExtraSection.LedCount;
            }
            if(ledsFeature.IsIndividualLedsSectionEnabled)
            {
                options.RawLedCount = ledsFeature.PhysicalLedsMappings.PhysicalLedCount;
            }
            // Only the standard serial protocol can turn on the HSL setting; any other interface
            // type gives false.
            var showHSL = (ledsFeature.Descriptor.HardwareInterface.HardwareInterface as LedsStandardSerialProtocol)?.ShowHSLBrightnessSetting ?? false;
            if (showHSL)
            {
                options.ShowHSLSetting = true;
            }
            if (ledsFeature.Matrix8x8Section.IsEnabled)
            {
                options.RGBMatrix = true;
            }
            return options;
        }

        public USBRequest GetDetectionDescriptor()
        {
            // Order of precedence: a screen carrying pass-through LEDs that can be found
            // automatically, then the LED hardware interface, then a screen-only device, else
            // null.
            if (DescriptorContent.IsScreenPassThroughLeds()  && DescriptorContent.ScreenFeature.IsEnabled
                && DescriptorContent.ScreenFeature.ScreenDescriptor.CanBeDetectedAutomatically())
            {
                return DescriptorContent.ScreenFeature.ScreenDescriptor.GetScreenDetection(DescriptorContent.IsStandaloneScreen());
            }
            if (DescriptorContent.HasValidLeds())
            {
                var ledsFeature = DescriptorContent.LedsFeature;
                var options = CreateLedsModuleOptions(ledsFeature);
                var physicalMapper = ledsFeature.GetPhysicalMapper();
                // Standard serial and standard HID interfaces are both detected by their
                // configured VID and PID.
                if (DescriptorContent.HardwareInterface.HardwareInterface is LedsStandardSerialProtocol standardLedsProtocol)
                {
                    return new USBRequest(standardLedsProtocol.DeviceDetection.Vid,
                        standardLedsProtocol.DeviceDetection.Pid);
                }
                if(DescriptorContent.HardwareInterface.HardwareInterface is LedsStandardHIDProtocol standardLedsHID)
                {
                    return new USBRequest(standardLedsHID.DeviceDetection.Vid,
                        standardLedsHID.DeviceDetection.Pid);
                }
                if(DescriptorContent.HardwareInterface.HardwareInterface is LedsNamedProtocol namedLedsProtocol)
                {
                    // Only the three recognised named interface IDs yield a request; an unknown ID
                    // is logged and the search goes on to the screen-only check.
                    if (namedLedsProtocol.InterfaceId?.Equals("fennovik",StringComparison.OrdinalIgnoreCase) == true)
                    {
                        return new USBRequest(namedLedsProtocol.DeviceDetection.Vid,
                            namedLedsProtocol.DeviceDetection.Pid);
                    }
                    if (namedLedsProtocol.InterfaceId?.Equals("vpgmissionsim", StringComparison.OrdinalIgnoreCase) == true)
                    {
                        return new USBRequest(namedLedsProtocol.DeviceDetection.Vid,
                            namedLedsProtocol.DeviceDetection.Pid);
                    }
                    if(namedLedsProtocol.InterfaceId?.Equals("cubecontrolsphoenix", StringComparison.OrdinalIgnoreCase) == true)
                    {
                        return new USBRequest(namedLedsProtocol.DeviceDetection.Vid,
                            namedLedsProtocol.DeviceDetection.Pid);
                    }else
                    {
                        Logging.Current.Error("Unknown named LED protocol interface ID: " + namedLedsProtocol.InterfaceId);
                    }
                }
            }
            // Exact equality, so this matches only when Screen is the sole enabled feature, not
            // when LEDs are enabled too.
            if (DescriptorContent.EnabledFeatures == DescriptorFeatures.Screen && DescriptorContent.ScreenFeature.ScreenDescriptor.CanBeDetectedAutomatically())
            {
                return DescriptorContent.ScreenFeature.ScreenDescriptor.GetScreenDetection(DescriptorContent.IsStandaloneScreen());
            }
            return null;
        }

        public DeviceInstance BuildDevice()
        {
            var instancesList = new List<CompositableDeviceInstance>();
            CompositableDeviceInstance screenInstance = null;
            LedModuleDevice ledsInstance = null;
            LedSerialDeviceExtension serialExtension = null;
            // The screen is told how many physical LEDs it carries only when its LEDs pass through
            // it; otherwise it gets 0.
            int ppLedCount = 0;
            if (DescriptorContent.IsScreenPassThroughLeds())
            {
                ppLedCount = DescriptorContent.LedsFeature.PhysicalLedsMappings.PhysicalLedCount;
            }
            if(DescriptorContent.HasScreen())
            {
                screenInstance = DescriptorContent.ScreenFeature.ScreenDescriptor.Create(ppLedCount);
                // The message is set only when it has visible text and the created screen is an
                // IBitmapDisplayDevice.
                if (!string.IsNullOrWhiteSpace(DescriptorContent.ScreenFeature.InformationMessage))
                {
                    (screenInstance as IBitmapDisplayDevice)?.SetInformationMessage(DescriptorContent.ScreenFeature.InformationMessage);
                }
            }
            if(DescriptorContent.HasValidLeds())
            {
                var ledsFeature = DescriptorContent.LedsFeature;
                var options = CreateLedsModuleOptions(ledsFeature);
                var physicalMapper = ledsFeature.GetPhysicalMapper();
                // The interface-type checks below are independent ifs, and any later match
                // replaces ledsInstance.
                if(DescriptorContent.HardwareInterface.HardwareInterface is LedsStandardSerialProtocol standardLedsProtocol)
                {
                    options.VID = standardLedsProtocol.DeviceDetection.Vid;
                    options.PID = standardLedsProtocol.DeviceDetection.Pid;
                    var ledsManager = new StandardProtocolManager(ledsFeature.GetPhysicalMapper());
                    ledsManager.SetVIDPID(standardLedsProtocol.DeviceDetection.Vid
                    , standardLedsProtocol.DeviceDetection.Pid);
                    options.LedDriver = ledsManager;
                    // Replaces the general setting from CreateLedsModuleOptions with the
                    // protocol's own picker flag.
                    options.EnableSerialNumbers = standardLedsProtocol.IsSerialNumberPickerEnabled;
                    ledsInstance = new LedModuleDevice(new LedModuleSettings<StandardProtocolManager>(options));

                    // The serial extension wraps this LED module and is added to the composite as
                    // a third part.
                    if (standardLedsProtocol.EnableCustomSerialsCommands)
                    {
                        serialExtension = new LedSerialDeviceExtension(ledsInstance);
                    }

                    // Overwrites the detection request from the constructor with this protocol's
                    // VID and PID, the same pair that GetDetectionDescriptor returns for it.
                    DetectionDescriptor = new USBRequest(options.VID.Value,options.PID.Value);
                }else
                {
                    // Any interface other than the standard serial protocol starts its 8x8 matrix
                    // with rotation 0.
                    options.Initial8x8Rotation = 0;
                }
                if (DescriptorContent.HardwareInterface.HardwareInterface is LedsNamedProtocol namedLedsProtocol)
                {
                    options.VID = namedLedsProtocol.DeviceDetection.Vid;
                    options.PID = namedLedsProtocol.DeviceDetection.Pid;
                    if (namedLedsProtocol.InterfaceId?.Equals("fennovik", StringComparison.OrdinalIgnoreCase) == true)
                    {
                        var ledsManager = new GenericFennovikManager(namedLedsProtocol.DeviceDetection.Vid,
                            namedLedsProtocol.DeviceDetection.Pid,
                            physicalMapper);
                        options.LedDriver = ledsManager;
                        ledsInstance = new LedModuleDevice(new LedModuleSettings<GenericFennovikManager>(options));
                    }else
                    if(namedLedsProtocol.InterfaceId?.Equals("cubecontrolsphoenix", StringComparison.OrdinalIgnoreCase) == true)
                    {
                        var ledsManager = new CubeControlsPhoenixLedsManager(namedLedsProtocol.DeviceDetection.Vid,
                            namedLedsProtocol.DeviceDetection.Pid,
                            physicalMapper);
                        options.LedDriver = ledsManager;
                        ledsInstance = new LedModuleDevice(new LedModuleSettings<CubeControlsPhoenixLedsManager>(options));
                    }
                    else if(namedLedsProtocol.InterfaceId?.Equals("vpgmissionsim", StringComparison.OrdinalIgnoreCase) == true)
                    {
                        LedModuleSettings<StandardHIDLedManager> ledmoduleSettings = null;
                        options.LedDriver = new StandardHIDLedManager(namedLedsProtocol.DeviceDetection.Vid,
                            namedLedsProtocol.DeviceDetection.Pid, physicalMapper, 64, 104, usagePage: 0xFF00, usage: 0x77, sendShutdown: true,
                            generalReports: new List<LanleLio.Reports.IReportProvider>() {
                            new LanleLio.Reports.ReportBuilderProvider()
                            {
                                // Fields are appended in call order to a report of the given
                                // length, each lambda reading the latest telemetry from
                                // PluginManager. Missing data falls back to "N" for gear and 0 for
                                // the rest, and a flag byte is 1 only when its value is true or 1.
                                FrequencyMode = default(LanleLio.Reports.ReportFrequency),
                                ReportLength = 64
                            }
                            .AddConst(0x71)
                            .AddByte(()=> (byte)(PluginManager.Instance.LastData?.GameRunning==true?1:0))
                            .AddByte(()=>(byte)(PluginManager.Instance.LastData?.GamePaused==true?1:0))
                            .AddInt16(()=> (sbyte)GameManagerBaseMaths.GearToInt(PluginManager.Instance.LastData?.NewData?.Gear??"N"))
                            .AddFloat(()=> (float)((PluginManager.Instance.LastData?.NewData?.SpeedKmh??0)*3.6))
                            .AddFloat(()=> (float)((PluginManager.Instance.LastData?.NewData?.Rpms??0)))
                            .AddConst(0x02)
                            .AddByte(()=> (byte)(PluginManager.Instance.LastData?.NewData?.EngineIgnitionOn==1?1:0))
                            .AddByte(()=> (byte)(PluginManager.Instance.LastData?.NewData?.EngineStarted==1? 1:0))
                            .AddFloat(()=> (float)(ledmoduleSettings?.GlobalBrightnessPreset?.BrightnessPercent??0))
                            }
                            );
                        ledmoduleSettings = new LedModuleSettings<StandardHIDLedManager>(options);
                        ledsInstance = new LedModuleDevice(ledmoduleSettings);
                    }
                    else
                    {
                        // No LED module is made for an unknown ID, so the composite may hold only
                        // the screen, if any.
                        Logging.Current.Error("Unknown named LED protocol interface ID: " + namedLedsProtocol.InterfaceId);
                    }
                }


                if(DescriptorContent.HardwareInterface.HardwareInterface is LedsStandardHIDProtocol standardLedsHID)
                {
                    options.VID = standardLedsHID.DeviceDetection.Vid;
                    options.PID = standardLedsHID.DeviceDetection.Pid;

                    var ledsManager = new StandardHIDLedManager(standardLedsHID.DeviceDetection.Vid,
                        standardLedsHID.DeviceDetection.Pid, physicalMapper,
                        standardLedsHID.ReportSize,
                        standardLedsHID.HIDReportId, standardLedsHID.HIDUsagePage, standardLedsHID.HIDUsage,
                        !LockDefaultSettings,
                        null,
                        standardLedsHID.EnableShutdownReport
                        , standardLedsHID.EnableConnectReport
                        );
                    options.LedDriver = ledsManager;
                    options.EnableSerialNumbers = standardLedsHID.IsSerialNumberPickerEnabled;
                    ledsInstance = new LedModuleDevice(new LedModuleSettings<StandardHIDLedManager>(options));
                    // As with the serial protocol, the detection request is replaced by the HID
                    // interface's VID and PID.
                    DetectionDescriptor = new USBRequest(options.VID.Value, options.PID.Value);
                }

                // Runs last, so for screens with pass-through LEDs it replaces any LED module
                // built above, and the LEDs are driven through the screen instance.
                if(DescriptorContent.IsScreenPassThroughLeds())
                {
                    
                    // The screen instance is passed through an as-cast, so a screen that does not
                    // implement IExternalLedsControl is handed over as null.
                    options.LedDriver = new BitmapDisplayLedsManager(screenInstance as IExternalLedsControl, physicalMapper);
                    // Serial numbers are turned off because this LED module has no USB device of
                    // its own.
                    options.EnableSerialNumbers = false;
                    ledsInstance = new LedModuleDevice(new GenericScreenThroughLedModuleSettings(options));
                    ledsInstance.DisablePrimary();
                }
            }
            // Parts are added in a fixed order, screen then LEDs then serial extension, and absent
            // parts are skipped, so the composite can be empty.
            if (screenInstance != null) instancesList.Add(screenInstance);
            if (ledsInstance != null) instancesList.Add(ledsInstance);
            if (serialExtension != null) instancesList.Add(serialExtension);
            return new CompositeDeviceInstance(instancesList.ToArray());
        }

        internal bool IsSameSource(string directory)
        {
            // Folder paths are compared by ordinal comparison that ignores case, so two spellings
            // that differ only in letter case count as the same source.
            return DescriptorContent.Directory.Equals(directory, StringComparison.OrdinalIgnoreCase);
        }

        internal bool IsSameDescriptorContentGuid(string deviceId)
        {
            // The unique id's string form is compared ignoring case, so an id written in upper or
            // lower case letters matches either way.
            return DescriptorContent.DescriptorUniqueId.ToString().Equals(deviceId, StringComparison.InvariantCultureIgnoreCase);
        }

        /// <summary>
        /// Each call to the factory runs BuildDevice again, so every device gets its own new
        /// composite instance.
        /// </summary>
        public override Func<DeviceInstance> Factory => BuildDevice;
    }
}
