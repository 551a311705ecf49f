/*
 * Runs SurgeEffect on the secondary motion target, naming SurgeEffect as both its sync parent and
 * its source of defaults.
 */
using SimHub.Plugins.Motion.Models;
using System;

namespace SimHub.Plugins.Motion.Effects.Implementations
{
    class SecondarySurgeEffect : SurgeEffect
    {
        public override Type GetSyncParentEffectType() => typeof(SurgeEffect);

        public override Type LoadDefaultsFromType() => typeof(SurgeEffect);

        public override MotionTarget MotionTarget => MotionTarget.Secondary;
    }
}
