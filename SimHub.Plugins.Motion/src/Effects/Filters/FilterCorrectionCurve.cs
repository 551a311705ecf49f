/*
 * Reshapes each component's output through the configured gamma correction curve. The output is
 * divided by the active scale's ScaleTo to normalise it, passed to the curve, then multiplied
 * back. Components without an active scale stay as they are. The input list is modified in place
 * and also returned.
 */
using SimHub.Plugins.Motion.Contracts;
using SimHub.Plugins.Motion.Models;
using System.Collections.Generic;

namespace SimHub.Plugins.Motion.Effects.Filters
{
    internal class FilterCorrectionCurve
    {
        public IList<MotionEffectComponent> Process(IList<MotionEffectComponent> components, ICorrectionCurve currectionCurveSettings)
        {
            for (int i = 0; i < components.Count; i++)
            {
                MotionEffectComponent component = components[i];
                MotionEffectComponentScale activeScale = component.GetActiveScale();

                if (activeScale == null)
                    continue;

                // Example: output 5 with ScaleTo 10 feeds 0.5 to the curve, and a curve result of
                // 0.4 becomes 4.
                var valueIn = component.OutputValue / activeScale.ScaleTo;

                double valueOut = currectionCurveSettings.CorrectionCurve.GammaFilter.GetOutput(valueIn);
                components[i] = new MotionEffectComponent(component, valueOut * activeScale.ScaleTo);
            }
            return components;
        }
    }
}
