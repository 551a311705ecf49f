/*
 * A heave effect for the secondary motion target that takes its defaults from HeaveEffect and
 * names HeaveEffect as its sync parent type.
 */
using System;
using SimHub.Plugins.Motion.Models;

namespace SimHub.Plugins.Motion.Effects.Implementations
{
    internal class SecondaryHeaveEffect : HeaveEffect
    {
        public override Type GetSyncParentEffectType()
        {
            return typeof(HeaveEffect);
        }

        public override MotionTarget MotionTarget => MotionTarget.Secondary;
        public override Type LoadDefaultsFromType()
        {
            return typeof(HeaveEffect);
        }
    }
}
