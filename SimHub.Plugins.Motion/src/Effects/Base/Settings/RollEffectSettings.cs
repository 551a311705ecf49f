/*
 * Declares roll settings as the washout-capable smoothing, acceleration and compression base type,
 * unchanged.
 */
namespace SimHub.Plugins.Motion.Effects.Base.Settings
{
    public class RollEffectSettings : SimpleRangeEffectSettingsSmoothingWashoutAccelerationAutoRange
    {

    }
}
