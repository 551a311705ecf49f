/*
 * Formats a 64-bit Bluetooth address as six colon-separated, uppercase, two-digit hex bytes.
 */
using System;
using System.Linq;

namespace SimHub.Bluetooth
{
	public class AddressDescriptionHelper
	{

		public static string FromAddress(ulong bluetoothAddress)
		{

			// Bytes are reversed into big-endian order and leading zeros dropped, e.g.
			// 0xAABBCCDDEEFF gives "AA:BB:CC:DD:EE:FF", and zero gives six "00" pairs.
			var fromlong = BitConverter.GetBytes(bluetoothAddress).
			Reverse().SkipWhile(i => i == 0).ToList();

			while (fromlong.Count < 6)
			{
				fromlong.Insert(0, 0);
			}

			return string.Join(":", fromlong.Select(i => i.ToString("X").PadLeft(2, '0').ToUpper()));
		}

	}
}
