/*
 * Turns a filtered motion pose into positions for four corner actuators and runs a kinematic
 * simulation of the rig. It also reports motion-compensation rotation centres and how far the
 * requested pose overflowed. Update first limits the incoming state's speed and range, then writes
 * it into the running settings' six-DOF input and runs that settings' simulation. It copies the
 * accepted pose back into the result and maps each actuator's position onto a corner role. The
 * last accepted pose is kept in lastValidInput so that UpdateUIData can replay it on the
 * SimulationSettings copy for display. OnRunningSettingsUpdated refreshes that copy whenever the
 * running settings change.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using GameReaderCommon;
using log4net;
using Newtonsoft.Json;
using SimHub.Plugins.Motion.Geometry.Common.FourDofs;
using SimHub.Plugins.Motion.Geometry.G2Actuators;
using SimHub.Plugins.Motion.MotionCompensation._6DofData;
using SimHub.Plugins.Motion.Outputs.ActuatorOrdering;
using SimHub.Plugins.Motion.Setup.Review;
using SimHub.Plugins.UI;
using SimHub.Plugins.SettingsBuilderModule;
using SimHub.Plugins.Motion.Core;
using SimHub.Plugins.Styles;
using SimHub.WitMotion;
using SimHub.Plugins.Motion.Contracts;
using SimHub.Plugins.Motion.Models;
using SimHub.Plugins.Motion.Geometry.Common;
using SimHub.Plugins.Motion.Geometry.Common.Actuators;
using SimHub.Plugins.Motion.MotionCompensation;
using TaltaZa;
using System.Threading.Tasks;
using System.Windows.Controls.Primitives;
using SimHub.Plugins.Motion.Geometry.G6RotaryActuators.UI;

using SimHub.Plugins.Motion.Geometry.Common.Actuators.Rotary;

namespace SimHub.Plugins.Motion.Geometry.FourDofs
{
    public abstract class GeometryFourDofsBase<TSettings> : MotionGeometryBase<TSettings>, IFourDofsGeometry where TSettings : GeometrySettingsBase, IFourDofsettings, new()
    {
        /// <summary>
        /// Clone of the last pose accepted by the running simulation; it stays null until Update
        /// has run once, and UpdateUIData does nothing while it is null.
        /// </summary>
        private SixDofInput lastValidInput = null;
        public abstract Task ShowConfigurationDialog(FrameworkElement frameworkElement);

        public GeometryFourDofsBase()
        {
            // Marks the dimensions review step as required for every geometry built on this base.
            ReviewManager.Register(ReviewKey.Dimensions, ReviewDefaultBehaviour.Required);
        }
        public IFourDofsettings FourDofsettings => Settings;
        public override bool Has3DView => true;
        public override Control Get3DView()
        {
            // Returns a new simulator control bound to this geometry on each call.
            return new FourDofsimulator() { Geometry = this };
        }
        public override string Name => "6DOFs Rotary FourDofs";

        public override string PreviewIcon => "/SimHub.Plugins.Motion;component/Ressources/StewartRotaryPreview.png";
        /// <summary>
        /// Separate copy of the settings used only for UI replay, so display runs do not touch the
        /// settings passed to Update.
        /// </summary>
        private TSettings simulationSettings = new TSettings();
        public TSettings SimulationSettings 
        { get => simulationSettings; 
            set => simulationSettings = value; }
        public IFourDofsettings FourDofsimulationSettings => SimulationSettings;

        public override void UpdateUIData()
        {
            // Replays only while the device runs and the copy has actuators; the null time data
            // passed to RunSimulation means no timing is available to this replay.
            if (lastValidInput != null && MotionDevice.IsRunning && SimulationSettings.GetActuatorCount() > 0)
            {
                SimulationSettings.SixDofInput.CopyFrom(lastValidInput);
                SimulationSettings.RunSimulation(null);
            }
        }

        public override void OnRunningSettingsUpdated(TSettings runningSettings,ITimeData timeData)
        {
            // Deep-copies through JSON so that the UI copy shares no objects with the running
            // settings; scaling is then switched off on the copy only.
            SimulationSettings = runningSettings.JsonCloneSimple();
            SimulationSettings.RunScaler = false;
        }

        public override IEnumerable<MotionEffectComponent> GetHapticsFromCorners(HapticPattern hapticPattern, double[] cornerElevation, double maxInputValue, double cornerDisplacementMm, bool clamp = false, double[] alternateSourceValues = null)
        {
            // Both arrays must hold at least four values in the order front left, front right,
            // rear left, rear right; alternateSourceValues replaces only the source value, while
            // cornerElevation always supplies the elevation.
            var sourceValues = alternateSourceValues ?? cornerElevation;

            yield return new MotionEffectComponent(MotionTarget, MotionAxis.CornerFrontLeftMm, sourceValues[0], cornerElevation[0], maxInputValue, cornerDisplacementMm, clamp);
            yield return new MotionEffectComponent(MotionTarget, MotionAxis.CornerFrontRightMm, sourceValues[1], cornerElevation[1], maxInputValue, cornerDisplacementMm, clamp);
            yield return new MotionEffectComponent(MotionTarget, MotionAxis.CornerRearLeftMm, sourceValues[2], cornerElevation[2], maxInputValue, cornerDisplacementMm, clamp);
            yield return new MotionEffectComponent(MotionTarget, MotionAxis.CornerRearRightMm, sourceValues[3], cornerElevation[3], maxInputValue, cornerDisplacementMm, clamp);

        }
        public override IEnumerable<MotionAxis> GetInputMotionAxis(bool includeConversions = true, bool includeDirects = true)
        {
            // Yaw, pitch, roll and heave are always yielded; the four corner axes follow only when
            // includeDirects is true.
            yield return MotionAxis.YawDegrees;
            yield return MotionAxis.PitchDegrees;
            yield return MotionAxis.RollDegrees;

            yield return MotionAxis.HeaveMm;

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

        public override double? GetMotionAxisMaxValue(MotionAxis motionAxis)
        {
            switch (motionAxis)
            {
                case MotionAxis.YawDegrees:
                    // Each handled axis reports the larger magnitude of its two bounds; for
                    // example, a low bound of -10 and a high bound of 6 give 10.
                    return Math.Max(Math.Abs(Settings.SixDofInputLowBound.Yaw), Math.Abs(Settings.SixDofInputHighBound.Yaw));
                case MotionAxis.PitchDegrees:
                    return Math.Max(Math.Abs(Settings.SixDofInputLowBound.Pitch), Math.Abs(Settings.SixDofInputHighBound.Pitch));
                case MotionAxis.RollDegrees:
                    return Math.Max( Math.Abs(Settings.SixDofInputLowBound.Roll), Math.Abs(Settings.SixDofInputHighBound.Roll));
                case MotionAxis.HeaveMm:
                    return Math.Max(Math.Abs(Settings.SixDofInputLowBound.Heave), Math.Abs(Settings.SixDofInputHighBound.Heave));
                case MotionAxis.SurgeMm:
                    return Math.Max(Math.Abs(Settings.SixDofInputLowBound.Surge), Math.Abs(Settings.SixDofInputHighBound.Surge));
                case MotionAxis.SwayMm:
                    return Math.Max(Math.Abs(Settings.SixDofInputLowBound.Sway), Math.Abs(Settings.SixDofInputHighBound.Sway));
            }
            // Every axis not listed above, the corner axes included, falls back to 1.
            return 1;
        }
        public override IEnumerable<ActuatorRole> GetOutputAxis()
        {   
            yield return ActuatorRole.FourDofsLinearCornerFrontLeft;
            yield return ActuatorRole.FourDofsLinearCornerFrontRight;
            yield return ActuatorRole.FourDofsLinearCornerRearLeft;
            yield return ActuatorRole.FourDofsLinearCornerRearRight;
        }

        public override GeometryResult Update(ITimeData timeData, IMotionState state, TSettings currentSettings, IMotionInputData currentMotionInputData, MotionStateContext motionStateContext)
        {
            IMotionState newIMotionState = state;
            // Angular speed is limited before linear speed, and both limits count their hits in
            // GeometryLimitHitsCounter; per-axis limits from Settings are applied last.
            newIMotionState = AngularPoseSpeedLimiter.TruncateDisplacementsSpeed(newIMotionState, timeData, currentSettings.ActuatorsSpikeFilterDegreesPerSecond, GeometryLimitHitsCounter);
            newIMotionState = LinearPoseSpeedLimiter.TruncateDisplacementsSpeed(newIMotionState, timeData, currentSettings.ActuatorsLinearSpeedLimitMmPerSecond, GeometryLimitHitsCounter);

            newIMotionState = Settings.AxisLimitingSettings.Limit(newIMotionState, timeData);

            var newMotionState = new MotionState(newIMotionState);
            var res = new GeometryResult
            {
                MotionState = newMotionState,
            };

            // Feeds the limited pose and its corner values into the simulation input of the
            // settings passed in, not of Settings.
            currentSettings.SixDofInput.Pitch = newMotionState.PitchDegrees;
            currentSettings.SixDofInput.Yaw = newMotionState.YawDegrees;
            currentSettings.SixDofInput.Roll = newMotionState.RollDegrees;
            currentSettings.SixDofInput.Surge = newMotionState.SurgeMm;
            currentSettings.SixDofInput.Sway = newMotionState.SwayMm;
            currentSettings.SixDofInput.Heave = newMotionState.HeaveMm;
            currentSettings.SixDofInput.SetCorners(newMotionState);
            
            currentSettings.RunSimulation(timeData);

            // Overwrites the six pose axes with what the simulation accepted, so the result
            // reports the reachable pose rather than the requested one.
            newMotionState.PitchDegrees = currentSettings.SimulationRunner.LastAcceptedInput.Pitch;
            newMotionState.YawDegrees = currentSettings.SimulationRunner.LastAcceptedInput.Yaw;
            newMotionState.RollDegrees = currentSettings.SimulationRunner.LastAcceptedInput.Roll;
            newMotionState.SurgeMm = currentSettings.SimulationRunner.LastAcceptedInput.Surge;
            newMotionState.SwayMm = currentSettings.SimulationRunner.LastAcceptedInput.Sway;
            newMotionState.HeaveMm = currentSettings.SimulationRunner.LastAcceptedInput.Heave;

            // Rotation centre combines the effective centre-of-rotation offsets with the seat
            // offsets; heave flips the sign of the top offset before adding SeatZOffset.
            res.MotionCompensationRotationCenter = new()
            {
                Surge = currentSettings.CenterOfRotationOffset.GetEffectiveCenterOfRotationFrontOffset() + currentSettings.SeatYOffset,
                Sway = currentSettings.CenterOfRotationOffset.GetEffectiveCenterOfRotationRightOffset() ,
                Heave = -currentSettings.CenterOfRotationOffset.GetEffectiveCenterOfRotationTopOffset() + currentSettings.SeatZOffset,
            };

            // Half the difference between top and bottom front-to-rear distances; for example, top
            // 600 and bottom 400 give 100, and with a front top spacing of 500 the yaw centre
            // surge is 250 + 100 - SeatYOffset.
            double distanceFromSurgeToNeutralFrontMotors = (Settings.FrontToRearTopActuatorsDistance - Settings.FrontToRearBottomActuatorsDistance) / 2d;
            res.MotionCompensationYawRotationCenter = new()
            {
                Surge = Settings.FrontActuatorsTopSpacing / 2d + distanceFromSurgeToNeutralFrontMotors - Settings.SeatYOffset,
            };

            // Cloned so that later simulation runs cannot change the pose kept for UpdateUIData.
            lastValidInput = currentSettings.SimulationRunner.LastAcceptedInput.Clone();

            AssignMotor(currentSettings, res, ActuatorRole.FourDofsLinearCornerFrontLeft, 0);
            AssignMotor(currentSettings, res, ActuatorRole.FourDofsLinearCornerFrontRight, 1);
            // Rear left reads actuator index 3 and rear right reads index 2, so actuator indices
            // do not follow role order for the rear pair.
            AssignMotor(currentSettings, res, ActuatorRole.FourDofsLinearCornerRearLeft, 3);
            AssignMotor(currentSettings, res, ActuatorRole.FourDofsLinearCornerRearRight, 2);

            // Derives overflow from the last scale factor: a scale of 0.8 gives (1/0.8 - 1) * 100
            // = 25 percent, and a scale of 1 gives 0.
            res.PrimaryOverflowPercent = (1 / currentSettings.LastScale - 1) * 100;

            // Distance to floor comes from actuator 3's neutral top position Z.
            res.MotionCompensationFixedDistanceToFloor = currentSettings.GetActuator(3).TopLinkConfig.NeutralPlatformPosition.Z;
            res.MotionCompensationHasPrimaryYaw = true;
            res.MotionCompensationYawGeneratedSurge = currentSettings.LastSurgeCorrection;
            return res;
        }

        private static void AssignMotor(TSettings currentSettings, GeometryResult res, ActuatorRole target, int motorIdx)
        {
            IActuator actuator = currentSettings.GetActuator(motorIdx);
            // Position is clamped to [-1, 1] before it is stored, so a computed 1.3 is reported as
            // 1.
            res.SetAxisPosition(target,
                actuator.GetActuatorRange(),
                actuator.GetActuatorMovementUnit(),
                TaltaZa.Extensions.MathExtensions.Clamp(actuator.ActuatorPositionPercent, -1, 1),
                actuator.GetCrankLength(), true);
        }

        /// <summary>
        /// Excluded from JSON serialization; it reads straight through to Settings.
        /// </summary>
        [JsonIgnore]
        public override SixDofsMotionCompensationSettings MotionCompensationSettings => Settings.MotionCompensationSettings;
    }
}
