/*
 * Generic effect contract adding a typed Settings property, constrained to
 * MotionEffectSettingsBase and marked JsonProperty for opt-in serialization.
 */
using Newtonsoft.Json;
using SimHub.Plugins.Motion.Effects.Base.Settings;
using SimHub.Plugins.SettingsBuilderModule;

namespace SimHub.Plugins.Motion.Contracts
{
    [JsonObject(MemberSerialization.OptIn)]
    public interface IMotionEffect<TSettings> : IMotionEffect, IAbstractSerialize
        where TSettings : MotionEffectSettingsBase
    {
        [JsonProperty]
        TSettings Settings { get; }
    }
}
