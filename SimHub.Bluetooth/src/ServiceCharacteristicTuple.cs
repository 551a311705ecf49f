/*
 * Pairs a live GATT service with one of its characteristics, as returned by GetCharacteristic for
 * writing.
 */
using Windows.Devices.Bluetooth.GenericAttributeProfile;

namespace SimHub.Bluetooth
{
	internal class ServiceCharacteristicTuple
	{
		public GattDeviceService Service { get; internal set; }
		public GattCharacteristic Characteristic { get; internal set; }
	}
}
