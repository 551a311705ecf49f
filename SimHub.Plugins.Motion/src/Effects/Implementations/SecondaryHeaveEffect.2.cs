/*
 * Copy of HeaveEffect aimed at the secondary motion target, which names HeaveEffect both as its
 * sync parent and as the type to load default settings from.
 */
using SimHub.Plugins.Motion.Models;
using System;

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
