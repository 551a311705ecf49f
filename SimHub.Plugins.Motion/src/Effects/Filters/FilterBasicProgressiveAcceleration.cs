/*
 * Eases each component's output toward its incoming value with a follower whose speed can change
 * only by a bounded amount per second. One follower is kept for each target and axis pair and
 * persists between calls. Turning the filter off discards them all, so on the next active frame
 * each follower starts on the incoming value. Values are divided by the component's larger scale
 * limit before smoothing and multiplied back afterward, so the acceleration setting acts on a
 * normalized range.
 */
using log4net;
using log4net.Core;
using Newtonsoft.Json;
using Newtonsoft.Json.Bson;
using Newtonsoft.Json.Serialization;
using SimHub.Plugins.Motion.Contracts;
using SimHub.Plugins.Motion.Models;
using SimHub.Motion;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using TaltaZa.Extensions;

namespace SimHub.Plugins.Motion.Effects.Filters
{
    internal class FilterBasicProgressiveAcceleration
    {
        private Dictionary<(MotionTarget, MotionAxis), SmoothFollow> _smoothers = new();

        public class SmoothFollow
        {
            // Public configuration
            public double MaxSpeed { get; set; } = 10.0;
            public double Acceleration { get; set; } = 2.0;
            public double AccelerationTimeIncrement { get; set; } = 0.002f;

            // Internal state
            private bool positionInitialized = false;
            private double position;
            private double velocity;
            private double target;
            private double currentaccelerationincrement;
            private double direction;

            public SmoothFollow()
            {
                velocity = 0.0;
            }

            public void SetTarget(double newTarget)
            {
                target = newTarget;
            }

            /// <summary>
            /// Moves the position toward the target: the speed grows by at most Acceleration per
            /// second (and MaxSpeed), and drops in time to stop on the target without passing it.
            /// </summary>
            public double Update(double dt, double newTarget)
            {
                SetTarget(newTarget);
                // The first update jumps straight to the target with no motion, so a new axis
                // never ramps in from zero.
                if (!positionInitialized)
                {
                    position = target;
                    velocity = 0;
                    positionInitialized = true;
                    return position;
                }
                var diff = target - position;
                direction = Math.Sign(diff);
                // This is the highest speed from which braking at Acceleration still stops within
                // the remaining gap (v² = 2ad). With Acceleration 2 and a gap of 1 it is 2, and it
                // shrinks as the target nears.
                var stopSpeed = Math.Sqrt(2 * Acceleration * Math.Abs(diff));
                var desired = direction * Math.Min(MaxSpeed, stopSpeed);
                var maxChange = Acceleration * dt;
                // The velocity moves toward the desired speed by at most Acceleration × dt per
                // update, in either direction.
                velocity += Math.Max(-maxChange, Math.Min(maxChange, desired - velocity));
                position += velocity * dt;
                // Reaching or passing the target zeroes or flips the sign of the remaining gap.
                // The position is then pinned to the target and the velocity cleared, so it does
                // not oscillate around the target.
                if (Math.Sign(target - position) != direction)
                {
                    position = target;
                    velocity = 0;
                }
                return position;
            }

            public double GetPosition() => position;
            public double GetVelocity() => velocity;
        }

        public IList<MotionEffectComponent> Process(double dtS,
            IAccelerationEffectSettings settings,
            IList<MotionEffectComponent> components)
        {

            if (!settings.AccelerationFilter.IsFilterActive)
            {
                _smoothers.Clear();
                return components;
            }

            var acceleration = settings.AccelerationFilter.Acceleration / 100.0;
            var accelerationTimeIncrement = settings.AccelerationFilter.AccelerationTimeIncrement;

            List<MotionEffectComponent> result = new(components.Count);

            var componentsCount = components.Count;
            for (var index = 0; index < componentsCount; index++)
            {
                var component = components[index];
                // The divider is the larger of the two scale limits, never below 1. With
                // ScaleFromPositive 200 and ScaleFromNegative 150, an output of 150 is smoothed as
                // 0.75.
                var divider = Math.Max(Math.Max(component.ScaleFromPositive ?? 0, component.ScaleFromNegative ?? 0), 1.0);
                var smoother = _smoothers.GetOrAdd((component.MotionTarget, component.MotionAxis),
                    () => new SmoothFollow());
                // Speed is left unbounded, so only the acceleration limit shapes the motion.
                smoother.MaxSpeed = double.MaxValue;
                smoother.Acceleration = acceleration;
                smoother.AccelerationTimeIncrement = accelerationTimeIncrement;

                var smoothedValue = smoother.Update(dtS, component.OutputValue / divider) * divider;

                result.Add(new MotionEffectComponent(component, smoothedValue));
            }

            return result;
        }
    }
}
