/*
 * A TractionLossEffect variant that drives the secondary motion target and takes its defaults and
 * sync parent from TractionLossEffect.
 */
using SimHub.Plugins.Motion.Models;
using System;

namespace SimHub.Plugins.Motion.Effects.Implementations;

class SecondaryTractionLossEffect : TractionLossEffect
{
  public override Type GetSyncParentEffectType()
  {
    return typeof(TractionLossEffect);
  }

  public override Type LoadDefaultsFromType() => typeof(TractionLossEffect);

  public override MotionTarget MotionTarget => MotionTarget.Secondary;
}
