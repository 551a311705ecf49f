/*
 * Holds one GATT service's UUID and the characteristics read from it during a scan.
 */
using System;
using System.Collections.Generic;

namespace SimHub.Bluetooth
{
	public class BTGattService
	{
		public Guid Uuid { get; set; }

		public List<BTGattCharacteristic> GattCharacteristics { get; set; } = new List<BTGattCharacteristic>();



	}


}
