/*
 * Passes the motion pose straight through to the output with no actuator kinematics. Update first
 * applies the configured axis limits to the incoming state. It then copies the six pose axes and
 * the four corner values into a SixDofInput and adds the pose derived from the corner haptics onto
 * pitch, roll and heave. Axis ranges come from the first enabled matching limit in the settings,
 * or else from fixed defaults. GetOutputAxis yields no actuator roles, because the pose itself is
 * the output.
 */
using SimHub.Plugins.Motion.Contracts;
using SimHub.Plugins.Motion.Core;
using SimHub.Plugins.Motion.Geometry.AxisLimitingV2;
using SimHub.Plugins.Motion.Geometry.Common;
using SimHub.Plugins.Motion.Geometry.G2Actuators;
using SimHub.Plugins.Motion.Geometry.G6Bypass.UI;
using SimHub.Plugins.Motion.Models;
using SimHub.Plugins.Motion.Outputs.ActuatorOrdering;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Controls;

namespace SimHub.Plugins.Motion.Geometry.G6Bypass;

public class Geometry6DOFsBypass : MotionGeometryBase<Geometry6DOFsBypassSettings>
{
    public Geometry6DOFsBypass() : base() { }
    
    public override bool Has3DView => false;

    public override string Name => "6DOFs Bypass";

    public override string GeometryComment => "This geometry produces a 6DOFs pose output bypassing any kinematic transformation. It is intended to be used with motion systems that natively support pose inputs instead of actuators positions.";

    public override string PreviewIcon => "/SimHub.Plugins.Motion;component/Ressources/6DofsBypassPreview.png";

    public override bool IsPrimaryGeometry => true;

    public override string SettingsResume => "Produce a 6dofs pose";

    public override Control SettingsControl
    {
        // Each read of the property builds a new settings control bound to this geometry instance.
        get => new Geometry6DOFsBypassSettingsUI { Geometry = this };
    }

    public override void UpdateUIData() { }

    public override IEnumerable<MotionEffectComponent> GetHapticsFromCorners(HapticPattern hapticPattern, double[] cornerElevation, double maxInputValue, double cornerDisplacementMm, bool clamp = false, double[]? alternateSourceValues = null)
    {
        // When alternateSourceValues is given, it supplies each component's source value while
        // cornerElevation still supplies the elevation. Both arrays need four entries ordered
        // front-left, front-right, rear-left, rear-right. A shorter array fails only when the
        // iterator reaches the missing index.
        double[] sourceValues = alternateSourceValues ?? cornerElevation;

        yield return new MotionEffectComponent(MotionTarget, MotionAxis.CornerFrontLeftMm, sourceValues[0], cornerElevation[0], maxInputValue, cornerDisplacementMm, clamp);
        yield return new MotionEffectComponent(MotionTarget, MotionAxis.CornerFrontRightMm, sourceValues[1], cornerElevation[1], maxInputValue, cornerDisplacementMm, clamp);
        yield return new MotionEffectComponent(MotionTarget, MotionAxis.CornerRearLeftMm, sourceValues[2], cornerElevation[2], maxInputValue, cornerDisplacementMm, clamp);
        yield return new MotionEffectComponent(MotionTarget, MotionAxis.CornerRearRightMm, sourceValues[3], cornerElevation[3], maxInputValue, cornerDisplacementMm, clamp);
    }

    public override IEnumerable<MotionAxis> GetInputMotionAxis(bool includeConversions = true, bool includeDirects = true)
    {
        yield return MotionAxis.YawDegrees;
        yield return MotionAxis.PitchDegrees;
        yield return MotionAxis.RollDegrees;
        yield return MotionAxis.HeaveMm;
        yield return MotionAxis.SwayMm;
        yield return MotionAxis.SurgeMm;
        
        // The corner axes are listed only when direct inputs are requested; the six pose axes are
        // always listed.
        if(includeDirects)
        {
            yield return MotionAxis.CornerFrontLeftMm;
            yield return MotionAxis.CornerFrontRightMm;
            yield return MotionAxis.CornerRearLeftMm;
            yield return MotionAxis.CornerRearRightMm;
        }
    }
  
    public override HapticPattern GetIdealHapticPattern()
    {
        return HapticPattern.Corner;
    }

    public override double? GetMotionAxisMaxValue(MotionAxis motionAxis)
    {
        // A limit set for the positive direction or for both directions wins; otherwise the fixed
        // default applies.
        var limit = GetActiveAxisLimit(motionAxis, LimitDirection.Positive);
        return limit ?? GetDefaultMotionAxisMaxValue(motionAxis);
    }

    public override double? GetMotionAxisMinValue(MotionAxis motionAxis)
    {
        var limit = GetActiveAxisLimit(motionAxis, LimitDirection.Negative);
        // The minimum is the negated limit or default. For example, a negative pitch limit of 12
        // gives -12, and pitch with no enabled limit gives -20.
        return -(limit ?? GetDefaultMotionAxisMaxValue(motionAxis));
    }

    private double? GetActiveAxisLimit(MotionAxis motionAxis, LimitDirection direction)
    {
        // When several enabled entries match the axis, the order of Limits decides which one is
        // used. When none match, this returns null.
        return Settings
            .AxisLimitingSettings
            .Limits
            .FirstOrDefault(limit => limit.Enabled && limit.MotionAxis == motionAxis && (limit.LimitDirection == direction || limit.LimitDirection == SimHub.Plugins.Motion.Geometry.AxisLimitingV2.LimitDirection.Both))?.Limit;       
    }

    private static double GetDefaultMotionAxisMaxValue(MotionAxis motionAxis)
    {
        // Rotations default to 20 degrees and translations to 200 mm. Any other axis, such as a
        // corner, gets 1.
        return motionAxis switch
        {
            MotionAxis.YawDegrees or MotionAxis.PitchDegrees or MotionAxis.RollDegrees => 20,
            MotionAxis.HeaveMm or MotionAxis.SwayMm or MotionAxis.SurgeMm => 200,
            _ => 1,
        };
    }

    public override IEnumerable<ActuatorRole> GetOutputAxis()
    {
        yield break;
    }

    public override GeometryResult Update(ITimeData timeData, IMotionState state, Geometry6DOFsBypassSettings currentSettings, IMotionInputData currentMotionInputData, MotionStateContext motionStateContext)
    {
        var settings = currentSettings;
        // The limits are applied before both states are built, so MotionState and FinalMotionState
        // each start from the limited pose.
        var filteredState = settings.AxisLimitingSettings.Limit(state, timeData);

        var motionState = new MotionState(filteredState);
        // motionState keeps the pose before haptics, while finalMotionState receives the haptic
        // overlay below, so the result exposes both.
        var finalMotionState = new MotionState(motionState);
        GeometryResult result = new GeometryResult
        {
            MotionState = motionState,
            FinalMotionState = finalMotionState,
        };

        SixDofInput input = new SixDofInput();
        input.Pitch = motionState.PitchDegrees;
        input.Yaw = motionState.YawDegrees;
        input.Roll = motionState.RollDegrees;
        input.Surge = motionState.SurgeMm;
        input.Sway = motionState.SwayMm;
        input.Heave = motionState.HeaveMm;
        // The corner values taken from the limited state are what GetHapticsPose turns into pitch,
        // roll and heave offsets.
        input.SetCorners(motionState);

        var haptics = input.GetHapticsPose();

        // Haptic pitch is subtracted while roll and heave are added; yaw, surge and sway pass
        // through unchanged. For example, input pitch 5 with haptic pitch 1 gives 4.
        finalMotionState.PitchDegrees = input.Pitch - haptics.Pitch;
        finalMotionState.YawDegrees = input.Yaw;
        finalMotionState.RollDegrees = input.Roll + haptics.Roll;
        finalMotionState.SurgeMm = input.Surge;
        finalMotionState.SwayMm = input.Sway;
        finalMotionState.HeaveMm = input.Heave + haptics.Heave;

        result.MotionCompensationRotationCenter = new RotationCenter() { Surge = 0, Sway = 0, Heave = 0 };
        result.MotionCompensationHasPrimaryYaw = true;

        return result;
    }

    /// <summary>
    /// The class keeps no per-run fields, so there are no warnings or states to clear here.
    /// </summary>
    public override void ResetSetupWarnings()
    {
    }

    public override void ResetStatesBeforeStarting()
    {
    }
}
