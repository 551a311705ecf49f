/*
 * Encodes a double either as ASCII text or as a fixed-width binary number in a chosen byte order.
 * EncodeValue clamps the value into the target type's range before casting and then fixes the byte
 * order. The 24-bit formats go through GetBytesUInt24, and text goes through FormatString.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using SimHub.Plugins.Motion.Outputs.GenericCommon.Parts.Enums;
using TaltaZa;
using TaltaZa.Extensions;

namespace SimHub.Plugins.Motion.Outputs.GenericCommon
{
    public static class FormatConverter
    {
        public static IEnumerable<byte> EncodeValue(double value, PartFormat partFormat, Endianness targetEndianness, StringFormatKind stringFormatKind, uint stringRoundingDigits)
        {
            // BitConverter returns bytes in machine order, so on a little-endian machine the array
            // is reversed only when big-endian output is wanted. flip is passed straight to the
            // 24-bit helpers as their littleEndian flag. For example, Int16 300 gives 0x01 0x2C
            // big-endian and 0x2C 0x01 little-endian.
            var flip = targetEndianness == Endianness.LittleEndian;
            switch (partFormat)
            {
                case PartFormat.String:
                    var strValue = FormatString(value, stringFormatKind, stringRoundingDigits);
                    return Encoding.ASCII.GetBytes(strValue);
                case PartFormat.Float:
                    value = value.Clamp(float.MinValue, float.MaxValue);
                    var dataFloat = BitConverter.GetBytes((float)value);
                    if (BitConverter.IsLittleEndian && !flip)
                        Array.Reverse(dataFloat);
                    return dataFloat;
                case PartFormat.Double:
                    value = value.Clamp(double.MinValue, double.MaxValue);
                    var dataDouble = BitConverter.GetBytes((double)value);
                    if (BitConverter.IsLittleEndian && !flip)
                        Array.Reverse(dataDouble);
                    return dataDouble;
                case PartFormat.Uint8:
                    // The value is limited to the byte range before the cast, so 300 is sent as
                    // 255. The integer cast then truncates toward zero, so 2.9 gives 2.
                    value = value.Clamp(byte.MinValue, byte.MaxValue);
                    return new byte[] { (byte)value };
                case PartFormat.UInt16:
                {
                    value = value.Clamp(ushort.MinValue, ushort.MaxValue);
                    var dataUInt16 = BitConverter.GetBytes((ushort) value);
                    if (BitConverter.IsLittleEndian && !flip)
                        Array.Reverse(dataUInt16);
                    return dataUInt16;
                }
                case PartFormat.UInt24:
                {
                    // Ensure value is within the range of uint24 (0 to 16777215)
                    value = value.Clamp(0, 16777215);

                    // The value is non-negative after clamping, so the uint cast just truncates
                    // the fraction; the helper writes three bytes in the requested order.
                    return GetBytesUInt24((uint)value, flip);
                }
                case PartFormat.UInt32:
                    value = value.Clamp(uint.MinValue, uint.MaxValue);
                    var dataUint32 = BitConverter.GetBytes((uint) value);
                    if (BitConverter.IsLittleEndian && !flip)
                        Array.Reverse(dataUint32);
                    return dataUint32;
                case PartFormat.Int8:
                    value = value.Clamp(sbyte.MinValue, sbyte.MaxValue);
                    // Casting through sbyte keeps the two's-complement bit pattern, so -1.7
                    // truncates to -1 and is sent as 0xFF.
                    return new byte[] { (byte)(sbyte)value };
                case PartFormat.Int16:
                {
                    value = value.Clamp(short.MinValue, short.MaxValue);
                    var dataInt16 = BitConverter.GetBytes((short) value);
                    if (BitConverter.IsLittleEndian && !flip)
                        Array.Reverse(dataInt16);
                    return dataInt16;
                }
                case PartFormat.Int24:
                {
                    // Ensure value is within the range of int24 (-8388608 to 8388607)
                    value = value.Clamp(-8388608, 8388607);

                    // Negative values are handed over as int; GetBytesInt24 masks them to 24 bits,
                    // so -1 becomes 0xFF 0xFF 0xFF.
                    return GetBytesInt24((int)value, flip);
                }

                case PartFormat.Int32:
                    value = value.Clamp(int.MinValue, int.MaxValue);
                    var dataInt32 = BitConverter.GetBytes((int) value);
                    if (BitConverter.IsLittleEndian && !flip)
                        Array.Reverse(dataInt32);
                    return dataInt32;
                default:
                    // Unknown formats produce no bytes rather than an error.
                    return Array.Empty<byte>();
            }
        }

        private static string FormatString(double value, StringFormatKind stringFormat, uint roundingDigits)
        {
            // Round value to the specified number of digits
            var rounding = roundingDigits;
            // The pattern is "0." followed by one '#' per digit, so with 3 digits, 1.23456 becomes
            // "1.235" and 2.0 becomes "2", since trailing zeros are dropped. The invariant culture
            // keeps a dot as the separator, which the ASCII encoding in EncodeValue can carry.
            var roundedValue = value.ToString("0." + new string('#', (int)rounding), CultureInfo.InvariantCulture);

            // Apply the requested sign format to the rounded value
            switch (stringFormat)
            {
                case StringFormatKind.String:
                    return roundedValue;
                case StringFormatKind.AlwaysSignedString:
                    // Negative numbers already carry '-', so only zero and positive values get
                    // '+'; for example, 2.5 gives "+2.5".
                    return (value >= 0 ? "+" : "") + roundedValue;
                default:
                    return roundedValue;
            }
        }
        /// <summary>
        /// Gets the Int24 bytes from an uint.
        /// </summary>
        /// <param name="value">the uint32 to take the low 24 bits from.</param>
        /// <returns>the output array</returns>
        public static byte[] GetBytesUInt24(uint value, bool littleEndian = true)
        {
            // Bits above the low 24 are discarded by the byte casts. For example, 0x123456 gives
            // 56 34 12 little-endian and 12 34 56 big-endian, and littleEndian defaults to true.
            var data = new byte[3];
            if (littleEndian)
            {
                data[0] = (byte)(value);
                data[1] = (byte)(value >> 8);
                data[2] = (byte)(value >> 16);
            }
            else
            {
                data[0] = (byte)(value >> 16);
                data[1] = (byte)(value >> 8);
                data[2] = (byte)(value);
            }
            return data;

        }
        /// <summary>
        /// Gets the Int24 bytes from a signed int.
        /// The value is cast to uint, which keeps the low 24 bits.
        /// </summary>
        /// <param name="value">the int to take the low 24 bits from.</param>
        /// <returns>the output array</returns>
        public static byte[] GetBytesInt24(int value, bool littleEndian = true)
        {
            // Masking with 16777215 (0xFFFFFF) keeps the low 24 bits of the two's-complement form,
            // so -8388608 becomes 0x800000 and encodes as 80 00 00 big-endian.
            return GetBytesUInt24((uint)(value & 16777215), littleEndian);
        }
    }
}
