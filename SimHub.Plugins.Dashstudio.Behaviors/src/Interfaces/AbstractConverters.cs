/*
 * JSON support for behaviors stored behind the IDashControlBehavior interface. The converter reads
 * the "$type" field and matches its type name against the types supplied by SetResolver. It then
 * creates that concrete behavior and fills it from the same JSON; writing is left to normal
 * serialization. The contract resolver clears per-property and per-collection type-name handling,
 * so the serializer's own setting applies.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace SimHub.Plugins.Dashstudio.Behaviors.Core.Interfaces
{
    public class NoTypeNameHandlingContractResolver : DefaultContractResolver
    {
        protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
        {
            var prop = base.CreateProperty(member, memberSerialization);

            // Disable type name handling for this property
            prop.TypeNameHandling = null;
            prop.ItemTypeNameHandling = null;

            return prop;
        }

        protected override JsonContract CreateContract(Type objectType)
        {
            var contract = base.CreateContract(objectType);

            // Disable type name handling for collections and nested objects
            if (contract is JsonContainerContract containerContract)
            {
                containerContract.ItemTypeNameHandling = null;
            }

            return contract;
        }
    }

    public class AbstractConverterIDashControlBehavior : JsonConverter
    {
        static Func<IEnumerable<Type>> resolver;
        public static JsonSerializer JsonSerializer { get; private set; }
        public override bool CanConvert(Type objectType)
        {
            return objectType == typeof(IDashControlBehavior);
        }

        /// <summary>
        /// Must be called before ReadJson runs, since ReadJson calls the stored delegate; each call
        /// also replaces the static serializer with one that omits null values.
        /// </summary>
        public static void SetResolver(Func<IEnumerable<Type>> resolver)
        {
            AbstractConverterIDashControlBehavior.resolver = resolver;
            JsonSerializer = new JsonSerializer()
            {
                NullValueHandling = NullValueHandling.Ignore
            };

        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            if (reader.TokenType == JsonToken.Null)
            {
                return null;
            }

            var jo = JObject.Load(reader);

            // Keeps only the text before the first comma, so the assembly part is dropped: e.g.
            // "A.B.Gauge, MyLib" becomes "A.B.Gauge".
            var name = jo["$type"].Value<string>().Split(',').First().Trim();

            var resolved = resolver().FirstOrDefault(x => x.FullName == name && typeof(IDashControlBehavior).IsAssignableFrom(x) && !x.IsAbstract);

            // Unknown or abstract type names yield null instead of throwing.
            if (resolved is null)
            {
                return null;
            }

            var result = Activator.CreateInstance(resolved);

            // Reusing the caller's serializer cannot recurse into this converter, because
            // CanConvert matches only the interface type, not the concrete type.
            serializer.Populate(jo.CreateReader(), result);

            return result;
        }

        public override bool CanWrite
        {
            get { return false; }
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
        }
    }
}
