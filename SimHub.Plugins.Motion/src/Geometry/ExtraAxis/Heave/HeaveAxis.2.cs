/*
 * Drives one extra heave actuator on the platform. Premix limits the heave value, easing it toward
 * the half-stroke bound and any up or down limit set by the user. Update then caps how far the
 * value may move per step relative to the previous output. It records the value as top or floor
 * motion compensation and sets the actuator to the value divided by half the stroke. The axis and
 * actuator come from virtual methods, so subclasses can reuse the same logic on other channels.
 * The constructor registers the actuator-stroke review as required.
 */
using Newtonsoft.Json;
using SimHub.Plugins.Motion.Contracts;
using SimHub.Plugins.Motion.Core;
using SimHub.Plugins.Motion.Geometry.AxisLimiting;
using SimHub.Plugins.Motion.Models;
using SimHub.Plugins.Motion.Outputs.ActuatorOrdering;
using SimHub.Plugins.Motion.Setup.Review;
using SimHub.Plugins.SettingsBuilderModule;
using System;
using System.Collections.Generic;
using System.Windows.Controls;

namespace SimHub.Plugins.Motion.Geometry.ExtraAxis.Heave
{
    public class HeaveAxis : MotionGeometryItemBase<HeaveAxisSettings>, IMotionExtraAxis
    {
        /// <summary>
        /// Previous output of TruncateDisplacementsSpeed, kept between updates as the reference for
        /// the speed cap. It starts at 0, and ResetStatesBeforeStarting leaves it unchanged.
        /// </summary>
        private double lastPosition;

        public override bool IsPrimaryGeometry => false;

        public String VariantName => null;

        public override string PreviewIcon => "/SimHub.Plugins.Motion;component/Ressources/Icons/MotionHeave.png";
        public override string SettingsResume => string.Format("Stroke {0:0}mm", Settings.ActuatorStroke);

        public override IEnumerable<ActuatorRole> GetOutputAxis()
        {
            yield return GetHeaveActuator();
        }

        public override IEnumerable<MotionAxis> GetInputMotionAxis(bool includeConversions = true, bool includeDirects = true)
        {
            yield return GetHeaveAxis();
        }

        public override double? GetMotionAxisMaxValue(MotionAxis motionAxis)
        {
            // Half the stroke, since heave is centred: a 150 mm stroke allows ±75 mm. Every other
            // axis returns null.
            if (motionAxis == GetHeaveAxis())
                return Settings.ActuatorStroke /2.0;

            return null;
        }

        public override GeometryResult Update(ITimeData timeData,
                                                IMotionState state,
                                                HeaveAxisSettings currentSettings,
                                                IMotionInputData currentMotionInputData,
                                                MotionStateContext motionStateContext)
        {
            GeometryResult toReturn = new GeometryResult();

            double axisVal = 0;
            // The speed-limited value, not the raw state value, is used both for compensation and
            // for the actuator position.
            axisVal = TruncateDisplacementsSpeed(currentSettings, state.GetAxis( GetHeaveAxis()), timeData.ClampedDtSeconds);

            FillMotionCompensation(toReturn, axisVal);

            // The output is normalized by half the stroke: with a 150 mm stroke, 37.5 mm becomes
            // 0.5 and −75 mm becomes −1.
            toReturn.SetAxisPosition(GetHeaveActuator(), 
                                                                        currentSettings.ActuatorStroke,
                                                                        ActuatorMovementUnit.Mm,
                                                                        axisVal / (currentSettings.ActuatorStroke / 2.0));

            return toReturn;
        }

        /// <summary>
        /// This method and GetHeaveAxis are the override points for a subclass to bind the same
        /// logic to a different actuator and input axis.
        /// </summary>
        protected virtual ActuatorRole GetHeaveActuator()
        {
            return ActuatorRole.HeaveAxis;
        }

        protected virtual MotionAxis GetHeaveAxis()
        {
            return MotionAxis.ExtraHeaveMm;
        }

        /// <summary>
        /// The value goes to one of two compensation fields depending on whether the heave moves
        /// with the platform; the other field is left unset.
        /// </summary>
        protected virtual void FillMotionCompensation(GeometryResult res, double axisVal)
        {
            if (Settings.HeaveIsRotatingWithPlatform)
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
            ReviewManager.Register(ReviewKey.Actuators_Stroke, ReviewDefaultBehaviour.Required);
        }

        private double TruncateDisplacementsSpeed(HeaveAxisSettings currentSettings, double position, double timeDeltaSeconds, Action? onLimitHit = null)
        {
            // The time step is clamped to 2–10 ms, so a long frame still allows at most 10 ms
            // worth of travel. Example: 500 mm/s with a 16 ms step gives 5 mm.
            timeDeltaSeconds = Math.Min(Math.Max(timeDeltaSeconds, 0.002), 0.01);
            double maxDisplacement = (currentSettings.ActuatorsSpikeFilterMmPerSecond * timeDeltaSeconds);

            var toReturn = 0.0;

            try
            {
                var newPosition = position;
                var oldPosition = lastPosition;
                var delta = newPosition - oldPosition;
                // If the target is further away than allowed, the output advances by exactly
                // maxDisplacement toward it. Example: from 0 toward 20 with a 5 mm cap, it returns
                // 5 and reaches 20 after four updates.
                if (Math.Abs(delta) > maxDisplacement)
                {
                    toReturn = oldPosition + Math.Sign(delta) * maxDisplacement;
                    onLimitHit?.Invoke();
                }
                else
                {
                    toReturn = newPosition;
                }
            }
            finally
            {
                // Stored in finally so the reference position is updated even if the onLimitHit
                // callback throws.
                lastPosition = toReturn;
            }

            return toReturn;
        }

        public override Control SettingsControl => new HeaveAxisSettingsEditor
        {
            HeaveAxis = this
        };

        public override string Name => "Heave";

        public IMotionState Premix(ITimeData timeData, IMotionState state)
        {
            // With easing on, the half-stroke maximum is used as the default bound; with it off,
            // only the user limits apply.
            double? defaultBounds = Settings.BoundsEasing
                ? GetMotionAxisMaxValue(GetHeaveAxis())
                : null;

            state = Limit(Settings, state, defaultBounds);

            return state;
        }

        private IMotionState Limit(HeaveAxisSettings settings, IMotionState state, double? defaultBound)
        {
            MotionState r = new MotionState(state);

            var axis = GetHeaveAxis();
            // Positive values use the up limit; zero and negative values use the down limit.
            if (r.GetAxis(axis) > 0)
            {
                if (settings.UpHeaveLimit.Enabled)
                    r.SetAxis(axis, AxisLimitingHelper.ScaleMedium(Math.Min(defaultBound ?? double.MaxValue, settings.UpHeaveLimit.Limit), r.GetAxis(axis)));
                else if (defaultBound != null)
                    r.SetAxis(axis, AxisLimitingHelper.ScaleMedium((double)defaultBound, r.GetAxis(axis)));
            }
            else
            {
                // When a limit is enabled, the tighter of it and the default bound is used;
                // double.MaxValue makes the user limit win when easing is off. With neither set,
                // the value passes unchanged.
                if (settings.DownHeaveLimit.Enabled)
                    r.SetAxis(axis, AxisLimitingHelper.ScaleMedium(Math.Min(defaultBound ?? double.MaxValue, settings.DownHeaveLimit.Limit), r.GetAxis(axis)));
                else if (defaultBound != null)
                    r.SetAxis(axis, AxisLimitingHelper.ScaleMedium((double)defaultBound, r.GetAxis(axis)));
            }

            return r;
        }

        public override void ResetSetupWarnings()
        {
        }

        public override void ResetStatesBeforeStarting()
        {
        }
    }
}
