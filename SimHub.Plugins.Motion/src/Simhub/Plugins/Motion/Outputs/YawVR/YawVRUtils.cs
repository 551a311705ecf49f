/*
 * Maps a command id byte and a device type to a fixed length value, and converts between ints and
 * four-byte big-endian arrays. COMMAND_LENGTH_FOR_ID is a pure lookup with no state. The two
 * converters are inverses of each other whatever the host's byte order.
 */
using System;

namespace SimHub.Plugins.Motion.Outputs.YawVR;

public class YawVRUtils
{
    public static int COMMAND_LENGTH_FOR_ID(byte id, YawDeviceType deviceType)
    {
        // An id with no case returns this -2. So does 210 for any device type other than the three
        // listed, and 235 for YAW1 or any other unlisted type. Some ids map to -1 or -3 instead,
        // so not every result is a positive length.
        int length = -2;
        switch (id)
        {
            case 50:
                length = 5;
                break;
            case 52:
                length = -1;
                break;
            case 64:
                length = 13;
                break;
            case 80:
                length = -1;
                break;
            case 81:
                length = 2;
                break;
            case 82:
                length = 2;
                break;
            case 96:
                length = 2;
                break;
            case 97:
                // Only YAW2 and YAW3 get 3 here; YAW1 and any other type fall to 2.
                length = ((deviceType == YawDeviceType.YAW2 || deviceType == YawDeviceType.YAW3) ? 3 : 2);
                break;
            case 98:
                length = 2;
                break;
            case 99:
                length = 5;
                break;
            case 100:
                length = 5;
                break;
            case 112:
                length = 5;
                break;
            case 128:
                length = 2;
                break;
            case 161:
                length = 1;
                break;
            case 162:
                length = 1;
                break;
            case 163:
                length = 1;
                break;
            case 165:
                length = -1;
                break;
            case 210:
                switch (deviceType)
                {
                    case YawDeviceType.YAW1:
                        length = 36;
                        break;
                    case YawDeviceType.YAW2:
                        length = 38;
                        break;
                    case YawDeviceType.YAW3:
                        length = 12;
                        break;
                }
                break;
            case 212:
                length = -1;
                break;
            case 213:
                length = 5;
                break;
            case 215:
                // The test is inverted: YAW2 alone gets 18, and every other type, YAW1 and YAW3
                // included, gets 17.
                length = ((deviceType != YawDeviceType.YAW2) ? 17 : 18);
                break;
            case 216:
                length = -1;
                break;
            case 217:
                length = 5;
                break;
            case 225:
                length = 18;
                break;
            case 226:
                length = 2;
                break;
            case 228:
                length = 9;
                break;
            case 229:
                length = -1;
                break;
            case 233:
                length = 3;
                break;
            case 234:
                length = -3;
                break;
            case 235:
                switch (deviceType)
                {
                    case YawDeviceType.YAW2:
                        length = -1;
                        break;
                    case YawDeviceType.YAW3:
                        length = 45;
                        break;
                }
                break;
            case 243:
                length = -1;
                break;
            case 244:
                length = 3;
                break;
            case 248:
                length = 10;
                break;
            case 250:
                length = 12;
                break;
            case 251:
                length = -1;
                break;
            case 255:
                length = 57;
                break;
        }
        return length;
    }

    public static byte[] IntToByteArray(int intValue)
    {
        // GetBytes follows host order, so on little-endian machines the array is reversed to put
        // the most significant byte first. For example, 258 (0x00000102) becomes {0, 0, 1, 2}, and
        // -1 becomes four 0xFF bytes.
        byte[] bytes = BitConverter.GetBytes(intValue);
        if (BitConverter.IsLittleEndian)
        {
            Array.Reverse(bytes);
        }
        return bytes;
    }

    public static int ByteArrayToInt(byte[] intBytes, int startIndex)
    {
        // The four bytes are copied into a new array so that reversing them below leaves the
        // caller's buffer untouched. The array must hold at least four bytes from startIndex, or
        // indexing throws IndexOutOfRangeException.
        byte[] value = new byte[]
        {
            intBytes[startIndex],
            intBytes[startIndex + 1],
            intBytes[startIndex + 2],
            intBytes[startIndex + 3]
        };
        // Reversal turns the big-endian input back into host order for ToInt32, so {0, 0, 1, 2} at
        // startIndex yields 258, matching IntToByteArray.
        if (BitConverter.IsLittleEndian)
        {
            Array.Reverse(value);
        }
        return BitConverter.ToInt32(value, 0);
    }
}
