/*
 * Keeps just the identity of a chosen device, without its service scan, and can be filled from a
 * BTDevice or left empty and set through properties.
 */
namespace SimHub.Bluetooth
{
    public class PickedBTDevice
    {
        public PickedBTDevice()
        {
        }

        public PickedBTDevice(BTDevice device)
        {
            BluetoothAdress = device.BluetoothAdress;
            Id = device.Id;
            Name = device.Name;
        }

        public string Name { get; set; }
        public string AddressDescription => AddressDescriptionHelper.FromAddress(BluetoothAdress);
        public string Id { get; set; }
        public ulong BluetoothAdress { get; set; }
    }
}
