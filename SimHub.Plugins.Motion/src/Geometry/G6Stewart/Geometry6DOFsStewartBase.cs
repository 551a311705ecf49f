/*
 * Adapts a six-actuator Stewart platform to the motion pipeline. Update filters each frame's
 * motion state, feeds the six pose axes and the corners into the settings' hexapod simulation, and
 * reports the pose the simulation accepted, with haptic offsets, motion compensation centers and
 * one clamped position per actuator. A separate simulation copy serves the display:
 * OnRunningSettingsUpdated replaces it, Update records the last accepted input, and UpdateUIData
 * replays that input on the copy while the device runs. The class also declares the input axes,
 * output actuator roles and corner haptics this geometry supports.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using SimHub.Plugins.Motion.Contracts;
using SimHub.Plugins.Motion.Geometry.Common;
using SimHub.Plugins.Motion.Geometry.Common.Actuators.Linear;
using SimHub.Plugins.Motion.Geometry.Common.Actuators.Rotary;
using SimHub.Plugins.Motion.Geometry.Common.Hexapods;
using SimHub.Plugins.Motion.Geometry.G2Actuators;
using SimHub.Plugins.Motion.Geometry.G4Actuators;
using SimHub.Plugins.Motion.Geometry.G6Stewart.UI;
using SimHub.Plugins.Motion.Geometry.G6RotaryActuators.UI;
using SimHub.Plugins.Motion.MotionCompensation._6DofData;
using SimHub.Plugins.Motion.Core;
using SimHub.Plugins.Motion.Models;
using SimHub.Plugins.Motion.Outputs.ActuatorOrdering;
using SimHub.Plugins.Motion.Setup.Review;
using TaltaZa.Extensions;
using TaltaZa;
using static SimHub.Plugins.Motion.Geometry.Common.Hexapods.HexapodSimulator;
using Newtonsoft.Json;
using Point = System.Windows.Point;

namespace SimHub.Plugins.Motion.Geometry.G6Stewart
{
    /// <summary>
    /// Shared base for the linear and rotary hexapods. TSettings needs a parameterless constructor
    /// so the simulation copy can be created when the field is initialised.
    /// </summary>
    public abstract class Geometry6DOFsStewartBase<TSettings> : 
        MotionGeometryBase<TSettings>,
        IHexapodGeometry
            where TSettings : GeometrySettingsBase, IHexapodSettings, new()
    {

        public Geometry6DOFsStewartBase()
        {
            ReviewManager.Register(ReviewKey.Dimensions, ReviewDefaultBehaviour.Required);
        }

        public IHexapodSettings HexapodSettings => Settings;


        public override bool Has3DView => true;
        /// <summary>
        /// Each call builds a new simulator control bound to this geometry instance, not to a copy
        /// of it.
        /// </summary>
        public override Control Get3DView() => new HexapodSimulator()
        {
            Geometry = this
        };




        public override string Name => "6DOFs Rotary Hexapod";
        public override string PreviewIcon => "/SimHub.Plugins.Motion;component/Ressources/StewartRotaryPreview.png";

        /// <summary>
        /// Settings instance used only for display simulation. It starts with default values and is
        /// replaced by a clone on every running-settings update, so replaying it leaves the
        /// settings passed to Update untouched.
        /// </summary>
        private TSettings _simulationSettings = new TSettings();
        public TSettings SimulationSettings
        {
            get => _simulationSettings;
            private set => _simulationSettings = value;
        }

        public IHexapodSettings HexapodSimulationSettings => SimulationSettings;

        public override void UpdateUIData()
        {
            // Runs only when Update has stored an accepted input, the device is running and the
            // copy has actuators. Otherwise the display keeps its previous state.
            if (lastValidInput != null 
                && MotionDevice.IsRunning 
                && SimulationSettings.GetActuatorCount() > 0)
            {
                SimulationSettings.SixDofInput.CopyFrom(lastValidInput);
                // Replays with no time data, outside the per-frame timing that Update passes to
                // RunSimulation.
                SimulationSettings.RunSimulation(null);
            }
        }

        public override void OnRunningSettingsUpdated(TSettings runningSettings, ITimeData timeData)
        {
            // The copy is a JSON clone, so later edits to the running settings reach it only on
            // the next call.
            SimulationSettings = runningSettings.JsonCloneSimple();
            // The scaler is switched off on the copy only; the running settings keep their own
            // RunScaler value.
            SimulationSettings.RunScaler = false;
        }
        public override IEnumerable<MotionEffectComponent> GetHapticsFromCorners(HapticPattern hapticPattern, double[] cornerElevation, double maxInputValue, double cornerDisplacementMm, bool clamp = false, double[] alternateSourceValues = null)
        {
            // When alternate values are given they become each effect's source value, but
            // cornerElevation still supplies the elevation argument. Both arrays need at least
            // four entries, ordered front left, front right, rear left, rear right. Because this
            // is an iterator, no array is read until the caller enumerates the result.
            var sourceValues = alternateSourceValues == null ? cornerElevation : alternateSourceValues;

            yield return new MotionEffectComponent(
                MotionTarget,
                MotionAxis.CornerFrontLeftMm,
                sourceValues[0], 
                cornerElevation[0],
                maxInputValue,
                cornerDisplacementMm, 
                clamp);

            yield return new MotionEffectComponent(
                MotionTarget,
                MotionAxis.CornerFrontRightMm,
                sourceValues[1],
                cornerElevation[1],
                maxInputValue,
                cornerDisplacementMm,
                clamp);

            yield return new MotionEffectComponent(
                MotionTarget,
                MotionAxis.CornerRearLeftMm,
                sourceValues[2],
                cornerElevation[2],
                maxInputValue,
                cornerDisplacementMm, 
                clamp);

            yield return new MotionEffectComponent(
                MotionTarget,
                MotionAxis.CornerRearRightMm,
                sourceValues[3],
                cornerElevation[3],
                maxInputValue,
                cornerDisplacementMm, 
                clamp);

        }

        /// <summary>
        /// The six pose axes are always yielded. The four corner axes follow only when
        /// includeDirects is true.
        /// </summary>
        public override IEnumerable<MotionAxis> GetInputMotionAxis(bool includeConversions = true, bool includeDirects = true)
        {
            yield return MotionAxis.YawDegrees;
            yield return MotionAxis.PitchDegrees;
            yield return MotionAxis.RollDegrees;

            yield return MotionAxis.HeaveMm;
            yield return MotionAxis.SwayMm;
            yield return MotionAxis.SurgeMm;

            if (includeDirects)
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

        /// <summary>
        /// Returns the larger magnitude of the two bounds; for example, a low bound of -10 and a
        /// high bound of 15 give 15. Every other axis, such as the corners, gets 1.
        /// </summary>
        public override double? GetMotionAxisMaxValue(MotionAxis motionAxis)
        {
            switch (motionAxis)
            {
                case MotionAxis.YawDegrees: return Math.Max(Math.Abs(Settings.SixDofInputLowBound.Yaw), Math.Abs(Settings.SixDofInputHighBound.Yaw));
                case MotionAxis.PitchDegrees: return Math.Max(Math.Abs(Settings.SixDofInputLowBound.Pitch), Math.Abs(Settings.SixDofInputHighBound.Pitch));
                case MotionAxis.RollDegrees: return Math.Max(Math.Abs(Settings.SixDofInputLowBound.Roll), Math.Abs(Settings.SixDofInputHighBound.Roll));
                case MotionAxis.HeaveMm: return Math.Max(Math.Abs(Settings.SixDofInputLowBound.Heave), Math.Abs(Settings.SixDofInputHighBound.Heave));
                case MotionAxis.SurgeMm: return Math.Max(Math.Abs(Settings.SixDofInputLowBound.Surge), Math.Abs(Settings.SixDofInputHighBound.Surge));
                case MotionAxis.SwayMm: return Math.Max(Math.Abs(Settings.SixDofInputLowBound.Sway), Math.Abs(Settings.SixDofInputHighBound.Sway));
                default: return 1;
            }
        }

        /// <summary>
        /// Right side from front to rear, then left side from front to rear.
        /// </summary>
        public override IEnumerable<ActuatorRole> GetOutputAxis()
        {
            yield return ActuatorRole.SixDOFsHexapodFrontRight;
            yield return ActuatorRole.SixDOFsHexapodMiddleRight;
            yield return ActuatorRole.SixDOFsHexapodRearRight;
            yield return ActuatorRole.SixDOFsHexapodFrontLeft;
            yield return ActuatorRole.SixDOFsHexapodMiddleLeft;
            yield return ActuatorRole.SixDOFsHexapodRearLeft;
        }
        /// <summary>
        /// Last input the simulation accepted, set by each Update. It stays null until the first
        /// Update, which keeps UpdateUIData idle.
        /// </summary>
        private SixDofInput lastValidInput = null;
        /// <summary>
        /// Writes into currentSettings.SixDofInput and runs that simulation as a side effect.
        /// PrimaryOverflowPercent comes from LastScale: a scale of 0.8 gives (1/0.8 - 1) * 100 =
        /// 25, and a scale of 1 gives 0.
        /// </summary>
        public override GeometryResult Update(ITimeData timeData,
                                              IMotionState state,
                                              TSettings currentSettings,
                                              IMotionInputData currentMotionInputData,
                                              MotionStateContext motionStateContext)
        {
            IMotionState motionState = state;

            // Apply motion filters chain (order is significant)
            {
                // Angular speed limit first, then linear speed limit, then per-axis limits, each
                // stage taking the previous stage's output. The two speed limiters record limit
                // hits in GeometryLimitHitsCounter.
                motionState = AngularPoseSpeedLimiter.TruncateDisplacementsSpeed(motionState, timeData, currentSettings.ActuatorsSpikeFilterDegreesPerSecond, GeometryLimitHitsCounter);
                motionState = LinearPoseSpeedLimiter.TruncateDisplacementsSpeed(motionState, timeData, currentSettings.ActuatorsLinearSpeedLimitMmPerSecond, GeometryLimitHitsCounter);
                // Axis limits are read from the geometry's Settings, whereas the speed limits come
                // from currentSettings.
                motionState = Settings.AxisLimitingSettings.Limit(motionState, timeData);
            }

            // Later assignments go to this new MotionState rather than to the filtered state
            // object.
            var safeMotionState = new MotionState(motionState);

            var geometryResult = new GeometryResult()
            {
                MotionState = safeMotionState,
            };

            currentSettings.SixDofInput.Pitch = safeMotionState.PitchDegrees;
            currentSettings.SixDofInput.Yaw = safeMotionState.YawDegrees;
            currentSettings.SixDofInput.Roll = safeMotionState.RollDegrees;

            currentSettings.SixDofInput.Surge = safeMotionState.SurgeMm;
            currentSettings.SixDofInput.Sway = safeMotionState.SwayMm;
            currentSettings.SixDofInput.Heave = safeMotionState.HeaveMm;

            // Corner values go in after the six axes, so the simulation input carries both before
            // it runs.
            currentSettings.SixDofInput.SetCorners(safeMotionState);

            // Afterwards SimulationRunner.LastAcceptedInput holds the pose the simulation
            // accepted, which the next lines read back.
            currentSettings.RunSimulation(timeData);


            // The requested pose is replaced by the accepted one, so the result's MotionState
            // reports what the simulation accepted.
            safeMotionState.PitchDegrees = currentSettings.SimulationRunner.LastAcceptedInput.Pitch;
            safeMotionState.YawDegrees = currentSettings.SimulationRunner.LastAcceptedInput.Yaw;
            safeMotionState.RollDegrees = currentSettings.SimulationRunner.LastAcceptedInput.Roll;
            safeMotionState.SurgeMm = currentSettings.SimulationRunner.LastAcceptedInput.Surge;
            safeMotionState.SwayMm = currentSettings.SimulationRunner.LastAcceptedInput.Sway;
            safeMotionState.HeaveMm = currentSettings.SimulationRunner.LastAcceptedInput.Heave;

            var lastAccepted = currentSettings.SimulationRunner.LastAcceptedInput;
            var haptics = lastAccepted.GetHapticsPose();

            // Haptics are layered on the accepted pose: haptic pitch is subtracted, haptic roll
            // and heave are added, and yaw, surge, sway and corners pass through unchanged. For
            // example, an accepted heave of 20 with a haptic heave of 2 gives 22.
            MotionState finalState = new MotionState(safeMotionState)
            {
                PitchDegrees = lastAccepted.Pitch - haptics.Pitch,
                YawDegrees = lastAccepted.Yaw,
                RollDegrees = lastAccepted.Roll + haptics.Roll,

                SurgeMm = lastAccepted.Surge,
                SwayMm = lastAccepted.Sway,
                HeaveMm = lastAccepted.Heave + haptics.Heave,

                CornerFrontLeftMm  = lastAccepted.CornerFrontLeftMm,
                CornerFrontRightMm = lastAccepted.CornerFrontRightMm,
                CornerRearLeftMm   = lastAccepted.CornerRearLeftMm,
                CornerRearRightMm  = lastAccepted.CornerRearRightMm
            };


            geometryResult.FinalMotionState = finalState;




            // The center-of-rotation offsets are shifted by the seat offsets, and the top offset
            // is negated first; for example, a top offset of 100 with SeatZOffset 50 gives a heave
            // of -50.
            geometryResult.MotionCompensationRotationCenter = new RotationCenter()
            {
                Surge = currentSettings.CenterOfRotationOffset.GetEffectiveCenterOfRotationFrontOffset() + currentSettings.SeatYOffset,
                Sway = currentSettings.CenterOfRotationOffset.GetEffectiveCenterOfRotationRightOffset(),
                Heave = -currentSettings.CenterOfRotationOffset.GetEffectiveCenterOfRotationTopOffset() + currentSettings.SeatZOffset,
            };
            // Yaw compensation uses the same center object.
            geometryResult.MotionCompensationYawRotationCenter = geometryResult.MotionCompensationRotationCenter;


            // Stored for UpdateUIData to replay on the simulation copy.
            lastValidInput = currentSettings.SimulationRunner.LastAcceptedInput.Clone();

            // Actuator i gets role SixDOFsHexapodFrontRight + i, so the roles follow the enum's
            // order from that member. Each position percent is clamped to -1..1 before it is
            // reported.
            for (var i = 0; i < currentSettings.GetActuatorCount(); i++)
            {
                var actuator = currentSettings.GetActuator(i);
                geometryResult.SetAxisPosition(ActuatorRole.SixDOFsHexapodFrontRight + i,
                    actuator.GetActuatorRange(),
                    actuator.GetActuatorMovementUnit(),
                    actuator.ActuatorPositionPercent.Clamp(-1, 1),
                    actuator.GetCrankLength(), true);
            }

            // PositionScaler overflow compensation
            geometryResult.PrimaryOverflowPercent = (1 / currentSettings.LastScale - 1) * 100.0;
            // The fixed floor distance is the platform's default Z offset.
            geometryResult.MotionCompensationFixedDistanceToFloor = currentSettings.PlatformDefaultZOffset;
            // Marks yaw as provided by this geometry itself.
            geometryResult.MotionCompensationHasPrimaryYaw = true;
            return geometryResult;
        }

        /// <summary>
        /// Kept out of the geometry's JSON because the value lives in Settings.
        /// </summary>
        [JsonIgnore]
        public override SixDofsMotionCompensationSettings MotionCompensationSettings => Settings.MotionCompensationSettings;

        /// <summary>
        /// Each concrete hexapod opens its own configuration dialog.
        /// </summary>
        public abstract Task ShowConfigurationDialog(FrameworkElement frameworkElement);
    }
}
