// using SimHub.Plugins.Devices.Factories;
using SimHub.Plugins.OutputPlugins.GraphicalDash;
using SimHub.Plugins.OutputPlugins.GraphicalDash.BitmapDisplay;
using SimHub.Plugins.OutputPlugins.GraphicalDash.LedModules;
using SimHub.Plugins.OutputPlugins.GraphicalDash.PSE;
// using SimHub.Plugins.OutputPlugins.GraphicalDash.Screens;
using SimHub.Plugins.OutputPlugins.GraphicalDash.UI;
using System.Collections.Generic;
using System.Drawing;

namespace SimHub.Plugins.Devices.Regisry
{
    /// <summary>
    /// Declares the SimCore wheels and displays as device descriptors for detection and
    /// construction. Most entries build a CompositeDeviceInstance that pairs a DalraTra bitmap
    /// display with an LED module, and they use hub-unclassified screen detection. LED modules are
    /// set up through LedModuleSettings&lt;T&gt;, where the generic manager type picks the handler:
    /// StandardProtocolManager for UD2-J and DS5, which also carry an explicit VID/PID, and a
    /// model-specific manager for the others. In every LED settings object here, the LedSplit
    /// segments add up to the LED count passed to the settings.
    /// </summary>
    public class SimCoreDevicesRegistry : IDeviceDescriptorsRegistry
    {
        /// <summary>
        /// Iterator yielding nine descriptors in a fixed order, each with MaximumInstances 1.
        /// Factories run only when invoked, and each call builds new device objects.
        /// </summary>
        public IEnumerable<DeviceDescriptor> GetDevices()
        {
            // UD2-J: because StandardProtocolManager is not model-specific, the settings carry VID
            // 0x2221 and PID 0x2223, the same pair as DetectionDescriptor. The split 4+3+12+3+4
            // adds up to 26, the LED count passed to the constructor.
            yield return new DeviceDescriptor
            {
                DeviceTypeID = "667E29E2-9D36-40FF-8454-F04719C45765", //0x667E29E2,0x9D36,0x40FF,0x84,0x54,0xF0,0x47,0x19,0xC4,0x57,0x65

                MaximumInstances = 1,
                Name = "SimCore UD2-J",

                Factory = () => new CompositeDeviceInstance(
                                    new BitmapDisplayDevice<DALRATRASettings>(new DALRATRASettings(null) { IsFixedOrientationLegacy = true }),
                                    new LedModuleDevice(new LedModuleSettings<StandardProtocolManager>("-", "SimCore UD2-J", 26) { VID = 0x2221, PID = 0x2223 }.SetLedSplit(new LedSplit(4, 3, 12, 3, 4)))),

                Brand = Brands.BrandSimCore,
                DetectionDescriptor = new USBRequest(0x2221, 0x2223, false),
                ScreenDetectionDescriptor = ScreenUSBRequest.DalratraScreenHubUnclassified,
            };

            // UD2-S uses the dedicated SimCoreUD2SManager with the same 26-LED five-segment split
            // as UD2-J. Its detection uses 0xA916, the first value shared by the other
            // model-specific SimCore entries, and its settings set no VID/PID.
            yield return new DeviceDescriptor
            {
                DeviceTypeID = "E5EF9AAB-BEC3-4267-833C-07A5E6B6FE15", //0xE5EF9AAB, 0xBEC3, 0x4267, 0x83, 0x3C, 0x07, 0xA5, 0xE6, 0xB6, 0xFE, 0x15
                MaximumInstances = 1,
                Name = "SimCore UD2-S",
                Factory = () => new CompositeDeviceInstance(
                                    new BitmapDisplayDevice<DALRATRASettings>(new DALRATRASettings(null) { IsFixedOrientationLegacy = true }),
                                    new LedModuleDevice(new LedModuleSettings<SimCoreUD2SManager>("-", "SimCore UD2-S", 26).SetLedSplit(new LedSplit(4, 3, 12, 3, 4)))),
                Brand = Brands.BrandSimCore,
                DetectionDescriptor = new USBRequest(0xA916, 0x320, false),
                ScreenDetectionDescriptor = ScreenUSBRequest.DalratraScreenHubUnclassified,
            };

            // DS5 follows the same StandardProtocolManager pattern as UD2-J, with its own pair
            // 0x2221/0x2222. The split 4+15+4 adds up to 23, which equals its LED count.
            yield return new DeviceDescriptor
            {
                DeviceTypeID = "44A7E400-14E3-4291-AE1A-20FEE61AE32E", //0x44A7E400, 0x14E3, 0x4291, 0xAE, 0x1A, 0x20, 0xFE, 0xE6, 0x1A, 0xE3, 0x2E
                MaximumInstances = 1,
                Name = "SimCore DS5",
                Factory = () => new CompositeDeviceInstance(
                                    new BitmapDisplayDevice<DALRATRASettings>(new DALRATRASettings(null) { IsFixedOrientationLegacy = true }),
                                    new LedModuleDevice(new LedModuleSettings<StandardProtocolManager>("-", "SimCore DS5", 23) { VID = 0x2221, PID = 0x2222 }.SetLedSplit(new LedSplit(4, 15, 4)))),
                Brand = Brands.BrandSimCore,
                DetectionDescriptor = new USBRequest(0x2221, 0x2222, false),
                ScreenDetectionDescriptor = ScreenUSBRequest.DalratraScreenHubUnclassified,
            };

            // DS5-S uses SimCoreDS5SManager. Unlike UD2-S, it sets VID/PID on the settings, using
            // the same values as its DetectionDescriptor (0xA916, 0x384). Its 23-LED split layout
            // is the same as DS5.
            yield return new DeviceDescriptor
            {
                DeviceTypeID = "9D14F9D4-24E3-4F77-ACB2-784AFDA85E38", //0x9D14F9D4, 0x24E3, 0x4F77, 0xAC, 0xB2, 0x78, 0x4A, 0xFD, 0xA8, 0x5e, 0x38
                MaximumInstances = 1,
                Name = "SimCore DS5-S",
                Factory = () => new CompositeDeviceInstance(
                                    new BitmapDisplayDevice<DALRATRASettings>(new DALRATRASettings(null) { IsFixedOrientationLegacy = true }),
                                    new LedModuleDevice(new LedModuleSettings<SimCoreDS5SManager>("-", "SimCore DS5-S", 23) { VID = 0xA916, PID = 0x384 }.SetLedSplit(new LedSplit(4, 15, 4)))),

                Brand = Brands.BrandSimCore,
                DetectionDescriptor = new USBRequest(0xA916, 0x384, false),
                ScreenDetectionDescriptor = ScreenUSBRequest.DalratraScreenHubUnclassified
            };

            // DS1-S is screen only. It has no USB DetectionDescriptor, so it is found only through
            // its standalone DalraTra screen. IsFixedOrientationLegacy is not set here, unlike the
            // other screen entries.
            yield return new DeviceDescriptor
            {
                DeviceTypeID = "47D17CED-E280-4BC9-B785-506A7F1B6FE3", //0x47D17CED, 0xE280, 0x4BC9,0xB7, 0x85, 0x50, 0x6A, 0x7F, 0x1B, 0x6F, 0xE3
                MaximumInstances = 1,
                Name = "SimCore DS1-S",
                Factory = () => new BitmapDisplayDevice<DALRATRASettings>(new DALRATRASettings(null)),
                Brand = Brands.BrandSimCore,
                ScreenDetectionDescriptor = ScreenUSBRequest.DalratraScreenStandalone,
            };

            // STD98 is LED only and uses the constructor form that takes a name, two counts, -1
            // and a color array. It has 8 LEDs in one segment (LedSplit(8)) and 8 green defaults,
            // so the array length matches the second count.
            yield return new DeviceDescriptor
            {
                DeviceTypeID = "F7B20555-CD14-4C55-B219-5F932121741B", //0xF7B20555,0xCD14,0x4C55,0xB2,0x19,0x5F,0x93,0x21,0x21,0x74,0x1B
                MaximumInstances = 1,
                Name = "SimCore STD98",
                Factory = () => new LedModuleDevice(new LedModuleSettings<SimCoreSTD98Manager>("SimCore STD98", 8, 8, -1, new[] { Color.Green, Color.Green, Color.Green, Color.Green, Color.Green, Color.Green, Color.Green, Color.Green }).SetLedSplit(new LedSplit(8)).SetDefaultButtonsColorEditorType(typeof(DefaultColorsEditorSimCoreSTD98))),
                Brand = Brands.BrandSimCore,
                DetectionDescriptor = new USBRequest(0xA916, 0x12C, false),
            };

            // UD68 is a screen-plus-LEDs composite like UD2-S, with 22 LEDs split 5+12+5.
            yield return new DeviceDescriptor
            {
                DeviceTypeID = "46A59CAE-350D-4B11-B5F5-461862C7D8AB", //0x46A59CAE, 0x350D, 0x4B11, 0xB5, 0xF5, 0x46, 0x18, 0x62, 0xC7, 0xD8, 0xAB
                MaximumInstances = 1,
                Name = "SimCore UD68",
                Factory = () => new CompositeDeviceInstance(
                                    new BitmapDisplayDevice<DALRATRASettings>(new DALRATRASettings(null) { IsFixedOrientationLegacy = true }),
                                    new LedModuleDevice(new LedModuleSettings<SimCoreUD68Manager>("-", "SimCore UD68", 22).SetLedSplit(new LedSplit(5, 12, 5)))),

                Brand = Brands.BrandSimCore,
                DetectionDescriptor = new USBRequest(0xA916, 0x258, false),
                ScreenDetectionDescriptor = ScreenUSBRequest.DalratraScreenHubUnclassified,

            };

            // RD98 is LED only: 12 LEDs in a single segment and 11 green defaults matching the
            // second count of 11. rawLedCount 68 is passed as a named argument, and the entry has
            // its own color editor type.
            yield return new DeviceDescriptor
            {
                DeviceTypeID = "A727C6CD-22EE-40C5-9B95-3DF426056797", //0xA727C6CD,0x22EE,0x40C5,0x9B,0x95,0x3D,0xF4,0x26,0x05,0x67,0x97
                MaximumInstances = 1,
                Name = "SimCore RD98",
                Factory = () => new LedModuleDevice(new LedModuleSettings<SimCoreRD98Manager>("SimCore RD98", 12, 11, -1, new[] { Color.Green, Color.Green, Color.Green, Color.Green, Color.Green, Color.Green, Color.Green, Color.Green, Color.Green, Color.Green, Color.Green }, rawLedCount: 68).SetLedSplit(new LedSplit(12)).SetDefaultButtonsColorEditorType(typeof(DefaultColorsEditorSimCoreRD98))),
                Brand = Brands.BrandSimCore,
                DetectionDescriptor = new USBRequest(0xA916, 0x3E8, false),
            };

            // INDY uses the positional constructor form inside a composite: 24 LEDs split 4+16+4,
            // 14 green defaults matching the second count of 14, rawLedCount 91 and its own color
            // editor type. IsDeprecated is set to false explicitly, while the other entries leave
            // it unset.
            yield return new DeviceDescriptor
            {
                DeviceTypeID = "7CE0F697-36CD-4D99-95F8-D81ADD807FE6", //0x7CE0F697, 0x36CD, 0x4D99, 0x95, 0xF8, 0xD8, 0x1A, 0xDD, 0x80, 0x7F, 0xE6
                MaximumInstances = 1,
                Name = "SimCore INDY",
                Factory = () => new CompositeDeviceInstance(
                                    new BitmapDisplayDevice<DALRATRASettings>(new DALRATRASettings(null) { IsFixedOrientationLegacy = true }),
                                    new LedModuleDevice(new LedModuleSettings<SimCoreINDYManager>("SimCore INDY", 24, 14, -1, new[] { Color.Green, Color.Green, Color.Green, Color.Green, Color.Green, Color.Green, Color.Green, Color.Green, Color.Green, Color.Green, Color.Green, Color.Green, Color.Green, Color.Green }, rawLedCount: 91).SetLedSplit(new LedSplit(4, 16, 4)).SetDefaultButtonsColorEditorType(typeof(DefaultColorsEditorsimCoreIndy)))),
                Brand = Brands.BrandSimCore,
                IsDeprecated = false,
                DetectionDescriptor = new USBRequest(0xA916, 0x2bc, false),
                ScreenDetectionDescriptor = ScreenUSBRequest.DalratraScreenHubUnclassified,
            };
        }
    }
}
