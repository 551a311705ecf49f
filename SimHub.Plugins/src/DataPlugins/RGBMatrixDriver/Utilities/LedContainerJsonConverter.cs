/*
 * Reads MatrixContainerBase JSON polymorphically. A static table, built from the plugin types,
 * maps each container type name to its CLR type. ReadJson then uses the object's ContainerType
 * property to choose which class to create and populate. Writing is left to the default
 * serializer.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SimHub.Plugins.DataPlugins.RGBMatrixDriver.MatrixContainers;
using SimHub.Plugins.DataPlugins.RGBMatrixDriver.MatrixContainers.Base;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SimHub.Plugins.DataPlugins.RGBMatrixDriver.Utilities
{
    public class ActionDescriptor
    {
        public string Name { get; set; }
        public Type ActionType { get; set; }
    }
    public class LedContainerJsonConverter : JsonConverter
    {
        static Resolver resolver = PluginFinder.GetResolver(typeof(LedContainerJsonConverter).FullName, typeof(MatrixContainerBase));
        public static Dictionary<string, ActionDescriptor> ActionTypes { get; }

        static LedContainerJsonConverter()
        {
            ActionTypes = new Dictionary<string, ActionDescriptor>();
            foreach (var type in resolver.GetPlugins().Where(t => t.IsSubclassOf(typeof(MatrixContainerBase)) && !t.IsAbstract))
            {
                AddType(type);
            }
            // Adds an alias for GroupContainer. Keys are assigned by indexer, so a later
            // registration under the same name replaces the earlier one.
            AddType(typeof(GroupContainer), "OpacityPulseGroupContainer");
        }

        private static void AddType(Type type, string typeName = null)
        {
            ActionTypes[typeName ?? type.Name] = new ActionDescriptor() { ActionType = type };
        }

        public override bool CanConvert(Type objectType)
        {
            return objectType == typeof(MatrixContainerBase);
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            if (reader.TokenType == JsonToken.Null) return null;

            var jObj = JObject.Load(reader);
            // When a concrete type is requested, the name lookup is bypassed and the JSON is
            // deserialized directly as that type.
            if (objectType != (typeof(MatrixContainerBase)))
                return JsonConvert.DeserializeObject(jObj.ToString(), objectType) as MatrixContainerBase;


            // The chosen type needs a parameterless constructor. An unregistered name throws
            // KeyNotFoundException.
            var drivercontainer = Activator.CreateInstance(ActionTypes[jObj["ContainerType"].Value<string>()].ActionType);
            serializer.Populate(jObj.CreateReader(), drivercontainer);
            return drivercontainer;
        }

        /// <summary>
        /// Because this is false, the serializer writes containers itself and never calls
        /// WriteJson.
        /// </summary>
        public override bool CanWrite => false;

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            throw new NotSupportedException();
        }

    }
}
