/*
 * Picks, for the base lister, the first service of a device that has a characteristic with the
 * Heart Rate Measurement UUID. It returns null when no service has one. Services are checked in
 * the order device.Services gives them, so an earlier match wins over any later one.
 */
using Windows.Devices.Bluetooth;
using Windows.Devices.Bluetooth.GenericAttributeProfile;
using Windows.Devices.Enumeration;

using System;
using System.Linq;

namespace SimHub.Bluetooth
{
    public class HeartRateDeviceLister : DeviceLister
    {
        private const int CHARACTERISTIC_INDEX = 0;
        private const GattClientCharacteristicConfigurationDescriptorValue CHARACTERISTIC_NOTIFICATION_TYPE = GattClientCharacteristicConfigurationDescriptorValue.Notify;

        protected override BTGattService CheckServices(BTDevice device)
        {
            foreach (BTGattService service in device.Services)
            {
                BTGattCharacteristic characteristic = service.GattCharacteristics.FirstOrDefault(i => i.Uuid == CHARACTERISTIC_UUID);
                if (characteristic != null)
                {
                    return service;
                }
            }
            return null;
        }

        private Guid CHARACTERISTIC_UUID = GattCharacteristicUuids.HeartRateMeasurement;
    }
}
