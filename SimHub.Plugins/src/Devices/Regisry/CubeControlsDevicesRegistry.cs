// using SimHub.Plugins.Devices.Factories;
using SimHub.Plugins.OutputPlugins.GraphicalDash;
using SimHub.Plugins.OutputPlugins.GraphicalDash.BitmapDisplay;
using SimHub.Plugins.OutputPlugins.GraphicalDash.LedModules;
using SimHub.Plugins.OutputPlugins.GraphicalDash.PSE;
// using SimHub.Plugins.OutputPlugins.GraphicalDash.Screens;
using SimHub.Plugins.OutputPlugins.GraphicalDash.UI;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace SimHub.Plugins.Devices.Regisry
{
    /// <summary>
    /// Declares the Cube Controls wheels, plus one Thermaltake wheel, as device descriptors that
    /// carry the data needed to detect and build each model. GetDevices yields one descriptor per
    /// model. Each descriptor holds an identifier, a USB pair for detection and, for models with a
    /// display, a screen detection mode. Instead of a ready device, each descriptor holds a Factory
    /// delegate, so the LED modules and DalraTra bitmap displays are built only when that delegate
    /// runs. Every call builds new objects. Models with a screen wrap both parts in a
    /// CompositeDeviceInstance, and LED-only models return a bare LedModuleDevice.
    /// </summary>
    public class CubeControlsDevicesRegistry : IDeviceDescriptorsRegistry
    {
        /// <summary>
        /// Iterator method: each descriptor is created when enumeration reaches its yield, so every
        /// new enumeration builds new descriptor objects in this fixed order. Every entry here sets
        /// MaximumInstances to 1.
        /// </summary>
        public IEnumerable<DeviceDescriptor> GetDevices()
        {
            // CSX3 combines a DalraTra screen and a LED module. The split 3+11+3 covers 17 LEDs, and
            // that total should match what the CSX3 LED factory produces.
            yield return new DeviceDescriptor
            {
                DeviceTypeID = "7FC7B5E8-EE3B-43F9-AA1F-1CC02CCD2818", //0x7FC7B5E8,0xEE3B,0x43F9,0xAA,0x1F,0x1C,0xC0,0x2C,0xCD,0x28,0x18

                MaximumInstances = 1,
                Name = "Cube Controls CSX3",

                Factory = () => new CompositeDeviceInstance(
                                    new BitmapDisplayDevice<DALRATRASettings>(new DALRATRASettings(null) { IsFixedOrientationLegacy = true }),

                                    new LedModuleDevice(LedModules.CubeControlsCSX3Factory()).SetLedSplit(new LedSplit(3, 11, 3))
                                ),

                Brand = Brands.BrandCubeControls,
                DetectionDescriptor = new USBRequest(51314, 8200, false),
                ScreenDetectionDescriptor = ScreenUSBRequest.DalratraScreenWithParentHub,
            };

            // F-PRO is LED only: no screen is composed, no ScreenDetectionDescriptor is set and no
            // SetLedSplit call is made on its module.
            yield return new DeviceDescriptor
            {
                DeviceTypeID = "CFBC3693-4A0B-4F52-BCEE-E79F26E14B5C", //0xCFBC3693, 0x4A0B, 0x4F52, 0xBC, 0xEE, 0xE7, 0x9F, 0x26, 0xE1, 0x4B, 0x5C
                MaximumInstances = 1,
                Name = "Cube Controls F-PRO",
                Factory = () => new LedModuleDevice(LedModules.CubeControlsFProFactory()),
                Brand = Brands.BrandCubeControls,
                DetectionDescriptor = new USBRequest(51314, 8199, false),
            };

            // GT-PRO V2 gets a split with a single value of 5, unlike the multi-part splits used
            // for the screen wheels.
            yield return new DeviceDescriptor
            {
                DeviceTypeID = "EDC4B2A9-8F6D-40CB-8B9B-5FA95C548943", //0xEDC4B2A9, 0x8F6D, 0x40CB, 0x8B, 0x9B ,0x5F ,0xA9 ,0x5C ,0x54 ,0x89 ,0x43

                MaximumInstances = 1,
                Name = "Cube Controls GT-PRO V2",

                Factory = () => new LedModuleDevice(LedModules.CubeControlsGT2PROFactory()).SetLedSplit(new LedSplit(5)),

                Brand = Brands.BrandCubeControls,
                DetectionDescriptor = new USBRequest(51314, 8202, false),
            };

            // The AMG Sim Wheel GT Edition builds on the AC190 factory with a single-value split
            // of 4. Its product value 8203 differs from the deprecated AMG entry's 8204, so the
            // two descriptors are told apart by detection.
            yield return new DeviceDescriptor
            {
                DeviceTypeID = "86533C8A-DAD4-4ACF-8A07-A46BFB14E4DE", //0x86533C8A, 0xDAD4, 0x4ACF, 0x8A, 0x07, 0xA4, 0x6B, 0xFB, 0x14, 0xE4, 0xDE

                MaximumInstances = 1,
                Name = "Cube Controls AMG Sim Wheel GT Edition",

                Factory = () => new LedModuleDevice(LedModules.CubeControlsAC190Factory()).SetLedSplit(new LedSplit(4)),

                Brand = Brands.BrandCubeControls,
                DetectionDescriptor = new USBRequest(51314, 8203, false),
            };

            // GT-X2 uses the same screen-plus-LEDs composite and parent-hub screen detection as
            // CSX3, but applies no LED split to its module.
            yield return new DeviceDescriptor
            {
                DeviceTypeID = "D0E511B5-5107-45A1-AD6A-9584ED279500", //0xD0E511B5, 0x5107, 0x45A1, 0xAD, 0x6A, 0x95, 0x84, 0xED, 0x27, 0x95, 0x00
                MaximumInstances = 1,
                Name = "Cube Controls GT-X2",
                Factory = () => new CompositeDeviceInstance(

                                    new BitmapDisplayDevice<DALRATRASettings>(new DALRATRASettings(null) { IsFixedOrientationLegacy = true }),
                                    new LedModuleDevice(LedModules.CubeControlsGTX2Factory())),
                Brand = Brands.BrandCubeControls,
                DetectionDescriptor = new USBRequest(51314, 8205, false),
                ScreenDetectionDescriptor = ScreenUSBRequest.DalratraScreenWithParentHub,
            };

            // This entry uses the same DalraTra composite and parent-hub screen detection as the
            // Cube Controls screen wheels. It has its own brand and the USB pair 9802/8101 instead
            // of the 51314 value shared by the other entries.
            yield return new DeviceDescriptor
            {
                DeviceTypeID = "932C30F7-7FB6-419D-A46F-FFABEB950BB7", //0x932C30F7, 0x7FB6, 0x419D, 0xA4, 0x6F, 0xFF, 0xAB, 0xEB, 0x95, 0x0B, 0xB7
                MaximumInstances = 1,
                Name = "Thermaltake XRW-G1 Steering Wheel",
                Factory = () => new CompositeDeviceInstance(
                                    new BitmapDisplayDevice<DALRATRASettings>(new DALRATRASettings(null) { IsFixedOrientationLegacy = true }),
                                    new LedModuleDevice(LedModules.ThermalTakeXRWG1SteeringWheel())),
                Brand = Brands.BrandThermaltake,
                DetectionDescriptor = new USBRequest(9802, 8101, false),
                ScreenDetectionDescriptor = ScreenUSBRequest.DalratraScreenWithParentHub,
            };

            // Astra builds its LED module inline from LedModuleOptions rather than from a
            // LedModules factory, and it declares NoScreen explicitly where the other LED-only
            // entries leave the screen descriptor unset.
            yield return new DeviceDescriptor
            {
                DeviceTypeID = "CFA1A285-6B1B-454D-BC8F-A55EA62749EE", //0xcfa1a285, 0x6b1b, 0x454d, 0xbc, 0x8f, 0xa5, 0x5e, 0xa6, 0x27, 0x49, 0xee
                MaximumInstances = 1,
                Name = "Cube Controls Astra",

                Factory = () =>
                {
                    // These counts must agree. The split 3+9+3 adds up to 15, which equals
                    // LedCount, and DefaultButtonsColor holds 14 entries, one for each of the 14
                    // buttons. Changing a count without also changing its array or split breaks
                    // that pairing.
                    var options = new LedModuleOptions()
                    {
                        DeviceName = "Cube Controls Astra",
                        ButtonsCount = 14,
                        LedCount = 15,
                        LedSplit = new LedSplit(3, 9, 3),
                        DefaultButtonsColorEditorType = typeof(DefaultColorsEditorCubeControlsAstra),
                        DefaultButtonsColor = new[]
                        {
                            Color.FromArgb(255, 0, 149), Color.FromArgb(0,  173, 255), Color.FromArgb(255, 0, 149), Color.FromArgb(255, 255, 255), Color.FromArgb(0, 173, 255), Color.FromArgb(255, 0, 149), Color.FromArgb(0, 173, 255),
                            Color.FromArgb(255, 0, 149), Color.FromArgb(255, 255, 255), Color.FromArgb(0, 173, 255), Color.FromArgb(255, 0, 149), Color.FromArgb(0, 173, 255), Color.FromArgb(0, 173, 255), Color.FromArgb(0, 173, 255),
                        }
                    };

                    // The generic argument picks the Astra LED manager type, and the options
                    // object supplies its counts, split and default colors.
                    var settings = new LedModuleSettings<CubeControlsAstraLedsManager>(options);

                    // A new device is built on each factory call, so each instance gets its own
                    // settings object.
                    return new LedModuleDevice(settings);
                },

                Brand = Brands.BrandCubeControls,
                DetectionDescriptor = new USBRequest(51314, 8208, false),
                ScreenDetectionDescriptor = ScreenUSBRequest.NoScreen,
            };

            // Deprecated AMG entry: its module is built inline with 22 buttons, 22 white defaults
            // from Enumerable.Repeat to match ButtonsCount, 19 LEDs and RawLedCount 89. Unlike
            // Astra, it attaches its color editor type through SetDefaultButtonsColorEditorType
            // instead of through the options.
            yield return new DeviceDescriptor
            {
                DeviceTypeID = "91CA5B72-0EA0-4886-866B-C44856FDF038", //0x91CA5B72, 0x0EA0, 0x4886, 0x86, 0x6B, 0xC4, 0x48, 0x56, 0xFD, 0xF0, 0x38
                IsDeprecated = true,

                MaximumInstances = 1,
                Name = "Cube Controls AMG",
                Factory = () => new LedModuleDevice(new LedModuleSettings<CubeControlsAMGLedsManager>(
                        new LedModuleOptions() { ButtonsCount = 22, LedCount = 19, RawLedCount = 89, DefaultButtonsColor = Enumerable.Repeat(Color.White, 22).ToArray(), DeviceName = "Cube Controls AMG" }
                    )
                   .SetDefaultButtonsColorEditorType(typeof(DefaultColorsEditorCubeControlsAMG))),
                Brand = Brands.BrandCubeControls,
                DetectionDescriptor = new USBRequest(51314, 8204, false),
            };

        }
    }
}
