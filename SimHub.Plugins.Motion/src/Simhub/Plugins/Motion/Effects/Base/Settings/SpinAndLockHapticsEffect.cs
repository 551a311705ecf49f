/*
 * Computes a wheel spin-or-lock intensity from telemetry and turns it into haptic vibration on the
 * four corners. On key data frames, GetEffectValue picks a slip estimate from wheel speeds when
 * the game reports both wheel and ground speed, and otherwise compares wheel rotation rates; the
 * result is kept in lastvalue, which other calls reuse. Each path learns a baseline slip ratio
 * from moving averages that are fed only while not braking and not yawing fast, so only slip above
 * the car's usual level counts. Each path also adds terms for a slow or stopped wheel and for
 * wheelspin near standstill. GetMotionComponentsCore feeds the stored magnitude to four signal
 * generators and passes their signals to the geometry, scaled by the maximum output range and a
 * ground-speed boost.
 */
using GameReaderCommon;
using GameReaderCommon.Feedback;
using MathNet.Numerics;
using Simhub.Plugins.Motion.Settings;
using SimHub.Plugins.Motion.Contracts;
using SimHub.Plugins.Motion.Effects.Base.Settings;
using SimHub.Plugins.Motion.Effects.Implementations.UI;
using SimHub.Plugins.Motion.Geometry;
using SimHub.Plugins.Motion.Geometry.Composites;
using SimHub.Plugins.Motion.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using Vector = SimHub.Plugins.Motion.Geometry.Vector;

namespace SimHub.Plugins.Motion.Effects.Base.Settings;

public class SpinAndLockHapticsEffect : MotionEffectBase<SpinAndLockHapticsEffectSettings>
{
    public SpinAndLockHapticsEffect()
    {
        // The array is declared with four empty slots, so each corner's generator must be created
        // here before GetMotionComponentsCore selects over them.
        for (var i = 0; i < 4; i++)
            signalGenerators[i] = new();
    }

    #region Plugin Options

    public override string AxisIcon => "/SimHub.Plugins.Motion;component/Ressources/Icons/MotionHaptics.png";
    public override string Name => "Wheels spin and lock";
    public override string Description => "Simulate vibrations when wheels are spinning or locking";
    public override string Icon => SwitchIcon("TractionLoss.png", "FlightTractionLoss.png");
    public override Contracts.MotionCategory MotionCategory => Contracts.MotionCategory.Haptic;
    public override Control SettingsControl => new SpinAndLockHapticsEffectSettingsUI { SpinAndLockHapticsEffect = this };
    /// <summary>
    /// For example, Sensitivity 75 and MaxOutputRange 2 produce the label "75% &gt; 2.0".
    /// </summary>
    public override string RangeLabel => $"{Settings.Sensitivity:0}% > {Settings.MaxOutputRange:0.0}";

    #endregion

    #region Settings Logic

    /// <summary>
    /// Holds the last computed spin value so that non-key calls reuse it rather than recomputing.
    /// </summary>
    private double lastvalue = 0;
    private SignalGenerator[] signalGenerators = new SignalGenerator[4];
    private Dictionary<int, TaltaZa.Extensions.TimeMovingAverage> gearRatiosAverage = new();
    /// <summary>
    /// Baseline of the RPS gap ratio used by FromWheelsRPS; each of the three averages holds up to
    /// 500 samples over 20000 ms.
    /// </summary>
    readonly TaltaZa.Extensions.TimeMovingAverage movingAverage = new() { MaxSamples = 500, MaxTimeMs = 20000 };
    readonly TaltaZa.Extensions.TimeMovingAverage fontWSMovingAverage = new() { MaxSamples = 500, MaxTimeMs = 20000 };
    readonly TaltaZa.Extensions.TimeMovingAverage rearWSMovingAverage = new() { MaxSamples = 500, MaxTimeMs = 20000 };

    public override void ResetStatesCore()
    {
        movingAverage.Clear();
        fontWSMovingAverage.Clear();
        rearWSMovingAverage.Clear();
        lastvalue = 0;
        base.ResetStatesCore();
    }

    protected override IEnumerable<MotionEffectComponent> GetMotionComponentsCore(IMotionGeometry geometry, IMotionInputData data, SpinAndLockHapticsEffectSettings settings)
    {
        if (data.IsKeyData) // the uiUpdate also calls this method, so we need to make sure we take update tyres only on KeyData (symetric with wheelLock )
        {
            lastvalue = GetEffectValue(data);
        }

        var level = Math.Abs(lastvalue);

        // Maps Sensitivity from percent to a range of 2 down to 0. For example, 0% gives 2, 50%
        // gives 1 and 100% gives 0.
        var sensitivity = 2d - (settings.Sensitivity / 100 * 2);
        var left = signalGenerators.Select(i => i.GetSignal(settings.SignalGrain, level, sensitivity)).ToArray().ToArray();
        // Every corner gets the same signed value; only the generated signals in left are built
        // from the absolute level.
        var wheelsMagnitude = Enumerable.Repeat(lastvalue, 4).ToArray();
        var speedBoost = settings.GetBoost(data.GroundSpeed);
        return geometry.GetHapticsFromCorners(G2Actuators.HapticPattern.Mono, left, 1, settings.MaxOutputRange * speedBoost, true, wheelsMagnitude).ToList();
    }

    public override bool IsAvailableOnCurrentGame(FeedbackCapabilities feedbackCapabilities)
        => (feedbackCapabilities.WheelsRPS || feedbackCapabilities.WheelsSpeed) && feedbackCapabilities.GroundSpeed;

    protected override bool AvailableOnCurrentPlatform(MotionDevice motionDevice)
        => motionDevice?.Geometry is not GenericGeometryNull;

    private double GetEffectValue(IMotionInputData calibratedFeedback)
    {
        // Wheel speed is preferred when ground speed is also present, because the slip ratio in
        // FromWheelSpeed divides by ground speed.
        var features = FeedbackCapabilities;
        if (features.WheelsSpeed && features.GroundSpeed)
            return FromWheelSpeed(calibratedFeedback);
        if (features.WheelsRPS)
            return FromWheelsRPS(calibratedFeedback);
        return 0.0;
    }

    private double FromWheelSpeed(IMotionInputData calibratedFeedback)
    {
        fontWSMovingAverage.CheckLimits();
        rearWSMovingAverage.CheckLimits();

        var spin = 0.0;

        var feedbackWheelsSpeed = calibratedFeedback.WheelsSpeed.Min(i => Math.Abs(i));
        var maxFeedbackWheelsSpeed = calibratedFeedback.WheelsSpeed.Max(i => Math.Abs(i));
        // Below 2 units of ground speed the ratio is skipped, which keeps the division away from
        // zero; only the lock and standstill terms below can then raise spin.
        if (calibratedFeedback.GroundSpeed > 2)
        {
            var averageFront = calibratedFeedback.WheelsSpeed.Take(2).Average();
            var averageRear = calibratedFeedback.WheelsSpeed.Skip(2).Take(2).Average();
            // Relative difference between ground speed and the axle's mean wheel speed. For
            // example, ground 20 with a front average of 22 gives 2 / 20 = 0.1.
            var slipFront = (Math.Abs(calibratedFeedback.GroundSpeed - Math.Abs(averageFront))) / Math.Abs(calibratedFeedback.GroundSpeed);
            var slipRear = (Math.Abs(calibratedFeedback.GroundSpeed - Math.Abs(averageRear))) / Math.Abs(calibratedFeedback.GroundSpeed);
            // Samples are collected only when the brake is at most 0.1 and yaw change is under 1,
            // and only ratios below 0.5, so the baseline reflects normal rolling rather than
            // actual slip.
            if (calibratedFeedback.Brake <= 0.1 && calibratedFeedback.OrientationYawChangePerSecond < 1)
            {
                if (slipFront < 0.5)
                {
                    fontWSMovingAverage.Enqueue(slipFront);
                }
                if (slipRear < 0.5)
                {
                    rearWSMovingAverage.Enqueue(slipRear);
                }
            }

            // Until more than 10 samples exist, the baseline is 0.05. After that it is 110% of the
            // average rounded to two places, never below 0.05. An average of 0.1 gives 0.11, while
            // 0.03 gives 0.03 and so stays at 0.05.
            var averageRatioF = 0.05;
            if (fontWSMovingAverage.Count > 10)
                averageRatioF = Math.Max(0.05, Precision.Round(fontWSMovingAverage.CurrentAverage * 1.1, 2));

            var averageRatioR = 0.05;
            if (rearWSMovingAverage.Count > 10)
                averageRatioR = Math.Max(0.05, Precision.Round(rearWSMovingAverage.CurrentAverage * 1.1, 2));



            var spinF = TaltaZa.Extensions.MathExtensions.Offset(0.0, 1 - averageRatioF, Math.Max(slipFront - averageRatioF, 0), false);
            var spinR = TaltaZa.Extensions.MathExtensions.Offset(0.0, 1 - averageRatioR, Math.Max(slipRear - averageRatioR, 0), false);

            spin = Math.Max(spinF, spinR);
        }

        // The slowest wheel is nearly stopped, so this is treated as a lock, and the term is
        // driven by ground speed.
        if (feedbackWheelsSpeed < 1)
        {
            spin = Math.Max(spin, TaltaZa.Extensions.MathExtensions.Offset(1.0, 5.0, calibratedFeedback.GroundSpeed, true));
        }

        // Fast wheels with the car almost still are counted as wheelspin from a standstill.
        if (calibratedFeedback.GroundSpeed < 5 && maxFeedbackWheelsSpeed > 40)
        {
            spin = Math.Max(spin, TaltaZa.Extensions.MathExtensions.Offset(5.0, 80.0, maxFeedbackWheelsSpeed, true));
        }

        return spin;
    }

    private double FromWheelsRPS(IMotionInputData calibratedFeedback)
    {
        var wheelsRPS = calibratedFeedback.WheelsRPS.Min(i => Math.Abs(i));
        var maxWheelsRPS = calibratedFeedback.WheelsRPS.Max(i => Math.Abs(i));
        var gap = maxWheelsRPS - wheelsRPS;
        var spin = 0.0;

        movingAverage.CheckLimits();

        // The ratio of the gap to the fastest wheel's rate feeds the baseline, using the same
        // brake and yaw conditions as the wheel-speed path.
        if (maxWheelsRPS > 1)
        {
            var ratio = gap / maxWheelsRPS;
            if (!double.IsNaN(ratio) && ratio < 0.5 && calibratedFeedback.Brake <= 0.1 && calibratedFeedback.OrientationYawChangePerSecond < 1)
            {
                movingAverage.Enqueue(ratio);
            }
        }
        // we need to enqueue something so we don't have to wait N queue before the averaging is effective
        if (maxWheelsRPS > 1 && maxWheelsRPS - wheelsRPS > 2)
        {
            var ratio = gap / maxWheelsRPS;
            if (!double.IsNaN(ratio) && ratio < 0.5 && ratio > 0.001 && calibratedFeedback.Brake <= 0.1 && calibratedFeedback.OrientationYawChangePerSecond < 1)
            {
                movingAverage.Enqueue(ratio);
            }

            // Unlike the wheel-speed path, the baseline here has no 0.05 floor once more than 10
            // samples exist.
            var averageRatio = 0.05;
            if (movingAverage.Count > 10)
                averageRatio = Precision.Round(movingAverage.CurrentAverage * 1.1, 2);
            spin = TaltaZa.Extensions.MathExtensions.Offset(0.0, 1 - averageRatio, Math.Max(ratio - averageRatio, 0), false);
        }
        // A wheel below 0.1 revolutions per second is treated as locked, and the term is driven by
        // ground speed.
        if (wheelsRPS < 0.1)
        {
            spin = Math.Max(spin, TaltaZa.Extensions.MathExtensions.Offset(1.0, 5.0, calibratedFeedback.GroundSpeed, true));
        }

        if (calibratedFeedback.GroundSpeed < 5 && maxWheelsRPS > 5)
        {
            spin = Math.Max(spin, TaltaZa.Extensions.MathExtensions.Offset(5.0, 10.0, maxWheelsRPS, true));
        }

        return spin;
    }


    #endregion
}
