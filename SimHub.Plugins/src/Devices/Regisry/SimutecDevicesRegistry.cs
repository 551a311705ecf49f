/*
 * Describes the two Simutec devices to the device registry, giving each its USB detection IDs and
 * a factory that builds a composite of a bitmap screen and an LED module. GetDevices yields these
 * descriptors one by one, and the SDU-3 LED module takes its LED and button order from
 * GetSDU3Mapping.
 */
using LanleLio.Mapper;
using System.Collections.Generic;
using SimHub.Plugins.OutputPlugins.GraphicalDash;
// using SimHub.Plugins.OutputPlugins.GraphicalDash.BitmapDisplay.CustomScreen;
using SimHub.Plugins.OutputPlugins.GraphicalDash.BitmapDisplay.USBD480;
using SimHub.Plugins.OutputPlugins.GraphicalDash.PSE;
using SimHub.Plugins.OutputPlugins.GraphicalDash.BitmapDisplay;
using SimHub.Plugins.OutputPlugins.GraphicalDash.LedModules;

namespace SimHub.Plugins.Devices.Regisry
{
    public class SimutecDevicesRegistry : IDeviceDescriptorsRegistry
    {
        /// <summary>
        /// Each enumeration creates new descriptor objects; the Factory lambdas only build devices
        /// when they are invoked.
        /// </summary>
        public IEnumerable<DeviceDescriptor> GetDevices()
        {
            yield return new DeviceDescriptor
            {
                DeviceTypeID = "53A074B4-0458-4809-9248-9ABCC64D02E1",
                MaximumInstances = 1,
                Name = "Simutec SDU-2",
                Factory = () => new CompositeDeviceInstance(
                    new BitmapDisplayDevice<USBD480SettingsNoLeds>(new USBD480SettingsNoLeds() { IsFixedOrientationLegacy = true }),
                    new LedModuleDevice(new LedModuleSettings<StandardProtocolManager>("-", "Simutec SDU-2", 18) { VID = 0x9539, PID = 0x1539 }.SetLedSplit(new LedSplit(3,12,3)))
                ),
                Brand = Brands.BrandSimutec,
                DetectionDescriptor = new USBRequest(38201, 5433),
            };

            yield return new DeviceDescriptor
            {
                DeviceTypeID = "1D51D87C-BAAB-47D8-852A-511BE7B179E6",
                MaximumInstances = 99,
                Name = "Simutec SDU-3",
                Factory = () => new CompositeDeviceInstance(new BitmapDisplayDevice<DALRATRASettings>(new DALRATRASettings(null) { IsFixedOrientationLegacy = true }),
                    new LedModuleDevice(new LedModuleSettings<StandardProtocolManager>("Simutec SDU-3",22,6, -1, null, null, new StandardProtocolManager(GetSDU3Mapping()))
                    {
                        VID = 0x9539,
                        PID = 0x1139,
                        ButtonsColorLabel = "AUX Leds"
                    }.EnableSerialNumbers().SetLedSplit(new LedSplit(4,14,4)))
                )
                ,
                Brand = Brands.BrandSimutec,
                DetectionDescriptor = new USBRequest(38201, 4409),
                ScreenDetectionDescriptor = ScreenUSBRequest.DalratraScreenWithParentHub
            };
        }

        /// <summary>
        /// Lists 22 LedMap entries in reverse, from 21 down to 0, then six ButtonMap entries from 5
        /// down to 0. These counts match the 22 and 6 passed to the SDU-3 settings.
        /// </summary>
        private IPhysicalMapper GetSDU3Mapping()
        {
            return new PhysicalMapper(
                new LedMap(21),new LedMap(20),new LedMap(19),new LedMap(18),new LedMap(17),new LedMap(16),
                new LedMap(15),new LedMap(14),new LedMap(13),new LedMap(12),new LedMap(11),new LedMap(10),
                new LedMap(9), new LedMap(8),new LedMap(7), new LedMap(6), new LedMap(5), new LedMap(4),
                new LedMap(3), new LedMap(2), new LedMap(1),
                new LedMap(0),
                new ButtonMap(5), new ButtonMap(4), new ButtonMap(3), new ButtonMap(2), new ButtonMap(1), new ButtonMap(0));
        }
    }
}
