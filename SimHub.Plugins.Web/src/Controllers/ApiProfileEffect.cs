using SimHub.Plugins.Motion.Contracts;
using SimHub.Plugins.Motion.Effects.Base.Settings;

namespace SimHub.Plugins.Web.Controllers
{
    /// <summary>One effect of a profile with the settings the motion API can change.</summary>
    public class ApiProfileEffect
    {
        public ApiProfileEffect(IMotionEffect effect)
        {
            this.effect = effect;
        }

        private readonly IMotionEffect effect;

        public string EffectInstanceId => effect?.EffectInstanceId.ToString();
        public string DisplayName => effect?.DisplayName;
        public string Category => effect?.MotionCategory.ToString();
        /// <summary>
        /// False when there is no effect.
        /// </summary>
        public bool IsEnabled => effect?.SettingsBase.IsEnabled ?? false;
        public double? Gain => effect?.SettingsBase.Gain;
        /// <summary>
        /// Null when the effect's settings have no smoothing, so a client can tell that case apart
        /// from a smoothing of zero.
        /// </summary>
        public double? Smoothing => (effect?.SettingsBase as ISmoothingEffectSettings)?.Smoothing;
    }
}
