/*
 * Runs RollEffect on the secondary motion target, naming RollEffect as both its sync parent and
 * its source of defaults.
 */
using SimHub.Plugins.Motion.Models;
using System;

namespace SimHub.Plugins.Motion.Effects.Implementations
{
    public class SecondaryRollEffect : RollEffect
    {
        public override Type GetSyncParentEffectType() => typeof(RollEffect);

        public override Type LoadDefaultsFromType() => typeof(RollEffect);

        public override MotionTarget MotionTarget => MotionTarget.Secondary;
    }
}
