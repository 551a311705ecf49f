/*
 * Drives a YawVR device as a primary geometry that forces the YawVR output type and reports
 * continuous yaw. Update converts heave into extra pitch and applies the same haptic cross-talk
 * compensation as the six-axis bypass. When a YawVR output is found among the device outputs,
 * Update also fills motion compensation from its tracker angles and seat offsets. The resulting
 * state is kept in lastState, and UpdateUIData turns its yaw, pitch and roll into the transforms
 * of SimulatorModel, while Get3DView hands this geometry to the 3D view control. Settings keep the
 * last known device status for use when no live status is available.
 */
using System.Linq;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using SimHub.Plugins.Motion.Geometry.Common;
using SimHub.Plugins.Motion.Geometry.G6Bypass.UI;
using SimHub.Plugins.Motion.Geometry.G2Actuators;
using SimHub.Plugins.Motion.Models;
using SimHub.Plugins.Motion.Outputs.ActuatorOrdering;
using System.Windows.Controls;
using SimHub.Plugins.Motion.Outputs.YawVR;
using SimHub.Plugins.Motion.Core.Maths;
using GameReaderCommon;
using System.Windows.Media.Media3D;
using SimHub.Plugins.Motion.Contracts;
using SimHub.Plugins.Motion.Core;

namespace SimHub.Plugins.Motion.Geometry.G6Bypass
{
    /// <summary>
    /// LastStatus holds the last device status that was read. WasUnlimited chooses the default yaw
    /// limit when no status is known.
    /// </summary>
    public class GeometryYawVRBypassSettings : GeometrySettingsBase
    {
        public bool WasUnlimited;
        public YawVRStatus LastStatus;

        public GeometryYawVRBypassSettings() { }
    }

    public class GeometryYawVRBypass : MotionGeometryBase<GeometryYawVRBypassSettings>
    {
        public GeometryYawVRBypassSimulatorModel SimulatorModel { get; } = new GeometryYawVRBypassSimulatorModel();

        /// <summary>
        /// Set at the end of each Update and read by UpdateUIData. It is null until the first
        /// Update, and until then the view transforms use zero angles.
        /// </summary>
        private MotionState lastState;

        public GeometryYawVRBypass()
        {

        }

        /// <summary>
        /// Forces the YawVR output type, which Update later looks up among the aggregated outputs.
        /// </summary>
        public override Type GetForcedOutputType()
        {
            return typeof(YawVROutput);
        }

        public override bool RequiresController()
        {
            return false;
        }

        public override bool Has3DView => true;

        public override string Name => "Yaw VR 1/2/3 motion";
        public override string GeometryComment => "This produces a 3DOFs pose output dedicated to YawVR.";
        public override string PreviewIcon => "/SimHub.Plugins.Motion;component/Ressources/BrandYawVR.png";
        public override bool IsPrimaryGeometry => true;
        public override string SettingsResume => "Yaw VR";
        public override Control SettingsControl => null;

        public override IEnumerable<MotionEffectComponent> GetHapticsFromCorners(HapticPattern hapticPattern, double[] cornerElevation, double maxInputValue, double cornerDisplacementMm, bool clamp = false, double[] alternateSourceValues = null)
        {
            var sourceValues = alternateSourceValues ?? cornerElevation;
            yield return new MotionEffectComponent(MotionTarget, MotionAxis.CornerFrontLeftMm, sourceValues[(int)Corner.FrontLeft], cornerElevation[(int)Corner.FrontLeft], maxInputValue, cornerDisplacementMm, clamp);
            yield return new MotionEffectComponent(MotionTarget, MotionAxis.CornerFrontRightMm, sourceValues[(int)Corner.FrontRight], cornerElevation[(int)Corner.FrontRight], maxInputValue, cornerDisplacementMm, clamp);
            yield return new MotionEffectComponent(MotionTarget, MotionAxis.CornerRearLeftMm, sourceValues[(int)Corner.RearLeft], cornerElevation[(int)Corner.RearLeft], maxInputValue, cornerDisplacementMm, clamp);
            yield return new MotionEffectComponent(MotionTarget, MotionAxis.CornerRearRightMm, sourceValues[(int)Corner.RearRight], cornerElevation[(int)Corner.RearRight], maxInputValue, cornerDisplacementMm, clamp);
        }

        /// <summary>
        /// Only yaw, pitch and roll are requested as pose inputs. Heave is not listed, yet Update
        /// still converts any heave in the state into pitch.
        /// </summary>
        public override IEnumerable<MotionAxis> GetInputMotionAxis(bool includeConversions = true, bool includeDirects = true)
        {
            yield return MotionAxis.YawDegrees;
            yield return MotionAxis.PitchDegrees;
            yield return MotionAxis.RollDegrees;

            // Direct is for future use.
            if (includeDirects)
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
        /// Prefers the live status of the first YawVR output, then the stored LastStatus. A
        /// non-null status is saved back into the settings so it stays available when the output is
        /// gone. With neither, it returns a default without saving it: pitch limits of 15 front and
        /// back, and a yaw limit of 180 when WasUnlimited is set, or 90 otherwise.
        /// </summary>
        private YawVRStatus GetStatusInternal()
        {
            var status = (MotionDevice?.Output?.AggregatedOutputs?.FirstOrDefault(i => i.Output is YawVROutput)?.Output as YawVROutput)?.YawVRStatus ?? Settings.LastStatus;

            if (status == null)
            {
                return new YawVRStatus()
                {
                    PitchLimitB = 15,
                    PitchLimitF = 15,
                    YawLimit = Settings.WasUnlimited ? 180 : 90,
                };
            }
            else
            {
                Settings.LastStatus = status;
                return status;
            }
        }

        /// <summary>
        /// Turns heave into a pitch offset equal to atan(|heave| / 900) in degrees, signed like
        /// heave and subtracted from pitch, then zeroes heave. For example, heave 900 gives atan(1)
        /// = 45, so pitch drops by 45, and heave -900 raises it by 45. A zero heave skips the
        /// division. The argument must be a MotionState, as the casts assume.
        /// </summary>
        private void ConvertHeave(IMotionState state)
        {
            var heave = (state as MotionState).HeaveMm;
            if (heave != 0)
            {
                (state as MotionState).PitchDegrees -= ((90 - GeometryUtilities.RadianToDegree(Math.Atan(900 / Math.Abs(heave)))) * Math.Sign(heave));
            }

            (state as MotionState).HeaveMm = 0;
        }

        public override IEnumerable<ActuatorRole> GetOutputAxis()
        {
            yield break;
        }

        /// <summary>
        /// Heave is folded into pitch on an intermediate MotionState before state2 is built from it
        /// and the axes are packed for the haptic step. The haptic compensation then matches the
        /// six-axis bypass: pitch minus the haptic pitch, and roll and heave plus the haptic
        /// values.
        /// </summary>
        public override GeometryResult Update(ITimeData timeData, IMotionState state, GeometryYawVRBypassSettings currentSettings, IMotionInputData currentMotionInputData, MotionStateContext motionStateContext)
        {
            var dataInputMotionFromState = new MotionState(state);
            ConvertHeave(dataInputMotionFromState);
            var state2 = new MotionState(dataInputMotionFromState);
            var geometryResult = new GeometryResult() { MotionState = state2 };

            var motionStateData = new SixDofInput();
            motionStateData.Pitch = state2.PitchDegrees;
            motionStateData.Yaw = state2.YawDegrees;
            motionStateData.Roll = state2.RollDegrees;
            motionStateData.Surge = state2.SurgeMm;
            motionStateData.Sway = state2.SwayMm;
            motionStateData.Heave = state2.HeaveMm;

            motionStateData.SetCorners(state2);

            var haptics = motionStateData.GetHapticsPose();

            // Compensate pitch here to cancel haptics cross talk
            state2.PitchDegrees = motionStateData.Pitch - haptics.Pitch;
            state2.YawDegrees = motionStateData.Yaw;
            state2.RollDegrees = motionStateData.Roll + haptics.Roll;

            state2.SurgeMm = motionStateData.Surge;
            state2.SwayMm = motionStateData.Sway;
            state2.HeaveMm = motionStateData.Heave + haptics.Heave;

            geometryResult.MotionCompensationRotationCenter = new RotationCenter()
            {
                Surge = 0,
                Sway = 0,
                Heave = 0
            };

            // Finds the first aggregated output that is a YawVROutput. A missing device, output or
            // list gives null, which skips the external angles and leaves both seat offsets at
            // zero below.
            var yawVROutput = MotionDevice?.Output?.AggregatedOutputs?.FirstOrDefault(i => i.Output is YawVROutput)?.Output as YawVROutput;
            if (yawVROutput != null)
            {
                // Extrapolate motion for the center of the seat.
                // Inputs from YawVR are at the rotation center, which is the motor base. We need to compensate to make this the center of the sim
                if (yawVROutput.Settings?.UseYawVRForMotionCompensation == true)
                {
                    // Written only when the output settings enable YawVR-based compensation.
                    // Tracker yaw and pitch are negated while roll keeps its sign, and a null
                    // status makes all three null.
                    geometryResult.MotionCompensationExternalYaw = - yawVROutput.YawVRStatus?.TrackerYaw;
                    geometryResult.MotionCompensationExternalPitch = -yawVROutput.YawVRStatus?.TrackerPitch;
                    geometryResult.MotionCompensationExternalRoll = yawVROutput.YawVRStatus?.TrackerRoll;
                }
            }

            // Replaces the zero center set above with the negated seat distances from the YawVR
            // output settings, leaving Sway at its default. Without an output, both offsets are 0.
            geometryResult.MotionCompensationRotationCenter = new RotationCenter()
            {
                Heave = -(yawVROutput?.Settings?.SeatRotationDistanceUP ?? 0),
                Surge = -(yawVROutput?.Settings?.SeatRotationDistanceForward ?? 0)
            };
            // Reported whether or not a YawVR output was found.
            geometryResult.MotionCompensationFixedDistanceToFloor = 500;

            geometryResult.MotionCompensationHasPrimaryYaw = true;

            // Kept for UpdateUIData, which reads its angles.
            lastState = state2;
            return geometryResult;
        }

        public override void ResetSetupWarnings()
        {
        }

        public override void ResetStatesBeforeStarting()
        {

        }
        /// <summary>
        /// The seat transform multiplies roll about X by pitch about Y in that order, and yaw about
        /// Z goes into its own transform, separate from the seat. Before any Update, all three
        /// angles are taken as zero.
        /// </summary>
        public override void UpdateUIData()
        {
            var rollMatrix = DMatrix4x4.CreateRotationX(GeometryUtilities.DegreeToRadian(lastState?.RollDegrees ?? 0));
            var pitchMatrix = DMatrix4x4.CreateRotationY(GeometryUtilities.DegreeToRadian(lastState?.PitchDegrees ?? 0));
            var seatRotationMatrix = rollMatrix * pitchMatrix;

            SimulatorModel.TransformSeat = new MatrixTransform3D(seatRotationMatrix.ConvertToMatrixTransform3D());

            var yawMatrix = DMatrix4x4.CreateRotationZ(GeometryUtilities.DegreeToRadian(lastState?.YawDegrees ?? 0));


            SimulatorModel.TransformYaw = new MatrixTransform3D(yawMatrix.ConvertToMatrixTransform3D());
        }

        public override System.Windows.Controls.Control Get3DView()
        {
            return new YawVRSimulator { GeometryYawVRBypass = this };
        }

        public override bool HasHardwareMCReport => true;
    }

    /// <summary>
    /// Holds the seat and yaw transforms written by UpdateUIData and raises PropertyChanged when
    /// either is replaced. The setters are internal, and assigning a value that Equals the current
    /// one raises nothing.
    /// </summary>
    public class GeometryYawVRBypassSimulatorModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        private Transform3D _TransformSeat = new MatrixTransform3D();
        public Transform3D TransformSeat
        {
            get { return _TransformSeat; }
            internal set
            {
                if (Equals(_TransformSeat, value)) return;
                _TransformSeat = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(TransformSeat)));
            }
        }

        private Transform3D _TransformYaw = new MatrixTransform3D();
        public Transform3D TransformYaw
        {
            get { return _TransformYaw; }
            internal set
            {
                if (Equals(_TransformYaw, value)) return;
                _TransformYaw = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(TransformYaw)));
            }
        }

        protected void OnPropertyChanged(PropertyChangedEventArgs eventArgs)
        {
            PropertyChanged?.Invoke(this, eventArgs);
        }
    }
}
