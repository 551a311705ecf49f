/*
 * Turns pitch, roll and heave motion into target positions for four corner linear actuators, and
 * also supplies this geometry's settings text, UI controls and 3D preview. Update runs once per
 * frame: it picks and smooths the stroke limit, reads the heave, pitch and roll offsets registered
 * in the constructor, limits the state, runs the inverse-kinematics helper and adds the direct
 * per-corner inputs. It then scales, speed-limits and clamps the four results to -1..1 and returns
 * them with overflow percentages and a rotation centre. lastIKResult keeps the last solve so
 * UpdateUIData can redraw SimulatorModel afterwards. ResetStatesBeforeStarting clears the
 * smoothing and speed state that carries over between Update calls.
 */
using GameReaderCommon;
using MathNet.Numerics.LinearAlgebra;
using Newtonsoft.Json;
using SimHub.Plugins.Motion.Contracts;
using SimHub.Plugins.Motion.Models;
using System;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using System.Xml.Linq;
using TaltaZa.Extensions;

namespace SimHub.Plugins.Motion.Geometry.G4Actuators
{
    public class Geometry3Dof4Linear : MotionGeometryBase<Geometry3Dof4LinearSettings>
    {
        /// <summary>
        /// Model read by the 3D preview; UpdateUIData and UpdateUISimulatorActuators rewrite its
        /// Transform and its four Positions.
        /// </summary>
        public SimulatorModel SimulatorModel { get; } = new SimulatorModel();


        public Geometry3Dof4Linear()
        {
            
            // A delegate is passed rather than a value, so Settings.HeaveOffsetDirect is read
            // whenever the collection calls it, not once at construction.
            OffsetComponentManagerCollection = new AxisOffsets.OffsetComponentManagerCollection(() => Settings.HeaveOffsetDirect);
            // The heave target is computed again on each evaluation from whichever stroke limit
            // CurrentStrokeLimit currently returns. The three numbers are the same as the ones
            // given to strokeLimitTransition.
            OffsetComponentManagerCollection.Register(AxisOffsets.OffsetComponentId.Heave, 20, 40, 40 , state => CurrentStrokeLimit().EffectiveHeaveOffset());
            // The pitch setting is passed to MinAbs with half of the computed maximum pitch, e.g.
            // a 12° maximum gives 6°. GetValueOrDefault yields 0 only if the maximum is null, and
            // GetMotionAxisMaxValue returns a value for pitch.
            OffsetComponentManagerCollection.Register(AxisOffsets.OffsetComponentId.Pitch, 1, 5, 5, state => Settings.PitchOffset.MinAbs(GetMotionAxisMaxValue(MotionAxis.PitchDegrees).GetValueOrDefault()*0.5));
            OffsetComponentManagerCollection.Register(AxisOffsets.OffsetComponentId.Roll, 1, 5, 5, state => Settings.RollOffset.MinAbs(GetMotionAxisMaxValue(MotionAxis.RollDegrees).GetValueOrDefault()*0.5));


            // Both dimensions and actuator stroke are registered as Required review items, since
            // every output below depends on them.
            ReviewManager.Register(Setup.Review.ReviewKey.Dimensions, Setup.Review.ReviewDefaultBehaviour.Required);
            ReviewManager.Register(Setup.Review.ReviewKey.Actuators_Stroke, Setup.Review.ReviewDefaultBehaviour.Required);
        }

        public override bool IsPrimaryGeometry => true;
        public override bool Has3DView => true;

        /// <summary>
        /// Builds a new simulator control on every call and hands it this instance, so the control
        /// reaches the SimulatorModel that UpdateUIData keeps up to date.
        /// </summary>
        public override Control Get3DView()
        {
            UI.G3Dof4LinearSimulator simulator = new UI.G3Dof4LinearSimulator();
            simulator.Geometry3Dof4Linear = this;
            return simulator;
        }

        #region Properties
        public override string GeometryComment
        {
            get => "This geometry uses 4 linear actuators to produce 3 degrees of freedom: Pitch, Roll and Heave.";
        }

        public override string SettingsResume
        {
            // Stroke is formatted with no decimals; the widths and the length use default
            // formatting.
            get => $"Stroke {Settings.ActuatorsStroke:0}mm, Front width {Settings.ActualFrontWidth}mm, Rear width {Settings.ActualRearWidth}mm, Length {Settings.RigLength}mm";
        }


        #endregion

        #region Geometry
        /// <summary>
        /// Call this before a run so the next Update starts fresh: the stroke-limit transition is
        /// replaced by a recreated one, and the offset managers and speed limiter are reset.
        /// </summary>
        public override void ResetStatesBeforeStarting()
        {
            this.strokeLimitTransition = this.strokeLimitTransition.Recreate();
            OffsetComponentManagerCollection.ResetStatesBeforeStarting();
            SpeedLimiter.Reset();
        }

        private AxisOffsets.OffsetComponentManagerCollection OffsetComponentManagerCollection;

        private int softLimitHits;

        /// <summary>
        /// Assigned on every Update; it stays null before the first one, and the UI methods fall
        /// back to 0 through null-conditional access.
        /// </summary>
        protected Core.Geometry3Dof4LinearHelperResult lastIKResult;

        /// <summary>
        /// Smooths changes to the active centre of rotation across frames, for example when a
        /// profile switches to a custom centre.
        /// </summary>
        private Transitions.CenterOfRotationOffsetTransition centerOfRotationOffsetTransition = new Transitions.CenterOfRotationOffsetTransition();

        private Core.Geometry3Dof4LinearHelper Geometry = new Core.Geometry3Dof4LinearHelper();

        /// <summary>
        /// Keeps per-actuator state between frames to cap displacement speed in mm/s; it is reset
        /// in ResetStatesBeforeStarting.
        /// </summary>
        private Common.SpeedLimiter SpeedLimiter = new Common.SpeedLimiter(); //Protect hardware against too fast displacements

        /// <summary>
        /// Smooths changes to the effective stroke limit so a new limit is approached over time
        /// instead of jumping.
        /// </summary>
        private Transitions.SmoothDoubleTransition strokeLimitTransition = new Transitions.SmoothDoubleTransition(20, 40, 40);

        [JsonIgnore]
        public override string Name
        {
            get => "3 DOFs / 4 corners";
        }

        [JsonIgnore]
        public override bool CanSetCenterOfRotationOffset
        {
            get => true;
        }

        [JsonIgnore]
        public override bool CanSetStrokeAndHeaveOffset
        {
            get => true;
        }

        [JsonIgnore]
        public override string PreviewIcon  => @"/SimHub.Plugins.Motion;component/Ressources/3Dof2F2RPreview.png";


        public virtual string DimensionsPicture => @"/SimHub.Plugins.Motion;component/Ressources/PlateformDimensions2F2R.png";

        [JsonIgnore]
        public override Control SettingsControl
        {
            // Each read creates a new settings control bound to this geometry.
            get => new UI.Geometry3Dof4LinearSettings { Geometry = this };
        }

        public override Control MCSettingsControl
        {
            get => new UI.Geometry3Dof4LinearSettingsMC() { Geometry = this };
        }

        [JsonIgnore]
        public override MotionCompensation._6DofData.SixDofsMotionCompensationSettings MotionCompensationSettings { get => Settings.MotionCompensationSettings; }

        public int SoftLimitHits => softLimitHits;


        public override G2Actuators.HapticPattern GetIdealHapticPattern()
        {
            return G2Actuators.HapticPattern.Corner;
        }

        /// <summary>
        /// Emits exactly four components in front-left, front-right, rear-left, rear-right order,
        /// so both arrays need at least four entries. When alternateSourceValues is given it
        /// replaces only the source values; cornerElevation is still passed as the second argument.
        /// </summary>
        public override IEnumerable<Models.MotionEffectComponent> GetHapticsFromCorners(G2Actuators.HapticPattern hapticPattern, double[] cornerElevation, double maxInputValue, double cornerDisplacementMm, bool clamp = false, double[] alternateSourceValues = null)
        {
            double[] sourceValues = alternateSourceValues ?? cornerElevation;
            yield return new Models.MotionEffectComponent(MotionTarget, MotionAxis.CornerFrontLeftMm, sourceValues[0], cornerElevation[0], maxInputValue, cornerDisplacementMm, clamp);
            yield return new Models.MotionEffectComponent(MotionTarget, MotionAxis.CornerFrontRightMm, sourceValues[1], cornerElevation[1], maxInputValue, cornerDisplacementMm, clamp);
            yield return new Models.MotionEffectComponent(MotionTarget, MotionAxis.CornerRearLeftMm, sourceValues[2], cornerElevation[2], maxInputValue, cornerDisplacementMm, clamp);
            yield return new Models.MotionEffectComponent(MotionTarget, MotionAxis.CornerRearRightMm, sourceValues[3], cornerElevation[3], maxInputValue, cornerDisplacementMm, clamp);
        }

        /// <summary>
        /// Park readiness depends only on the offset managers, e.g. whether the offsets have
        /// finished their transitions.
        /// </summary>
        public override bool IsReadyForPark(Models.MotionState finalState, Core.MotionStateContext motionStateContext)
        {
            return OffsetComponentManagerCollection.IsReadyForPark(finalState, motionStateContext);
        }


        #endregion

        /// <summary>
        /// An enabled profile override takes priority over the geometry's own limit. Before it is
        /// returned, the override's Geometry is set to these Settings. Both Update and the heave
        /// offset delegate call this, so the choice is made again on every frame.
        /// </summary>
        private Common.IActuatorStrokeLimit CurrentStrokeLimit()
        {
            if (MotionDevice.CurrentProfile.ProfileSettings.GetActuatorStrokeLimitAndOffsetOverride(MotionTarget).IsEnabled)
            {
                MotionDevice.CurrentProfile.ProfileSettings.GetActuatorStrokeLimitAndOffsetOverride(MotionTarget).Geometry = Settings;
                return MotionDevice.CurrentProfile.ProfileSettings.GetActuatorStrokeLimitAndOffsetOverride(MotionTarget);
            }
            else
            {
                return Settings.ActuatorStrokeLimitAndOffset;
            }
        }

        #region Compute

        /// <summary>
        /// Steps run in this order: choose the limit, read the offsets, reset the unused axes,
        /// apply axis limiting and angular speed limiting, solve the IK, add the corner inputs,
        /// apply the final scale, apply mm/s speed limiting, clamp, then fill in the result. Later
        /// steps expect values already limited by earlier ones.
        /// </summary>
        public override GeometryResult Update(Contracts.ITimeData timeData, Contracts.IMotionState state, Geometry3Dof4LinearSettings currentSettings, Contracts.IMotionInputData currentMotionInputData, Core.MotionStateContext motionStateContext)
        {
            Common.IActuatorStrokeLimit strokeLimit = CurrentStrokeLimit();

            // The smoothed limit is the one passed to the IK, so a changed limit reaches the
            // actuators gradually.
            double currentActuatorsStrokeLimit = this.strokeLimitTransition.GetValue(timeData, strokeLimit.ActuatorsStrokeLimitEffective);

            // Offsets are advanced here once per frame; UpdateUIData only reads these cached
            // values through GetValue.
            double heaveOffset = OffsetComponentManagerCollection.UpdateAndGetValue(AxisOffsets.OffsetComponentId.Heave, timeData, state, motionStateContext);
            double pitchOffset = OffsetComponentManagerCollection.UpdateAndGetValue(AxisOffsets.OffsetComponentId.Pitch, timeData, state, motionStateContext);
            double rollOffset = OffsetComponentManagerCollection.UpdateAndGetValue(AxisOffsets.OffsetComponentId.Roll, timeData, state, motionStateContext);

            // Reset some axis not used by those geometries
            state = state.Reset(MotionAxis.SwayMm, MotionAxis.YawDegrees, MotionAxis.SurgeMm);

            // Limit axis
            state = currentSettings.AxisLimitingSettings.Limit(state, timeData);

            // Caps the angular speed, in degrees per second, before the IK; limit hits are
            // recorded in GeometryLimitHitsCounter.
            state = AngularPoseSpeedLimiter.TruncateDisplacementsSpeed(state, timeData, currentSettings.ActuatorsSpikeFilterDegreesPerSecond, this.GeometryLimitHitsCounter);

            // The raw centre of rotation is chosen first, then smoothed, and the smoothed value is
            // what the IK and the rotation-centre output both use.
            Common.CenterOfRotationOffset centerOfRotation = GetActiveCenterOfRotation(currentSettings, state, motionStateContext);
            Common.CenterOfRotationOffsetBase centerOfRotationTransitioned = centerOfRotationOffsetTransition.DoTransition(timeData, centerOfRotation);

            // Solves the four corner displacements as fractions of stroke using projection, the
            // smoothed limit, the safety range and prediction percentages, and the three offsets.
            // It returns the final state and the displacements, and updates the helper's
            // LastScaleUsed that is read below.
            var result =  Geometry.GetDisplacementsPercent(currentSettings.RigLength, currentSettings.ActualFrontWidth, currentSettings.ActuatorsStroke, currentActuatorsStrokeLimit, state, timeData, currentSettings.ActuatorSafetyRangePercent, currentSettings.ActuatorSafetyRangePredictionPercent, centerOfRotationTransitioned, Core.MeasurementMethod.Projection, heaveOffset, pitchOffset, rollOffset, currentSettings.ActualRearWidth);
            state = result.finalState;
            double[] displacements = result.displacements;
            this.lastIKResult = result;


            // Re-add corner per corner input not decoded by the scaler
            bool[] isCornerUsed = new bool[] { true, true, true, true };
            // Every entry of isCornerUsed is true, so every corner axis present in the state is
            // added to its actuator.
            foreach (var corner in state.GetCornersAxis()) // Add corner per corner input
            {
                // An axis that does not map to a corner falls into index 0, the front-left corner.
                int cornerIdx = CornerToIdx(corner.Key);

                if (isCornerUsed[cornerIdx])
                {
                    // Converts mm into the same fraction-of-half-stroke units as the IK output,
                    // e.g. stroke 100 mm and a 25 mm corner input add 0.5.
                    double cornerInverse = corner.Value / (currentSettings.ActuatorsStroke / 2); // Stroke / 2 to provide this offset to give full stroke
                    displacements[cornerIdx] += cornerInverse;
                }
            }

            // To final structure!
            GeometryResult geometryResult = new GeometryResult();

            geometryResult.MotionState = state;

            // The stroke is given for both scale arguments.
            displacements = Common.GeometryHelpers.ApplyFinalScale(displacements, currentSettings.ActuatorsStroke, currentSettings.ActuatorsStroke);

            // Protect our tiny innocent actuators :/
            displacements = this.SpeedLimiter.TruncateDisplacementsSpeed(displacements, Settings.ActuatorsSpikeFilterMmPerSecond, Settings.ActuatorsStroke, timeData,  GeometryLimitHitsCounter);

            // Indices 0..3 map to the same roles and order as GetOutputAxis. Clamping to -1..1
            // keeps each command within the full stroke.
            geometryResult.SetAxisPosition(Outputs.ActuatorOrdering.ActuatorRole.LinearCornerFrontLeft, Settings.ActuatorsStroke, ActuatorMovementUnit.Mm, displacements[0].Clamp(-1, 1));
            geometryResult.SetAxisPosition(Outputs.ActuatorOrdering.ActuatorRole.LinearCornerFrontRight, Settings.ActuatorsStroke, ActuatorMovementUnit.Mm, displacements[1].Clamp(-1, 1));
            geometryResult.SetAxisPosition(Outputs.ActuatorOrdering.ActuatorRole.LinearCornerRearLeft, Settings.ActuatorsStroke, ActuatorMovementUnit.Mm, displacements[2].Clamp(-1, 1));
            geometryResult.SetAxisPosition(Outputs.ActuatorOrdering.ActuatorRole.LinearCornerRearRight, Settings.ActuatorsStroke, ActuatorMovementUnit.Mm, displacements[3].Clamp(-1, 1));

            // Converts the helper's last scale into a percentage of overflow, e.g. a scale of 0.8
            // gives (1.25 - 1) * 100 = 25%, while a scale of 1 gives 0.
            geometryResult.PrimaryOverflowPercent = (1 / Geometry.LastScaleUsed - 1) * 100;
            geometryResult.PitchOverflowPercent = (1 / currentSettings.AxisLimitingSettings.ActiveDownScalerPitch.LastScaleUsed - 1) * 100;
            geometryResult.RollOverflowPercent = (1 / currentSettings.AxisLimitingSettings.ActiveDownScalerRoll.LastScaleUsed - 1) * 100;
            // Surge is the smoothed front offset plus MotionCompensationRearOffset. Heave is half
            // the stroke plus the heave offset, e.g. stroke 100 and offset 10 give 60.
            geometryResult.MotionCompensationRotationCenter =
                new RotationCenter()
                {
                    Surge = centerOfRotationTransitioned.GetEffectiveCenterOfRotationFrontOffset() + currentSettings.MotionCompensationRearOffset,
                    Sway = centerOfRotationTransitioned.GetEffectiveCenterOfRotationRightOffset(),
                    Heave = currentSettings.ActuatorsStroke / 2 + heaveOffset
                };

            // The counter takes its values from the finished result, after all limiting has been
            // applied.
            this.GeometryLimitHitsCounter.SetValues(geometryResult);

            return geometryResult;
        }

        /// <summary>
        /// Only the shared hit counter is cleared; the speed limiter and the transitions are left
        /// untouched.
        /// </summary>
        public override void ResetOverflowHitCounters()
        {
            GeometryLimitHitsCounter.Reset();
        }

        /// <summary>
        /// Priority order: when the physical centre is requested, a default-constructed offset is
        /// used, then the profile's custom centre, then the geometry's own setting.
        /// </summary>
        private Common.CenterOfRotationOffset GetActiveCenterOfRotation(Geometry3Dof4LinearSettings currentSettings, Contracts.IMotionState state, Core.MotionStateContext motionStateContext)
        {
            if (motionStateContext.UsePhysicalCor)
            {
                return new Common.CenterOfRotationOffset();
            }
            else if(MotionDevice.CurrentProfile.ProfileSettings.CenterOfRotationOffset.CustomCenterOfRotation)
            {
                return MotionDevice.CurrentProfile.ProfileSettings.CenterOfRotationOffset;
            }
            else
            {
                return currentSettings.CenterOfRotationOffset;
            }
        }


        /// <summary>
        /// Maps each corner axis to its index in the displacement array.
        /// </summary>
        private int CornerToIdx(MotionAxis key)
        {
            switch(key)
            {
                case MotionAxis.CornerFrontLeftMm:
                    return 0;
                case MotionAxis.CornerFrontRightMm:
                    return 1;
                case MotionAxis.CornerRearLeftMm:
                    return 2;
                case MotionAxis.CornerRearRightMm:
                    return 3;
            }
            return 0;
        }

        /// <summary>
        /// This order must match the indices used in Update's SetAxisPosition calls.
        /// </summary>
        public override IEnumerable<Outputs.ActuatorOrdering.ActuatorRole> GetOutputAxis()
        {
            yield return Outputs.ActuatorOrdering.ActuatorRole.LinearCornerFrontLeft;
            yield return Outputs.ActuatorOrdering.ActuatorRole.LinearCornerFrontRight;
            yield return Outputs.ActuatorOrdering.ActuatorRole.LinearCornerRearLeft;
            yield return Outputs.ActuatorOrdering.ActuatorRole.LinearCornerRearRight;
        }

        /// <summary>
        /// Pitch, roll and heave are always listed; the four corner axes are listed only when
        /// includeDirects is true.
        /// </summary>
        public override IEnumerable<MotionAxis> GetInputMotionAxis(bool includeConversions = true, bool includeDirects = true)
        {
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

        /// <summary>
        /// Maximum pitch is 90° minus atan((length/2 + |front offset|) / (limit/2)), e.g. length
        /// 1000, offset 0 and limit 100 give 90 - 84.29 = 5.71°. Roll uses MaxRigWidth with the
        /// same front offset. Both read Settings directly, not the profile override.
        /// </summary>
        public override double? GetMotionAxisMaxValue(MotionAxis motionAxis)
        {
            switch (motionAxis)
            {
                case MotionAxis.PitchDegrees:
                    return 90 - GameReaderCommon.GeometryUtilities.RadianToDegree(Math.Atan((Settings.RigLength / 2 + Math.Abs(Settings.CenterOfRotationOffset.GetEffectiveCenterOfRotationFrontOffset())) / (Settings.ActuatorStrokeLimitAndOffset.ActuatorsStrokeLimitEffective / 2)));
                case MotionAxis.RollDegrees:
                    return 90 - GameReaderCommon.GeometryUtilities.RadianToDegree(Math.Atan((Settings.MaxRigWidth / 2 + Math.Abs(Settings.CenterOfRotationOffset.GetEffectiveCenterOfRotationFrontOffset())) / (Settings.ActuatorStrokeLimitAndOffset.ActuatorsStrokeLimitEffective / 2)));
                case MotionAxis.HeaveMm:
                    // Heave can move half the effective limit either way, e.g. a 100 mm limit
                    // gives 50 mm.
                    return Settings.ActuatorStrokeLimitAndOffset.ActuatorsStrokeLimitEffective / 2;
                default:
                    return 1;
            }
        }

        public override void ResetSetupWarnings()
        {
        }


        /// <summary>
        /// The next three methods let the UI read the downscaler values from the most recent
        /// Update.
        /// </summary>
        internal double GetLastScale()
        {
            return Geometry.LastScaleUsed;
        }
        internal double GetLastHeadroom()
        {
            return this.Geometry.ActiveDownScaler.LastMaxWithHeadroom;
        }
        internal double GetLastMax()
        {
            return this.Geometry.ActiveDownScaler.LastMax;
        }



        #endregion

        #region Debug display

        /// <summary>
        /// Rebuilds the preview pose from the last solve with the offsets added back. toOrigin and
        /// fromOrigin bracket the orientation so rotation happens about the centre of rotation, and
        /// a half-stroke lift puts the neutral pose at mid-travel.
        /// </summary>
        public override void UpdateUIData()
        {
            base.UpdateUIData();
            this.GeometryLimitHitsCounter.UpdateUIData();

            this.UpdateUISimulatorActuators();

            double heaveOffset = OffsetComponentManagerCollection.GetValue(AxisOffsets.OffsetComponentId.Heave);
            double pitchOffset = OffsetComponentManagerCollection.GetValue(AxisOffsets.OffsetComponentId.Pitch);
            double rollOffset = OffsetComponentManagerCollection.GetValue(AxisOffsets.OffsetComponentId.Roll);

            double originX = lastIKResult?.cOROffset?.CenterOfRotationFrontOffset ?? 0;
            // Front and right offsets are swapped into Y and X, and the right offset is negated to
            // match the preview's axes. A null offset becomes null after negation and then 0
            // through ??.
            double originY = -lastIKResult?.cOROffset?.CenterOfRotationRightOffset ?? 0;
            Core.Maths.DVector3 pivotPoint = new Core.Maths.DVector3(originY, originX, 0);

            Core.Maths.DMatrix4x4 toOrigin = Core.Maths.DMatrix4x4.CreateTranslation(-pivotPoint.X, -pivotPoint.Y, -pivotPoint.Z);
            Core.Maths.DMatrix4x4 fromOrigin = Core.Maths.DMatrix4x4.CreateTranslation(pivotPoint.X, pivotPoint.Y, pivotPoint.Z);

            // Roll is applied about X and pitch about Y, each including its offset and converted
            // to radians.
            Core.Maths.DMatrix4x4 orientation = Core.Maths.DMatrix4x4.CreateRotationX(GameReaderCommon.GeometryUtilities.DegreeToRadian((lastIKResult?.finalState?.RollDegrees ?? 0) + rollOffset))
                * Core.Maths.DMatrix4x4.CreateRotationY(GameReaderCommon.GeometryUtilities.DegreeToRadian((lastIKResult?.finalState?.PitchDegrees ?? 0) + pitchOffset));
            
            Core.Maths.DMatrix4x4 translation = Core.Maths.DMatrix4x4.CreateTranslation(0, 0, (lastIKResult?.finalState?.HeaveMm ?? 0) + heaveOffset);
            


            Core.Maths.DMatrix4x4 total =  Core.Maths.DMatrix4x4.CreateTranslation(0, 0, Settings.ActuatorStrokeLimitAndOffset.ActuatorsStroke / 2) * fromOrigin * translation * orientation * toOrigin;

            // Converts the pose into a WPF MatrixTransform3D for the preview model.
            SimulatorModel.Transform = new MatrixTransform3D(Common.RenderingHelpers.ConvertToMatrixTransform3D(total));
        }

        /// <summary>
        /// Maps each solved displacement from -1..1 onto 0..stroke mm, e.g. stroke 100 and 0.2 give
        /// 60, and -1 gives 0. It reads lastIKResult, which holds the values before final scaling
        /// and clamping.
        /// </summary>
        protected virtual void UpdateUISimulatorActuators()
        {
            for (int i = 0; i < 4; i++)
            {
                SimulatorModel.Positions[i] = ((lastIKResult?.displacements?[i] ?? 0) * Settings.ActuatorStrokeLimitAndOffset.ActuatorsStroke / 2) + Settings.ActuatorStrokeLimitAndOffset.ActuatorsStroke / 2;
            }
        }
        #endregion

    }

}
