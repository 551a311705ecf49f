/*
 * Combines range compression, limiter and simple range settings, and adds a negative torque
 * percent, a three-state mode, and a ShowNegativeTorque flag that is excluded from JSON.
 */
using Newtonsoft.Json;
using SimHub.Plugins.Motion.Contracts;

namespace SimHub.Plugins.Motion.Effects.Base.Settings;

public interface INegativeTorqueSettings : IDynamicRangeCompressionSettings, IEffectLimiter, ISimpleRangeSettings
{
    double NegativeTorqueLimitPercent { get; set; }

    NegativeTorqueMode NegativeTorqueMode { get; set; }

    [JsonIgnore]
    bool ShowNegativeTorque { get; }
}
