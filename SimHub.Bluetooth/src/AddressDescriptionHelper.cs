/*
 * Formats a 64-bit Bluetooth address as colon-separated uppercase hex bytes, most significant
 * first, padded to six bytes.
 */
using System.Linq;

namespace SimHub.Bluetooth
{
    public class AddressDescriptionHelper
    {
        public static string FromAddress(ulong bluetoothAddress)
        {

            // Example: 0xA1B2C3D4E5F6 gives "A1:B2:C3:D4:E5:F6".
            var all = System.BitConverter.GetBytes(bluetoothAddress).Reverse().SkipWhile(i => i == 0).ToList();
            while (all.Count < 6)
                all.Insert(0, 0);
            return string.Join(":", all.Select(i => i.ToString("X").PadLeft(2, '0').ToUpper()));
        }
    }
}
