/*
 * Limiter effect exposing a DynamicRangeCompressionHelper through a read-only property.
 */
using SimHub.Plugins.Motion.Effects.Implementations;

namespace SimHub.Plugins.Motion.Contracts;

public interface IDynamicRangeCompressionEffect : IEffectLimiter
{
    DynamicRangeCompressionHelper DynamicRangeCompressionHelper { get; }
}
