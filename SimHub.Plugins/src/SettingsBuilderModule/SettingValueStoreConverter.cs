/*
 * A Json.NET converter for any ISettingValueStore. It writes each store as an object with the
 * assembly-qualified type name under $type and the value under CurrentValue. Reading resolves that
 * type and creates it through its parameterless constructor. It then sets CurrentValue from the
 * token converted to that property's type, so the generic type argument survives a round trip.
 */
using System;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace SimHub.Plugins.SettingsBuilderModule
{
    public class SettingValueStoreConverter : JsonConverter
    {
        private const string TypePropertyName = "$type";
        private const string ValuePropertyName = "CurrentValue";

        public override bool CanConvert(Type objectType)
        {
            return typeof(ISettingValueStore).IsAssignableFrom(objectType);
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            var type = value.GetType();
            // CurrentValue is found by reflection, so an implementation without that property is
            // written with a null value.
            var propertyInfo = type.GetProperty(ValuePropertyName);
            
            object propertyValue = null;
            propertyValue = propertyInfo?.GetValue(value);

            writer.WriteStartObject();

            writer.WritePropertyName(TypePropertyName);
            writer.WriteValue(type.AssemblyQualifiedName);

            writer.WritePropertyName(ValuePropertyName);
            serializer.Serialize(writer, propertyValue);

            writer.WriteEndObject();
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            // Rejects any token that is not an object, including a JSON null.
            if (reader.TokenType != JsonToken.StartObject)
            {
                throw new JsonSerializationException("Expected StartObject token");
            }

            var obj = JObject.Load(reader);

            var typeName = obj[TypePropertyName]?.ToString();
            if (string.IsNullOrEmpty(typeName))
            {
                throw new JsonSerializationException("Missing type information");
            }

            var type = Type.GetType(typeName);
            // The type must resolve and must implement ISettingValueStore before an instance is
            // created; otherwise reading fails with a JsonSerializationException.
            if (type == null || !typeof(ISettingValueStore).IsAssignableFrom(type))
            {
                throw new JsonSerializationException($"Cannot resolve type '{typeName}'");
            }
            var valueToken = obj[ValuePropertyName];

            var instance = Activator.CreateInstance(type);

            var propertyInfo = type.GetProperty(ValuePropertyName);
            // When the CurrentValue token is absent, the new instance keeps its initial value,
            // which is default(T) for SettingValueStore<T>.
            if (valueToken != null && propertyInfo != null)
            {
                var propertyValue = valueToken.ToObject(propertyInfo.PropertyType, serializer);
                propertyInfo.SetValue(instance, propertyValue);
            }

            return instance;
        }
    }
}
