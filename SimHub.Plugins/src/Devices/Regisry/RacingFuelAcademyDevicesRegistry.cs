/*
 * Four LED-only descriptors that share USB vendor ID 0x0483, each with its own product ID.
 * Settings are built in three ways: positional arguments with an explicit driver (the first),
 * dedicated settings classes constructed without arguments (the second and third), and
 * LedModuleOptions where only the generic argument names the manager (the fourth). Each device's
 * LEDs form a single split group.
 */
using SimHub.Plugins.Devices.Registry.RacingFuelAcademy;
using SimHub.Plugins.OutputPlugins.GraphicalDash.LedModules;
using SimHub.Plugins.OutputPlugins.GraphicalDash.PSE;
using System.Collections.Generic;

namespace SimHub.Plugins.Devices.Regisry
{
    public class RacingFuelAcademyDevicesRegistry : IDeviceDescriptorsRegistry
    {
        public IEnumerable<DeviceDescriptor> GetDevices()
        {
            // 20 LEDs with no buttons or encoders (-1), split as one group of 20. SetLedSplit is
            // called on the device, not on the settings.
            yield return new DeviceDescriptor
            {
                DeviceTypeID = "0261B2DE-17C5-4E57-8306-8D5FDB9D40F6",
                MaximumInstances = 99,
                Name = "Racing Fuel Academy Brake light",
                Factory = () => new LedModuleDevice(new LedModuleSettings<RacingFuelAcademyBrakeLightManager>("Racing Fuel Academy Brake light", 20, -1, -1, driver: new RacingFuelAcademyBrakeLightManager()))
                                    .SetLedSplit(new LedSplit(new[] { 20 })),
                Brand = Brands.BrandRacingFuelAcademy,
                DetectionDescriptor = new USBRequest(0x0483, 0xA3EA, false),
            };
            // The split of 9 is set here, while the LED count comes from the settings class, so
            // the two have to be kept in line.
            yield return new DeviceDescriptor
            {
                DeviceTypeID = "6F932B0C-A6BA-4A7B-A412-57ECAEA9CE01",
                MaximumInstances = 99,
                Name = "Racing Fuel Academy Button box",
                Factory = () => new LedModuleDevice(new RacingFuelAcademyButtonBoxModuleSettings())
                                    .SetLedSplit(new LedSplit(new[] { 9 })),
                Brand = Brands.BrandRacingFuelAcademy,
                DetectionDescriptor = new USBRequest(0x0483, 0xA40E, false),
            };
            yield return new DeviceDescriptor
            {
                DeviceTypeID = "66EE6507-CC25-4455-B2A0-DC5DA5914DED",
                MaximumInstances = 99,
                Name = "Racing Fuel Academy GT Wheel",
                Factory = () => new LedModuleDevice(new RacingFuelAcademyGTWheelLedModuleSettings())
                                    .SetLedSplit(new LedSplit(new[] { 16 })),
                Brand = Brands.BrandRacingFuelAcademy,
                DetectionDescriptor = new USBRequest(0x0483, 0xA35E, false),
            };
            // Here SetLedSplit is applied to the settings object inside the constructor call, and
            // its 12 matches LedCount. No driver instance is passed, unlike the first descriptor.
            yield return new DeviceDescriptor
            {
                DeviceTypeID = "37144AA0-79A5-493D-B0D6-1C01359D78F4",
                MaximumInstances = 99,
                Name = "Racing Fuel Academy GT Evo",
                Factory = () => new LedModuleDevice(new LedModuleSettings<RacingFuelAcademyGTEVOWheelManager>(new LedModuleOptions { LedCount = 12, DeviceName = "Racing Fuel Academy GT Evo" })
                                    .SetLedSplit(new LedSplit(new[] { 12 }))),
                Brand = Brands.BrandRacingFuelAcademy,
                DetectionDescriptor = new USBRequest(0x0483, 0xA4C0, false),
            };
        }
    }
}
