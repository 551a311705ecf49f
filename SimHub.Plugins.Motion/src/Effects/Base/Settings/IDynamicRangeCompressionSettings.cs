/*
 * Limiter settings with a settable dynamic range compression switch.
 */
using SimHub.Plugins.Motion.Contracts;

namespace SimHub.Plugins.Motion.Effects.Base.Settings;

public interface IDynamicRangeCompressionSettings : IEffectLimiter
{
    bool EnableDynamicRangeCompression { get; set; }
}
