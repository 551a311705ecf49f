/*
 * Drives one surge actuator from the surge input axis. Before mixing, Premix can pull the axis
 * value toward front and rear bounds. In Update the value is speed-limited against the previous
 * frame, stored as floor or top motion compensation, and sent out as an actuator position scaled
 * to half the stroke. Every path gets the axis and the actuator from two overridable methods, and
 * lastPosition carries the last output from one Update call to the next.
 */
using System;
using System.Collections.Generic;
using System.Windows.Controls;
using SimHub.Plugins.Motion.Contracts;
using SimHub.Plugins.Motion.Core;
using SimHub.Plugins.Motion.Geometry.AxisLimiting;
using SimHub.Plugins.Motion.Models;
using SimHub.Plugins.Motion.Outputs.ActuatorOrdering;
using SimHub.Plugins.Motion.Setup.Review;
using static System.Math;

namespace SimHub.Plugins.Motion.Geometry.ExtraAxis.Surge;

public class SurgeAxis : MotionGeometryItemBase<SurgeAxisSettings>, IMotionExtraAxis
{
    public override bool IsPrimaryGeometry => false;

    public string VariantName => null;

    public override string PreviewIcon => "/SimHub.Plugins.Motion;component/Ressources/Icons/MotionSurge.png";

    public override string SettingsResume => $"Stroke {Settings.ActuatorStroke:0}mm";

    public override IEnumerable<ActuatorRole> GetOutputAxis()
    {
        yield return GetSurgeActuator();
    }

    public override IEnumerable<MotionAxis> GetInputMotionAxis(bool includeConversions = true, bool includeDirects = true)
    {
        yield return GetSurgeAxis();
    }

    /// <summary>
    /// Only the surge axis has a bound, half the stroke, because travel is measured both ways from
    /// the middle. Premix relies on this value being non-null.
    /// </summary>
    public override double? GetMotionAxisMaxValue(MotionAxis motionAxis)
    {
        var allAxis = GetSurgeAxis();

        if (motionAxis == allAxis)
        {
            // A 200mm stroke gives a bound of 100mm.
            return Settings.ActuatorStroke / 2d;
        }

        return null;
    }

    public override GeometryResult Update(ITimeData timeData, IMotionState state, SurgeAxisSettings currentSettings, IMotionInputData currentMotionInputData, MotionStateContext motionStateContext)
    {
        var axisResult = new GeometryResult();

        double val = 0;

        // Speed limiting runs on the raw axis value, so the compensation and the actuator output
        // both get the limited value.
        val = TruncateDisplacementsSpeed(currentSettings, state.GetAxis(GetSurgeAxis()), timeData.ClampedDtSeconds);

        FillMotionCompensation(axisResult, val);

        // Dividing by half the stroke maps mm onto roughly -1..1: with a 200mm stroke, 50mm
        // becomes 0.5.
        axisResult.SetAxisPosition(GetSurgeActuator(), currentSettings.ActuatorStroke, ActuatorMovementUnit.Mm, val / (currentSettings.ActuatorStroke / 2d), null);

        return axisResult;
    }

    protected virtual ActuatorRole GetSurgeActuator()
    {
        return ActuatorRole.SurgeAxis;
    }

    protected virtual MotionAxis GetSurgeAxis()
    {
        return MotionAxis.ExtraSurgeMm;
    }

    protected virtual void FillMotionCompensation(GeometryResult res, double axisVal)
    {
        // Surge that rotates with the platform is reported as top compensation; otherwise it is
        // reported as floor compensation.
        if (Settings.SurgeIsRotatingWithPlatform)
        {
            res.MotionCompensationTopSurgeAxis = axisVal;
        }
        else
        {
            res.MotionCompensationFloorSurgeAxis = axisVal;
        }
    }

    public SurgeAxis()
    {
        // Stroke is registered as a required setup review item, and Update uses it as the scale
        // for the output.
        ReviewManager.Register(ReviewKey.Actuators_Stroke, ReviewDefaultBehaviour.Required);
    }

    /// <summary>
    /// Output of the previous TruncateDisplacementsSpeed call. It starts at 0, so the first frames
    /// move out from the centre at the limited speed.
    /// </summary>
    private double lastPosition = 0.0d;

    private double TruncateDisplacementsSpeed(SurgeAxisSettings currentSettings, double position, double timeDeltaSeconds, Action onLimitHit = null)
    {
        // The time step is held to 2..10 ms so that one very long or very short frame cannot make
        // the allowed step huge or tiny.
        timeDeltaSeconds = Min(Max(timeDeltaSeconds, 0.002d), 0.010d);
        // This is the allowed step in mm for this frame. At 500 mm/s and a 16 ms frame, the step
        // is clamped to 10 ms, giving 5mm.
        var threshold = (currentSettings.ActuatorsSpikeFilterMmPerSecond * timeDeltaSeconds);

        double res = 0.0;
        try
        {
            var toTest = position;
            var lastP = lastPosition;

            var delta = toTest - lastP;
            if (Math.Abs(delta) > threshold)
            {
                // Moves exactly one threshold toward the target. Going from 0 toward 12 with a 5mm
                // threshold gives 5, and later frames close the rest of the gap.
                res = lastP + Sign(delta) * threshold;

                if (onLimitHit != null)
                {
                    onLimitHit();
                }
            }
            else
            {
                res = toTest;
            }
        }
        finally
        {
            // Storing the result in finally keeps lastPosition equal to the value that was
            // returned.
            lastPosition = res;
        }

        return res;
    }

    public override Control SettingsControl => new SurgeAxisSettingsEditor { SurgeAxis = this };

    public override string Name => "Surge";

    public IMotionState Premix(ITimeData timeData, IMotionState state)
    {
        // With bounds easing on, half the stroke becomes the default bound; with it off, only the
        // enabled front or rear limits apply.
        state = Limit(Settings, state, Settings.BoundsEasing
            ? GetMotionAxisMaxValue(GetSurgeAxis())!.Value
            : null);

        return state;
    }

    private IMotionState Limit(SurgeAxisSettings settings, IMotionState state, double? defaultBound)
    {
        // Works on a copy, so the incoming state is not changed.
        var stateToLimit = new MotionState(state);
        var axis = GetSurgeAxis();
        // Positive values use the front limit; zero and negative values use the rear limit.
        if (stateToLimit.GetAxis(axis) > 0)
        {
            if (settings.FrontSurgeLimit.Enabled)
            {
                // When both bounds exist, the tighter of the default bound and the user limit
                // wins. With no default bound, MaxValue leaves the user limit as it is.
                var frontBound = Min(defaultBound ?? double.MaxValue, settings.FrontSurgeLimit.Limit);
                stateToLimit.SetAxis(axis, AxisLimitingHelper.ScaleMedium(frontBound, stateToLimit.GetAxis(axis)));
            }
            else if (defaultBound.HasValue)
            {
                stateToLimit.SetAxis(axis, AxisLimitingHelper.ScaleMedium(defaultBound.Value, stateToLimit.GetAxis(axis)));
            }
        }
        else
        {
            if (settings.RearSurgeLimit.Enabled)
            {
                var rearBound = Min(defaultBound ?? double.MaxValue, settings.RearSurgeLimit.Limit);
                stateToLimit.SetAxis(axis,
                    AxisLimitingHelper.ScaleMedium(rearBound, stateToLimit.GetAxis(axis)));
            }
            else if (defaultBound.HasValue)
            {
                stateToLimit.SetAxis(axis, AxisLimitingHelper.ScaleMedium(defaultBound.Value, stateToLimit.GetAxis(axis)));
            }
        }

        return stateToLimit;
    }

    public override void ResetSetupWarnings()
    {
    }

    public override void ResetStatesBeforeStarting()
    {
    }
}
