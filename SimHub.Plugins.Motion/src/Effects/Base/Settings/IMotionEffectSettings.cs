/*
 * Links settings to an IMotionEffect; JsonIgnore excludes that link from JSON.
 */
using Newtonsoft.Json;
using SimHub.Plugins.Motion.Contracts;

namespace SimHub.Plugins.Motion.Effects.Base.Settings
{
    public interface IMotionEffectSettings
    {
        [JsonIgnore]
        IMotionEffect Effect { get; set; }
    }
}
