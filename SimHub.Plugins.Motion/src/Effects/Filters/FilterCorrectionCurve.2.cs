/*
 * Reshapes each component's output with a gamma curve on a normalized scale: the value is divided
 * by the active scale's target, passed through the curve, then multiplied back.
 */
using System.Collections.Generic;

using SimHub.Plugins.Motion.Contracts;
using SimHub.Plugins.Motion.Effects.Base.Utils;
using SimHub.Plugins.Motion.Models;

namespace SimHub.Plugins.Motion.Effects.Filters {
  internal class FilterCorrectionCurve {
    public IList<MotionEffectComponent> Process(IList<MotionEffectComponent> components, ICorrectionCurve currectionCurveSettings) {
      for(int i = 0; i < components.Count; i++) {
        MotionEffectComponent component = components[i];
        MotionEffectComponentScale? componenteScale = component.GetActiveScale();
        // Components without an active scale keep their output unchanged.
        if(componenteScale != null) {
          double normalizedValue = component.OutputValue / componenteScale.ScaleTo;
          double corrected = currectionCurveSettings.CorrectionCurve.GammaFilter.GetOutput(normalizedValue);
          // Puts a new component, built from the old one and the corrected output, into the list
          // entry, so the caller's list is changed as well as returned.
          components[i] = new(component, corrected * componenteScale.ScaleTo);
        }
      }
      return components;
    }
  }
}
