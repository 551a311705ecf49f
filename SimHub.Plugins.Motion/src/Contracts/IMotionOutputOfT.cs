/*
 * Output contract adding a typed, settable Settings property, constrained to OutputSettingsBase
 * and marked JsonProperty for opt-in serialization.
 */
using Newtonsoft.Json;
using SimHub.Plugins.Motion.Models;
using Simhub.Plugins.Motion.Models;
using SimHub.Plugins.SettingsBuilderModule;
using System;

namespace SimHub.Plugins.Motion.Contracts
{
    [JsonObject(MemberSerialization.OptIn)]
    public interface IMotionOutput<TSettings> : IMotionOutput, IDisposable, IAbstractSerialize
        where TSettings : OutputSettingsBase
    {
        [JsonProperty]
        TSettings Settings { get; set; }
    }
}
