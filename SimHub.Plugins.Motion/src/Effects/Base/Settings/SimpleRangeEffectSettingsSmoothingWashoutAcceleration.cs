/*
 * Adds an acceleration filter settings object to the washout-capable smoothing settings; the
 * auto-range washout type is built on this one.
 */
using SimHub.Plugins.Motion.Contracts;

namespace SimHub.Plugins.Motion.Effects.Base.Settings
{
    public class SimpleRangeEffectSettingsSmoothingWashoutAcceleration : SimpleRangeEffectSettingsSmoothingWashout, IAccelerationEffectSettings
    {
        public AccelerationFilterSettings AccelerationFilter { get; } = new AccelerationFilterSettings();

    }
}
