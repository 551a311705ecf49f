/*
 * Holds roll-rate settings: everything from the smoothing, acceleration and compression base type,
 * plus its own washout settings object.
 */
using SimHub.Plugins.Motion.Contracts;

namespace SimHub.Plugins.Motion.Effects.Base.Settings
{
    public class RollRateEffectSettings : SimpleRangeEffectSettingsSmoothingAccelerationAutoRange, IWashoutEffectSettings, IMotionEffectSettings
    {
        public WashoutSettings WashoutSettings { get; } = new WashoutSettings();
    }
}
