/*
 * Holds what one scan learned about a Bluetooth LE device: its identity, the GATT services read
 * from it, the read status, and the service UUID that got it accepted.
 */
using System;
using System.Collections.Generic;
using Windows.Devices.Bluetooth.GenericAttributeProfile;

namespace SimHub.Bluetooth
{
    public class BTDevice
    {
        public string Name { get; set; }
        public string AddressDescription => AddressDescriptionHelper.FromAddress(BluetoothAdress);
        public string Id { get; set; }
        public ulong BluetoothAdress { get; set; }
        public List<BTGattService> Services { get; set; } = new List<BTGattService>();
        public SHGattCommunicationStatus GattCommunicationStatus { get; set; }
        public Guid DiscriminatingServiceUUId { get; set; }
    }
}
