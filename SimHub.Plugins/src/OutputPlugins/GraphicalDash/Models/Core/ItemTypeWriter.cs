using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash.Models
{
    /// <summary>
    /// Writes each dashboard item with its "$Type" (the full type name AbstractIGDashItemConverter
    /// reads back); a property that asks for type names (an item's behaviour) is written with them.
    /// </summary>
    public class ItemTypeWriter : JsonConverter
    {
        /// <summary>
        /// Each read builds a new settings object, so a caller can change its copy without
        /// affecting others. Null values are left out.
        /// </summary>
        public static JsonSerializerSettings Settings => new JsonSerializerSettings
        {
            Converters = { new ItemTypeWriter() },
            NullValueHandling = NullValueHandling.Ignore,
        };

        /// <summary>
        /// Write-only: with CanRead false, ReadJson is never called for these items.
        /// </summary>
        public override bool CanRead => false;

        public override bool CanWrite => true;

        public override bool CanConvert(Type objectType) => typeof(IGDashItem).IsAssignableFrom(objectType);

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            throw new NotSupportedException();
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            // The item is written property by property from its object contract, so "$Type" always
            // comes before every other property.
            var contract = (JsonObjectContract)serializer.ContractResolver.ResolveContract(value.GetType());
            writer.WriteStartObject();
            writer.WritePropertyName("$Type");
            writer.WriteValue(value.GetType().FullName);
            foreach (var p in contract.Properties)
            {
                // Skips what the serializer would skip itself: ignored and write-only properties,
                // and those whose ShouldSerialize returns false.
                if (p.Ignored || !p.Readable || (p.ShouldSerialize != null && !p.ShouldSerialize(value)))
                    continue;
                var v = p.ValueProvider.GetValue(value);
                // Null values are never written, whatever the null handling of the settings.
                if (v == null)
                    continue;
                // Under an Ignore default handling, a value equal to the declared default is
                // dropped. Without one, the default is the type's zero value: 0 for a double,
                // false for a bool, null for a reference.
                if ((p.DefaultValueHandling ?? serializer.DefaultValueHandling).HasFlag(DefaultValueHandling.Ignore)
                    && Equals(v, p.DefaultValue ?? (p.PropertyType.IsValueType ? Activator.CreateInstance(p.PropertyType) : null)))
                    continue;
                writer.WritePropertyName(p.PropertyName);
                // A property with its own type name handling is serialized separately, with only
                // that setting. Converters of the outer serializer are not used for it.
                if (p.TypeNameHandling.HasValue)
                    writer.WriteRawValue(JsonConvert.SerializeObject(v, p.PropertyType, new JsonSerializerSettings { TypeNameHandling = p.TypeNameHandling.Value }));
                else
                    serializer.Serialize(writer, v);
            }
            writer.WriteEndObject();
        }
    }
}
