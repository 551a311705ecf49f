/*
 * Common shape for parsed fields, each exposing its value as an object, JSON-serialized
 * polymorphically.
 */
using Newtonsoft.Json;
using SimHub.Plugins.SettingsBuilderModule;

namespace SimHub.Plugins.ExternalSims.Parser
{
    [JsonConverter(typeof(AbstractConverter<IField>))]
    public interface IField : IAbstractSerialize
    {
        object Value { get; }
    }
}
