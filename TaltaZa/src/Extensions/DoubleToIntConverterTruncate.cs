/*
 * Reads a JSON value as a double and drops its fraction to get an int, and writes ints back
 * unchanged.
 */
using System;
using Newtonsoft.Json;

namespace TaltaZa.Extensions
{
    public class DoubleToIntConverterTruncate : JsonConverter<int>
    {
        public override void WriteJson(JsonWriter writer, int value, JsonSerializer serializer)
        {
            writer.WriteValue(value);
        }

        public override int ReadJson(JsonReader reader, Type objectType, int existingValue, bool hasExistingValue, JsonSerializer serializer)
        {
            // Truncation moves toward zero, so 2.9 gives 2 and -2.9 gives -2.
            return (int)Math.Truncate(Convert.ToDouble(reader.Value));
        }
    }
}
