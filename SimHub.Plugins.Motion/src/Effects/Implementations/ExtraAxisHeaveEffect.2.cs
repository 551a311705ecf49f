/*
 * A heave effect that drives the dedicated extra heave axis instead of the regular one and is
 * offered only when the geometry reports that axis.
 */
using SimHub.Plugins.Motion.Contracts;
using SimHub.Plugins.Motion.Geometry;
using SimHub.Plugins.Motion.Models;

using System;
using System.Collections.Generic;

namespace SimHub.Plugins.Motion.Effects.Implementations {
  internal class ExtraAxisHeaveEffect : HeaveEffect {
    protected override bool AvailableOnCurrentPlatform(IMotionGeometry geometry) {
      if(geometry == null) {
        return false;
      }
      return geometry.GetCapabilityNoConversionsAxis(MotionAxis.ExtraHeaveMm);
    }

    protected override MotionAxis GetHeaveAxis() {
      return MotionAxis.ExtraHeaveMm;
    }
    public override string Name => "Heave";

    /// <summary>
    /// Has an empty body, so this effect does no work after processing.
    /// </summary>
    public override void AfterProcessing(IList<MotionEffectComponent> values) {
    }

    public override string AxisNamePrefix => "Dedicated heave axis";

    /// <summary>
    /// Default settings come from the base heave effect type, not from this one.
    /// </summary>
    public override Type LoadDefaultsFromType() => typeof(HeaveEffect);

    public override MotionCategory MotionCategory => MotionCategory.MotionExtraAxisHeave;
  }
}
