/*
 * Holds settings for this sway variant: the smoothing, acceleration filter and dynamic range
 * compression options from its base, plus its own washout settings object.
 */
using SimHub.Plugins.Motion.Contracts;

namespace SimHub.Plugins.Motion.Effects.Base.Settings
{
    public class ExtraAxisTractionLossSwayEffectSettings : SimpleRangeEffectSettingsSmoothingAccelerationAutoRange, IWashoutEffectSettings, IMotionEffectSettings
    {
        public WashoutSettings WashoutSettings { get; } = new WashoutSettings();
    }
}
