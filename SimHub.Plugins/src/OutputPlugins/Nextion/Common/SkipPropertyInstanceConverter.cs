// Written for the Nextion plugin: a property that the mapping file does not carry: on
// reading, its value is skipped and a new T stands in its place; it is written as null.
using System;
using Newtonsoft.Json;

namespace SimHub.Plugins.OutputPlugins.Nextion.Common
{
    public class SkipPropertyInstanceConverter<T> : JsonConverter where T : new()
    {
        public override bool CanConvert(Type objectType) => true;

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            reader.Skip();
            return new T();
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            writer.WriteNull();
        }
    }
}
