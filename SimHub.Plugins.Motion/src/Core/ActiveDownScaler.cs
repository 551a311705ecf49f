/*
 * Scales a set of normalized values by one shared factor so that their peak stays within a safety
 * range. ScaleMe takes the largest absolute value and adds a margin. It feeds that value to a
 * SignalFollower, whose speed depends on its own position, and snaps the follower up whenever it
 * lags below the current peak. The factor is AxisLimitingHelper.ScaleWithRange divided by the
 * tracked peak, rounded to five decimals, and is kept in LastScaleUsed. The follower keeps its
 * state between calls, so each result depends on the earlier calls.
 */
using SimHub.Plugins.Motion.Contracts;
using System;


using System.Linq;
using static SimHub.Plugins.Motion.Core.ContinuousAngleTracker;

namespace SimHub.Plugins.Motion.Core
{
    public class ActiveDownScaler
    {
        public double LastScaleUsed { get; private set; } = 1;

        public double LastWantedScale { get; private set; } = 1;

        public double LastMax { get; private set; } = 1;

        public double LastMaxWithHeadroom { get; private set; } = 1;

        /// <summary>
        /// Tracks the peak that the scale is computed from. The constructor places it at 0.5.
        /// </summary>
        private SignalFollower SmoothFollow = new SignalFollower(0, 0);

        public ActiveDownScaler()
        {
            SmoothFollow.SetPosition(0.5, true);
        }

        public double ScaleMe(double value, double maxValue, ITimeData timeData, double safetyRangePercent = 0.1)
        {
            return ScaleMe(new double[] { value / maxValue }, timeData, safetyRangePercent)[0] * maxValue;
        }
        public double[] ScaleMe(double[] values, ITimeData timeData, double safetyRangePercent = 0.1, double predictionPercent = 0, double overEstimate = 0.04)
        {
            double max = 0.0;
            for (int i = 0; i < values.Length; i++)
            {
                double value = Math.Abs(values[i]);
                if (value > max)
                {
                    max = value;
                }
            }
            LastMax = max;

            max += overEstimate;

            // Positions below 1 are raised to 1 before mapping, so while the tracked peak is under
            // full range the follower runs at its base values 0.4 and 0.15.
            double curveAdapt = TaltaZa.Extensions.MathExtensions.Map(Math.Max(1, SmoothFollow.GetPosition()), 1, 2, 1, 2);

            // SIGNAL FOLLOWER 
            SmoothFollow.MaxVelocity = (float)(0.4f * curveAdapt);
            SmoothFollow.Update((float)(max * (1 + predictionPercent)), (float)timeData.ClampedDtSeconds, 0.15f / (float)curveAdapt);

            // Forces the follower up to the current peak at once, so only the decline is smoothed
            // and a sudden peak is scaled on this same call.
            if (SmoothFollow.GetPosition() < max)
            {
                SmoothFollow.SetPosition(max, false);
            }

            // SCALING
            float adjustedMax = (float)SmoothFollow.GetPosition();
            double scale = 1;
            // With a tracked peak of zero the scale stays at 1, which avoids dividing by zero.
            if (adjustedMax > 0)
            {
                scale = Math.Round(SimHub.Plugins.Motion.Geometry.AxisLimiting.AxisLimitingHelper.ScaleWithRange(safetyRangePercent, 1, adjustedMax) / adjustedMax, 5);
            }

            LastScaleUsed = scale;

            double[] target = new double[values.Length];
            for (int i = 0; i < values.Length; i++)
            {
                target[i] = values[i] * scale;
            }

            return target;
        }

        public void Reset()
        {
            LastScaleUsed = 1;
            // Only the reported scales are reset. The follower keeps its position, so the next
            // ScaleMe continues from the peak it was tracking.
            LastWantedScale = 1;
        }
    }
}
