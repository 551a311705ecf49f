/*
 * Reads a JSON value as a double and rounds it to an int, and writes ints back unchanged.
 */
using System;
using Newtonsoft.Json;

namespace TaltaZa.Extensions
{
    public class DoubleToIntConverterRound : JsonConverter<int>
    {
        public override void WriteJson(JsonWriter writer, int value, JsonSerializer serializer)
        {
            writer.WriteValue(value);
        }

        public override int ReadJson(JsonReader reader, Type objectType, int existingValue, bool hasExistingValue, JsonSerializer serializer)
        {
            // Math.Round defaults to ties-to-even, so 2.5 gives 2 and 2.6 gives 3.
            return (int)Math.Round(Convert.ToDouble(reader.Value));
        }
    }
}
