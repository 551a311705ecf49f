/*
 * Configures the crash protection transition for effect switching. Both controllers are replaced
 * with ones that protect only axes passing IncludeInTransitionProtection, always use static speeds
 * and protect for at least one second. The speed multiplier, 0.6 by default, is applied to both.
 */
using SimHub.Plugins.Motion.Models;
using SimHub.Plugins.Motion.Transitions;

namespace SimHub.Plugins.Motion.Core
{
    public class SwitchEffectResultTransition : CrashEffectResultTransition
    {
        public SwitchEffectResultTransition(bool allowLogging = true, double multiplier = 0.6)
        {
            primarymotionStateTransition = new MotionProtectionController(
                allowLogging: allowLogging,
                isProtectable: (a) => a.IncludeInTransitionProtection())
            {
                AlwaysUseStaticSpeeds = true,
                MinimumProtectionDurationSec = 1,
            };
            secondaryMotionStateTransition = new MotionProtectionController(
                isProtectable: (a) => a.IncludeInTransitionProtection())
            {
                AlwaysUseStaticSpeeds = true,
                MinimumProtectionDurationSec = 1,
            };
            SetMultiplier(multiplier);
        }
    }
}
