/*
 * Smooths every motion axis of a MotionState in place and keeps one AccelerationSmoothing per axis
 * across calls, so the filter carries memory from frame to frame. The factor, in percent, goes
 * through Sigmoid to give alpha, and each axis value is replaced by its smoothed value with 1 -
 * alpha as the weight of the new sample. A factor of zero or less leaves the state untouched and
 * the stored smoothers as they were.
 */
using SimHub.Plugins.Motion.Contracts;
using SimHub.Plugins.Motion.Models;
using System;
using System.Collections.Generic;

namespace SimHub.Plugins.Motion.Effects.Filters
{
    internal class FilterBasicSmoothingMotionState
    {
        private readonly EnumArrayFixed<MotionAxis, AccelerationSmoothing> _smoothers
            = new EnumArrayFixed<MotionAxis, AccelerationSmoothing>();

        public void Process(double factor, MotionState motionState)
        {
            if (factor > 0)
            { 
                // Example: factor 50 gives 0.5^0.05 ≈ 0.966, so each new sample carries only about
                // 3.4% weight and higher factors smooth harder.
                double alpha = AccelerationSmoothing.Sigmoid(factor / 100.0);

                IReadOnlyList<MotionAxis> axes = MotionAxisExtensions.GetMotionAxes();
                for (int i = 0; i < axes.Count; ++i)
                {
                    MotionAxis axis = axes[i];
                    double value = motionState.GetAxis(axis);

                    AccelerationSmoothing? smoother = _smoothers[axis];

                    // Lazy initialization once per axis
                    if (smoother is null)
                    {
                        // Seeding with the first value makes the first output equal the input
                        // instead of ramping up from zero.
                        smoother = new AccelerationSmoothing(value);
                        _smoothers[axis] = smoother;
                    }
                    
                    double newVal = smoother.SmoothAcceleration(1.0 - alpha, value);
                   
                    motionState.SetAxis(axis, newVal);
                }
            }
        }
    }
}
