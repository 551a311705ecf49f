/*
 * Smooths each axis of a motion state with its own exponential smoother, created the first time
 * that axis appears and kept across calls, so each axis continues from its last output; the
 * returned state is new and holds only the input's axes.
 */
using System.Collections.Generic;
using SimHub.Plugins.Motion.Contracts;
using SimHub.Plugins.Motion.Models;
using TaltaZa.Extensions;

namespace SimHub.Plugins.Motion.Core
{
    public class MotionStateSmoother
    {
        private Dictionary<MotionAxis, ExponentialAxisSmoother> smoothers = new Dictionary<MotionAxis, ExponentialAxisSmoother>();


        public IMotionState Smooth(IMotionState motionState, double currentTime, double smoothingFactor)
        {
            var buffer = new MotionState();

            foreach (var axisValue in motionState.GetAllAxis())
            {
                var smoother = smoothers.GetOrAdd(axisValue.Key, () => new ExponentialAxisSmoother(0.1f), false);
                // The factor is doubled here and then clamped to 0..1 inside the smoother: 0.25
                // becomes 0.5, and any factor of 0.5 or more passes the input through unchanged.
                smoother.SetFactor(smoothingFactor * 2);

                buffer.SetAxis(axisValue.Key, smoother.SmoothValue(axisValue.Value, currentTime));
            }

            return buffer;
        }
    }
}
