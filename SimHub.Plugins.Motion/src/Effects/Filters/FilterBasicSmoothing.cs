/*
 * Smooths each component's output with one stateful smoother per target and axis pair, created on
 * first use with an initial value of 0. When Smoothing is zero or below, the components pass
 * through unchanged and existing smoothers keep their state. Otherwise each component is replaced
 * in place in the caller's list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SimHub.Plugins.Motion.Contracts;
using SimHub.Plugins.Motion.Models;
using TaltaZa.Extensions;

namespace SimHub.Plugins.Motion.Effects.Filters
{
    internal class FilterBasicSmoothing
    {
        private readonly Dictionary<(MotionTarget, MotionAxis), AccelerationSmoothing> _smoothers = new();

        public IList<MotionEffectComponent> Process(ISmoothingEffectSettings smoothingEffectSettings, IList<MotionEffectComponent> components)
        {
            if (smoothingEffectSettings.Smoothing > 0)
            {
                var acceleration = AccelerationSmoothing.Sigmoid(Math.Min(99, smoothingEffectSettings.Smoothing) / 100);

                for (int i = 0; i < components.Count; i++)
                {
                    var component = components[i];
                    var smoother = _smoothers.GetOrAdd((component.MotionTarget, component.MotionAxis), () => new AccelerationSmoothing(0));
                    var value = smoother.SmoothAcceleration(1.0 - acceleration, component.OutputValue);

                    components[i] = new MotionEffectComponent(component, value);
                }
            }

            return components;
        }

        /// <summary>
        /// Swaps in a fresh smoother seeded with initialValue, discarding that pair's previous
        /// state.
        /// </summary>
        public void Reset(MotionTarget target, MotionAxis motionAxis, double initialValue)
        {
            _smoothers[(target, motionAxis)] = new AccelerationSmoothing(initialValue);
        }
    }
}
