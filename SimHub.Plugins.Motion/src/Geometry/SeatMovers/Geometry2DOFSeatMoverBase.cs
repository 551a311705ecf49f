/*
 * Base class for seat movers driven by two side actuators. Update copies the incoming motion state
 * into the settings' six-DOF input, runs the settings' simulation and writes the accepted values
 * back into the state it returns. It then reports each actuator's position and the overflow.
 * Update also keeps a clone of the accepted input, which UpdateUIData replays on a separate
 * preview settings copy; OnRunningSettingsUpdated refreshes that copy. UpdateUIData does nothing
 * until Update has run at least once, because the stored input starts out null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using SimHub.Plugins.Motion.Contracts;
using SimHub.Plugins.Motion.Core;
using SimHub.Plugins.Motion.Core.Maths;
using SimHub.Plugins.Motion.Geometry.Common;
using SimHub.Plugins.Motion.Geometry.Common.Actuators;
using SimHub.Plugins.Motion.Geometry.Common.SeatMovers;
using SimHub.Plugins.Motion.Geometry.G2Actuators;
using SimHub.Plugins.Motion.Models;
using SimHub.Plugins.Motion.MotionCompensation._6DofData;
using SimHub.Plugins.Motion.Outputs.ActuatorOrdering;
using TaltaZa;
using TaltaZa.Extensions;

namespace SimHub.Plugins.Motion.Geometry.SeatMovers
{
    public abstract class Geometry2DOFSeatMoverBase<TSettings> : MotionGeometryBase<TSettings>, ISeatMoverGeometry
        where TSettings : GeometrySettingsBase, ISeatMoverSettings, new()
    {
        /// <summary>
        /// Preview copy used only by UpdateUIData, so preview simulation runs never touch the
        /// settings passed to Update; OnRunningSettingsUpdated replaces it as a whole.
        /// </summary>
        TSettings simulationSettings = new TSettings();
        public override string Name { get { return "6DOFs Rotary SeatMover"; } }
        public override string PreviewIcon => "/SimHub.Plugins.Motion;component/Ressources/StewartRotaryPreview.png";

        #region Simulation Properties

        public TSettings SimulationSettings => simulationSettings;
        public ISeatMoverSettings SeatMoverSimulationSettings => SimulationSettings;

        /// <summary>
        /// Null until the first Update call; afterwards it holds a clone of the last input the
        /// running settings accepted.
        /// </summary>
        private SixDofInput lastValidInput = null;

        public override void UpdateUIData()
        {
            // Replays only when Update has produced an input, the device is running and the
            // preview settings have actuators, so an empty or idle setup skips the simulation.
            if (lastValidInput != null 
                && MotionDevice.IsRunning
                && SimulationSettings.GetActuatorCount() > 0)
            {
                SimulationSettings.SixDofInput.CopyFrom(lastValidInput);
                SimulationSettings.RunSimulation();
            }
        }

        /// <summary>
        /// The JSON round trip gives the preview its own copy of the running settings. The preview
        /// then runs with RunScaler turned off.
        /// </summary>
        public override void OnRunningSettingsUpdated(TSettings runningSettings, ITimeData timeData)
        {
            simulationSettings = runningSettings.JsonCloneSimple();
            SimulationSettings.RunScaler = false;
        }

        #endregion
        /// <summary>
        /// Maps the four corner elevations, in the order front left, front right, rear left, rear
        /// right, to the four corner axes. When alternateSourceValues is given, it supplies the
        /// source values and cornerElevation still supplies the elevations. Both arrays need at
        /// least four entries.
        /// </summary>
        public override IEnumerable<MotionEffectComponent> GetHapticsFromCorners(HapticPattern hapticPattern, double[] cornerElevation, double maxInputValue, double cornerDisplacementMm, bool clamp = false, double[] alternateSourceValues = null)
        {
            var sourceValues = alternateSourceValues ?? cornerElevation;
            yield return new MotionEffectComponent(MotionTarget, MotionAxis.CornerFrontLeftMm, sourceValues[0], cornerElevation[0], maxInputValue, cornerDisplacementMm, clamp);
            yield return new MotionEffectComponent(MotionTarget, MotionAxis.CornerFrontRightMm, sourceValues[1], cornerElevation[1], maxInputValue, cornerDisplacementMm, clamp);
            yield return new MotionEffectComponent(MotionTarget, MotionAxis.CornerRearLeftMm, sourceValues[2], cornerElevation[2], maxInputValue, cornerDisplacementMm, clamp);
            yield return new MotionEffectComponent(MotionTarget, MotionAxis.CornerRearRightMm, sourceValues[3], cornerElevation[3], maxInputValue, cornerDisplacementMm, clamp);
        }

        /// <summary>
        /// Pitch and roll are always listed, the side axes only with includeDirects and heave only
        /// with includeConversions.
        /// </summary>
        public override IEnumerable<MotionAxis> GetInputMotionAxis(bool includeConversions = true, bool includeDirects = true)
        {
            yield return MotionAxis.PitchDegrees;
            yield return MotionAxis.RollDegrees;
            if (includeDirects)
            {
                yield return MotionAxis.SideLeftMm;
                yield return MotionAxis.SideRightMm;
            }
            if (includeConversions)
            {
                yield return MotionAxis.HeaveMm;
            }
        }

        public override HapticPattern GetIdealHapticPattern()
        {
            return HapticPattern.Corner;
        }

        /// <summary>
        /// Any axis this geometry accepts reports 100 and any other reports 1; for example, HeaveMm
        /// gives 100 and YawDegrees gives 1.
        /// </summary>
        public override double? GetMotionAxisMaxValue(MotionAxis motionAxis)
        {
            if (GetInputMotionAxis(true, true).Contains(motionAxis))
            {
                return 100;
            }
            return 1;
        }

        public override IEnumerable<ActuatorRole> GetOutputAxis()
        {
            yield return ActuatorRole.LinearSideLeft;
            yield return ActuatorRole.LinearSideRight;
        }

        /// <summary>
        /// Runs the running settings' simulation for one frame and turns its result into actuator
        /// positions. It reads its inputs from state and the returned MotionState carries the
        /// values the simulation actually accepted.
        /// </summary>
        public override GeometryResult Update(ITimeData timeData, IMotionState state, TSettings currentSettings, IMotionInputData currentMotionInputData, MotionStateContext motionStateContext)
        {
            var simulatedState = new MotionState(state);

            var result = new GeometryResult
            {
                MotionState = simulatedState
            };
            
            // All six axes are pushed, including yaw, surge and sway, which GetInputMotionAxis
            // does not list, so the simulation sees the full state.
            currentSettings.SixDofInput.Pitch = state.PitchDegrees;
            currentSettings.SixDofInput.Yaw = state.YawDegrees;
            currentSettings.SixDofInput.Roll = state.RollDegrees;
            currentSettings.SixDofInput.Surge = state.SurgeMm;
            currentSettings.SixDofInput.Sway = state.SwayMm;
            currentSettings.SixDofInput.Heave = state.HeaveMm;

            currentSettings.RunSimulation();

            // update simulated state with effective values (because of conversions, limitations, etc)
            simulatedState.PitchDegrees = currentSettings.LastAcceptedInput.Pitch;
            simulatedState.YawDegrees = currentSettings.LastAcceptedInput.Yaw;
            simulatedState.RollDegrees = currentSettings.LastAcceptedInput.Roll;
            simulatedState.SurgeMm = currentSettings.LastAcceptedInput.Surge;
            simulatedState.SwayMm = currentSettings.LastAcceptedInput.Sway;
            simulatedState.HeaveMm = currentSettings.LastAcceptedInput.Heave;

            // The surge center sits at the seat Y offset rather than at 0, as the inline note
            // explains, and the heave center sits at the seat Z offset.
            result.MotionCompensationRotationCenter = new RotationCenter()
            {
                Surge = currentSettings.SeatYOffset, // intentional: The simulator recenter the sim Z to be the Center of the piston/platform. But in motion compensation terme, the surge should rotate on the rear seat top cushion
                Sway = 0,
                Heave = currentSettings.SeatZOffset,
            };
            
            // A clone is stored rather than the LastAcceptedInput reference itself, so
            // UpdateUIData replays this frame's values.
            lastValidInput = currentSettings.LastAcceptedInput.Clone();
            
            // Each role is LinearSideLeft offset by the index, which relies on LinearSideRight
            // following LinearSideLeft in the enum. Each position is clamped to the range -1 to 1
            // before it is reported.
            for (int i = 0; i < currentSettings.GetActuatorCount(); i++)
            {
                var actuatorState = currentSettings.GetActuator(i);

                result.SetAxisPosition(
                    (ActuatorRole)((int)ActuatorRole.LinearSideLeft + i),
                    actuatorState.GetActuatorRange(),
                    actuatorState.GetActuatorMovementUnit(),
                    actuatorState.ActuatorPositionPercent.Clamp(-1d, 1d),
                    actuatorState.GetCrankLength(),
                    true);
            }

            // A LastScale of 1 gives 0% overflow, and a LastScale of 0.8 gives (1.25 - 1) * 100 =
            // 25%.
            result.PrimaryOverflowPercent = ((1d/currentSettings.LastScale) - 1d) * 100d;

            return result;
        }

        #region Motion compensation 

        /// <summary>
        /// Not serialized, because it only forwards to the settings' own motion compensation
        /// settings.
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        public override SixDofsMotionCompensationSettings MotionCompensationSettings => Settings.MotionCompensationSettings;
        #endregion
    }
}
