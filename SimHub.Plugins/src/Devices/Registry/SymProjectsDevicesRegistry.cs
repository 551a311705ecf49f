/*
 * Supplies the device catalogue for one brand as a lazy sequence of descriptors that pair a type
 * ID, name, instance limit and detection rule with a factory building the device object. Each
 * enumeration of GetDevices builds fresh descriptor objects, and no device object exists until a
 * descriptor's Factory is invoked.
 */
namespace SimHub.Plugins.Devices.Registry
{
    using SimHub.Plugins.Devices.Regisry;
    using SimHub.Plugins.OutputPlugins.CommonDevices;
    using SimHub.Plugins.OutputPlugins.GraphicalDash;
    using SimHub.Plugins.OutputPlugins.GraphicalDash.BitmapDisplay;
    using SimHub.Plugins.OutputPlugins.GraphicalDash.LedModules;
    using SimHub.Plugins.OutputPlugins.GraphicalDash.PSE;
    using SimHub.Plugins.Devices.Registry.RacingFuelAcademy;
    using System.Collections.Generic;

    internal class SymProjectsDevicesRegistry : IDeviceDescriptorsRegistry
    {
        public IEnumerable<DeviceDescriptor> GetDevices()
        {
            // Every USB-detected entry passes the same first USBRequest argument and a different
            // second one, so that second value is what tells these devices apart.
            yield return
                new DeviceDescriptor
                {
                    DeviceTypeID = "2230321F-8237-4455-B9F1-905FDD419F1D",
                    MaximumInstances = 1,
                    Name = "SymProjects GI Max",
                    Factory = () => new GIMaxDevice(),
                    Brand = Brands.BrandSymProjects,
                    DetectionDescriptor =
                        new USBRequest(1240, 0x203, false)
                };

            yield return
                new DeviceDescriptor
                {
                    DeviceTypeID = "968994D6-D802-4E97-9127-6501EC5CF62D",
                    MaximumInstances = 1,
                    Name = "SymProjects IFlag",
                    Factory = () => new SymProjectsIFlagDevice(),
                    Brand = Brands.BrandSymProjects,
                    DetectionDescriptor =
                        new USBRequest(1240, 0x31EE, false)
                };

            // ParentDeviceTypeID is set to this descriptor's own DeviceTypeID; changing either ID
            // on its own makes them differ.
            yield return
                new DeviceDescriptor
                {
                    ParentDeviceTypeID = "B315309B-CA7E-40B4-BC3E-CB69847DBDDA",
                    DeviceTypeID = "B315309B-CA7E-40B4-BC3E-CB69847DBDDA",
                    MaximumInstances = 1,
                    Name = "SymProjects Pro-Race Micro",
                    Factory = () => new LedModuleDevice(
                        new LedModuleSettings<ProRaceLedsManager>(
                            "PluginsData\\Common\\ProRaceRGBLedsSettings.json",
                            "PRO-RACE LEDS",
                             9)),
                    Brand = Brands.BrandSymProjects,
                    DetectionDescriptor =
                        new USBRequest(1240, 0xF1DD, false)
                };

            // This entry sets ScreenDetectionDescriptor and no USBRequest DetectionDescriptor, so
            // it is found through the shared screen rule instead.
            yield return
                new DeviceDescriptor
                {
                    DeviceTypeID = "8B34B154-9051-4D61-9837-E776CD89E1FD",
                    MaximumInstances = 1,
                    Name = "SymProjects DDU10",
                    Factory = () => new CompositeDeviceInstance(
                        new BitmapDisplayDevice<DALRATRASettings>(new DALRATRASettings(null)),
                        new LedModuleDevice(new LedModuleSettings<SymProjectsDDU10Manager>("-", "SymProjects DDU10", 18).SetLedSplit(new LedSplit(4, 10, 4)))),
                    Brand = Brands.BrandSymProjects,
                    ScreenDetectionDescriptor = ScreenUSBRequest.DalratraScreenWithParentHub,
                };

            yield return
                new DeviceDescriptor
                {
                    DeviceTypeID = "E16CEC8C-64F0-47F3-82DC-FFC27576B947",
                    MaximumInstances = 99,
                    Name = "SymProjects GearUp",
                    Factory = () => new LedModuleDevice(new SymProjectsGearUPSettings().SetLedSplit(new LedSplit(8))),
                    Brand = Brands.BrandSymProjects,
                    DetectionDescriptor =
                        new USBRequest(1240, 0xDECA, false)
                };
        }
    }
}
