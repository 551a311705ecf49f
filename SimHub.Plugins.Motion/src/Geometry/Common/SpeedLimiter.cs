/*
 * Limits how fast each actuator displacement may change between frames, clipping steps above a
 * mm-per-second rate and counting each clipped value as a stroke spike hit. State carries across
 * calls: the first three calls after construction or Reset pass values through unchanged. After
 * that, each call compares against the output from two calls earlier over the summed time of the
 * last two frames.
 */
using System;
using System.Linq;

using SimHub.Plugins.Motion.Contracts;

namespace SimHub.Plugins.Motion.Geometry.Common;

public class SpeedLimiter
{
    private double lastDt;

    private double prevDt;

    private int inialized;

    public void Reset()
    {
        inialized = 0;
    }
    private double[] lastStrokeScaleDisplacements= new double[4];
    private double[] prevStrokeScaleDisplacements = new double[4];

    private void SizeLastStroke(int count)
    {
        if (lastStrokeScaleDisplacements == null || lastStrokeScaleDisplacements.Length != count)
        {
            lastStrokeScaleDisplacements = new double[count];
        }
        if (prevStrokeScaleDisplacements == null || prevStrokeScaleDisplacements.Length != count)
        {
            prevStrokeScaleDisplacements = new double[count];
        }
    }

    public double[] TruncateDisplacementsSpeed(double[] displacements, double actuatorsSpikeFilterMmPerSecond, double actuatorStroke, ITimeData timeData, GeometryLimitHitsCounter geometryLimitHitsCounter)
    {
        // A change in actuator count replaces both history arrays with zero-filled ones.
        SizeLastStroke(displacements.Length);
        var strokeScaleDisplacements = new double[displacements.Length];
        try
        {
            if (inialized > 2)
            {
                var moveDt = timeData.ClampedDtSeconds + lastDt;
                var scaleVelocity = actuatorsSpikeFilterMmPerSecond;
                // Converts the mm/s limit into normalized units, where the full stroke spans 2:
                // for example, 200 mm/s over 0.02 s on a 100 mm stroke allows a step of 0.08.
                var scaleVelocityByTime = scaleVelocity * moveDt / actuatorStroke * 2;

                for (int i = 0; i < strokeScaleDisplacements.Length; i++)
                {
                    var currentDisp = displacements[i];
                    var prevDisp = prevStrokeScaleDisplacements[i];
                    var diff = currentDisp - prevDisp;
                    // A clipped value moves exactly the allowed step toward the target.
                    if (Math.Abs(diff) > scaleVelocityByTime)
                    {
                        strokeScaleDisplacements[i] = prevDisp + Math.Sign(diff)*scaleVelocityByTime;
                        geometryLimitHitsCounter?.AddStrokeSpikeLimiterHit(timeData);
                    }
                    else
                    {
                        strokeScaleDisplacements[i] = currentDisp;
                    }
                }
            }
            else
            {
                strokeScaleDisplacements = displacements.ToArray();
            }

            return strokeScaleDisplacements;
        }
        finally
        {
            // Runs on every return, including pass-through calls, so prev receives the previous
            // output and last receives a copy of this one, making prev two calls old next time.
            inialized++;
            prevDt = lastDt;
            prevStrokeScaleDisplacements = lastStrokeScaleDisplacements;
            lastStrokeScaleDisplacements = strokeScaleDisplacements.ToArray();
            lastDt = timeData.ClampedDtSeconds;
        }
    }
}
