// using SimHub.License;
// using SimHub.NextionDisplays;
using SimHub.Plugins.Devices.Regisry;
using SimHub.Plugins.OutputPlugins.GraphicalDash;
using SimHub.Plugins.OutputPlugins.GraphicalDash.BitmapDisplay;
using SimHub.Plugins.OutputPlugins.GraphicalDash.LedModules;
using SimHub.Plugins.OutputPlugins.GraphicalDash.PSE;
using SimHub.Plugins.OutputPlugins.GraphicalDash.UI;
// using SimHub.Plugins.OutputPlugins.GraphicalDash.DALRATRA;
// using SimHub.Plugins.Resources.BitmapDisplays.Panels.RX480;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace SimHub.Plugins.Devices.Registry;

/// <summary>
/// Supplies the QuaroNex entries to the device registry through IDeviceDescriptorsRegistry.
/// GetDevices is an iterator, so descriptors are only built as the caller enumerates it, and a
/// fresh set is built on each enumeration. No Factory lambda runs until the caller invokes it.
/// Every factory call constructs new screen, LED module and driver objects, so no object created
/// here is reused between two device instances.
/// </summary>
internal class QuaroNexDevicesRegistry : IDeviceDescriptorsRegistry
{
    /// <inheritdoc />
    public IEnumerable<DeviceDescriptor> GetDevices()
    {
        // This is the first of four wheels, each a CompositeDeviceInstance of a DALRATRA bitmap
        // display and an LED module, limited to one instance. The three LedSplit parts add up to
        // LedCount: 3 + 16 + 3 = 22. The same holds for every entry in this file that sets a
        // split, so a changed count needs a changed split. This entry sets only a
        // ScreenDetectionDescriptor and no USB DetectionDescriptor.
        yield return new DeviceDescriptor
        {
            DeviceTypeID = "C879557E-5DF0-48B6-888E-E3A8F96D49C3",
            MaximumInstances = 1,
            Name = "QUARONEX P1-Eau Rouge EVO / EVO Plus",
            Factory = () => new CompositeDeviceInstance(new BitmapDisplayDevice<DALRATRASettings>(new DALRATRASettings(null) { IsFixedOrientationLegacy = true }),
                                                        new LedModuleDevice(new LedModuleSettings<QuaroNexP1EauRougeEVOManager>(new LedModuleOptions()
                                                        {
                                                            DeviceName = "QUARONEX P1-Eau Rouge EVO / EVO Plus",
                                                            LedCount = 22,
                                                            LedSplit = new LedSplit(3, 16, 3)
                                                        }))),
            Brand = Brands.BrandQuaronex,
            ScreenDetectionDescriptor = ScreenUSBRequest.DalratraScreenHubUnclassified
        };

        // The screen setup matches the previous entry, but this entry uses its own manager type
        // and 15 buttons. DefaultButtonsColor is built with Enumerable.Repeat, so it holds one
        // white entry per button, and its length must change together with ButtonsCount. It is the
        // only entry here that uses a DetectionDescriptors list, carrying two USB request pairs
        // instead of a single DetectionDescriptor.
        yield return new DeviceDescriptor
        {
            DeviceTypeID = "43120C6D-4D96-405E-B7F1-3B855E7D6B20",
            MaximumInstances = 1,
            Name = "QuaroNex Eau Rouge Apex",
            Factory = () => new CompositeDeviceInstance(new BitmapDisplayDevice<DALRATRASettings>(new DALRATRASettings(null) { IsFixedOrientationLegacy = true }),
                                                        new LedModuleDevice(new LedModuleSettings<QuaroNexP1EauRouge2Manager>(new LedModuleOptions()
                                                        {
                                                            DeviceName = "QuaroNex Eau Rouge Apex",
                                                            LedCount = 22,
                                                            ButtonsCount = 15,
                                                            RawLedCount = 56,
                                                            DefaultButtonsColor = Enumerable.Repeat(Color.White, 15).ToArray(),
                                                            DefaultButtonsColorEditorType = typeof(DefaultColorsEditorP1SIMP1EauRougeEVORGB),
                                                            LedSplit = new LedSplit(3, 16, 3)
                                                        }))),
            Brand = Brands.BrandQuaronex,
            DetectionDescriptors = new List<USBRequest>
            {
                new(0x16D0, 0x13C3, false),
                new(0x2341, 0x0069, false),
            },
            ScreenDetectionDescriptor = ScreenUSBRequest.DalratraScreenHubUnclassified
        };

        // The options are identical to the Apex entry, including RawLedCount 56, the 15 white
        // button colors and the default-color editor type. Only the manager type, name, id and
        // detection differ. Its single DetectionDescriptor pair shares its first value with the
        // first Apex pair and differs from it only in the second value.
        yield return new DeviceDescriptor
        {
            DeviceTypeID = "2DA5E49A-55E8-41E1-A611-3A34A667E1B4",
            MaximumInstances = 1,
            Name = "QuaroNex Beau Rivage x PG",
            Factory = () => new CompositeDeviceInstance(new BitmapDisplayDevice<DALRATRASettings>(new DALRATRASettings(null) { IsFixedOrientationLegacy = true }),
                                                        new LedModuleDevice(new LedModuleSettings<QuaroNexQuaroNexBeauRivageManager>(new LedModuleOptions()
                                                        {
                                                            DeviceName = "QuaroNex Beau Rivage x PG",
                                                            LedCount = 22,
                                                            ButtonsCount = 15,
                                                            RawLedCount = 56,
                                                            DefaultButtonsColor = Enumerable.Repeat(Color.White, 15).ToArray(),
                                                            DefaultButtonsColorEditorType = typeof(DefaultColorsEditorP1SIMP1EauRougeEVORGB),
                                                            LedSplit = new LedSplit(3, 16, 3)
                                                        }))),
            Brand = Brands.BrandQuaronex,
            DetectionDescriptor = new(0x16D0, 0x13D0, false),
            ScreenDetectionDescriptor = ScreenUSBRequest.DalratraScreenHubUnclassified
        };

        // This is the only wheel that sets Portrait = true on its DALRATRA settings instead of
        // IsFixedOrientationLegacy. Its LED count is two lower than the others: 3 + 14 + 3 = 20,
        // which matches LedCount 20. It sets no buttons, and its detection pair repeats one value
        // twice.
        yield return new DeviceDescriptor
        {
            DeviceTypeID = "9965BAB3-6AA4-44B2-9E86-97FC24F4A52E",
            MaximumInstances = 1,
            Name = "QUARONEX Arnage",
            Factory = () => new CompositeDeviceInstance(new BitmapDisplayDevice<DALRATRASettings>(new DALRATRASettings(null) { Portrait = true }),
                                                        new LedModuleDevice(new LedModuleSettings<QuaroNexArnageManager>(new LedModuleOptions
                                                        {
                                                            DeviceName = "QUARONEX Arnage",
                                                            LedCount = 20,
                                                            LedSplit = new LedSplit(3, 14, 3)
                                                        }))),
            Brand = Brands.BrandQuaronex,
            DetectionDescriptor = new(0x1112, 0x1112, false),
            ScreenDetectionDescriptor = ScreenUSBRequest.DalratraScreenHubUnclassified
        };

        // This is a deprecated LED-only device with ScreenDetectionDescriptor NoScreen and up to
        // 99 instances instead of one. The StandardHIDLedManager is built inside the factory, so
        // each instance gets its own driver. The driver and DetectionDescriptor use the same two
        // numbers. Each range map is sized to its declared count: ButtonRangeMap(0, 24) for
        // ButtonsCount 24, LedRangeMap(0, 60) for LedCount 60 and EncodersRangeMap(0, 156) for
        // EncodersCount 156. Changing a count therefore means changing its map too.
        yield return new DeviceDescriptor
        {
            IsDeprecated = true,
            DeviceTypeID = "9FED8DDA-8CA7-4BC5-A737-B9C2647DA0BE",
            MaximumInstances = 99,
            Name = "QUARONEX Flag",
            Factory = () => new LedModuleDevice(new LedModuleSettings<StandardHIDLedManager>(new LedModuleOptions
            {
                ButtonsCount = 24,
                ButtonsColorLabel = "Wheel deck",
                LedCount = 60,
                TelemetryLedsLabel = "Side",
                EncodersCount = 156,
                EncodersColorLabel = "Base",
                LedDriver = new StandardHIDLedManager(0x16D0,
                                                      0x1459,
                                                      new LanleLio.Mapper.PhysicalMapper(new LanleLio.Mapper.ButtonRangeMap(0, 24),
                                                                                           new LanleLio.Mapper.LedRangeMap(0, 60),
                                                                                           new LanleLio.Mapper.EncodersRangeMap(0, 156))),
            })),
            Brand = Brands.BrandQuaronex,
            DetectionDescriptor = new(0x16D0, 0x1459, false),
            ScreenDetectionDescriptor = ScreenUSBRequest.NoScreen
        };

        // This deprecated LED-only bar is built like the Flag entry, but its mapper has only a
        // LedRangeMap. That map is sized 28 to match LedCount, and the split is 4 + 20 + 4 = 28.
        // As with Flag, the driver and DetectionDescriptor share one number pair, so both must
        // change together.
        yield return new DeviceDescriptor
        {
            IsDeprecated = true,
            DeviceTypeID = "B63BD667-D1A1-4108-866E-7CB77028FCF4",
            MaximumInstances = 99,
            Name = "QUARONEX Dash Vision",
            Factory = () => new LedModuleDevice(new LedModuleSettings<StandardHIDLedManager>(new LedModuleOptions
            {
                LedCount = 28,
                LedSplit = new LedSplit(4, 20, 4),
                LedDriver = new StandardHIDLedManager(0x16D0,
                                                      0x1460,
                                                      new LanleLio.Mapper.PhysicalMapper(new LanleLio.Mapper.LedRangeMap(0, 28))),
            })),
            Brand = Brands.BrandQuaronex,
            DetectionDescriptor = new(0x16D0, 0x1460, false),
            ScreenDetectionDescriptor = ScreenUSBRequest.NoScreen
        };
    }
}
