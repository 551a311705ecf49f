/*
 * Drives one rotary pitch actuator from the ExtraPitchDegrees channel, in degrees, and serves as
 * the base that RollAxis reuses. Premix passes the channel through the static Limit, using the
 * positive or negative limit and, with BoundsEasing on, half the axis range. Update clips the
 * per-frame change, publishes the value with a rotation centre built from the seat-to-pivot
 * offsets, and sets the actuator to the value over half the range. The lastPosition field carries
 * the clipped value between Update calls and is zeroed by ResetStatesBeforeStarting.
 */
namespace SimHub.Plugins.Motion.Geometry.ExtraAxis.PitchRoll
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Numerics;
    using Contracts;
    using Outputs.ActuatorOrdering;
    using System.Windows.Media.Media3D;
    using Models;
    using Outputs;
    using Core;
    using System.Windows.Controls;
    using Setup.Review;
    using AxisLimiting;

    public class PitchAxis : MotionGeometryItemBase<PitchRollAxisSettings>, IMotionExtraAxis
    {
        private double lastPosition;

        public PitchAxis()
        {
            this.ReviewManager.Register(ReviewKey.Actuators_Stroke, ReviewDefaultBehaviour.Required);
        }

        public override bool IsPrimaryGeometry => false;

        public string VariantName => null;

        public override string PreviewIcon => "/SimHub.Plugins.Motion;component/Ressources/Icons/MotionPitch.png";
        public override string SettingsResume => $"Range {this.Settings.AxisRangeDegrees:0.#}deg";

        /// <summary>
        /// Returns the geometry settings control.
        /// </summary>
        public override System.Windows.Controls.Control SettingsControl => new PitchRollAxisSettingsEditor
        {
            Axis = this
        };

        public override string Name => "Pitch";

        public override IEnumerable<ActuatorRole> GetOutputAxis()
        {
            yield return this.GetActuator();
        }
   
        public override IEnumerable<MotionAxis> GetInputMotionAxis(bool includeConversions = true, bool includeDirects = true)
        {
            yield return this.GetMotionAxis();
        }

        public override double? GetMotionAxisMaxValue(MotionAxis motionAxis)
        {
            if (motionAxis == this.GetMotionAxis())
            {
                // Half the total range, so the default 20 degrees gives 10. Any other axis gets
                // null.
                return Settings.AxisRangeHalfDegrees;
            }

            return null;
        }

        /// <summary>
        /// Converts the SimHub telemetry values into a transform in a format understandable by the platform.
        /// </summary>
        public override GeometryResult Update(ITimeData timeData, IMotionState state, PitchRollAxisSettings currentSettings, IMotionInputData currentMotionInputData, MotionStateContext motionStateContext)
        {
            var ret = new GeometryResult();

            double position = TruncateDisplacementsSpeed(currentSettings, state.GetAxis(this.GetMotionAxis()), timeData.ClampedDtSeconds);
            this.FillMotionCompensation(ret, position);

            // With the default 20 degree range, 10 degrees gives 1 and -5 gives -0.5. The range
            // setter keeps the divisor at 0.05 or more.
            ret.SetAxisPosition(this.GetActuator(), currentSettings.AxisRangeDegrees, ActuatorMovementUnit.Degrees, position / currentSettings.AxisRangeHalfDegrees);

            return ret;
        }

        public IMotionState Premix(ITimeData timeData, IMotionState state)
        {
            // The axis comes from the virtual GetMotionAxis, which lets the static Limit serve
            // roll as well.
            return Limit(this.Settings, state, this.GetMotionAxis(), this.Settings.BoundsEasing ? this.GetMotionAxisMaxValue(this.GetMotionAxis()) : null);
        }
        
        protected virtual ActuatorRole GetActuator()
        {
            return ActuatorRole.PitchAxis;
        }

        protected virtual MotionAxis GetMotionAxis()
        {
            return MotionAxis.ExtraPitchDegrees;
        }

        protected virtual void FillMotionCompensation(GeometryResult res, double axisVal)
        {
            if (this.Settings.IsRotatingWithPlatform)
            {
                res.MotionCompensationTopPitchAxis = axisVal;
                // Each slot also gets the pivot built from the seat offsets, so the rotation comes
                // with its centre.
                res.MotionCompensationTopPitchAxisRotationCenter = this.GetMotionCompensationPivot();
            }
            else
            {
                res.MotionCompensationFloorPitchAxis = axisVal;
                res.MotionCompensationFloorPitchAxisRotationCenter = this.GetMotionCompensationPivot();
            }
        }

        protected RotationCenter GetMotionCompensationPivot()
        {
            // Maps the lateral offset to Sway, the forward offset to Surge and the vertical offset
            // to Heave, all in mm. All three are zero by default.
            return new RotationCenter()
            {
                Sway = this.Settings.SeatToPivotLateralOffsetMm,
                Surge = this.Settings.SeatToPivotForwardOffsetMm,
                Heave = this.Settings.SeatToPivotVerticalOffsetMm
            };
        }

        #region Proutounet

        private double TruncateDisplacementsSpeed(PitchRollAxisSettings currentSettings, double position, double timeDeltaSeconds, Action onLimitHit = null)
        {
            // Frame time is clamped to 2–10 ms. With the default 60 deg/s that allows at most 0.6
            // degrees per frame, so moving from 0 to 3 degrees takes five 10 ms frames.
            timeDeltaSeconds = Math.Min(Math.Max(timeDeltaSeconds, 0.002), 0.01);
            var speedLimitDegreesPerFrame = currentSettings.ActuatorsSpikeFilterDegreesPerSecond * timeDeltaSeconds;

            var value = position;
            var diff = value - this.lastPosition;
            if (Math.Abs(diff) > speedLimitDegreesPerFrame)
            {
                value = this.lastPosition + Math.Sign(diff) * speedLimitDegreesPerFrame;

                onLimitHit?.Invoke();
            }
            this.lastPosition = value;

            return value;
        }

        #endregion

        protected static IMotionState Limit(PitchRollAxisSettings settings, IMotionState state, MotionAxis axis, double? defaultBound)
        {
            var newState = new MotionState(state);
            double val = newState.GetAxis(axis);
            // Exactly zero matches neither branch and is not rescaled. Positive values use
            // PositiveLimit and negative values use NegativeLimit, each capped by the default
            // bound. A 20 degree range with a 10 degree limit passes min(10, 10) = 10.
            if (val > 0)
            {
                if (settings.PositiveLimit.Enabled)
                    newState.SetAxis(axis, AxisLimitingHelper.ScaleMedium(Math.Min(defaultBound ?? double.MaxValue, settings.PositiveLimit.Limit), val));
                else if (defaultBound != null)
                    newState.SetAxis(axis, AxisLimitingHelper.ScaleMedium(defaultBound.Value, val));
            }
            else if (val < 0)
            {
                if (settings.NegativeLimit.Enabled)
                    newState.SetAxis(axis, AxisLimitingHelper.ScaleMedium(Math.Min(defaultBound ?? double.MaxValue, settings.NegativeLimit.Limit), val));
                else if (defaultBound != null)
                    newState.SetAxis(axis, AxisLimitingHelper.ScaleMedium(defaultBound.Value, val));
            }
            return newState;
        }

        public override void ResetSetupWarnings()
        {
        }

        public override void ResetStatesBeforeStarting()
        {
            // Zeroing here makes the first frame after a start ramp up from centre at the filter
            // speed.
            this.lastPosition = 0;
        }
    }
}
