/*
 * Stores ints in JSON as signed hex strings and reads them back from hex strings, decimal strings
 * or plain integer tokens. Writing formats the magnitude in uppercase hex padded to an even digit
 * count, then adds the 0x prefix and any sign. Reading strips the sign and prefix and tries hex
 * before decimal.
 */
using Newtonsoft.Json;
using System;

namespace TaltaZa.Extensions
{
    public class IntAsHexConverter : JsonConverter<int>
    {
        public override void WriteJson(JsonWriter writer, int value, JsonSerializer serializer)
        {
            var hexValue = Math.Abs(value).ToString("X");

            // Pads to whole bytes: 10 gives "0A", 0x123 gives "0123", and 0x1234 stays at four
            // digits; -5 is written as "-0x05".
            if (hexValue.Length < 2)
                hexValue = hexValue.PadLeft(2, '0');
            else if (hexValue.Length % 2 != 0)
                hexValue = hexValue.PadLeft(hexValue.Length + 1, '0');

            hexValue = "0x" + hexValue;

            if (value < 0)
                hexValue = "-" + hexValue;

            writer.WriteValue(hexValue);
        }

        public override int ReadJson(JsonReader reader, Type objectType, int existingValue, bool hasExistingValue, JsonSerializer serializer)
        {
            if (reader.TokenType == JsonToken.Integer)
                return Convert.ToInt32(reader.Value);

            if (reader.TokenType != JsonToken.String)
                throw new JsonSerializationException($"Unexpected token type: {reader.TokenType}");

            var value = ((string)reader.Value)?.Trim();

            // A null or blank string reads as 0 instead of failing.
            if (string.IsNullOrEmpty(value))
                return 0;

            var isNegative = value.StartsWith("-");

            if (isNegative)
                value = value.Substring(1).TrimStart();

            if (value.StartsWith("0x", StringComparison.OrdinalIgnoreCase))
                value = value.Substring(2);

            // Hex is tried first, so "10" reads as 16; decimal is reached only when hex parsing
            // fails, as with a leading plus sign.
            if (int.TryParse(value, System.Globalization.NumberStyles.HexNumber,
                    System.Globalization.CultureInfo.InvariantCulture, out var result))
            {
                return isNegative ? -result : result;
            }

            if (int.TryParse(value, System.Globalization.NumberStyles.Integer,
                    System.Globalization.CultureInfo.InvariantCulture, out result))
            {
                return isNegative ? -result : result;
            }

            throw new JsonSerializationException($"Cannot convert value '{reader.Value}' to int.");
        }
    }
}
