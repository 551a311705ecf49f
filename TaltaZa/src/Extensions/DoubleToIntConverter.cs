/*
 * Reads any JSON number into an int through Convert.ToInt32 and writes ints back unchanged.
 */
using Newtonsoft.Json;
using System;

namespace TaltaZa.Extensions
{
    public class DoubleToIntConverter : JsonConverter<int>
    {
        public override void WriteJson(JsonWriter writer, int value, JsonSerializer serializer)
        {
            writer.WriteValue(value);
        }

        public override int ReadJson(JsonReader reader, Type objectType, int existingValue, bool hasExistingValue, JsonSerializer serializer)
        {
            // Doubles round to nearest with ties to even, so 2.5 reads as 2 and 3.5 as 4.
            return Convert.ToInt32(reader.Value);
        }
    }
}
