/*
 * Simple range settings plus a read-only SeparateScalingRange.
 */
namespace SimHub.Plugins.Motion.Effects.Base.Settings;

public interface INegativePositiveRangeSettings : ISimpleRangeSettings
{
    SeparateScalingRange SeparateScalingRange { get; }
}
