/*
 * Describes four hardware variants that share one USB vendor ID, each as a DeviceDescriptor that
 * GetDevices produces lazily. Each Factory lambda builds a new device instance and calls one of
 * the private Get...Mapping methods inside it, so every instance gets its own driver and
 * PhysicalMapper. The first two descriptors put a DALRATRASettings bitmap display and an LED
 * module in a CompositeDeviceInstance and also carry a screen detection descriptor. The last two
 * are LED modules only, driven by BasePerformanceFW1Manager. Each VID/PID pair set on the settings
 * is repeated in the matching USBRequest.
 */
using LanleLio.Mapper;
using SimHub.Plugins.OutputPlugins.GraphicalDash;
using SimHub.Plugins.OutputPlugins.GraphicalDash.BitmapDisplay;
using SimHub.Plugins.OutputPlugins.GraphicalDash.LedModules;
using SimHub.Plugins.OutputPlugins.GraphicalDash.PSE;
using SimHub.Plugins.OutputPlugins.GraphicalDash.UI;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace SimHub.Plugins.Devices.Regisry
{
    public class BasePerformanceSimulatorsDevicesRegistry : IDeviceDescriptorsRegistry
    {
        /// <summary>
        /// This is an iterator, so descriptors are built only as the caller enumerates, and each
        /// new enumeration builds fresh descriptor objects. MaximumInstances is 99 for the two
        /// composite devices and 1 for the two LED-only ones.
        /// </summary>
        public IEnumerable<DeviceDescriptor> GetDevices()
        {
            // The KDU-1S pairs a DalraTra screen, shown landscape reversed, with a 9-LED module with
            // 4 button LEDs defaulting to red; the split 1+1+5+1+1 covers all 9 LEDs.
            yield return new DeviceDescriptor
            {
                DeviceTypeID = "E1FD7C0E-1C52-47D2-9E73-5FC94C2C39A0",
                MaximumInstances = 99,
                Name = "Base Performance Simulators KDU-1S",
                Factory = () => new CompositeDeviceInstance(
                    new BitmapDisplayDevice<DALRATRASettings>(new DALRATRASettings
                    {
                        ScreenRotation = ScreenRotation.LandscapeReversed,
                    }),
                    new LedModuleDevice(new LedModuleSettings<StandardProtocolManager>("Base Performance Simulators KDU-1S",
                            9,
                            4,
                            -1,
                            new[] { Color.Red, Color.Red, Color.Red, Color.Red },
                            driver: new StandardProtocolManager(GetKDU1SMapping()))
                            {
                                // The same pair is passed to the USBRequest detection descriptor
                                // below; keep the two in step when either changes.
                                VID = 0x9907,
                                PID = 0x1001,
                            }.SetLedSplit(new LedSplit(new[] { 1, 1, 5, 1, 1 }))
                            .SetDefaultButtonsColorEditorType(typeof(DefaultColorsEditorBasePerformanceSimulatorsKDU1S)))),
                Brand = Brands.BasePerformanceSimulators,
                DetectionDescriptor = new USBRequest(0x9907, 0x1001, false),
                ScreenDetectionDescriptor = ScreenUSBRequest.DalratraScreenHubUnclassified,
            };
            // The display keeps default DALRATRASettings, because the empty initializer sets
            // nothing, unlike the reversed landscape rotation above. The LED module is configured
            // through LedModuleOptions rather than positional arguments, with a 4+14+4 split that
            // covers all 22 LEDs.
            yield return new DeviceDescriptor
            {
                DeviceTypeID = "2A772E11-8162-459C-A678-C8F95CB35A5D",
                MaximumInstances = 99,
                Name = "Base Performance Simulators DDU-5T",
                Factory = () => new CompositeDeviceInstance(new CompositableDeviceInstance[]
                {
                    new BitmapDisplayDevice<DALRATRASettings>(new DALRATRASettings
                    {

                    }),
                    new LedModuleDevice(new LedModuleSettings<StandardProtocolManager>(new LedModuleOptions
                    {
                        DeviceName = "Base Performance Simulators DDU-5T",
                        LedCount = 22,
                        LedDriver = new StandardProtocolManager(GetDDU5TMapping()),
                        LedSplit = new LedSplit(new []
                        {
                            4,
                            14,
                            4
                        })
                    }){
                        VID = 0x9907,
                        PID = 0x1002,
                    }.SetDefaultButtonsColorEditorType(typeof(DefaultColorsEditorBasePerformanceSimulatorsKDU1S))),
                }),
                Brand = Brands.BasePerformanceSimulators,
                DetectionDescriptor = new USBRequest(0x9907, 0x1002, false),
                ScreenDetectionDescriptor = ScreenUSBRequest.DalratraScreenHubUnclassified,
            };
            // An LED-only descriptor with 11 LEDs and 17 buttons. Enumerable.Repeat builds exactly
            // 17 white entries, so the colour array length matches buttonsCount. The driver
            // receives PID 0x1003 alongside the mapping, and rawLedCount 97 equals the total
            // worked out in GetFW1Mapping.
            yield return new DeviceDescriptor
            {
                DeviceTypeID = "11BB1781-178A-4B5C-91D8-82A157B1B571",
                MaximumInstances = 1,
                Name = "Base Performance Simulators FW1",
                Factory = () => new LedModuleDevice(new LedModuleSettings<BasePerformanceFW1Manager>("Base Performance Simulators FW1",
                    ledCount: 11,
                    buttonsCount: 17,
                    encodersCount: -1,
                    defaultButtonsColor: Enumerable.Repeat(Color.White, 17).ToArray(),
                    driver: new BasePerformanceFW1Manager(GetFW1Mapping(), 0x1003),
                    rawLedCount: 97)
                    {
                        VID = 0x9907,
                        PID = 0x1003,
                    }.SetLedSplit(new LedSplit(new[] { 11 }))
                    .SetDefaultButtonsColorEditorType(typeof(DefaultColorsEditorBasePerformanceSimulatorsFW1))),
                Brand = Brands.BasePerformanceSimulators,
                DetectionDescriptor = new USBRequest(0x9907, 0x1003, false),
            };
            // Differs from the previous descriptor in its button count (18), its raw LED count
            // (102), the PID 0x1004 passed to both the settings and the driver, and a 1+9+1 split
            // over the same 11 LEDs.
            yield return new DeviceDescriptor
            {
                DeviceTypeID = "D4088E63-7ECC-4AA9-9F8A-3AFD59D49CE4",
                MaximumInstances = 1,
                Name = "Base Performance Simulators FW1-R",
                Factory = () => new LedModuleDevice(new LedModuleSettings<BasePerformanceFW1Manager>("Base Performance Simulators FW1-R",
                ledCount: 11,
                buttonsCount: 18,
                encodersCount: -1,
                defaultButtonsColor: Enumerable.Repeat(Color.White, 18).ToArray(),
                driver: new BasePerformanceFW1Manager(GetFW1RMapping(), 0x1004),
                rawLedCount: 102)
                {
                    VID = 0x9907,
                    PID = 0x1004,
                }.SetLedSplit(new LedSplit(new[] { 1, 9, 1 }))
                    .SetDefaultButtonsColorEditorType(typeof(DefaultColorsEditorBasePerformanceSimulatorsFW1R))),
                Brand = Brands.BasePerformanceSimulators,
                DetectionDescriptor = new USBRequest(0x9907, 0x1004, false),
            };
        }

        /// <summary>
        /// Holds 22 LedMap entries that run from index 21 down to 0, one for each LED declared in
        /// the second descriptor, so the entry order is the reverse of the indices. Changing that
        /// LedCount means extending or trimming this list to match.
        /// </summary>
        private IPhysicalMapper GetDDU5TMapping()
        {
            return new PhysicalMapper(new IMap[]
            {
                new LedMap(21),
                new LedMap(20),
                new LedMap(19),
                new LedMap(18),
                new LedMap(17),
                new LedMap(16),
                new LedMap(15),
                new LedMap(14),
                new LedMap(13),
                new LedMap(12),
                new LedMap(11),
                new LedMap(10),
                new LedMap(9),
                new LedMap(8),
                new LedMap(7),
                new LedMap(6),
                new LedMap(5), 
                new LedMap(4),
                new LedMap(3),
                new LedMap(2),
                new LedMap(1),
                new LedMap(0),
            });
        }

        /// <summary>
        /// One LedRangeMap over 9 LEDs starting at 0, followed by ButtonMap entries 0 to 3. These
        /// match the 9 LEDs, the 4 buttons and the four default red colours declared in the first
        /// descriptor.
        /// </summary>
        private IPhysicalMapper GetKDU1SMapping()
        {
            return new PhysicalMapper(new IMap[]
            {
                new LedRangeMap(0, 9),
                new ButtonMap(0),
                new ButtonMap(1),
                new ButtonMap(2),
                new ButtonMap(3),
            });
        }

        /// <summary>
        /// After the 11-LED range come ButtonGroupMap entries for buttons 0 to 16, one for each
        /// declared button. Their second arguments add up with the range to the descriptor's
        /// rawLedCount: 11 + 14×4 + 3×10 = 97, where the three 10s belong to buttons 7 to 9.
        /// Changing a group size without updating rawLedCount breaks this equality.
        /// </summary>
        private IPhysicalMapper GetFW1Mapping()
        {
            return new PhysicalMapper(new IMap[]
            {
                new LedRangeMap(0, 11),
                new ButtonGroupMap(0, 4),
                new ButtonGroupMap(1, 4),
                new ButtonGroupMap(2, 4),
                new ButtonGroupMap(3, 4),
                new ButtonGroupMap(4, 4),
                new ButtonGroupMap(5, 4),
                new ButtonGroupMap(6, 4),
                new ButtonGroupMap(7, 10),
                new ButtonGroupMap(8, 10),
                new ButtonGroupMap(9, 10),
                new ButtonGroupMap(10, 4),
                new ButtonGroupMap(11, 4),
                new ButtonGroupMap(12, 4),
                new ButtonGroupMap(13, 4),
                new ButtonGroupMap(14, 4),
                new ButtonGroupMap(15, 4),
                new ButtonGroupMap(16, 4),
            });
        }

        /// <summary>
        /// Buttons 0 to 17 appear in order, with two IgnoreMap entries placed among them: one right
        /// after the LED range and one between buttons 13 and 14. The counted entries total 11 +
        /// 14×4 + 10 + 12 + 10 + 1 = 100, two fewer than rawLedCount 102. The IgnoreMap entries are
        /// the only ones that take no count.
        /// </summary>
        private IPhysicalMapper GetFW1RMapping()
        {
            return new PhysicalMapper(new IMap[]
            {
                new LedRangeMap(0, 11),
                new IgnoreMap(),
                new ButtonGroupMap(0, 4),
                new ButtonGroupMap(1, 4),
                new ButtonGroupMap(2, 4),
                new ButtonGroupMap(3, 4),
                new ButtonGroupMap(4, 4),
                new ButtonGroupMap(5, 4),
                new ButtonGroupMap(6, 4),
                new ButtonGroupMap(7, 10),
                new ButtonGroupMap(8, 12),
                new ButtonGroupMap(9, 10),
                new ButtonGroupMap(10, 4),
                new ButtonGroupMap(11, 4),
                new ButtonGroupMap(12, 4),
                new ButtonGroupMap(13, 4),
                new IgnoreMap(),
                new ButtonGroupMap(14, 4),
                new ButtonGroupMap(15, 4),
                new ButtonGroupMap(16, 4),
                new ButtonGroupMap(17, 1),
            });
        }
    }
}
