/*
 * Describes one GATT characteristic as read during a scan, with its flags and protection level
 * also exposed as display strings.
 */
using System;
using Windows.Devices.Bluetooth.GenericAttributeProfile;

namespace SimHub.Bluetooth
{
	public class BTGattCharacteristic
	{
		public Guid Uuid { get; set; }
		public SHGattCharacteristicProperties Properties { get; set; }

		public string PropertiesDescription
		{
			get
			{
				// For a flags enum, ToString joins the set flags, e.g. "Read, Write".
				return this.Properties.ToString();
			}
		}

		public string UserDescription { get; set; }

		public SHGattProtectionLevel ProtectionLevel { get; set; }

		public string ProtectionLevelDescription
		{
			get
			{
				return ProtectionLevel.ToString();
			}
		}
	}
}
