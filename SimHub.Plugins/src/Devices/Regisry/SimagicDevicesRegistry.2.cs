/*
 * Lists the Simagic hardware the host can detect and create: wheels with LEDs and buttons, haptic
 * pedal and shifter reactors, and a MagicDash display reachable over USB or Air Link. GetDevices
 * yields one DeviceDescriptor per model, pairing a stable type ID, a display name and an instance
 * cap with one or more USB detection requests and a Factory lambda. Factories run only when
 * invoked, so each call builds a fresh device object from local values. The wheel descriptors
 * follow one pattern, the three reactors another, and the two MagicDash entries a third that joins
 * a bitmap display and an LED module into one composite device.
 */
using SimHub.Plugins.DataPlugins.ShakeItV3.Device.HapticDevices;
using SimHub.Plugins.DataPlugins.ShakeItV3.Device.MotorsWithFrequency;
using SimHub.Plugins.OutputPlugins.GraphicalDash.BitmapDisplay.Simagic;
using SimHub.Plugins.OutputPlugins.GraphicalDash.LedModules;
using SimHub.Plugins.OutputPlugins.GraphicalDash.PSE;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace SimHub.Plugins.Devices.Regisry
{
    /// <summary>
    /// Each DeviceTypeID string is the identity of its model; the Air Link entry refers to the USB
    /// MagicDash one by value through ParentDeviceTypeID, so the two must stay in step.
    /// </summary>
    public class SimagicDevicesRegistry : IDeviceDescriptorsRegistry
    {
        /// <summary>
        /// Iterator method: descriptors are built lazily and anew on each enumeration, in the order
        /// written here, and nothing is shared between enumerations.
        /// </summary>
        public IEnumerable<DeviceDescriptor> GetDevices()
        {
            // Wheel pattern: at most one instance, a single USB detection request, and a factory
            // that builds an LedModuleDevice from a model-specific settings class, then chains the
            // button colour editor type, the LED split and a user-facing message onto it.
            yield return new DeviceDescriptor
            {
                DeviceTypeID = "67A11361-13EE-45AE-A461-3E19E14B8F87",
                MaximumInstances = 1,
                Name = "Simagic GT Neo",
                Factory = () =>
                {
                    // The button count must match the length of the default colour array passed
                    // below: 18 buttons here, 18 colours in the array.
                    var leds = 15;
                    var buttons = 18;
                    var brightness = -1;
                    int? initialIntensity = 74;
                    // The model name is repeated as the settings' device name, and
                    // initialIntensity is passed by name because it follows the positional colour
                    // array.
                    return new LedModuleDevice(new Registry.GridBrows.GTNeoLedModuleSettings("Simagic GT Neo", leds, buttons, brightness, new[] { Color.White,
                            Color.Green,
                            Color.Yellow,
                            Color.Blue,
                            Color.Cyan,
                            Color.Orange,
                            Color.White,
                            Color.Pink,
                            Color.Orange,
                            Color.Violet,
                            Color.Red,
                            Color.Red,
                            Color.Red,
                            Color.Red,
                            Color.White,
                            Color.White,
                            Color.White,
                            Color.White}, initialIntensity: initialIntensity)
                    .SetDefaultButtonsColorEditorType(typeof(OutputPlugins.GraphicalDash.UI.DefaultColorsEditorSimProGTNeo))
                    .SetLedSplit(new LedSplit(leds))
                    .SetInformationMessage("Brightness must be set to 100% in SimPro. Wheel must be connected through USB"));
                },
                DetectionDescriptor = new DeviceDescriptorsCommon.USBRequest(0x3670, 0x805, false),
                Brand = Brands.BrandSimagic
            };

            // Same wheel pattern as above with a different settings class and editor; the LED
            // split is chained before the colour editor here, the reverse of the entry above.
            yield return new DeviceDescriptor
            {
                DeviceTypeID = "8A985050-74B7-48AD-BDB9-EB00436F5CED",
                MaximumInstances = 1,
                Name = "Simagic Neo X",
                Factory = () =>
                {
                    var leds = 9;
                    var buttons = 12;
                    var brightness = -1;
                    int? initialIntensity = 41;
                    // 12 buttons pair with the 12 colours listed in this array.
                    return new LedModuleDevice(new Registry.GridBrows.Mark300LedModuleSettings("Simagic Neo X", leds, buttons, brightness, new[] { Color.White,
                            Color.Green,
                            Color.Yellow,
                            Color.Blue,
                            Color.Cyan,
                            Color.Orange,
                            Color.White,
                            Color.Pink,
                            Color.Orange,
                            Color.Violet,
                            Color.White,
                            Color.White}, initialIntensity: initialIntensity)
                    .SetLedSplit(new LedSplit(leds))
                    .SetDefaultButtonsColorEditorType(typeof(OutputPlugins.GraphicalDash.UI.DefaultColorsEditorSimProMark300))
                    .SetInformationMessage("Brightness must be set to 100% in SimPro. Wheel must be connected through USB"));
                },
                DetectionDescriptor = new DeviceDescriptorsCommon.USBRequest(0x3670, 0x808, false),
                Brand = Brands.BrandSimagic
            };

            // Unlike the other wheels this one has no LED split call, since its LED count is zero.
            yield return new DeviceDescriptor
            {
                IsDeprecated = false,
                DeviceTypeID = "48A88DB9-6167-4158-88F7-B7FEE8445FF9",
                MaximumInstances = 1,
                Name = "Simagic Zeus Formula Steering Wheel",
                Factory = () =>
                {
                    // With leds set to 0 the module only drives buttons; the 30 buttons match the
                    // 30 white entries built by Enumerable.Repeat below.
                    var leds = 0;
                    var buttons = 30;
                    var brightness = -1;
                    int? initialIntensity = 41;
                    // Enumerable.Repeat(Color.White, 30) yields 30 identical colours, one per
                    // button, turned into the array the settings constructor takes.
                    return new LedModuleDevice(new Registry.GridBrows.ZeusLedModuleSettings("Simagic Zeus Formula Steering Wheel", leds, buttons, brightness, Enumerable.Repeat(Color.White, 30).ToArray(), initialIntensity: initialIntensity)
                    .SetDefaultButtonsColorEditorType(typeof(OutputPlugins.GraphicalDash.UI.DefaultColorsEditorSimagicZeusFormulaSteeringWheel))
                    .SetInformationMessage("Brightness must be set to 100% in SimPro. Wheel must be connected through USB"));
                },
                DetectionDescriptor = new DeviceDescriptorsCommon.USBRequest(0x3670, 0x804, false),
                Brand = Brands.BrandSimagic
            };

            // Zeus GT wheel: 15 LEDs and 16 buttons, detected by its own product request.
            yield return new DeviceDescriptor
            {
                IsDeprecated = false,
                DeviceTypeID = "CDC9DD4F-87B3-4BF4-B358-2438906DEA3D",
                MaximumInstances = 1,
                Name = "Simagic Zeus GT Steering Wheel",
                Factory = () =>
                {
                    var leds = 15;
                    var buttons = 16;
                    var brightness = -1;
                    int? initialIntensity = 61;
                    // Repeat count 16 keeps the colour array the same length as the 16 buttons
                    // declared above.
                    return new LedModuleDevice(new Registry.GridBrows.ZeusGTLedModuleSettings("Simagic Zeus GT Steering Wheel", leds, buttons, brightness, Enumerable.Repeat(Color.White, 16).ToArray(), initialIntensity: initialIntensity)
                    .SetLedSplit(new LedSplit(leds))
                    .SetDefaultButtonsColorEditorType(typeof(OutputPlugins.GraphicalDash.UI.DefaultColorsEditorSimagicZeusGTSteeringWheel))
                    .SetInformationMessage("Brightness must be set to 100% in SimPro. Wheel must be connected through USB"));
                },
                DetectionDescriptor = new DeviceDescriptorsCommon.USBRequest(0x3670, 0x806, false),
                Brand = Brands.BrandSimagic
            };

            // Zeus Sport wheel: 15 LEDs and 12 buttons, with its own settings class and colour
            // editor.
            yield return new DeviceDescriptor
            {
                IsDeprecated = false,
                DeviceTypeID = "0CFC77F9-18AC-4DC3-852D-EDF266BF859F",
                MaximumInstances = 1,
                Name = "Simagic Zeus Sport Steering Wheel",
                Factory = () =>
                {
                    var leds = 15;
                    var buttons = 12;
                    var brightness = -1;
                    int? initialIntensity = 47;
                    // Repeat count 12 matches the 12 buttons, as with the other wheels.
                    return new LedModuleDevice(new Registry.GridBrows.ZeusSportLedModuleSettings("Simagic Zeus Sport Steering Wheel", leds, buttons, brightness, Enumerable.Repeat(Color.White, 12).ToArray(), initialIntensity: initialIntensity)
                    .SetLedSplit(new LedSplit(leds))
                    .SetDefaultButtonsColorEditorType(typeof(OutputPlugins.GraphicalDash.UI.DefaultColorsEditorSimagicZeusSportSteeringWheel))
                    .SetInformationMessage("Brightness must be set to 100% in SimPro. Wheel must be connected through USB"));
                },
                DetectionDescriptor = new DeviceDescriptorsCommon.USBRequest(0x3670, 0x807, false),
                Brand = Brands.BrandSimagic
            };

            // Reactor pattern: up to five instances, and the factory creates a ShakeItV3 device
            // instance whose behaviour is chosen entirely by generic type arguments rather than
            // constructor values.
            yield return new DeviceDescriptor
            {
                DeviceTypeID = "A974E20A-A714-467D-B55A-7DEE2BA3896C",
                MaximumInstances = 5,
                Name = "Simagic Haptic Pedals Reactor (P1000/P2000/P700/P500)",
                Factory = () =>
                {
                    // The pedal reactor reuses the generic channels settings provider,
                    // parameterised with SimagicHapticSettings; only this type argument differs
                    // from the two reactors that follow.
                    return new DataPlugins.ShakeItV3.Device.ShakeItV3DeviceInstance<
                        MotorsWithFrequencyOutputManager,
                        DataPlugins.ShakeItV3.Device.ShakeitSettingsMotorsWithFrequencyOutputManagerBase<
                            MotorsWithFrequencyOutputManager, MotorsWithFrequencyChannelsSettingsProvider<SimagicHapticSettings>>>();
                },
                DetectionDescriptors = new List<DeviceDescriptorsCommon.USBRequest>()
                {
                    new DeviceDescriptorsCommon.USBRequest(0x483, 0x525, false),
                    new DeviceDescriptorsCommon.USBRequest(0x3670, 0x902, false),
                    new DeviceDescriptorsCommon.USBRequest(0x3670, 0x903, false),
                    new DeviceDescriptorsCommon.USBRequest(0x3670, 0x905, false)
                },
                Brand = Brands.BrandSimagic
            };

            // Uses DetectionDescriptor with a single request, while the pedal entry above lists
            // four requests in DetectionDescriptors, one of them with a different first argument
            // from every other request here.
            yield return new DeviceDescriptor
            {
                DeviceTypeID = "E07560D8-893F-4822-93BE-F87A347E6845",
                MaximumInstances = 5,
                Name = "Simagic TBRS Reactor",
                Factory = () =>
                {
                    // Same output manager as the pedals, but with a dedicated TBRS channels
                    // settings provider instead of the generic one.
                    return new DataPlugins.ShakeItV3.Device.ShakeItV3DeviceInstance<
                        MotorsWithFrequencyOutputManager,
                        DataPlugins.ShakeItV3.Device.ShakeitSettingsMotorsWithFrequencyOutputManagerBase<
                            MotorsWithFrequencyOutputManager, SimagicTBRSWithFrequencyChannelsSettingsProvider>>();
                },
                DetectionDescriptor = new DeviceDescriptorsCommon.USBRequest(0x3670, 0xA04, false),
                Brand = Brands.BrandSimagic
            };

            // TB-Neo reactor: identical construction to TBRS apart from its own settings provider
            // and detection request.
            yield return new DeviceDescriptor
            {
                DeviceTypeID = "021C816E-4C2A-4521-AA78-E97555E76ED9",
                MaximumInstances = 5,
                Name = "Simagic TB-Neo Reactor",
                Factory = () =>
                {
                    return new DataPlugins.ShakeItV3.Device.ShakeItV3DeviceInstance<
                        MotorsWithFrequencyOutputManager,
                        DataPlugins.ShakeItV3.Device.ShakeitSettingsMotorsWithFrequencyOutputManagerBase<
                            MotorsWithFrequencyOutputManager, SimagicTBNeoWithFrequencyChannelsSettingsProvider>>();
                },
                DetectionDescriptor = new DeviceDescriptorsCommon.USBRequest(0x3670, 0xA07, false),
                Brand = Brands.BrandSimagic
            };

            // MagicDash pattern: the factory returns a CompositeDeviceInstance that holds a bitmap
            // display and an LED module whose LEDs are drawn through that same display.
            yield return new DeviceDescriptor
            {
                IsDeprecated = false,
                DeviceTypeID = "11E59E6C-E1D1-4583-ADDB-BA7042B958BF",
                MaximumInstances = 5,
                Name = "Simagic MagicDash 4 (USB)",
                Factory = () =>
                {
                    // DeviceName is passed as null here; the LED module below carries the visible
                    // name instead.
                    var deviceInstance = new OutputPlugins.GraphicalDash.BitmapDisplay.BitmapDisplayDevice<SimagicLCDSettings>(
                        new SimagicLCDSettings(DeviceName: null));
                    // LedCount 21 must agree with both the split, 3 + 15 + 3 = 21, and the 21
                    // passed to the mapper; changing one without the others leaves the groups and
                    // the mapping out of step.
                    var ledModuleDevice = new LedModuleDevice(new LedModuleSettings<BitmapDisplayLedsManager>(
                        new LedModuleOptions
                        {
                            DeviceName = "Simagic MagicDash 4",
                            LedCount = 21,
                            LedSplit = new LedSplit(new [] { 3, 15, 3 }),
                            LedDriver = new BitmapDisplayLedsManager(
                                deviceInstance,
                                new LanleLio.Mapper.NeutralLedsMapper(21))
                        })
                    )
                    .DisablePrimary();

                    // Both parts hold the same display object, so the LED driver writes to the
                    // very display the composite exposes.
                    return new CompositeDeviceInstance(deviceInstance, ledModuleDevice);
                },
                DetectionDescriptor = new DeviceDescriptorsCommon.USBRequest(0x3670, 0x607, false),
                Brand = Brands.BrandSimagic
            };

            // Air Link variant of the MagicDash: a different type ID and detection request, linked
            // to the USB entry by ParentDeviceTypeID.
            yield return new DeviceDescriptor
            {
                IsDeprecated = false,
                ParentDeviceTypeID = "11E59E6C-E1D1-4583-ADDB-BA7042B958BF",
                DeviceTypeID = "28E6BA9C-7916-4222-B5B3-37A3C80340D1",
                MaximumInstances = 5,
                Name = "Simagic MagicDash 4 (Air Link)",
                Factory = () =>
                {
                    // The display is still typed BitmapDisplayDevice<SimagicLCDSettings>, so
                    // SimagicAirLinkLCDSettings must be assignable to SimagicLCDSettings; only the
                    // settings object differs from the USB entry.
                    var deviceInstance = new OutputPlugins.GraphicalDash.BitmapDisplay.BitmapDisplayDevice<SimagicLCDSettings>(
                        new SimagicAirLinkLCDSettings());
                    // The LED module is built exactly as in the USB entry: 21 LEDs split 3, 15 and
                    // 3, driven through the display created just above.
                    var ledModuleDevice = new LedModuleDevice(new LedModuleSettings<BitmapDisplayLedsManager>(
                        new LedModuleOptions
                        {
                            DeviceName = "Simagic MagicDash 4",
                            LedCount = 21,
                            LedSplit = new LedSplit(new [] { 3, 15, 3 }),
                            LedDriver = new BitmapDisplayLedsManager(
                                deviceInstance,
                                new LanleLio.Mapper.NeutralLedsMapper(21))
                        })
                    )
                    .DisablePrimary();

                    return new CompositeDeviceInstance(deviceInstance, ledModuleDevice);
                },
                DetectionDescriptor = new DeviceDescriptorsCommon.USBRequest(0x3670, 0xB04, false),
                Brand = Brands.BrandSimagic
            };

        }
    }
}
