/*
 * Turns telemetry into a traction-loss angle for a motion effect on each frame. `GetTLAngle` takes
 * a raw angle and bounds from `GetTLAngleInternal` and passes the angle through washout. It may
 * shrink the bounds by dynamic range compression, then may limit how fast the output moves with a
 * signal follower. The follower, the sliding max window, the yaw sample queue and the moving
 * average keep state between calls, so each result depends on the earlier calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GameReaderCommon;
using SimHub.Plugins.Motion.Contracts;
using SimHub.Plugins.Motion.Effects.Base.Settings;
using SimHub.Plugins.Motion.Effects.Filters;
using SimHub.Plugins.Motion.Geometry;
using TaltaZa.Extensions;

namespace SimHub.Plugins.Motion.Effects.Implementations.Helpers;

public partial class TractionLossEffectHelper
{
    /// <summary>
    /// Throws on unequal lengths, otherwise adds the products of matching pairs; [1,2] and [3,4]
    /// give 11.
    /// </summary>
    private static double DotProduct(double[] vector1, double[] vector2)
    {
        if (vector1.Length != vector2.Length)
        {
            throw new ArgumentException("Vectors must have the same length");
        }

        double acc = 0;
        for (int i = 0; i < vector1.Length; i++)
        {
            acc += vector1[i] * vector2[i];
        }
        return acc;
    }

    /// <summary>
    /// Gives the Euclidean length; [3,4] gives 5.
    /// </summary>
    private static double Magnitude(double[] vector)
    {
        double sumOfSquares = 0;
        foreach (var v in vector)
        {
            sumOfSquares += v * v;
        }
        return Math.Sqrt(sumOfSquares);
    }

    SignalFollower SignalFollower = new SignalFollower(0.5, 10);
    /// <summary>
    /// Holds recent absolute output values, which set how much the follower is slowed.
    /// </summary>
    MaxSlidingWindow msw = new MaxSlidingWindow();
    
    /// <summary>
    /// Pairs of time in ms and yaw in degrees, capped at 15 entries.
    /// </summary>
    Queue<KeyValuePair<double, double>> _yawqueue = new Queue<KeyValuePair<double, double>>();
    TaltaZa.Extensions.TimeMovingAverageMotion tmo2 = new TimeMovingAverageMotion()
    {
        MaxTimeMs = 200
    };

    public (double angle, EffectBounds bounds, double angleBeforeRange, double velocityMaxRangeReductionRatio) GetTLAngle(
        ITimeData time, bool directMode, IMotionInputData data, ITractionLossEffectSettings settings, FilterBasicWashout washout,
        AxisCapabilities axisCapabilities)
    {
        // These are reset on every call because the range reduction below multiplies them; without
        // the reset the reductions would compound frame after frame. A `ControlledVelocity` of 50
        // gives a max velocity of 0.5.
        SignalFollower.Acceleration = 20;
        SignalFollower.Deceleration = 20;
        SignalFollower.MaxVelocity = (settings.ControlledVelocity / 100);

        var carA = GetTLAngleInternal(directMode, data, settings, axisCapabilities);
        var bounds = carA.bounds;
        // Keeps the angle from before washout and compression for the caller.
        var angleBeforeRange = carA.angle;
        carA.angle = washout.Process(settings, carA.angle, bounds);

        if (settings.EnableDynamicRangeCompression)
        {
            if ((settings as MotionEffectSettingsBase)?.Effect is IDynamicRangeCompressionEffect effect)
            {
                if(effect.DynamicRangeCompressionHelper != null)
                    bounds = effect.DynamicRangeCompressionHelper.Compute(settings,
                        carA.angle, data.TimeData, bounds);
            }
        }

        if (settings.EnableControlledVelocity)
        {
            // Caps the magnitude at 1.2 times the positive input range and keeps the sign; with a
            // range of 10, -15 becomes -12.
            var adjusted = Math.Min(Math.Abs(carA.angle), 1.2 * bounds.MaxInputRangePositive) * Math.Sign(carA.angle);
            double reduction = 0;
            if (settings.EnableControlledVelocityMaxRangeReduction)
            {
                var currentmax = msw.Max;
                // A larger recent maximum slows the follower; a 40% setting and an offset of 0.5
                // give 1 - 0.4 × 0.25 = 0.9.
                reduction = 1.0 - (settings.ControlledVelocityMaxRangeReduction / 100)
                    * Math.Pow(currentmax.Offset( 0, 0.7, true), 2);
                SignalFollower.MaxVelocity *= reduction;
                SignalFollower.Acceleration *= reduction;
                SignalFollower.Deceleration *= reduction;
            }
            // The follower works on the angle divided by the positive range, and the next line
            // scales its position back.
            SignalFollower.Update(adjusted / bounds.MaxInputRangePositive, time.ClampedDtSeconds);
            var latest = SignalFollower.GetPosition() * bounds.MaxInputRangePositive;
            if (settings.EnableControlledVelocityMaxRangeReduction)
            {
                // The window is fed only while the reduction is on, so its maximum reflects only
                // reduced output.
                msw.Add(time.ClampedDtSeconds, Math.Abs(latest));
            }
            // `reduction` stays 0 when the max-range reduction is off.
            return (latest, bounds, angleBeforeRange
                , reduction);
        }

        return (carA.angle, bounds, angleBeforeRange, 0);
    }

    private (double angle, EffectBounds bounds) GetTLAngleInternal(bool directMode, IMotionInputData data, ITractionLossEffectSettings settings, AxisCapabilities capabilities)
    {
        if (directMode)
        {
            // Direct mode returns the game's own traction-loss value with its sign flipped, with
            // no speed gating.
            return ( -data.DirectTractionLoss, settings.TractionLossRange.GetBounds(capabilities));
        }
        double angle = 0;
        if (settings.TractionLossMode == TractionLossMode.TractionLoss)
        {
            double yawRateDiff = 0;
            if(settings.UseLowSpeedYawRateDirectionCompensation && data.OrientationYawDegrees != 0)
                yawRateDiff = EstimateYawDiff(data, yawRateDiff);
            double innerAngle = 0;
            // Slip is computed only above 5 ground speed and with positive forward velocity;
            // otherwise the angle stays 0.
            if ((data.GroundSpeed > 5f || directMode) && data.LocalVelocityForward > 0)
            {
                if (Math.Abs(data.LocalVelocityLateral) > 0.0f || data.LocalVelocityForward > 0)
                {
                    innerAngle = GetTLAngle(data);

                    if (settings.UseLowSpeedYawRateDirectionCompensation && data.OrientationYawDegrees != 0)
                    {
                        // Sensibility 0 to 100 is mapped onto a divisor from 15 to 5, so higher
                        // sensibility gives a larger yaw-based angle.
                        var yawDataAngle = -yawRateDiff / (settings.YawRateSensibility.Map(0.0, 100.0, 15.0, 5.0, true));
                        var hsFactor = 1.0 - MathExtensions.Offset(15, 30, data.LocalVelocityForward, true);
                        // `hsFactor` weights the yaw-based angle against the slip angle; it falls
                        // as forward speed moves through 15 to 30.
                        innerAngle = innerAngle * (1.0 - hsFactor) + yawDataAngle * hsFactor;
                    }

                    // Dirt games fade the angle in over ground speed 5 to 150 instead of 5 to 30.
                    if (settings.Effect.ParentProfile.TargetGameFamily == GameFamily.Dirt)
                    {
                        angle = MathExtensions.Offset(5, 150, data.GroundSpeed, true)
                                * innerAngle;
                    }
                    else
                    {
                        angle = MathExtensions.Offset(5, 30, data.GroundSpeed, true)
                            * innerAngle;
                    }
                }
            }

            return (angle, settings.TractionLossRange.GetBounds(capabilities));
        }

        {
            // Velocity mode uses speed-scaled lateral velocity, which is zero at 5 or below, and
            // the velocity range bounds.
            double lateral = 0;
            if (data.GroundSpeed > 5)
            {
                lateral = MathExtensions.Offset(5, 30, data.GroundSpeed, true)
                          * data.LocalVelocityLateral;
            }
            return (lateral, settings.VelocityRange.GetBounds(capabilities));
        }

    }

    double EstimateYawDiff(IMotionInputData data, double currentYawDiff)
    {
        if (data.OrientationYawDegrees != 0.0f)
        {
            // Only key-data frames add samples; other frames reuse the queued ones.
            if (data.IsKeyData)
            {
                _yawqueue.Enqueue(new KeyValuePair<double,double>(data.TimeData.TimeMs,data.OrientationYawDegrees));
            }

            while (_yawqueue.Count > 15)
            {
                _yawqueue.Dequeue();
            }

            if (_yawqueue.Any())
            {
                var first = _yawqueue.First();
                var last = _yawqueue.Last();
                // Distinct timestamps are needed to divide; 3° over 150 ms gives 20°/s.
                if (first.Key < last.Key)
                {
                    var diff = (GeometryUtilities.AnglesDifference(first.Value, last.Value)) / (last.Key - first.Key) * 1000;
                    tmo2.Enqueue(diff, data.TimeData.TimeMs / 1000);
                }
            }
            // The moving average is returned even when no new rate was added.
            currentYawDiff = tmo2.CurrentAverage;
            // Publishes the estimate as the plugin property "YawDiff".
            PluginManager.Instance.AddProperty<double>("YawDiff", typeof(MotionPlugin), currentYawDiff);
            PluginManager.Instance.SetPropertyValue("YawDiff", typeof(MotionPlugin), currentYawDiff);

        }
        return currentYawDiff;
    }

    /// <summary>
    /// π radians gives 180.
    /// </summary>
    static double RadiansToDegrees(double radians)
    {
        return radians * (180.0 / Math.PI);
    }
}
