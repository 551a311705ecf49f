using SimHub.Plugins.Motion.Models;
using System;

namespace SimHub.Plugins.Motion.Effects.Implementations
{
    /// <summary>
    /// SwayEffect variant for the secondary motion target.
    /// Syncs with and loads its defaults from the primary SwayEffect.
    /// </summary>
    internal class SecondarySwayEffect : SwayEffect
    {
        /// <summary>
        /// Both sync and defaults come from the primary SwayEffect; only the motion target below
        /// differs from it.
        /// </summary>
        public override Type GetSyncParentEffectType() => typeof(SwayEffect);
        public override Type LoadDefaultsFromType() => typeof(SwayEffect);
        public override MotionTarget MotionTarget => MotionTarget.Secondary;
    }
}
