/*
 * Specializes ExtraAxisTractionLossEffect for the primary platform. Its output axis and motion
 * units are roll in degrees, it sets no axis icon or name prefix, and it is offered on any
 * geometry except GenericGeometryNull. The default settings switch on acceleration filtering and
 * range compression, but DriveClub has the filter switched back off.
 */
using GameReaderCommon;
using SimHub.Plugins.Motion.Contracts;
using SimHub.Plugins.Motion.Effects.Base;
using SimHub.Plugins.Motion.Effects.Base.Settings;
using SimHub.Plugins.Motion.Geometry;
using SimHub.Plugins.Motion.Geometry.Composites;
using SimHub.Plugins.Motion.Models;
using System;

namespace SimHub.Plugins.Motion.Effects.Implementations;

public class TractionLossEffect : ExtraAxisTractionLossEffect, ITunableEffect
{
  public override Type GetSyncParentEffectType()
  {
    return null;
  }

  protected override void InitSettings(ExtraAxisTractionLossEffectSettings initializedSettings)
  {
    initializedSettings.SetMotionUnits(MotionAxis.RollDegrees);
  }

  public override string AxisIcon => null;

  public override string Name
  {
    get { return "Rear Traction loss to roll"; }
  }

  public override string Description
  {
    get { return "Left/Right sideways slip to roll"; }
  }

  public override string AxisNamePrefix => null;

  public override MotionCategory MotionCategory => MotionCategory.MotionPrimaryPlatform;

  public override MotionAxis OutputAxis => MotionAxis.RollDegrees;

  protected override bool AvailableOnCurrentPlatform(IMotionGeometry geometry)
  {
    return geometry is not GenericGeometryNull;
  }

  protected override void LoadDefaultSettingsInternal(GameFamily targetGameFamily)
  {
    Settings.AccelerationFilter.Enabled = true;
    Settings.EnableDynamicRangeCompression = true;

    // This check must follow the assignment above, because it overrides the filter default for
    // DriveClub.
    if (targetGameFamily == GameFamily.DriveClub)
    {
      Settings.AccelerationFilter.Enabled = false;
    }
  }
}
