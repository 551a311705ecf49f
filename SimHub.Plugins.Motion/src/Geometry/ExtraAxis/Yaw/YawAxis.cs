/*
 * Drives the yaw axis from the motion state's ExtraYawDegrees value. Premix optionally scales that
 * value to the configured limit. Update limits how fast it can change per call, maps it to an
 * output value for the YawAxis actuator role, and fills the motion compensation fields.
 * lastPosition carries the rate-limited angle from one Update call to the next, and
 * ResetStatesBeforeStarting sets it back to zero. When yaw is unlimited and its limit is off, the
 * input is tracked relative to lastPosition through the shortest angular delta, and the output is
 * mapped cyclically according to the chosen convention.
 */
using SimHub.Plugins.Motion.Contracts;
using SimHub.Plugins.Motion.Core;
using SimHub.Plugins.Motion.Geometry.AxisLimiting;
using SimHub.Plugins.Motion.Geometry.Common;
using SimHub.Plugins.Motion.Models;
using SimHub.Plugins.Motion.Outputs.ActuatorOrdering;
using SimHub.Plugins.Motion.Setup.Review;
using SimHub.Plugins.SettingsBuilderModule;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;

namespace SimHub.Plugins.Motion.Geometry.ExtraAxis.Yaw;

public class YawAxis : MotionGeometryItemBase<YawAxisSettings>, IMotionExtraAxis, IAbstractSerialize
{
    private double lastPosition;

    #region Constructors

    public YawAxis()
    {
        // Registers the actuator stroke review entry as required as soon as the axis is
        // constructed.
        ReviewManager.Register(ReviewKey.Actuators_Stroke, ReviewDefaultBehaviour.Required);
    }

    #endregion

    #region Properties

    public override bool IsPrimaryGeometry => false;
    public string? VariantName => null;
    public override string Name => "Yaw";

    public override string PreviewIcon => "/SimHub.Plugins.Motion;component/Ressources/Icons/MotionYaw.png";

    public override string SettingsResume =>
        Settings.UnlimitedYaw
            ? $"Unlimited ({(Settings.UnlimitedYawOutputConvention == UnlimitedYawOutputConvention.SignedNormalized ? "−180°…+180°" : "0°…360°")} cyclic)"
            : $"Range {Settings.AxisRangeDegrees:0.#}°";

    public override System.Windows.Controls.Control SettingsControl =>
        new YawAxisSettingsEditor {
            Axis = this
        };

    #endregion

    #region Actions

    public override IEnumerable<ActuatorRole> GetOutputAxis()
    {
        yield return ActuatorRole.YawAxis;
    }

    public override IEnumerable<MotionAxis> GetInputMotionAxis(bool includeConversions = true,
        bool includeDirects = true)
    {
        yield return MotionAxis.ExtraYawDegrees;
    }

    public override double? GetMotionAxisMaxValue(MotionAxis motionAxis)
    {
        // Unlimited yaw reports 180; otherwise half the configured range is reported, so a 180°
        // range gives 90.
        if (motionAxis == MotionAxis.ExtraYawDegrees)
            return Settings.UnlimitedYaw ? 180 : Settings.AxisRangeHalfDegrees;

        return null;
    }

    public override GeometryResult Update(ITimeData timeData, IMotionState state, YawAxisSettings currentSettings,
        IMotionInputData currentMotionInputData, MotionStateContext motionStateContext)
    {
        GeometryResult result = new();
        // Rate-limits the raw yaw angle and updates lastPosition as a side effect.
        var yawDegrees = TruncateDisplacementSpeed(currentSettings, state.ExtraYawDegrees, timeData.ClampedDtSeconds);

        // In limited mode the angle is divided by half the range; for example, 45° on a 180° range
        // gives 0.5.
        var yawOutput = currentSettings.UnlimitedYaw
            ? GetUnlimitedOutputValue(yawDegrees, currentSettings.UnlimitedYawOutputConvention)
            : yawDegrees / currentSettings.AxisRangeHalfDegrees;
        // Unlimited mode reports a full 360° of travel; otherwise the configured range is
        // reported.
        result.SetAxisPosition(ActuatorRole.YawAxis,
            currentSettings.UnlimitedYaw ? 360 : currentSettings.AxisRangeDegrees, ActuatorMovementUnit.Degrees,
            yawOutput);
        result.MotionCompensationHasDedicatedYaw = true;
        // Compensation is flagged as unlimited only when yaw is unlimited and YawLimit is
        // disabled.
        result.MotionCompensationDedicatedYawUnlimited = currentSettings.IsContinuousYawEnabled;
        result.MotionCompensationFloorYawAxis = yawDegrees;
        result.MotionCompensationFloorYawAxisRotationCenter = GetMotionCompensationPivot(currentSettings);
        return result;
    }

    private static double GetUnlimitedOutputValue(double angle, UnlimitedYawOutputConvention convention)
    {
        // SignedNormalized passes the angle through GeometryHelpers.NormalizeAngleTo180 and scales
        // the result by 1/180.
        if (convention == UnlimitedYawOutputConvention.SignedNormalized)
            return GeometryHelpers.NormalizeAngleTo180(angle) / 180;

        // C# % keeps the sign of the dividend, so a negative result is shifted up by 360. For
        // example, -90 becomes 270, then 270/180 - 1 = 0.5; an angle of 0 maps to -1 and 180 maps
        // to 0.
        var positive = angle % 360;
        if (positive < 0) positive += 360;
        return positive / 180 - 1;
    }

    public IMotionState? Premix(ITimeData timeData, IMotionState state)
    {
        // With unlimited yaw and no limit, the incoming state is returned as is, with no scaling.
        if (Settings.UnlimitedYaw && !Settings.YawLimit.Enabled)
            return state;
        // The scaling is written to a new MotionState built from state, not to the state passed
        // in.
        var result = new MotionState(state);

        var limit = GetMotionAxisMaxValue(MotionAxis.ExtraYawDegrees);
        var original = result.ExtraYawDegrees;
        // When enabled, the smaller of the axis maximum and YawLimit.Limit is used. For example, a
        // 120° range gives 60, and with a limit of 90 the value 60 is passed to ScaleMedium.
        if (Settings.YawLimit.Enabled)
            result.ExtraYawDegrees = AxisLimitingHelper.ScaleMedium(Math.Min(limit ?? double.MaxValue, Settings.YawLimit.Limit), original);
        else if (limit.HasValue)
            result.ExtraYawDegrees = AxisLimitingHelper.ScaleMedium(limit.Value, original);

        return result;
    }

    public override void ResetSetupWarnings()
    {
    }

    public override void ResetStatesBeforeStarting()
    {
        lastPosition = 0;
    }

    private double TruncateDisplacementSpeed(YawAxisSettings settings, double position, double timeDeltaSeconds)
    {
        // dt is clamped to the range 0.002 to 0.01 s, so at the default 180°/s each call may move
        // between 0.36° and 1.8°.
        timeDeltaSeconds = Math.Min(Math.Max(timeDeltaSeconds, 0.002), 0.01);
        if (settings.IsContinuousYawEnabled)
            position = lastPosition + GeometryHelpers.ShortestAngularDelta(position, lastPosition);
        // Worked example: 180°/s × 0.01 s = 1.8°. A requested jump of 5° from lastPosition is cut
        // to lastPosition + 1.8.
        var vmax = settings.ActuatorsSpikeFilterDegreesPerSecond * timeDeltaSeconds;
        var delta = position - lastPosition;
        if (Math.Abs(delta) > vmax) // relative position to lastPosition is bigger than what is physically possible, so we truncate it.
            position = lastPosition + Math.Sign(delta) * vmax;

        // Stored so that the next call measures its step from this limited value.
        lastPosition = position;
        return position;
    }

    /// <summary>
    /// Maps the seat-to-pivot offsets onto the rotation center's Sway, Surge and Heave components.
    /// </summary>
    private static RotationCenter GetMotionCompensationPivot(YawAxisSettings settings) => new() {
        Sway = settings.SeatToPivotLateralOffsetMm,
        Surge = settings.SeatToPivotForwardOffsetMm,
        Heave = settings.SeatToPivotVerticalOffsetMm
    };

    #endregion
}

/// <summary>
/// Returns true only for a composite geometry that has a YawAxis with continuous yaw enabled; a
/// null or non-composite geometry gives false.
/// </summary>
public static class YawAxisGeometryHelper
{
    public static bool IsUnlimitedYawEnabled(IMotionGeometry? geometry)
    {
        return geometry is ICompositeGeometry composite &&
               composite.ExtraAxis.OfType<YawAxis>().Any(i => i.Settings.IsContinuousYawEnabled);
    }
}
