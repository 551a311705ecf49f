/*
 * Reads polymorphic JSON objects into concrete implementations of T. ReadJson loads each object
 * and looks up its TypeName (or typeName) in a lazily built table of non-abstract plugin types
 * keyed by lowercased class name. It then creates that type and lets the serializer fill its
 * members. With no match it falls back to UDefault when that is concrete, or returns null in the
 * AllowNull variant. CanWrite is false, so these converters act only when reading.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using TaltaZa.Extensions;

namespace SimHub.Plugins.SettingsBuilderModule
{
    /// <summary>
    /// T doubles as the fallback, so an unknown name falls back to T only when T is a concrete
    /// class; interfaces and abstract classes get no fallback.
    /// </summary>
    public class AbstractConverter<T> : AbstractConverter<T, T> where T : IAbstractSerialize;
    /// <summary>
    /// Returns null instead of creating an instance when no type matches and T is abstract.
    /// </summary>
    public class AbstractConverterAllowNull<T> : AbstractConverter<T, T> where T : IAbstractSerialize
    {
        protected override bool AllowNull => true;
    }

    public class AbstractConverter<T, UDefault> : JsonConverter where T : IAbstractSerialize where UDefault : T
    {
        public override bool CanConvert(Type objectType)
        {
            return objectType == typeof(T);
        }

        /// <summary>
        /// Obtained once per closed generic type, from the one-parameter converter's full name and
        /// T.
        /// </summary>
        private static Resolver resolver = PluginFinder.GetResolver(typeof(AbstractConverter<T>).FullName, typeof(T)); 
        /// <summary>
        /// Built on first read; when several types share a lowercased name, the first one the
        /// resolver returns wins, e.g. "textentry" maps to TextEntry.
        /// </summary>
        private static readonly Lazy<Dictionary<string, Type>>
            plugins = new(() => resolver.GetPlugins()
                .Where(x => typeof(T).IsAssignableFrom(x) && !x.IsAbstract)
                .GroupBy(i => i.Name.ToLowerInvariant())
                .ToDictionary(i => i.Key, i => i.First()));

        protected virtual bool AllowNull { get; }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            // A JSON null returns before any lookup.
            if (reader.TokenType == JsonToken.Null)
                return null;
            var jObject = JObject.Load(reader);
            // Either key casing is accepted, and the match ignores case, so "TEXTENTRY" also finds
            // TextEntry.
            var typeName = jObject["TypeName"]?.Value<string>() ?? jObject["typeName"]?.Value<string>();
            var type = plugins.Value.GetValueOrDefault(typeName?.ToLowerInvariant() ?? "");

            if (type == null && !typeof(UDefault).IsAbstract)
                type = typeof(UDefault);

            if (type == null && AllowNull)
                return null;

            // The parameterless constructor runs first, so defaults such as Label survive unless
            // the JSON sets them.
            var instance = Activator.CreateInstance(type);
            serializer.Populate(jObject.CreateReader(), instance);
            return instance;
        }

        public override bool CanWrite => false;

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            throw new NotSupportedException();
        }
    }
}
