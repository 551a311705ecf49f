/*
 * Yields three Delta Sim Technologies descriptors that share VID 5840 and differ by PID. Only the
 * EVO combines a bitmap screen with an LED module. EVO:NS and EVO:XN return an LED module alone.
 * Every LED module uses a StandardProtocolManager built around a PhysicalMapper from one of the
 * private mapping methods. Those methods build a new mapper on each call, so no mapper instance is
 * shared between devices or factory calls.
 */
using LanleLio.Mapper;
using SimHub.Plugins.Devices.Regisry;
using SimHub.Plugins.OutputPlugins.GraphicalDash;
using SimHub.Plugins.OutputPlugins.GraphicalDash.BitmapDisplay;
using SimHub.Plugins.OutputPlugins.GraphicalDash.LedModules;
using SimHub.Plugins.OutputPlugins.GraphicalDash.PSE;
using SimHub.Plugins.OutputPlugins.GraphicalDash.UI;
using System.Collections.Generic;
using System.Linq;

namespace SimHub.Plugins.Devices.Registry
{
    internal class DeltaDevicesRegistry: IDeviceDescriptorsRegistry
    {
        public IEnumerable<DeviceDescriptor> GetDevices()
        {
            // Inheriting settings from a parent device is disabled for this entry and for EVO:NS.
            // EVO:XN leaves the flag at its default.
            yield return new DeviceDescriptor()
            {
                DeviceTypeID = "07BA9773-6F01-471E-A967-821FC89D5932",
                MaximumInstances = 1,
                Name = "Delta Sim Technologies EVO",
                AllowParentDeviceSettingsInheritence = false,
                Factory = () =>
                {
                    CompositableDeviceInstance[] components = new CompositableDeviceInstance[2];
                    // Unlike the Apex entry, which sets FlipDisplay to false, this screen turns on
                    // both the fixed-orientation flag and display flipping.
                    components[0] = new BitmapDisplayDevice<DALRATRASettings>(new DALRATRASettings(null) { IsFixedOrientationLegacy= true,FlipDisplay = true });
                    // The default colour array has 12 entries, counted as 1+2+1+7+1. That matches
                    // the 12 passed twice before it, the LedSplit(12) and the mapper's
                    // LedRangeMap(0, 12). The final argument is 64 here and 72 for EVO:NS.
                    components[1] = new LedModuleDevice
                            (
                            new LedModuleSettings<StandardProtocolManager>
                            (
                            "Delta Sim Technologies EVO", 12, 12, -1, new System.Drawing.Color[] { 
                                System.Drawing.Color.FromArgb(0x00,0x93,0xFF),
                                System.Drawing.Color.FromArgb(0x00,0xff,0xff),System.Drawing.Color.FromArgb(0x84,0x00,0xff),
                                System.Drawing.Color.FromArgb(0x00,255,255),
                                System.Drawing.Color.FromArgb(0x00,255,255),System.Drawing.Color.FromArgb(0x84,0x00,0xff),System.Drawing.Color.FromArgb(0x84,0x00,0xff),System.Drawing.Color.FromArgb(0x00,255,255),System.Drawing.Color.FromArgb(0x84,0x00,0xff),System.Drawing.Color.FromArgb(0x00,255,255),System.Drawing.Color.FromArgb(0x84,0x00,0xff),
                                System.Drawing.Color.FromArgb(0xff,0x00,0x00)
                            }, null, new StandardProtocolManager(GetDeltaEVOMapping()), 64)
                            { VID = 5840, PID = 4475 }
                            .SetLedSplit(new LedSplit(12))
                            .SetDefaultButtonsColorEditorType(typeof(DefaultColorsEditorDeltaEVO))
                            );
                    // CompositeDeviceInstance takes the two-slot array, with the screen at index 0
                    // and the LEDs at index 1.
                    return new CompositeDeviceInstance(components);
                },
                Brand = Brands.BrandDeltaSimTechnologies,
                DetectionDescriptor = new USBRequest(5840, 4475),
                ScreenDetectionDescriptor = ScreenUSBRequest.DalratraScreenWithParentHub
            };

            // EVO:NS has no screen, so it also has no ScreenDetectionDescriptor and detects on PID
            // 4474 only.
            yield return new DeviceDescriptor()
            {
                DeviceTypeID = "341AE436-FDC2-4757-90B0-AEBFC117463D",
                MaximumInstances = 1,
                Name = "Delta Sim Technologies EVO:NS",
                AllowParentDeviceSettingsInheritence = false,
                Factory = () =>
                {
                    // The colours, counts and split are identical to the EVO entry. Only the
                    // mapper, the final numeric argument (72), the PID and the colour editor type
                    // differ.
                    return new LedModuleDevice
                                (
                                new LedModuleSettings<StandardProtocolManager>
                                (
                                "Delta Sim Technologies EVO:NS", 12, 12, -1, new System.Drawing.Color[] {
                                System.Drawing.Color.FromArgb(0x00,0x93,0xFF),
                                System.Drawing.Color.FromArgb(0x00,0xff,0xff),System.Drawing.Color.FromArgb(0x84,0x00,0xff),
                                System.Drawing.Color.FromArgb(0x00,255,255),
                                System.Drawing.Color.FromArgb(0x00,255,255),System.Drawing.Color.FromArgb(0x84,0x00,0xff),System.Drawing.Color.FromArgb(0x84,0x00,0xff),System.Drawing.Color.FromArgb(0x00,255,255),System.Drawing.Color.FromArgb(0x84,0x00,0xff),System.Drawing.Color.FromArgb(0x00,255,255),System.Drawing.Color.FromArgb(0x84,0x00,0xff),
                                System.Drawing.Color.FromArgb(0xff,0x00,0x00)
                                }, null, new StandardProtocolManager(GetDeltaEVONSMapping()), 72)
                                { VID = 5840, PID = 4474 }
                                .SetLedSplit(new LedSplit(12))
                                .SetDefaultButtonsColorEditorType(typeof(DefaultColorsEditorDeltaEVONS))
                                );
                },
                Brand = Brands.BrandDeltaSimTechnologies,
                DetectionDescriptor = new USBRequest(5840, 4474)
            };

            // EVO:XN is configured through a single LedModuleOptions initializer. Driver, VID/PID,
            // editor type and split are properties here rather than chained setters.
            yield return new DeviceDescriptor()
            {
                DeviceTypeID = "4E966D16-6C35-46F1-A52B-AE85A7B541B7",
                MaximumInstances = 1,
                Name = "Delta Sim Technologies EVO:XN",
                Factory = () =>
                {
                    // Enumerable.Repeat fills 17 white defaults, one per button. RawLedCount
                    // evaluates to 18 * 3 + 8 = 62. LedSplit 3+12+3 sums to 18, matching LedCount.
                    return new LedModuleDevice(new LedModuleSettings<StandardProtocolManager>(
                        
                        new LedModuleOptions
                        {
                            DeviceName = "Delta Sim Technologies EVO:XN",
                            LedCount = 18,
                            ButtonsCount = 17,
                            DefaultButtonsColor = System.Linq.Enumerable.Repeat(System.Drawing.Color.White, 17).ToArray(),
                            RawLedCount = 18 * 3 + 8,
                            LedDriver = new StandardProtocolManager(GetDeltaEVOXNMapping()),
                            VID = 5840,
                            PID = 4473,
                            DefaultButtonsColorEditorType = typeof(DefaultColorsEditorDeltaEVOXN),
                            LedSplit = new LedSplit(3, 12, 3)
                        }
                    ));
                },
                Brand = Brands.BrandDeltaSimTechnologies,
                DetectionDescriptor = new USBRequest(5840, 4473)
            };
        }

        /// <summary>
        /// Sixteen button groups, indices 0 to 15, are listed in order. Each has a second argument
        /// of 2, except groups 6 to 9, which use 5. The closing LedRangeMap(0, 18) spans the 18
        /// LEDs set in LedCount.
        /// </summary>
        private IPhysicalMapper GetDeltaEVOXNMapping()
        {
            return new PhysicalMapper(
                new ButtonGroupMap(0, 2),
                new ButtonGroupMap(1, 2),
                new ButtonGroupMap(2, 2),
                new ButtonGroupMap(3, 2),
                new ButtonGroupMap(4, 2),
                new ButtonGroupMap(5, 2),
                new ButtonGroupMap(6, 5),
                new ButtonGroupMap(7, 5),
                new ButtonGroupMap(8, 5),
                new ButtonGroupMap(9, 5),
                new ButtonGroupMap(10, 2),
                new ButtonGroupMap(11, 2),
                new ButtonGroupMap(12, 2),
                new ButtonGroupMap(13, 2),
                new ButtonGroupMap(14, 2),
                new ButtonGroupMap(15, 2),

                new LedRangeMap(0, 18));
        }

        /// <summary>
        /// Twelve button groups, indices 0 to 11, are listed in order, plus LedRangeMap(0, 12)
        /// covering the 12 LEDs. The second argument is 4 for groups 0–3 and 8–11, and 5 for groups
        /// 4–7.
        /// </summary>
        private IPhysicalMapper GetDeltaEVOMapping()
        {
            return new PhysicalMapper(
                    new ButtonGroupMap(0, 4),
                    new ButtonGroupMap(1, 4),
                    new ButtonGroupMap(2, 4),
                    new ButtonGroupMap(3, 4),

                    new ButtonGroupMap(4, 5),
                    new ButtonGroupMap(5, 5),
                    new ButtonGroupMap(6, 5),
                    new ButtonGroupMap(7, 5),

                    new ButtonGroupMap(8, 4),
                    new ButtonGroupMap(9, 4),
                    new ButtonGroupMap(10, 4),
                    new ButtonGroupMap(11, 4),

                    new LedRangeMap(0, 12));
        }


        /// <summary>
        /// Same layout as the EVO mapping. The only difference is that groups 4 to 7 take 7 as
        /// their second argument instead of 5.
        /// </summary>
        private IPhysicalMapper GetDeltaEVONSMapping()
        {
            return new PhysicalMapper(
                    new ButtonGroupMap(0, 4),
                    new ButtonGroupMap(1, 4),
                    new ButtonGroupMap(2, 4),
                    new ButtonGroupMap(3, 4),

                    new ButtonGroupMap(4, 7),
                    new ButtonGroupMap(5, 7),
                    new ButtonGroupMap(6, 7),
                    new ButtonGroupMap(7, 7),

                    new ButtonGroupMap(8, 4),
                    new ButtonGroupMap(9, 4),
                    new ButtonGroupMap(10, 4),
                    new ButtonGroupMap(11, 4),
                    new LedRangeMap(0, 12));
        }
    }
}
