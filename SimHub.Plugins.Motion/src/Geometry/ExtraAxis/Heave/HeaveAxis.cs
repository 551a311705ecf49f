/*
 * Drives one heave actuator from the ExtraHeaveMm motion channel, in millimetres. Premix rescales
 * the channel against the up or down limit and, with BoundsEasing on, against half the stroke.
 * Update clips how far the value may move since the previous call, hands it to motion
 * compensation, and sets the actuator to that value divided by half the stroke. The lastPosition
 * field carries the clipped value from one Update call to the next. The actuator role and channel
 * come from virtual methods, so an override redirects every member here that uses them.
 */
namespace SimHub.Plugins.Motion.Geometry.ExtraAxis.Heave
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Numerics;
    using Contracts;
    using Core;
    using Models;
    using Outputs.ActuatorOrdering;
    using Outputs;
    using Geometry.AxisLimiting;
    using Setup.Review;

    public class HeaveAxis : MotionGeometryItemBase<HeaveAxisSettings>, IMotionExtraAxis
    {
        /// <summary>
        /// Value returned by the previous Update, in mm. It starts at zero, and
        /// ResetStatesBeforeStarting leaves it as it is.
        /// </summary>
        private double lastPosition;

        public override bool IsPrimaryGeometry => false;

        public string VariantName => null;

        public override string PreviewIcon => "/SimHub.Plugins.Motion;component/Ressources/Icons/MotionHeave.png";
        public override string SettingsResume => $"Stroke {this.Settings.ActuatorStroke:0}mm";

        public override IEnumerable<ActuatorRole> GetOutputAxis()
        {
            yield return this.GetHeaveActuator();
        }

        public override IEnumerable<MotionAxis> GetInputMotionAxis(bool includeConversions = true, bool includeDirects = true)
        {
            yield return this.GetHeaveAxis();
        }

        public override double? GetMotionAxisMaxValue(MotionAxis motionAxis)
        {
            if (motionAxis == this.GetHeaveAxis())
            {
                // Half the stroke is the travel either side of centre, so a 150 mm stroke gives 75
                // mm. Any other axis gets null.
                return this.Settings.ActuatorStroke / 2;
            }

            return null;
        }

        /// <summary>
        /// Converts the SimHub telemetry values into a transform in a format understandable by the platform.
        /// </summary>
        public override GeometryResult Update(ITimeData timeData, IMotionState state, HeaveAxisSettings currentSettings, IMotionInputData currentMotionInputData, MotionStateContext motionStateContext)
        {
            var ret = new GeometryResult();

            double position = 0;

            position = this.TruncateDisplacementsSpeed(currentSettings, state.GetAxis(this.GetHeaveAxis()), timeData.ClampedDtSeconds);
            this.FillMotionCompensation(ret, position);

            // Normalises the clipped position to half the stroke: with a 150 mm stroke, 75 mm
            // gives 1 and -37.5 mm gives -0.5. Nothing here clamps values beyond that range.
            ret.SetAxisPosition(this.GetHeaveActuator(), currentSettings.ActuatorStroke, ActuatorMovementUnit.Mm, position / (currentSettings.ActuatorStroke / 2));

            return ret;
        }

        protected virtual ActuatorRole GetHeaveActuator()
        {
            return ActuatorRole.HeaveAxis;
        }

        protected virtual MotionAxis GetHeaveAxis()
        {
            return MotionAxis.ExtraHeaveMm;
        }

        protected virtual void FillMotionCompensation(GeometryResult res, double axisVal)
        {
            // The mm value goes here, not the normalised one. It goes to the top slot when heave
            // turns with the platform, and to the floor slot otherwise.
            if (this.Settings.HeaveIsRotatingWithPlatform)
            {
                res.MotionCompensationTopHeaveAxis = axisVal;
            }
            else
            {
                res.MotionCompensationFloorHeaveAxis = axisVal;
            }
        }

        public HeaveAxis()
        {
            this.ReviewManager.Register(ReviewKey.Actuators_Stroke, ReviewDefaultBehaviour.Required);
        }

        #region Proutounet

        private double TruncateDisplacementsSpeed(HeaveAxisSettings currentSettings, double position, double timeDeltaSeconds, Action onLimitHit = null)
        {
            // Frame time is clamped to 2–10 ms before the allowed step is computed. With the
            // default 500 mm/s, a 16 ms frame counts as 10 ms and allows 5 mm, while a 1 ms frame
            // counts as 2 ms and allows 1 mm.
            timeDeltaSeconds = Math.Min(Math.Max(timeDeltaSeconds, 0.002), 0.01);
            var speedLimitMmPerFrame = currentSettings.ActuatorsSpikeFilterMmPerSecond * timeDeltaSeconds;

            var value = 0d;
            try
            {
                var val = position;
                var diff = val - this.lastPosition;
                // A larger step is cut to exactly the allowance in its own direction. Going from 0
                // toward 20 mm with a 5 mm allowance outputs 5, and the next frame continues from
                // 5.
                if (Math.Abs(diff) > speedLimitMmPerFrame)
                {
                    value = this.lastPosition + Math.Sign(diff) * speedLimitMmPerFrame;

                    onLimitHit?.Invoke();
                }
                else
                {
                    value = val;
                }
            }
            finally
            {
                // The output is stored rather than the requested position, so the clipped value
                // becomes the start of the next step.
                this.lastPosition = value;
            }

            return value;
        }

        #endregion

        /// <summary>
        /// Returns the geometry settings control.
        /// </summary>
        public override System.Windows.Controls.Control SettingsControl => new HeaveAxisSettingsEditor
        {
            HeaveAxis = this
        };

        public override string Name => "Heave";

        public IMotionState Premix(ITimeData timeData, IMotionState state)
        {
            // With BoundsEasing on, half the stroke is passed as the default bound. With it off,
            // the bound is null and only an enabled up or down limit changes the value.
            state = this.Limit(this.Settings, state, this.Settings.BoundsEasing ? this.GetMotionAxisMaxValue(this.GetHeaveAxis()) : null);

            return state;
        }

        private IMotionState Limit(HeaveAxisSettings settings, IMotionState state, double? defaultBound)
        {
            var newState = new MotionState(state);
            var axis = this.GetHeaveAxis();
            // Positive values use the up limit, while zero and negative values use the down limit.
            // An enabled limit is combined with the default bound by taking the smaller: a 150 mm
            // stroke with a 70 mm limit sends 70 to ScaleMedium. Without a default bound, the min
            // against double.MaxValue still gives 70. A disabled limit falls back to the default
            // bound alone, and with neither the value is not rescaled.
            if (newState.GetAxis( axis) > 0)
            {
                if (settings.UpHeaveLimit.Enabled)
                    newState.SetAxis(axis, AxisLimitingHelper.ScaleMedium(Math.Min(defaultBound ?? double.MaxValue, settings.UpHeaveLimit.Limit), newState.GetAxis(axis)));
                else if (defaultBound != null)
                    newState.SetAxis(axis, AxisLimitingHelper.ScaleMedium(defaultBound.Value, newState.GetAxis(axis)));
            }
            else if (settings.DownHeaveLimit.Enabled)
                newState.SetAxis(axis, AxisLimitingHelper.ScaleMedium(Math.Min(defaultBound ?? double.MaxValue, settings.DownHeaveLimit.Limit), newState.GetAxis(axis)));
            else if (defaultBound != null)
                newState.SetAxis(axis, AxisLimitingHelper.ScaleMedium(defaultBound.Value, newState.GetAxis(axis)));

            return newState;
        }

        public override void ResetSetupWarnings()
        {
        }

        public override void ResetStatesBeforeStarting()
        {
        }
    }
}
