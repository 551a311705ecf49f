/*
 * Lists the Simagic hardware for the device registry as a lazy sequence of DeviceDescriptor
 * objects, each pairing a fixed type GUID, a display name, an instance limit and one or more USB
 * detection pairs with a factory lambda that builds the device object only when invoked. Wheels
 * and the wheel base get an LedModuleDevice over brand-specific LED settings, pedals and shifters
 * get a ShakeIt V3 haptic instance, and the two dashboards and the Valkyrie wheel combine a bitmap
 * display with an LED module in a CompositeDeviceInstance. The only cross-reference between
 * entries is the Air Link dashboard naming the USB dashboard's GUID as its parent.
 */
using System.Collections.Generic;
using System.Drawing;
using LanleLio.Mapper;
using SimHub.Plugins.DataPlugins.ShakeItV3.Device;
using SimHub.Plugins.DataPlugins.ShakeItV3.Device.HapticDevices;
using SimHub.Plugins.DataPlugins.ShakeItV3.Device.MotorsWithFrequency;
using SimHub.Plugins.Devices.Registry.GridBrows;
using SimHub.Plugins.OutputPlugins.GraphicalDash;
using SimHub.Plugins.OutputPlugins.GraphicalDash.BitmapDisplay;
using SimHub.Plugins.OutputPlugins.GraphicalDash.BitmapDisplay.Simagic;
using SimHub.Plugins.OutputPlugins.GraphicalDash.LedModules;
using SimHub.Plugins.OutputPlugins.GraphicalDash.PSE;
using SimHub.Plugins.OutputPlugins.GraphicalDash.UI;

namespace SimHub.Plugins.Devices.Regisry
{
    /// <summary>
    /// Holds no state, so every call to GetDevices produces a fresh, independent set of
    /// descriptors.
    /// </summary>
    public class SimagicDevicesRegistry : IDeviceDescriptorsRegistry
    {
        /// <summary>
        /// Being an iterator, this builds each descriptor only as the caller advances the sequence,
        /// and it rebuilds all of them on every new enumeration; none of the factories runs here.
        /// </summary>
        public IEnumerable<DeviceDescriptor> GetDevices()
        {
            // The base's LED module gets 50 LEDs and a single LedSplit of 50, so the split covers
            // the whole strip; the list form of detection lets three USB pairs map to this one
            // descriptor.
            yield return new DeviceDescriptor
            {
                DeviceTypeID = "D0AE0CD0-EB60-4D21-B0D6-EA3202EE09F4",
                MaximumInstances = 1,
                Name = "Simagic Alpha EVO Base",
                Factory = () => new LedModuleDevice(new LedModuleSettings<SimagicBaseManager>(new LedModuleOptions
                {
                    DeviceName = "Simagic Alpha EVO Base",
                    LedCount = 50,
                    LedSplit = new LedSplit(50),
                    LedDriver = new SimagicBaseManager()
                })),
                Brand = Brands.BrandSimagic,
                DetectionDescriptors = new List<USBRequest>
                {
                    new USBRequest(0x3670, 0x500), // Before Alpha EVO System
                    new USBRequest(0x3670, 0x501), // Alpha EVO System
                    new USBRequest(0x3670, 0x502), // Alpha EVO System Mechanical
                }
            };

            // The colour array holds 6 + 4 + 4 + 4 = 18 entries, matching the third constructor
            // argument 18, while the LedSplit of 15 matches the second argument; a maintainer
            // changing one of these counts should keep the array length and split in step.
            yield return new DeviceDescriptor
            {
                DeviceTypeID = "67A11361-13EE-45AE-A461-3E19E14B8F87",
                MaximumInstances = 1,
                Name = "Simagic GT Neo",
                Factory = () => new LedModuleDevice(
                    new GTNeoLedModuleSettings(
                            "Simagic GT Neo",
                            15,
                            18,
                            -1,
                            new[] 
                            {System.Drawing.Color.White,
                            System.Drawing.Color.Green,
                            System.Drawing.Color.Yellow,
                            System.Drawing.Color.Blue,
                            System.Drawing.Color.Cyan,
                            System.Drawing.Color.Orange,

                            System.Drawing.Color.White,
                            System.Drawing.Color.Pink,
                            System.Drawing.Color.Orange,
                            System.Drawing.Color.Violet,

                            System.Drawing.Color.Red,
                            System.Drawing.Color.Red,
                            System.Drawing.Color.Red,
                            System.Drawing.Color.Red,

                            System.Drawing.Color.White,
                            System.Drawing.Color.White,
                            System.Drawing.Color.White, 
                            System.Drawing.Color.White}, 
                            null,
                            null,
                            74)
                        .SetDefaultButtonsColorEditorType(typeof(DefaultColorsEditorSimProGTNeo))
                        .SetLedSplit(new LedSplit(15))
                        .SetInformationMessage("Brightness must be set to 100% in SimPro. Wheel must be connected through USB")
                    ),
                Brand = Brands.BrandSimagic,
                DetectionDescriptor = new USBRequest(0x3670, 0x0805)
            };


            // Same builder chain as the GT Neo but with the Mark300 settings type: 6 + 4 + 2 = 12
            // default colours to match the third argument 12, and an LedSplit of 9 matching the
            // second argument 9.
            yield return new DeviceDescriptor
            {
                DeviceTypeID = "8A985050-74B7-48AD-BDB9-EB00436F5CED",
                MaximumInstances = 1,
                Name = "Simagic Neo X",
                Factory = () => new LedModuleDevice(new Mark300LedModuleSettings(
                     "Simagic Neo X",
                     9,
                     12,
                     -1,
                     new[] {System.Drawing.Color.White,
                            System.Drawing.Color.Green,
                            System.Drawing.Color.Yellow,
                            System.Drawing.Color.Blue,
                            System.Drawing.Color.Cyan,
                            System.Drawing.Color.Orange,

                            System.Drawing.Color.White,
                            System.Drawing.Color.Pink,
                            System.Drawing.Color.Orange,
                            System.Drawing.Color.Violet,

                            System.Drawing.Color.White, 
                            System.Drawing.Color.White },
                     null,
                     null,
                     41)
                        .SetLedSplit(new LedSplit(9))
                        .SetDefaultButtonsColorEditorType(typeof(DefaultColorsEditorSimProMark300))
                        .SetInformationMessage("Brightness must be set to 100% in SimPro. Wheel must be connected through USB")
                    ),
                Brand = Brands.BrandSimagic,
                DetectionDescriptor = new USBRequest(0x3670, 0x0808)
            };

            // The second argument here is 0 and, unlike the other wheels, no SetLedSplit call
            // follows; the 30 default colours, six groups of five whites, match the third argument
            // 30.
            yield return new DeviceDescriptor
            {
                IsDeprecated = false,
                DeviceTypeID = "48A88DB9-6167-4158-88F7-B7FEE8445FF9",
                MaximumInstances = 1,
                Name = "Simagic Zeus Formula Steering Wheel",
                Factory = () => new LedModuleDevice(new ZeusLedModuleSettings("Simagic Zeus Formula Steering Wheel", 0, 30,-1, new Color[] 
                        {
                            Color.White,
                            Color.White,
                            Color.White,
                            Color.White,
                            Color.White,

                            Color.White,
                            Color.White,
                            Color.White,
                            Color.White,
                            Color.White,

                            Color.White,
                            Color.White,
                            Color.White,
                            Color.White,
                            Color.White,

                            Color.White,
                            Color.White,
                            Color.White,
                            Color.White,
                            Color.White,

                            Color.White,
                            Color.White,
                            Color.White,
                            Color.White,
                            Color.White,

                            Color.White,
                            Color.White,
                            Color.White,
                            Color.White,
                            Color.White
                        },
                         null,
                         null,
                         70
                    ).SetDefaultButtonsColorEditorType(typeof(DefaultColorsEditorSimagicZeusFormulaSteeringWheel))
                    .SetInformationMessage("Brightness must be set to 100% in SimPro. Wheel must be connected through USB")
                    ),
                Brand = Brands.BrandSimagic,
                DetectionDescriptor = new USBRequest(0x3670, 0x804)
            };

            // Another single-ID wheel entry; the colour array is written on one line of whites and
            // the LedSplit of 15 matches the second argument 15, as on the GT Neo.
            yield return new DeviceDescriptor
            {
                IsDeprecated = false,
                DeviceTypeID = "CDC9DD4F-87B3-4BF4-B358-2438906DEA3D",
                MaximumInstances = 1,
                Name = "Simagic Zeus GT Steering Wheel",
                Factory = () => new LedModuleDevice(new ZeusGTLedModuleSettings("Simagic Zeus GT Steering Wheel", 15, 16, -1, new Color[]
                        {Color.White,Color.White,Color.White,Color.White,Color.White,Color.White,Color.White,Color.White,Color.White,Color.White,Color.White,Color.White,Color.White,Color.White,Color.White,Color.White,},
                        null,
                        null,
                        61
                    ).SetLedSplit(new LedSplit(15))
                    .SetDefaultButtonsColorEditorType(typeof(DefaultColorsEditorSimagicZeusGTSteeringWheel))
                    .SetInformationMessage("Brightness must be set to 100% in SimPro. Wheel must be connected through USB")),
                Brand = Brands.BrandSimagic,
                DetectionDescriptor = new USBRequest(0x3670, 0x806)
            };

            // 5 + 5 + 2 = 12 white defaults match the third argument 12, and the LedSplit of 15
            // matches the second argument 15.
            yield return new DeviceDescriptor
            {
                IsDeprecated = false,
                DeviceTypeID = "0CFC77F9-18AC-4DC3-852D-EDF266BF859F",
                MaximumInstances = 1,
                Name = "Simagic Zeus Sport Steering Wheel",
                Factory = () => new LedModuleDevice(new ZeusSportLedModuleSettings("Simagic Zeus Sport Steering Wheel", 15, 12,-1, new Color[] 
                        {
                            Color.White,
                            Color.White,
                            Color.White,
                            Color.White,
                            Color.White,

                            Color.White,
                            Color.White,
                            Color.White,
                            Color.White,
                            Color.White,

                            Color.White,
                            Color.White,
                        },
                         null,
                         null,
                         47
                    ).SetLedSplit(new LedSplit(15))
                    .SetDefaultButtonsColorEditorType(typeof(DefaultColorsEditorSimagicZeusSportSteeringWheel))
                    .SetInformationMessage("Brightness must be set to 100% in SimPro. Wheel must be connected through USB")),
                Brand = Brands.BrandSimagic,
                DetectionDescriptor = new USBRequest(0x3670, 0x807)
            };

            // Up to five instances are allowed here, against one for the wheels; the factory's
            // generic nesting picks MotorsWithFrequencyOutputManager as the output manager and a
            // channel settings provider parameterised by SimagicHapticSettings. Four USB pairs are
            // listed, and one of them uses a first value of 0x0483 instead of the 0x3670 shared by
            // every other entry in this registry.
            yield return new DeviceDescriptor
            {
                DeviceTypeID = "A974E20A-A714-467D-B55A-7DEE2BA3896C",
                MaximumInstances = 5,
                Name = "Simagic Haptic Pedals Reactor (P1000/P2000/P700/P500)",
                Factory = () => new ShakeItV3DeviceInstance<MotorsWithFrequencyOutputManager,
                    ShakeitSettingsMotorsWithFrequencyOutputManagerBase<MotorsWithFrequencyOutputManager,
                        MotorsWithFrequencyChannelsSettingsProvider<SimagicHapticSettings>>>(),
                Brand = Brands.BrandSimagic,
                DetectionDescriptors = new List<USBRequest>
                {
                    new USBRequest(0x0483, 0x0525),  // Simagic TB mechanical
                    new USBRequest(0x3670, 0x0902),  // Simagic P1000/P2000
                    new USBRequest(0x3670, 0x0903),  // Simagic P1000/P2000 mechanical
                    new USBRequest(0x3670, 0x0905),  // Simagic H-Pattern
                }
            };

            // Uses the same output manager and settings base as the haptic pedals, but swaps in a
            // dedicated TBRS channels settings provider rather than the generic provider over
            // SimagicHapticSettings.
            yield return new DeviceDescriptor
            {
                DeviceTypeID = "E07560D8-893F-4822-93BE-F87A347E6845",
                MaximumInstances = 5,
                Name = "Simagic TBRS Reactor",
                Factory = () => new ShakeItV3DeviceInstance<MotorsWithFrequencyOutputManager,
                    ShakeitSettingsMotorsWithFrequencyOutputManagerBase<MotorsWithFrequencyOutputManager,
                        SimagicTBRSWithFrequencyChannelsSettingsProvider>>(),
                Brand = Brands.BrandSimagic,
                DetectionDescriptor = new USBRequest(0x3670, 0x0A04)
            };

            // Same shape as the TBRS entry, differing only in its GUID, name, TB-Neo settings
            // provider and USB pair.
            yield return new DeviceDescriptor
            {
                DeviceTypeID = "021C816E-4C2A-4521-AA78-E97555E76ED9",
                MaximumInstances = 5,
                Name = "Simagic TB-Neo Reactor",
                Factory = () => new ShakeItV3DeviceInstance<MotorsWithFrequencyOutputManager,
                    ShakeitSettingsMotorsWithFrequencyOutputManagerBase<MotorsWithFrequencyOutputManager,
                        SimagicTBNeoWithFrequencyChannelsSettingsProvider>>(),
                Brand = Brands.BrandSimagic,
                DetectionDescriptor = new USBRequest(0x3670, 0x0A07)
            };

            // The factory is a block lambda because the LED part needs a reference to the display
            // part it creates first.
            yield return new DeviceDescriptor
            {
                IsDeprecated = false,
                DeviceTypeID = "11E59E6C-E1D1-4583-ADDB-BA7042B958BF",
                MaximumInstances = 5,
                Name = "Simagic MagicDash 4 (USB)",
                Factory = () =>
                {
                    // The 21 passed to the LCD settings equals the LED count and NeutralLedsMapper
                    // size used below.
                    var lcdSettings = new BitmapDisplayDevice<SimagicLCDSettings>(new SimagicLCDSettings(null, 21));
                    // LEDs are driven through the display: the BitmapDisplayLedsManager receives
                    // the lcdSettings instance just built, so both halves share that one display
                    // object. LedSplit(3, 15, 3) sums to 21, matching LedCount; DisablePrimary is
                    // applied to the LED module only.
                    var ledSettings = new LedModuleDevice(new LedModuleSettings<BitmapDisplayLedsManager>(new LedModuleOptions
                    {
                        LedDriver = new BitmapDisplayLedsManager(lcdSettings, new NeutralLedsMapper(21)),
                        DeviceName = "Simagic MagicDash 4",
                        LedCount = 21,
                        LedSplit = new LedSplit(3, 15, 3)
                    })).DisablePrimary();
                    // Wraps display and LED module into one device instance, with the display
                    // passed first.
                    return new CompositeDeviceInstance(lcdSettings, ledSettings);
                },
                Brand = Brands.BrandSimagic,
                DetectionDescriptors = new List<USBRequest>
                {
                    new USBRequest(0x3670, 0x0607),
                    new USBRequest(0x3670, 0x0608)
                }
            };

            // Only a single USB pair is listed, and at most one instance is allowed, like the
            // other wheels.
            yield return new DeviceDescriptor
            {
                IsDeprecated = false,
                DeviceTypeID = "CE546FDC-5424-4123-B398-9F5FBD79879D",
                MaximumInstances = 1,
                Name = "Simagic Aston Martin Valkyrie Steering Wheel",
                Factory = () =>
                {
                    // The Valkyrie display settings are built with no arguments, unlike the
                    // dashboard's SimagicLCDSettings(null, 21).
                    var lcdSettings = new BitmapDisplayDevice<SimagicValkyrieLCDSettings>(new SimagicValkyrieLCDSettings());

                    // Named arguments make the layout explicit: 10 LEDs split as LedSplit(1, 8,
                    // 1), which sums to 10, and 8 buttons with 8 default colours given in four
                    // same-colour pairs; an encoder count of -1 is passed in the same position the
                    // other wheels use -1. The LED driver here is the Valkyrie manager type, not
                    // the display-backed manager the dashboards use, so this module does not
                    // reference lcdSettings.
                    var ledSettings = new LedModuleDevice(new LedModuleSettings<SimagicValkyrieSteeringWheelManager>(
                        deviceName:"Simagic Aston Martin Valkyrie Steering Wheel",
                        ledCount:10,
                        buttonsCount: 8,
                        encodersCount:-1,
                        defaultButtonsColor: new [] {
                            Color.FromArgb(0,255,156),Color.FromArgb(0,255,156),
                            Color.FromArgb(0,210,255),Color.FromArgb(0,210,255),
                            Color.FromArgb(255,213,000),Color.FromArgb(255,213,000),
                            Color.FromArgb(255,064,064),Color.FromArgb(255,064,064)
                        },
                         null,
                         null,
                         18
                    ).SetDefaultButtonsColorEditorType(typeof(DefaultColorsEditorSimagicValkyrieSteeringWheel))
                      .SetLedSplit(new LedSplit(1, 8, 1))
                      .SetInformationMessage("Brightness must be set to 100% in SimPro. Wheel must be connected through USB"))
                      .DisablePrimary();

                    // Combines the independently built display and LED module; DisablePrimary was
                    // applied to the LED module, as with the dashboards.
                    return new CompositeDeviceInstance(lcdSettings, ledSettings);
                },
                Brand = Brands.BrandSimagic,
                DetectionDescriptor = new USBRequest(0x3670, 0x80E)
            };

            // ParentDeviceTypeID repeats the USB MagicDash 4 GUID exactly, so changing that
            // entry's DeviceTypeID would break this link unless both strings change together.
            yield return new DeviceDescriptor
            {
                IsDeprecated = false,
                ParentDeviceTypeID = "11E59E6C-E1D1-4583-ADDB-BA7042B958BF",
                DeviceTypeID = "28E6BA9C-7916-4222-B5B3-37A3C80340D1",
                MaximumInstances = 5,
                Name = "Simagic MagicDash 4 (Air Link)",
                Factory = () =>
                {
                    // SimagicAirLinkLCDSettings is passed where the generic parameter is
                    // SimagicLCDSettings, so it must be assignable to that type; apart from this
                    // settings object and the detection pair, the factory matches the USB
                    // dashboard.
                    var lcdSettings = new BitmapDisplayDevice<SimagicLCDSettings>(new SimagicAirLinkLCDSettings());
                    // Same 21-LED layout as the USB dashboard, with LedSplit(3, 15, 3) summing to
                    // 21 and the driver again bound to this factory's own lcdSettings instance.
                    var ledSettings = new LedModuleDevice(new LedModuleSettings<BitmapDisplayLedsManager>(new LedModuleOptions
                    {
                        LedDriver = new BitmapDisplayLedsManager(lcdSettings, new NeutralLedsMapper(21)),
                        DeviceName = "Simagic MagicDash 4",
                        LedCount = 21,
                        LedSplit = new LedSplit(3, 15, 3)
                    })).DisablePrimary();
                    // Returns the display and LED module together, in the same order as the USB
                    // variant.
                    return new CompositeDeviceInstance(lcdSettings, ledSettings);
                },
                Brand = Brands.BrandSimagic,
                DetectionDescriptor = new USBRequest(0x3670, 0x0B04)
            };
        }
    }
}
