/*
 * Base class that holds a typed value, exposes it untyped as Value, and serializes its concrete
 * class name.
 */
using Newtonsoft.Json;
using SimHub.Plugins.SettingsBuilderModule;

namespace SimHub.Plugins.ExternalSims.Parser
{
    public abstract class Field<T> : IField, IAbstractSerialize
    {
        [JsonIgnore]
        public object Value => TypedValue;

        public T TypedValue { get; set; }
        [JsonProperty]
        public string TypeName => GetType().Name;
    }
}
