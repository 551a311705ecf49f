/*
 * Declares the PXN LED devices SimHub can detect and create. Each nested manager subclasses the
 * generic LED manager and returns a PXNUniversalHID driver. It configures that driver with a
 * PhysicalMapper, LED, button and encoder counts, and the product IDs it may open. GetDevices
 * yields one descriptor per device. Each descriptor's factory wraps a single LedModuleDevice in a
 * CompositeDeviceInstance, and that device's settings name the matching nested manager as their
 * type argument. The LedCount in each descriptor's options equals the ledCount its manager passes
 * to the driver.
 */
using System.Collections.Generic;
using System.Linq;

using LanleLio;
using LanleLio.Mapper;

using SimHub.Plugins.OutputPlugins.GraphicalDash;
using SimHub.Plugins.OutputPlugins.GraphicalDash.BitmapDisplay;
using SimHub.Plugins.OutputPlugins.GraphicalDash.LedModules;
using SimHub.Plugins.OutputPlugins.GraphicalDash.PSE;
using SimHub.Plugins.OutputPlugins.GraphicalDash.UI;

namespace SimHub.Plugins.Devices.Regisry
{
    /// <summary>
    /// Holds no state; each enumeration of GetDevices yields four descriptors in a fixed order.
    /// </summary>
    public class PXNDevicesRegistry : IDeviceDescriptorsRegistry
    {
        /// <summary>
        /// PXN called this PID 0xA101. This is misleading as it looks like legacy HW.
        /// In reality it uses a PXNUniversalHID driver with custom Led/Button Mapping.
        /// </summary>
        public class PXNWPXNWASManager : LedsGenericManager<PXNUniversalHID>
        {
            // This custom mapper declares which leds/buttons PXN exposes.
            // Not need to change PXN UniversalHID driver
            public override PXNUniversalHID GetDriver()
            {
                // Only an LED range is mapped, matching the zero button and encoder counts. 0xA101
                // also appears in the W CS R2 manager's list, so both managers can open a device
                // with that product ID.
                return (PXNUniversalHID)PXNUniversalHID.GetDevice(
                    new PhysicalMapper(
                        new LedRangeMap(0, 11)
                    ), 
                    null, 
                    ledCount: 11,     
                    buttonsCount: 0,
                    encodersCount: 0, 
                    new[] { 0xA101 }
                );
            }
        }

        /// <summary>
        /// Same layout as the W AS manager, eleven LEDs and nothing else; only the product ID
        /// differs.
        /// </summary>
        public class PXNWDSR2Manager : LedsGenericManager<PXNUniversalHID>
        {
            // This custom mapper declares which leds/buttons PXN exposes.
            // Not need to change PXN UniversalHID driver
            public override PXNUniversalHID GetDriver()
            {
                // The W DS R2 descriptor sets LedCount 11 to match this ledCount.
                return (PXNUniversalHID)PXNUniversalHID.GetDevice(
                    new PhysicalMapper(
                        new LedRangeMap(0, 11)
                    ),
                    null,
                    ledCount: 11,
                    buttonsCount: 0,
                    encodersCount: 0,
                    new[] { 0xA103 }
                );
            }
        }

        /// <summary>
        /// W CS R2 manager, the only one here that accepts two product IDs.
        /// </summary>
        public class PXNWCSR2Manager : LedsGenericManager<PXNUniversalHID>
        {
            // This custom mapper declares which leds/buttons PXN exposes.
            // Not need to change PXN UniversalHID driver
            public override PXNUniversalHID GetDriver()
            {
                // The mapper lists ten LEDs, then twelve buttons. These 22 positions match the
                // descriptor's RawLedCount of 22, and ledCount and buttonsCount repeat the same 10
                // and 12.
                return (PXNUniversalHID)PXNUniversalHID.GetDevice(
                    new PhysicalMapper(
                        new LedRangeMap(0, 10),
                        new ButtonRangeMap(0, 12)
                    ),
                    null,
                    ledCount: 10,
                    buttonsCount: 12,
                    encodersCount: 0,
                    new[] { 0xa101, 0xa109 }
                );
            }
        }


        /// <summary>
        /// GT One manager, the only one here that passes a non-zero encoder count.
        /// </summary>
        public class PXNGTLManager : LedsGenericManager<PXNUniversalHID>
        {
            // This custom mapper declares which leds/buttons PXN exposes.
            // Not need to change PXN UniversalHID driver
            public override PXNUniversalHID GetDriver()
            {
                // The mapper declares 18 button LEDs, matching the count passed of 12 buttons plus 6
                // matrix; the descriptor below shows 18 buttons, and 15 + 18 = 33 matches its
                // RawLedCount.
                return (PXNUniversalHID)PXNUniversalHID.GetDevice(
                    new PhysicalMapper(
                        new LedRangeMap(0, 15),
                        new ButtonRangeMap(0, 18)
                    ),
                    null,
                    ledCount: 15,
                    buttonsCount: 12,
                    encodersCount: 6,
                    new[] { 0xA10B }
                );
            }
        }



        /// <summary>
        /// An iterator, so descriptors are built lazily and every enumeration creates fresh
        /// descriptor objects and factory lambdas. Each descriptor allows a single instance and is
        /// marked as not deprecated.
        /// </summary>
        public IEnumerable<DeviceDescriptor> GetDevices()
        {
            // W CS R2 has two detection requests, so either USB identity is recognised as this
            // device type.
            yield return new DeviceDescriptor
            {
                DeviceTypeID = "96AE1556-E821-4219-A0F8-42048477A375",
                MaximumInstances = 1,
                Name = "PXN W CS R2",
                IsDeprecated = false,
                Factory = () =>
                {
                    // Ten LEDs in one split, twelve buttons each defaulting to white, and
                    // RawLedCount 22 for the ten LEDs plus twelve buttons in the manager's mapper.
                    // In every descriptor here, LedSplit is built from the same count as LedCount.
                    var devices = new CompositableDeviceInstance[]
                    {
                        new LedModuleDevice(
                            new LedModuleSettings<PXNWCSR2Manager>(
                                new LedModuleOptions
                                {
                                    DeviceName = "PXN W CS R2",
                                    LedCount = 10,
                                    LedSplit = new LedSplit(10),
                                    ButtonsCount = 12,
                                    RawLedCount = 22,
                                    DefaultButtonsColorEditorType =  typeof(DefaultColorsEditorPXNWCSR2),
                                    DefaultButtonsColor = Enumerable.Repeat(LedModules.Color("#FFFFFF"), 12).ToArray(),
                                })),
                    };
                    // Each factory call returns a new composite around a new LED module and a new
                    // settings object.
                    return new CompositeDeviceInstance(devices);
                },
                Brand = Brands.BrandPXN,
                DetectionDescriptors = [
                    new USBRequest(14054, 40961, false),
                    new USBRequest(14054, 40969, false)
                ]
            };

            // GT One is the only PXN descriptor here whose default button colours are not all one
            // colour.
            yield return new DeviceDescriptor
            {
                DeviceTypeID = "2F11F49B-6D90-47A3-B943-293B766DF8BF",
                MaximumInstances = 1,
                Name = "PXN GT One",
                IsDeprecated = false,
                Factory = () =>
                {
                    // The defaults are 15 white entries followed by 3 blue ones, 18 colours in
                    // all, one per button counted by ButtonsCount.
                    var devices = new CompositableDeviceInstance[]
                    {
                        new LedModuleDevice(
                            new LedModuleSettings<PXNGTLManager>(
                                new LedModuleOptions
                                {
                                    DeviceName = "PXN GT One",
                                    LedCount = 15,
                                    LedSplit = new LedSplit(15),
                                    ButtonsCount = 18,
                                    RawLedCount = 33,
                                    DefaultButtonsColorEditorType =  typeof(DefaultColorsEditorPXNWGTL),
                                    DefaultButtonsColor = Enumerable.Repeat(LedModules.Color("#FFFFFF"), 15).Concat(Enumerable.Repeat(LedModules.Color("#0000FF"), 3)).ToArray(),
                                })
                        ),
                    };
                    return new CompositeDeviceInstance(devices);
                },
                Brand = Brands.BrandPXN,
                DetectionDescriptors = [
                    new USBRequest(14054, 40971, false)
                ]
            };

            // W DS R2 and W AS set a single DetectionDescriptor instead of the
            // DetectionDescriptors list.
            yield return new DeviceDescriptor
            {
                DeviceTypeID = "286752DA-F534-4FCB-B21B-EA23F96B0280",
                MaximumInstances = 1,
                Name = "PXN W DS R2",
                IsDeprecated = false,
                Factory = () =>
                {
                    // No ButtonsCount, RawLedCount or button colours are set, so those options
                    // keep whatever LedModuleOptions starts with.
                    var devices = new CompositableDeviceInstance[]
                    {
                        new LedModuleDevice(
                                new LedModuleSettings<PXNWDSR2Manager>(
                                    new LedModuleOptions
                                    {
                                        DeviceName = "PXN W DS R2",
                                        LedCount = 11,
                                        LedSplit = new LedSplit(11),
                                    })),
                    };
                    return new CompositeDeviceInstance(devices);
                },
                Brand = Brands.BrandPXN,
                DetectionDescriptor = new USBRequest(14054, 40963, false)
            };

            yield return new DeviceDescriptor
            {
                DeviceTypeID = "5D686A63-AA81-4968-97D7-9DC5D9BCC3BE",
                MaximumInstances = 1,
                Name = "PXN W AS",
                IsDeprecated = false,
                Factory = () =>
                {
                    // Apart from DeviceName, these options match W DS R2 exactly; only the manager
                    // type argument differs.
                    var devices = new CompositableDeviceInstance[]
                    {
                        new LedModuleDevice(
                            new LedModuleSettings<PXNWPXNWASManager>(
                                new LedModuleOptions
                                {
                                    DeviceName = "PXN W AS",
                                    LedCount = 11,
                                    LedSplit = new LedSplit(11),
                                })),
                    };
                    return new CompositeDeviceInstance(devices);
                },
                Brand = Brands.BrandPXN,
                DetectionDescriptor = new USBRequest(14054, 40965, false)
            };
        }

    }
}
