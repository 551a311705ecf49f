using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SimHub.Plugins.DataPlugins.ShakeItV3.EffectsContainers;
using SimHub.Plugins.DataPlugins.ShakeItV3.Outputs;
using SimHub.Plugins.DataPlugins.ShakeItV3.Settings;

namespace SimHub.Plugins.DataPlugins.ShakeItV3.Utilities
{
    /// <summary>
    /// Reads an object saved under a base type back as the concrete type named by one of its own
    /// fields (the concrete type's short name, as the object writes it). Writing is left to the
    /// serializer.
    /// </summary>
    public abstract class TypeNamedJsonConverter<TBase> : JsonConverter where TBase : class
    {
        private static readonly ConcurrentDictionary<string, Type> types = new ConcurrentDictionary<string, Type>();

        protected abstract string TypeField { get; }

        public override bool CanWrite => false;

        public override bool CanConvert(Type objectType) => typeof(TBase).IsAssignableFrom(objectType);

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer) => throw new NotSupportedException();

        /// <summary>
        /// The concrete type of that name deriving from TBase, in the loaded assemblies (plugins
        /// may add their own); null when none is.
        /// </summary>
        protected static Type FindType(string name)
        {
            if (string.IsNullOrEmpty(name))
                return null;
            return types.GetOrAdd(name, n => AppDomain.CurrentDomain.GetAssemblies()
                .SelectMany(a =>
                {
                    try { return a.GetTypes(); }
                    catch (System.Reflection.ReflectionTypeLoadException e) { return e.Types.Where(t => t != null).ToArray(); }
                })
                .FirstOrDefault(t => t.Name == n && !t.IsAbstract && typeof(TBase).IsAssignableFrom(t)));
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            if (reader.TokenType == JsonToken.Null)
                return null;
            var jo = JObject.Load(reader);
            var type = FindType((string)jo[TypeField]);
            object target;
            if (type != null && (existingValue == null || existingValue.GetType() != type))
                target = Activator.CreateInstance(type);
            else if (existingValue != null)
                target = existingValue;
            else
                return null;
            using (var r = jo.CreateReader())
                serializer.Populate(r, target);
            return target;
        }
    }

    /// <summary>
    /// Effect containers are read back as the container type they name in ContainerType; an
    /// unknown container type reads as null.
    /// </summary>
    public class EffectsContainerJsonConverter : TypeNamedJsonConverter<EffectsContainerBase>
    {
        protected override string TypeField => nameof(EffectsContainerBase.ContainerType);
    }

    /// <summary>
    /// A list of effect containers (a profile's or a group's) is filled with its saved containers,
    /// leaving out those whose container type this build lacks.
    /// </summary>
    public class EffectsContainersListJsonConverter : JsonConverter
    {
        public override bool CanWrite => false;

        public override bool CanConvert(Type objectType) => typeof(ICollection<EffectsContainerBase>).IsAssignableFrom(objectType);

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer) => throw new NotSupportedException();

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            var list = (ICollection<EffectsContainerBase>)existingValue;
            foreach (var container in serializer.Deserialize<List<EffectsContainerBase>>(reader))
            {
                if (container != null)
                    list.Add(container);
            }
            return list;
        }
    }

    /// <summary>
    /// A container's output is read back as the output type it names in OutputType.
    /// </summary>
    public class OutputsJsonConverter : TypeNamedJsonConverter<OutputBase>
    {
        protected override string TypeField => nameof(OutputBase.OutputType);
    }

    /// <summary>
    /// Output managers are saved with their type name, and read back as that type; without one
    /// the manager already there is filled.
    /// </summary>
    public class OutputManagerJsonConverter : TypeNamedJsonConverter<IOutputManager>
    {
        private const string ManagerTypeField = "OutputManagerType";

        protected override string TypeField => ManagerTypeField;

        public override bool CanWrite => true;

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            var jo = JObject.FromObject(value, serializer);
            jo.AddFirst(new JProperty(ManagerTypeField, value.GetType().Name));
            jo.WriteTo(writer);
        }
    }
}
