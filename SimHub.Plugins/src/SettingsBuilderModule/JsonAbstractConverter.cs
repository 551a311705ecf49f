/*
 * Read-only Newtonsoft.Json converters that deserialize polymorphic entries from the type name
 * stored in each JSON object. Candidate types come from a resolver, are filtered to concrete
 * implementations of T, and are keyed by lower-cased class name, so the lookup ignores case. A
 * missing or unknown name falls back to UDefault when that type is concrete. Otherwise the
 * AllowNull variant returns null. Writing is not supported, so serialization uses the default
 * contract.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using TaltaZa.Extensions;

namespace SimHub.Plugins.SettingsBuilderModule
{
    public class AbstractConverter<T> : AbstractConverter<T, T> where T : IAbstractSerialize
    {
    }

    public class AbstractConverterAllowNull<T> : AbstractConverter<T, T> where T : IAbstractSerialize
    {
        protected override bool AllowNull => true;
    }


    public class AbstractConverter<T, UDefault> : JsonConverter where T : IAbstractSerialize where UDefault:T
    {
        public override bool CanConvert(Type objectType)
        {
            return objectType == typeof(T);
        }


        private static Resolver resolver = PluginFinder.GetResolver(typeof(AbstractConverter<T>).FullName, typeof(T));


        /// <summary>
        /// Built on first use. When two types have the same name apart from case, the first one the
        /// resolver returns is kept.
        /// </summary>
        private static readonly Lazy<Dictionary<string, Type>>
            plugins = new Lazy<Dictionary<string, Type>>(() =>
                resolver.GetPlugins()
                    .Where(x => typeof(T).IsAssignableFrom(x) && !x.IsAbstract)
                    .GroupBy(i => i.Name.ToLowerInvariant())
                    .ToDictionary(i => i.Key, i => i.First()));

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue,
            JsonSerializer serializer)
        {
            if (reader.TokenType == JsonToken.Null)
            {
                return null;
            }

            var item = JObject.Load(reader);
            // Both "TypeName" and "typeName" keys are accepted; a missing name is looked up as "".
            var objectTokenTypeName = item["TypeName"]?.Value<string>() ?? item["typeName"]?.Value<string>();
            var type = plugins.Value.GetValueOrDefault(objectTokenTypeName?.ToLowerInvariant() ?? "");

            if (type == null && !typeof(UDefault).IsAbstract)
            {
                type = typeof(UDefault);
            }

            if (type == null && AllowNull)
            {
                return null;
            }

            // If no type was found and no fallback applies, type is null here and
            // Activator.CreateInstance throws. Populate fills the new instance from a fresh reader
            // over the buffered object.
            var obj = Activator.CreateInstance(type);
            serializer.Populate(item.CreateReader(), obj);
            return obj;
        }

        protected virtual bool AllowNull { get; }


        public override bool CanWrite => false;

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            throw new NotSupportedException();
        }
    }
}
