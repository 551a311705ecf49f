/*
 * Holds yaw settings: the smoothing, acceleration and compression base type plus its own washout
 * settings object. The other yaw settings types derive from it.
 */
using SimHub.Plugins.Motion.Contracts;

namespace SimHub.Plugins.Motion.Effects.Base.Settings
{
    public class YawEffectSettings : SimpleRangeEffectSettingsSmoothingAccelerationAutoRange, IWashoutEffectSettings, IMotionEffectSettings
    {
        public WashoutSettings WashoutSettings { get; } = new WashoutSettings();
    }
}
