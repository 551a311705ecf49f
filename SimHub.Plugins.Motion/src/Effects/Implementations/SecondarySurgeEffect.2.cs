/*
 * Runs SurgeEffect on the secondary motion target, syncing with SurgeEffect and loading its
 * defaults from it.
 */
using System;
using SimHub.Plugins.Motion.Models;

namespace SimHub.Plugins.Motion.Effects.Implementations;

internal class SecondarySurgeEffect : SurgeEffect
{
    public override Type GetSyncParentEffectType()
    {
        return typeof(SurgeEffect);
    }
    public override Type LoadDefaultsFromType()
    {
        return typeof(SurgeEffect);
    }

    public override MotionTarget MotionTarget => MotionTarget.Secondary;
}
