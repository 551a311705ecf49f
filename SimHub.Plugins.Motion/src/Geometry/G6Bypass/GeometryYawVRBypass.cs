/*
 * Drives a YawVR seat from the motion pose. Update folds heave into pitch and overlays the corner
 * haptics. It also fills the motion-compensation data from the YawVR output and stores the final
 * pose in lastState. UpdateUIData turns that stored pose into the seat and yaw transforms on
 * SimulatorModel, which the 3D view is given. Axis maxima come from the live status of the first
 * YawVR output among the device's aggregated outputs. When there is none, they come from the last
 * status saved in settings, or else from built-in defaults.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Media.Media3D;
using GameReaderCommon;
using SimHub.Plugins.Motion.Contracts;
using SimHub.Plugins.Motion.Core;
using SimHub.Plugins.Motion.Core.Maths;
using SimHub.Plugins.Motion.Geometry.Common;
using SimHub.Plugins.Motion.Geometry.G2Actuators;
using SimHub.Plugins.Motion.Geometry.G6Bypass.UI;
using SimHub.Plugins.Motion.Models;
using SimHub.Plugins.Motion.Outputs.ActuatorOrdering;
using SimHub.Plugins.Motion.Outputs.YawVR;
using Simhub.Plugins.Motion.Settings;

namespace SimHub.Plugins.Motion.Geometry.G6Bypass;

public class GeometryYawVRBypass : MotionGeometryBase<GeometryYawVRBypassSettings>
{
    /// <summary>
    /// Update writes this field and UpdateUIData reads it. Before the first update it is null, so
    /// the view shows zero rotation.
    /// </summary>
    private MotionState lastState;

    /// <summary>
    /// The 3D view created by Get3DView is bound to this geometry, and UpdateUIData replaces the
    /// two transforms on this model.
    /// </summary>
    public GeometryYawVRBypassSimulatorModel  SimulatorModel { get; } = new ();

    public override Type GetForcedOutputType()
    {
        return typeof(YawVROutput);
    }

    public override bool RequiresController()
    {
        return false;
    }

    public override bool Has3DView
    {
        get => true;
    }
    
    public override string Name => "Yaw VR 1/2/3 motion";
    
    public override string GeometryComment => "This produces a 3DOFs pose output dedicated to YawVR.";
    public override string PreviewIcon => "/SimHub.Plugins.Motion;component/Ressources/BrandYawVR.png";
    
    public override bool IsPrimaryGeometry => true;
    
    public override string SettingsResume => "Yaw VR";

    public override Control SettingsControl => null;

    public override IEnumerable<MotionEffectComponent> GetHapticsFromCorners(HapticPattern hapticPattern, double[] cornerElevation, double maxInputValue, double cornerDisplacementMm, bool clamp = false, double[]? alternateSourceValues = null)
    {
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
        
        if(includeDirects)
        {
            yield return MotionAxis.CornerFrontLeftMm;
            yield return MotionAxis.CornerFrontRightMm;
            yield return MotionAxis.CornerRearLeftMm;
            yield return MotionAxis.CornerRearRightMm;
        }
    }

    public override bool HasContinuousYaw()
    {
        return true;
    }

    public override HapticPattern GetIdealHapticPattern()
    {
        return HapticPattern.Corner;
    }

    /// <summary>
    /// The limits the seat reports (or last reported): yaw, the larger of the front and back pitch
    /// limits, and roll.
    /// </summary>
    public override double? GetMotionAxisMaxValue(MotionAxis motionAxis)
    {
        // Heave, sway, surge and the corner axes fall through to null.
        var status = GetStatusInternal();
        switch (motionAxis)
        {
            case MotionAxis.YawDegrees:
                return status.YawLimit;
            case MotionAxis.PitchDegrees:
                // A missing pitch limit counts as 0, so front 15 and back 10 gives 15, and two
                // missing limits give 0.
                return Math.Max(status.PitchLimitF ?? 0, status.PitchLimitB ?? 0);
            case MotionAxis.RollDegrees:
                return status.RollLimit;
        }
        return null;
    }

    private YawVRStatus GetStatusInternal()
    {
        // Any null step in the chain, or the absence of a YawVR output, leaves output null.
        IMotionOutput output = MotionDevice?.Output?.AggregatedOutputs?.FirstOrDefault(i => i.Output is YawVROutput)?.Output;
        // A live status from the output wins over the status saved in settings.
        var status = (output as YawVROutput)?.YawVRStatus ?? Settings.LastStatus;

        if (status == null)
        {
            // When no status has ever been seen, both pitch limits are 15 and yaw is 180 if
            // WasUnlimited is set, else 90. The roll limit is not set here.
            return new YawVRStatus()
            {
                PitchLimitB = 15,
                PitchLimitF = 15,
                YawLimit = Settings.WasUnlimited ? 180 : 90
            };
        }
        else
        {
            // Each status read is stored, so later calls without a live output still return the
            // last known limits.
            Settings.LastStatus = status;
            return status;
        }
    }
    
    /// <summary>
    /// Replaces heave with a pitch offset of 90 − atan(900/|heave|) degrees, applied against
    /// heave's sign, then zeroes heave. For example, heave 900 lowers pitch by 45°, and heave 100
    /// lowers it by about 6.3°. Zero heave leaves pitch unchanged. The state must be a MotionState,
    /// because the casts would otherwise yield null.
    /// </summary>
    private void ConvertHeave(IMotionState state)
    {
        var heaveMm = (state as MotionState).HeaveMm;

        if (heaveMm != 0)
        {
            (state as MotionState).PitchDegrees -= (90 - GeometryUtilities.RadianToDegree(Math.Atan(900 / Math.Abs(heaveMm)))) * Math.Sign(heaveMm);
        }

        (state as MotionState).HeaveMm = 0;
    }

    public override IEnumerable<ActuatorRole> GetOutputAxis()
    {
        yield break;
    }

    public override GeometryResult Update(ITimeData timeData, IMotionState state, GeometryYawVRBypassSettings currentSettings, IMotionInputData currentMotionInputData, MotionStateContext motionStateContext)
    {
        var motionState = new MotionState(state);

        // ConvertHeave works on this new MotionState rather than on the state passed in.
        ConvertHeave(motionState);

        // Because this is built after the conversion, heave is already 0 and pitch already
        // includes the heave offset before the haptics are added.
        var finalMotionState = new MotionState(motionState);

        GeometryResult result = new GeometryResult
        {
            MotionState = finalMotionState,
        };

        SixDofInput input = new SixDofInput();
        input.Pitch = finalMotionState.PitchDegrees;
        input.Yaw = finalMotionState.YawDegrees;
        input.Roll = finalMotionState.RollDegrees;
        input.Surge = finalMotionState.SurgeMm;
        input.Sway = finalMotionState.SwayMm;
        input.Heave = finalMotionState.HeaveMm;
        input.SetCorners(finalMotionState);

        var haptics = input.GetHapticsPose();

        finalMotionState.PitchDegrees = input.Pitch - haptics.Pitch;
        finalMotionState.YawDegrees = input.Yaw;
        finalMotionState.RollDegrees = input.Roll + haptics.Roll;
        finalMotionState.SurgeMm = input.Surge;
        finalMotionState.SwayMm = input.Sway;
        // Input heave is always 0 after the conversion, so the final heave is just the haptic
        // heave.
        finalMotionState.HeaveMm = input.Heave + haptics.Heave;
        
        result.MotionCompensationRotationCenter = new RotationCenter() { Surge = 0, Sway = 0, Heave = 0 };

        var yawVROutput = MotionDevice?.Output?.AggregatedOutputs?.FirstOrDefault(i => i.Output is YawVROutput)?.Output as YawVROutput;

        // External tracker angles are reported only when the YawVR output enables them. Yaw and
        // pitch are negated but roll is not, and a missing status gives null values.
        if (yawVROutput?.Settings?.UseYawVRForMotionCompensation == true)
        {
            result.MotionCompensationExternalYaw = -yawVROutput.YawVRStatus?.TrackerYaw;
            result.MotionCompensationExternalPitch = -yawVROutput.YawVRStatus?.TrackerPitch;
            result.MotionCompensationExternalRoll = yawVROutput.YawVRStatus?.TrackerRoll;
        }
        
        // The rotation center sits at the negated seat distances up and forward. Each distance is
        // 0 without an output or its settings, and sway is not set.
        result.MotionCompensationRotationCenter = new RotationCenter() { Heave = -(yawVROutput?.Settings?.SeatRotationDistanceUP ?? 0), Surge = -(yawVROutput?.Settings?.SeatRotationDistanceForward ?? 0)};
        result.MotionCompensationFixedDistanceToFloor = 500;
        result.MotionCompensationHasPrimaryYaw = true;

        // UpdateUIData reads this stored pose to build the view transforms.
        lastState = finalMotionState;
        
        return result;
    }

    public override void ResetSetupWarnings()
    {
    }

    public override void ResetStatesBeforeStarting()
    {
    }

    public override void UpdateUIData()
    {
        // Roll rotates about X and pitch about Y. They combine into the seat transform, while yaw
        // about Z is kept as its own transform.
        var transformRoll = DMatrix4x4.CreateRotationX(GeometryUtilities.DegreeToRadian(lastState?.RollDegrees ?? 0));
        var transformPitch = DMatrix4x4.CreateRotationY(GeometryUtilities.DegreeToRadian(lastState?.PitchDegrees ?? 0));

        var transformSeat = transformRoll * transformPitch;
        SimulatorModel.TransformSeat = new MatrixTransform3D(RenderingHelpers.ConvertToMatrixTransform3D(transformSeat));
        
        var transformYaw = DMatrix4x4.CreateRotationZ(GeometryUtilities.DegreeToRadian(lastState?.YawDegrees ?? 0));
        
        SimulatorModel.TransformYaw = new MatrixTransform3D(RenderingHelpers.ConvertToMatrixTransform3D(transformYaw));
    }
    
    public override System.Windows.Controls.Control Get3DView()
    {
        // Each call creates a new view bound to this geometry instance.
        return new YawVRSimulator() { GeometryYawVRBypass = this };
    }

    public override bool HasHardwareMCReport
    {
        get => true;
    }
}
