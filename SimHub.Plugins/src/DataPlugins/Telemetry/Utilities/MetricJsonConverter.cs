/*
 * Reads Metric JSON back into concrete subclasses; writing is left to default serialization
 * because CanWrite is false. A static scan registers every non-abstract Metric subclass in
 * Metric's assembly by class name, ignoring case.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using SimHub.Plugins.DataPlugins.RGBDriver.Utilities;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Xml.Serialization;

namespace SimHub.Plugins.DataPlugins.Telemetry.Utilities
{
    internal class MetricJsonConverter : JsonConverter
    {
        public static Dictionary<string, ActionDescriptor> ActionTypes { get; }
        static MetricJsonConverter()
        {
            ActionTypes = new Dictionary<string, ActionDescriptor>(StringComparer.OrdinalIgnoreCase);
            foreach (var type in typeof(Metric).Assembly.GetTypes().Where(t => typeof(Metric).IsAssignableFrom(t) && t.IsAbstract == false))
            {
                AddType(type);
            }
        }

        private static void AddType(Type type)
        {
            ActionTypes[type.Name] = new ActionDescriptor() { ActionType = type };
        }

        public override bool CanConvert(Type objectType)
        {
            return objectType == typeof(Metric);
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            // A JSON null becomes a null metric.
            if (reader.TokenType == JsonToken.Null)
                return null;
            var jObject = JObject.Load(reader);
            // A request for a specific subclass skips the TypeName lookup and fills that type
            // directly.
            if (objectType != typeof(Metric))
            {
                var concrete = Activator.CreateInstance(objectType);
                serializer.Populate(jObject.CreateReader(), concrete);
                return concrete;
            }
            // A TypeName of DoubleMetric creates a DoubleMetric, and Populate then fills its Name,
            // Values, Min and Max from the same object. An unregistered name throws.
            var metric = Activator.CreateInstance(ActionTypes[jObject["TypeName"].Value<string>()].ActionType);
            serializer.Populate(jObject.CreateReader(), metric);
            return metric;
        }

        public override bool CanWrite => false;

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            throw new NotSupportedException();
        }
    }
}
