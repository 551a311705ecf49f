/*
 * Registers the generic OEM device types. A standard-protocol LED module is offered alone, as an
 * RGB matrix, or paired in a CompositeDeviceInstance with a DALRATRA screen, a USBD480 screen, a
 * monitor or a serial-command extension; a fan device is listed as well. GetDevices yields the
 * descriptors lazily in a fixed order, and each Factory builds new objects on every call, so
 * instances share nothing created here. All entries allow 99 instances and set IsOEM and
 * CanExportAsPreset, and every entry except the fan is flagged IsDeprecated. Only the two DALRATRA
 * entries set a ScreenDetectionDescriptor, and none sets a USB DetectionDescriptor.
 */
using System.Collections.Generic;
using SimHub.Plugins.OutputPlugins.GraphicalDash;
using SimHub.Plugins.OutputPlugins.GraphicalDash.BitmapDisplay;
using SimHub.Plugins.OutputPlugins.GraphicalDash.BitmapDisplay.USBD480;
using SimHub.Plugins.OutputPlugins.GraphicalDash.LedModules;
using SimHub.Plugins.OutputPlugins.GraphicalDash.PSE;
// using SimHub.Plugins.Resources.BitmapDisplays.Panels.RX480;
// using SimHub.NextionDisplays;
using SimHub.Plugins.DataPlugins.ShakeItWind.Device;
using SimHub.Plugins.DataPlugins.ShakeItWind.Outputs.Devices;
// using SimHub.Plugins.DataPlugins.ShakeItV3.Settings.DeviceConnectorsList;
// using SimHub.License;

namespace SimHub.Plugins.Devices.Registry;

/// <summary>
/// Holds no fields or state, so every descriptor and every factory delegate is recreated each time
/// GetDevices is enumerated.
/// </summary>
internal class StandardDevicesRegistry : IDeviceDescriptorsRegistry
{
    /// <inheritdoc />
    public IEnumerable<DeviceDescriptor> GetDevices()
    {
        // EnableIsOem and EnableSerialNumbers chain on the LedModuleSettings before it is passed
        // in, while DisableSecondaryName chains on the resulting LedModuleDevice. The same
        // three-argument settings recur in the DALRATRA, serial and USBD480 entries below, and
        // with only EnableIsOem in the monitor entry.
        yield return new DeviceDescriptor()
        {
            DeviceTypeID = "D8415EF5-1052-451F-916F-B286531AD0FE",
            MaximumInstances = 99,
            Name = "Standard Led device",
            IsDeprecated = true,
            IsOEM = true,
            CanExportAsPreset = true,
            Factory = () => new LedModuleDevice(ledSettings: new LedModuleSettings<StandardProtocolManager>("-", "Standard Led device", -1)
                                                             .EnableIsOem()
                                                             .EnableSerialNumbers())
                                               .DisableSecondaryName()
        };
        
        // Uses the LedModuleOptions form of the settings instead of the three-argument constructor
        // so that RGBMatrix and DeviceName can be set. No LedCount is given here, unlike the next
        // entry.
        yield return new DeviceDescriptor
        {
            DeviceTypeID = "1FCAAFF8-9EF6-47A8-AB37-C657C16DE21A",
            MaximumInstances = 99,
            Name = "Standard Matrix device",
            IsDeprecated = true,
            IsOEM = true,
            CanExportAsPreset = true,
            Factory = () => new LedModuleDevice(ledSettings: new LedModuleSettings<StandardProtocolManager>(new LedModuleOptions()
                                                             {
                                                                 RGBMatrix = true,
                                                                 DeviceName = "Standard Matrix device"
                                                             })
                                                             .EnableIsOem()
                                                             .EnableSerialNumbers())
                                               .DisableSecondaryName(),
        };
        
        // This entry matches the matrix entry above except for LedCount = 10, its name and its id.
        // The OEM and serial-number calls and DisableSecondaryName are chained in the same places.
        yield return new DeviceDescriptor()
        {
            DeviceTypeID = "031B3199-759A-4F5B-B521-10E4F2FEF521",
            MaximumInstances = 99,
            Name = "Standard Matrix device + LEDs",
            IsDeprecated = true,
            IsOEM = true,
            CanExportAsPreset = true,
            Factory = () => new LedModuleDevice(ledSettings: new LedModuleSettings<StandardProtocolManager>(new LedModuleOptions()
                                                             {
                                                                 RGBMatrix = true,
                                                                 DeviceName = "Standard Matrix device + LEDs",
                                                                 LedCount = 10
                                                             })
                                                             .EnableIsOem()
                                                             .EnableSerialNumbers())
                                               .DisableSecondaryName(),
        };
        
        // Pairs a DALRATRA screen with an LED module in one composite instance. The only difference
        // from the hub variant below is the screen detection rule, which looks for a screen with
        // no parent hub.
        yield return new DeviceDescriptor()
        {
            DeviceTypeID = "4D631FFA-B696-4F4A-BF7C-A1F35621529D",
            MaximumInstances = 99,
            Name = "Standard Led device with DALRATRA screen",
            IsDeprecated = true,
            CanExportAsPreset = true,
            IsOEM = true,
            Factory = () => new CompositeDeviceInstance(new BitmapDisplayDevice<DALRATRASettings>(new DALRATRASettings(null)),
                                                        new LedModuleDevice(ledSettings: new LedModuleSettings<StandardProtocolManager>("-", "Standard Led device", -1)
                                                             .EnableIsOem()
                                                             .EnableSerialNumbers())
            ).DisableSecondaryName(),
            ScreenDetectionDescriptor = ScreenUSBRequest.DalratraScreenNoParentHub,

        };
        
        // Identical factory to the previous descriptor, but its detection expects the DALRATRA
        // screen to sit behind a parent hub. This needs its own id because the two detection rules
        // would otherwise both map to one device type.
        yield return new DeviceDescriptor()
        {
            DeviceTypeID = "FC70D258-B78A-420C-8293-A6EFE82900EA",
            MaximumInstances = 99,
            Name = "Standard Led device with DALRATRA screen (Hub)",
            CanExportAsPreset = true,
            IsDeprecated = true,
            IsOEM = true,
            Factory = () => new CompositeDeviceInstance(new BitmapDisplayDevice<DALRATRASettings>(new DALRATRASettings(null)),
                                                        new LedModuleDevice(ledSettings: new LedModuleSettings<StandardProtocolManager>("-", "Standard Led device", -1)
                                                             .EnableIsOem()
                                                             .EnableSerialNumbers())
            ).DisableSecondaryName(),
            ScreenDetectionDescriptor = ScreenUSBRequest.DalratraScreenWithParentHub
        };
        
        // This is the only entry not marked deprecated and the only one without an LED module. Its
        // factory wraps a new GenericWindBoxManager in a StandardWindDevice, and no setting chain
        // is applied.
        yield return new DeviceDescriptor()
        {
            DeviceTypeID = "2CD0D88D-0CE8-4BB9-8571-D1BAF1F64034",
            MaximumInstances = 99,
            Name = "Standard Fan device",
            CanExportAsPreset = true,
            IsDeprecated = false,
            IsOEM = true,
            Factory = () => new StandardWindDevice(new GenericWindBoxManager())
        };
        
        // The factory has a block body because one LED module object has to be handed both to the
        // serial extension and to the composite, which an expression-bodied factory building each
        // part inline could not do.
        yield return new DeviceDescriptor()
        {
            DeviceTypeID = "3AB2F271-2877-4482-AEFA-CCFB4BD1B672",
            MaximumInstances = 99,
            Name = "Standard Led device with custom serial commands",
            IsDeprecated = true,
            CanExportAsPreset = true,
            IsOEM = true,
            Factory = () =>
            {
                // The module is built once and kept in a local so the extension below receives the
                // very same module the composite holds.
                var led = new LedModuleDevice(new LedModuleSettings<StandardProtocolManager>("-", "Standard Led device", -1).EnableIsOem().EnableSerialNumbers());
                // The extension is constructed around led. Building a second LedModuleDevice here
                // would give the extension a different object from the one placed in the
                // composite.
                var serial = new OutputPlugins.SerialComm.LedSerialDeviceExtension(led);
                // Both parts go into one composite, led first. DisableSecondaryName is applied to
                // the composite rather than to the LED module, as in the other composite entries.
                return new CompositeDeviceInstance(led, serial).DisableSecondaryName();
            }
        };
        
        // The screen uses USBD480SettingsNoLeds, which keeps LED handling in the separate LED
        // module of the composite. It has no screen detection descriptor, unlike the DALRATRA
        // variants.
        yield return new DeviceDescriptor()
        {
            DeviceTypeID = "EC6EA501-35F4-4009-9E46-B46A79A04CC1",
            MaximumInstances = 99,
            Name = "Standard Led device with USBD480 screen",
            IsDeprecated = true,
            CanExportAsPreset = true,
            IsOEM = true,
            Factory = () => new CompositeDeviceInstance(new BitmapDisplayDevice<USBD480Settings>(new USBD480SettingsNoLeds()),
                                                        new LedModuleDevice(ledSettings: new LedModuleSettings<StandardProtocolManager>("-", "Standard Led device", -1)
                                                             .EnableIsOem()
                                                             .EnableSerialNumbers())
            ).DisableSecondaryName(),
        };

        // Pairs a DashMonitorDevice, with ForceControlsOverride set in its initializer, with an
        // LED module. Unlike every other LED entry in this file, that module's settings get
        // EnableIsOem but not EnableSerialNumbers.
        yield return new DeviceDescriptor
        {
            DeviceTypeID = "A0F5B5C2-0E56-45A5-A60E-7B22D25BDFCB",
            MaximumInstances = 99,
            Name = "Standard Led device with monitor (HDMI, DP ...)",
            IsDeprecated = true,
            CanExportAsPreset = true,
            IsOEM = true,
            Factory = () => new CompositeDeviceInstance(
                new OutputPlugins.GraphicalDash.MonitorDevice.DashMonitorDevice()
                {
                    ForceControlsOverride = true
                },
                new LedModuleDevice(ledSettings: new LedModuleSettings<StandardProtocolManager>("-", "Standard Led device", -1).EnableIsOem()))
                           .DisableSecondaryName()
        };
    }
}
