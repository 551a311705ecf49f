/*
 * Turns a speed into an output multiplier for settings that support speed boost; it gives 1 when
 * the boost is off.
 */
using TaltaZa.Extensions;

namespace SimHub.Plugins.Motion.Effects.Base.Settings
{
    public static class ISpeedBoostExtensions
    {
        internal static double GetBoost(this ISpeedBoostSettings settings, double speed)
        {
            if (settings.EnableSpeedBoost)
                return (100 + MathExtensions.Offset(0, settings.BoostSpeed, speed, true) * settings.BoostValue) / 100;

            return 1;
        }
    }
}
