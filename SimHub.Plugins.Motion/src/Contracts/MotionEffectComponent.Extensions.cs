/*
 * Blends two lists of motion effect components into a new list, one component for every
 * combination of target and axis seen in either list. Output values and gained output values are
 * mixed linearly. Scale, clamp and reversal settings come from the target side when present.
 */
using SimHub.Plugins.Motion.Models;
using System.Collections.Generic;
using System.Linq;

namespace SimHub.Plugins.Motion.Contracts
{
    public static class MotionEffectComponentExtensions
    {
        /// <summary>
        /// Mix components of two effects together, using the specified mix ratio.
        /// </summary>
        /// <param name="sourceRatio">When 1, only the source effect is used, when 0, only the target effect is used.</param>
        public static IList<MotionEffectComponent> Mix(this IList<MotionEffectComponent> target, double sourceRatio, IList<MotionEffectComponent> source)
        {
            var output = new List<MotionEffectComponent>();

            var axisToCheck = new HashSet<MotionAxis>(target.Select(c => c.MotionAxis));
            axisToCheck.UnionWith(source.Select(c => c.MotionAxis));

            var motionTargets = new HashSet<MotionTarget>(target.Select(c => c.MotionTarget));
            motionTargets.UnionWith(source.Select(c => c.MotionTarget));


            // Every target is paired with every axis seen anywhere. For example, if target holds
            // (T1, Pitch) and source holds (T2, Roll), the output has 4 components. A pair found
            // in neither list gets values 0, null scales, clamping on and no reversal.
            foreach (var motionTarget in motionTargets)
            {
                foreach (var axis in axisToCheck)
                {
                    // When a list holds duplicate entries for one pair, only the first entry is
                    // used.
                    var tgtEffect = target.FirstOrDefault(c => c.MotionAxis == axis && c.MotionTarget == motionTarget);
                    var sourceEffect = source.FirstOrDefault(c => c.MotionAxis == axis && c.MotionTarget == motionTarget);

                    // A missing side counts as 0. For example, at ratio 0.5 with only a source
                    // value of 10, the mixed value is 5.
                    var tgtValue = tgtEffect?.OutputValue ?? 0;
                    var srcValue = sourceEffect?.OutputValue ?? 0;
                    var tgtValueWithGain = tgtEffect?.OutputValueWithGain ?? 0;
                    var srcValueWithGain = sourceEffect?.OutputValueWithGain ?? 0;

                    var mixValue = Mix(sourceRatio, srcValue, tgtValue);
                    var mixValueWithGain = Mix(sourceRatio, srcValueWithGain, tgtValueWithGain);
                    // Settings fall back to the source component only when the target has none for
                    // this pair.
                    tgtEffect ??= sourceEffect;

                    var componentGain = new MotionEffectComponent(motionTarget, axis, 0, mixValue,

                        tgtEffect?.ScaleFromNegative,
                        tgtEffect?.ScaleToNegative,
                        tgtEffect?.ScaleFromPositive,
                        tgtEffect?.ScaleToPositive,
                        tgtEffect?.ClampOutput ?? true)
                    {
                        IsReversed = tgtEffect?.IsReversed ?? false,
                        OutputValueWithGain = mixValueWithGain,
                    };
                    output.Add(componentGain);
                }
            }
            return output;
        }

        private static double Mix(double sourceRatio, double srcValue, double tgtValue)
        {
            return srcValue * sourceRatio + tgtValue * (1 - sourceRatio);
        }
    }
}
