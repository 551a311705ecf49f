/*
 * Drives one surge actuator as an extra, non-primary geometry. Premix first bounds the surge input
 * axis in a copy of the motion state. Update then rate-limits that value, records it for motion
 * compensation and writes it to the actuator as a fraction of half the stroke. The rate limiter
 * keeps the last emitted position in an instance field, so each Update call steps from the
 * previous call's result. Virtual hooks choose the actuator role, input axis and compensation
 * fields, so a subclass can reuse the same pipeline for another actuator.
 */
namespace SimHub.Plugins.Motion.Geometry.ExtraAxis.Surge
{
    using Contracts;
    using Core;
    using global::SimHub.Plugins.Motion.Models;
    using Outputs.ActuatorOrdering;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows.Controls;

    public class SurgeAxis : MotionGeometryItemBase<SurgeAxisSettings>, IMotionExtraAxis
    {
        /// <summary>
        /// Last position returned by TruncateDisplacementsSpeed. It starts at 0, and each later
        /// call limits its step from this value.
        /// </summary>
        private double lastPosition;

        public override bool IsPrimaryGeometry => false;

        public string VariantName => null;
        public override string PreviewIcon => "/SimHub.Plugins.Motion;component/Ressources/Icons/MotionSurge.png";
        public override string SettingsResume => string.Format("Stroke {0:0}mm", Settings.ActuatorStroke);

        public override IEnumerable<ActuatorRole> GetOutputAxis()
        {
            yield return GetSurgeActuator();
        }

        public override IEnumerable<MotionAxis> GetInputMotionAxis(bool includeConversions = true, bool includeDirects = true)
        {
            yield return GetSurgeAxis();
        }

        public override double? GetMotionAxisMaxValue(MotionAxis motionAxis)
        {
            // Half the stroke bounds the surge axis only; for example, a stroke of 150 gives 75.
            // Any other axis gets null.
            if (motionAxis == this.GetSurgeAxis())
                return this.Settings.ActuatorStroke / 2;

            return null;
        }


        public override GeometryResult Update(ITimeData timeData, IMotionState state, SurgeAxisSettings currentSettings, IMotionInputData currentMotionInputData, MotionStateContext motionStateContext)
        {

            var res = new GeometryResult();

            var position = 0d;
            // Rate-limits the raw surge value so that a jump in input reaches the actuator as a
            // ramp. This call also updates lastPosition, so it must run exactly once per Update.
            position = TruncateDisplacementsSpeed(currentSettings, state.GetAxis(this.GetSurgeAxis()), timeData.ClampedDtSeconds, null);
            this.FillMotionCompensation(res, position);
            // The value is normalized by half the stroke. With a stroke of 150, a limited position
            // of 30 gives 0.4, and ±75 gives ±1.
            res.SetAxisPosition(this.GetSurgeActuator(), currentSettings.ActuatorStroke, ActuatorMovementUnit.Mm,
                position / (currentSettings.ActuatorStroke / 2), null, false);

            return res;
        }

        protected virtual ActuatorRole GetSurgeActuator() => ActuatorRole.SurgeAxis;

        protected virtual MotionAxis GetSurgeAxis() => MotionAxis.ExtraSurgeMm;

        protected virtual void FillMotionCompensation(GeometryResult res, double axisVal)
        {
            // Uses the top compensation field when surge rotates with the platform and the floor
            // field otherwise, so only one of the two is set per call.
            if (Settings.SurgeIsRotatingWithPlatform)
                res.MotionCompensationTopSurgeAxis = axisVal;
            else
                res.MotionCompensationFloorSurgeAxis = axisVal;
        }

        public SurgeAxis()
        {
            ReviewManager.Register(Setup.Review.ReviewKey.Actuators_Stroke, Setup.Review.ReviewDefaultBehaviour.Required);
        }


        private double TruncateDisplacementsSpeed(SurgeAxisSettings currentSettings, double position, double timeDeltaSeconds, Action onLimitHit)
        {
            // The frame time is held between 2 ms and 10 ms, so a long frame cannot allow a large
            // step. For example, at 500 mm/s a 16 ms frame is treated as 10 ms and allows only 5
            // mm.
            timeDeltaSeconds = (Math.Min(Math.Max(timeDeltaSeconds, 0.002), 0.010));
            var maxDisplacementFilter = currentSettings.ActuatorsSpikeFilterMmPerSecond * timeDeltaSeconds;

            var resultPosition = 0d;

            try
            {
                var val = position;
                var lastval = lastPosition;

                var diff = val - lastval;
                // If the step from the last result exceeds the allowed distance, the result moves
                // only that distance toward the target. For example, last 0, target 20 and allowed
                // 5 give 5; the next frame then starts from 5.
                if (Math.Abs(diff) > maxDisplacementFilter)
                {
                    resultPosition = lastval + Math.Sign(diff) * maxDisplacementFilter;
                    onLimitHit?.Invoke();
                    return resultPosition;
                }
                else
                {
                    resultPosition = val;
                    return resultPosition;
                }
            }
            finally
            {
                // Stored in finally so that both branches save the returned value, not the raw
                // input, as the base for the next step.
                this.lastPosition = resultPosition;
            }

        }


        /// <summary>
        /// A new editor is created on each read and bound to this axis.
        /// </summary>
        public override Control SettingsControl => new SurgeAxisSettingsEditor()
        {
            SurgeAxis = this
        };

        public override string Name { get; } = "Surge";

        /// <summary>
        /// Limits the surge axis of the motion state before it is mixed.
        /// </summary>
        /// <returns>The limited motion state.</returns>
        public IMotionState Premix(ITimeData timeData, IMotionState state)
        {
            // When BoundsEasing is off, the default bound is null and only an enabled front or
            // rear limit applies. When it is on, half the stroke also bounds the value.
            state = Limit(this.Settings, state
                , this.Settings.BoundsEasing == false ? null : this.GetMotionAxisMaxValue(this.GetSurgeAxis())
            );
            return state;
        }

        private IMotionState Limit(SurgeAxisSettings settings, IMotionState state, double? defaultBound)
        {
            // Works on a copy so the caller's state stays unchanged.
            var outState = new MotionState(state);
            var axis = this.GetSurgeAxis();
            // Positive values use the front limit; zero and negative values use the rear limit.
            // With the limit enabled, the bound is the smaller of it and the default bound. With
            // neither the limit nor a default bound, the value passes through unchanged.
            if (outState.GetAxis(axis) > 0)
            {
                if (settings.FrontSurgeLimit.Enabled)
                {
                    outState.SetAxis(axis,
                        Geometry.AxisLimiting.AxisLimitingHelper.ScaleMedium(
                            Math.Min(defaultBound ?? double.MaxValue, settings.FrontSurgeLimit.Limit),
                                outState.GetAxis(axis)));
                }
                else
                if (defaultBound != null)
                {
                    outState.SetAxis(axis, Geometry.AxisLimiting.AxisLimitingHelper.ScaleMedium(
                        defaultBound.Value,
                        outState.GetAxis(axis)));
                }
            }
            else
            {
                if (settings.RearSurgeLimit.Enabled)
                {
                    outState.SetAxis(axis,
                        Geometry.AxisLimiting.AxisLimitingHelper.ScaleMedium(
                            Math.Min(defaultBound ?? double.MaxValue, settings.RearSurgeLimit.Limit),
                            outState.GetAxis(axis)));
                }
                else
                if (defaultBound != null)
                {
                    outState.SetAxis(axis, Geometry.AxisLimiting.AxisLimitingHelper.ScaleMedium(
                        defaultBound.Value,
                        outState.GetAxis(axis)));
                }
            }

            return outState;
        }

        public override void ResetSetupWarnings()
        {
        }

        public override void ResetStatesBeforeStarting()
        {
        }
    }
}
