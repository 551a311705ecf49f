/*
 * Supplies one hard-coded, single-instance device whose factory combines a bitmap display and an
 * LED module into one CompositeDeviceInstance. Detection pairs a USB vendor/product request with a
 * screen detection request. The LED module's StandardProtocolManager takes its physical layout
 * from GetP9XXMapping.
 */
using LanleLio.Mapper;
using SimHub.Plugins.OutputPlugins.GraphicalDash;
using SimHub.Plugins.OutputPlugins.GraphicalDash.BitmapDisplay;
using SimHub.Plugins.OutputPlugins.GraphicalDash.LedModules;
using SimHub.Plugins.OutputPlugins.GraphicalDash.PSE;
using SimHub.Plugins.OutputPlugins.GraphicalDash.UI;
using System.Collections.Generic;
using System.Drawing;

namespace SimHub.Plugins.Devices.Registry
{
    internal class SimRepDevicesRegistry : IDeviceDescriptorsRegistry
    {
        public IEnumerable<DeviceDescriptor> GetDevices()
        {
            // Because this is an iterator, each enumeration builds a new descriptor. Each call of
            // the Factory lambda creates new display, LED settings, protocol manager and mapper
            // objects rather than sharing them.
            yield return new DeviceDescriptor()
            {
                DeviceTypeID = "C5DD8E1A-0515-4359-AEEB-6E53C1B925FB",
                MaximumInstances = 1,
                Name = "SimRep Engineering P9XX",
                AllowParentDeviceSettingsInheritence = false,
                Factory = () => new CompositeDeviceInstance(new CompositableDeviceInstance[]
                {
                    new BitmapDisplayDevice<DALRATRASettings>(new DALRATRASettings(null)
                    {
                        IsFixedOrientationLegacy=true
                    }),
                    new LedModuleDevice(
                        new LedModuleSettings<StandardProtocolManager>(
                            "SimRep Engineering P9XX",16,20,-1,
                            new Color[ ] { Color.Blue, Color.Blue, Color.Blue, Color.Blue,
                            Color.Blue, Color.Red, Color.Blue, Color.Blue, Color.Blue,
                            Color.Blue, Color.Blue, Color.Blue, Color.Blue, Color.Blue,
                            Color.Blue, Color.Blue, Color.Blue, Color.Blue, Color.Blue,
                            Color.Blue },
                            null,
                            new StandardProtocolManager(GetP9XXMapping())
                        )
                        {
                            // These values repeat the pair passed to USBRequest below, so changing
                            // one without the other makes detection and the LED settings disagree.
                            // The LedSplit groups 3 + 10 + 3 add up to 16, the first numeric
                            // argument of LedModuleSettings.
                            VID=1155,
                            PID=0xDF13
                        }.SetLedSplit(new LedSplit(new int[] { 3, 10, 3 }))
                        .SetDefaultButtonsColorEditorType<LedModuleSettings<StandardProtocolManager>>(typeof(DefaultColorsEditorSimRepP9XX))
                    )
                }),
                Brand=Devices.Regisry.Brands.BrandSimRep,
                DetectionDescriptor=new USBRequest(1155, 0xDF13, false),
                ScreenDetectionDescriptor = ScreenUSBRequest.DalratraScreenWithParentHub
            };
        }

        /// <summary>
        /// Builds the map handed to StandardProtocolManager: twenty ButtonGroupMap entries with
        /// first arguments 0 to 19, whose second arguments sum to 88
        /// (4+4+3+3+4+4+3+8+3+8+8+3+8+3+4+4+3+3+4+4), followed by one ReversedLedRangeMap. A new
        /// PhysicalMapper is returned on each call, so every Factory invocation gets its own.
        /// </summary>
        IPhysicalMapper GetP9XXMapping()
        {
            return new PhysicalMapper(new IMap[]
            {
                new ButtonGroupMap(0,4),new ButtonGroupMap(1,4),new ButtonGroupMap(2,3),new ButtonGroupMap(3,3),new ButtonGroupMap(4,4),
                new ButtonGroupMap(5,4),new ButtonGroupMap(6,3),new ButtonGroupMap(7,8),new ButtonGroupMap(8,3),new ButtonGroupMap(9,8),
                new ButtonGroupMap(10,8),new ButtonGroupMap(11,3),new ButtonGroupMap(12,8),new ButtonGroupMap(13,3),
                new ButtonGroupMap(14,4),new ButtonGroupMap(15,4),new ButtonGroupMap(16,3),new ButtonGroupMap(17,3),
                new ButtonGroupMap(18,4),new ButtonGroupMap(19,4),
                new ReversedLedRangeMap(15,16),
            });
        }
    }
}
