/*
 * Holds one scanned Bluetooth LE device: its name, id, raw address, GATT read status and the
 * services read from it.
 */
using System;
using System.Collections.Generic;

namespace SimHub.Bluetooth
{
	public class BTDevice
	{
		public List<BTGattService> Services { get; set; } = new List<BTGattService>();



		public string Name { get; set; }
		/// <summary>
		/// Recomputed on each read, so it follows any later change to BluetoothAdress.
		/// </summary>
		public string AddressDescription
		{
			get
			{
				return AddressDescriptionHelper.FromAddress(BluetoothAdress);
			}
		}


		public string Id { get; set; }

		public ulong BluetoothAdress { get; set; }

		public SHGattCommunicationStatus GattCommunicationStatus { get; set; }

		/// <summary>
		/// Set by DeviceLister to the UUID of the service that marked the device as a known light.
		/// </summary>
		public Guid DiscriminatingServiceUUId { get; set; }


	}


}
