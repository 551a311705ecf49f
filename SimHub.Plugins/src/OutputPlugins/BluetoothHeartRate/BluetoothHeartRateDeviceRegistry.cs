/*
 * Registers one device type for a Bluetooth Low Energy heart rate monitor, limited to a single
 * instance, whose factory creates a new BluetoothHeartRateDevice each time one is added.
 */
using System.Collections.Generic;
using SimHub.Plugins.Devices;

namespace SimHub.Plugins.OutputPlugins.BluetoothHeartRate
{
    class BluetoothHeartRateDeviceRegistry : IDeviceDescriptorsRegistry
    {

        public IEnumerable<DeviceDescriptor> GetDevices()
        {
            yield return new DeviceDescriptor(){
                DeviceTypeID = "D875D06B-319D-4C89-AF71-525403493EDA",
                MaximumInstances = 1,
                Name = "Bluetooth Low Energy heart rate monitor",
                Factory = () => new BluetoothHeartRateDevice(),
                Brand = Devices.Regisry.Brands.BrandGeneric,
            };
        }
    }
}
