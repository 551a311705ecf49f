/*
 * Settings exposing one read-only ScalingRange.
 */
using SimHub.Plugins.Motion.Effects.Base.Settings;

namespace SimHub.Plugins.Motion.Effects.Base.Settings;

public interface ISimpleRangeSettings
{
    ScalingRange ScalingRange { get; }
}
