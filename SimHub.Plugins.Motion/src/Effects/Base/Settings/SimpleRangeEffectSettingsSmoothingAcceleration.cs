/*
 * Adds an acceleration filter settings object, created with the instance, to the smoothing and
 * soft-bound settings.
 */
using SimHub.Plugins.Motion.Contracts;

namespace SimHub.Plugins.Motion.Effects.Base.Settings
{
    public class SimpleRangeEffectSettingsSmoothingAcceleration : SimpleRangeEffectSettingsSmoothing, IAccelerationEffectSettings
    {
        public AccelerationFilterSettings AccelerationFilter { get; } = new AccelerationFilterSettings();
    }
}
