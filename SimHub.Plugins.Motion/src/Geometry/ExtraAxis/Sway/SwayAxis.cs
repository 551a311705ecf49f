namespace SimHub.Plugins.Motion.Geometry.ExtraAxis.Sway
{
    using System;
    using System.Collections.Generic;
    using Contracts;
    using Core;
    using Models;
    using Outputs.ActuatorOrdering;
    using Geometry.AxisLimiting;
    using Setup.Review;

    /// <summary>
    /// Extra sway axis measured in millimetres, written after HeaveAxis and SurgeAxis (its settings, editor, actuator role
    /// and motion axis were there; nothing declared the axis): the lateral position, soft-limited by SwayLimit, follows
    /// the state at most ActuatorsSpikeFilterMmPerSecond, and is sent normalised by the half stroke.
    /// </summary>
    public class SwayAxis : MotionGeometryItemBase<SwayAxisSettings>, IMotionExtraAxis
    {
        /// <summary>Last output in mm; the next frame's step is measured from it.</summary>
        private double lastPosition;

        public SwayAxis()
        {
            this.ReviewManager.Register(ReviewKey.Actuators_Stroke, ReviewDefaultBehaviour.Required);
        }

        public override bool IsPrimaryGeometry => false;

        public string VariantName => null;

        public override string PreviewIcon => "/SimHub.Plugins.Motion;component/Ressources/Icons/MotionSway.png";
        public override string SettingsResume => $"Stroke {this.Settings.ActuatorStroke:0}mm";

        public override string Name => "Sway";

        public override IEnumerable<ActuatorRole> GetOutputAxis()
        {
            yield return ActuatorRole.SwayAxis;
        }

        public override IEnumerable<MotionAxis> GetInputMotionAxis(bool includeConversions = true, bool includeDirects = true)
        {
            yield return MotionAxis.ExtraSwayMm;
        }

        public override double? GetMotionAxisMaxValue(MotionAxis motionAxis)
        {
            return motionAxis == MotionAxis.ExtraSwayMm ? this.Settings.ActuatorStrokeHalf : null;
        }

        public override GeometryResult Update(ITimeData timeData, IMotionState state, SwayAxisSettings currentSettings, IMotionInputData currentMotionInputData, MotionStateContext motionStateContext)
        {
            var ret = new GeometryResult();
            // Same 2..10 ms frame time clamp as the other extra axes.
            var dt = Math.Min(Math.Max(timeData.ClampedDtSeconds, 0.002), 0.01);
            var maxStep = currentSettings.ActuatorsSpikeFilterMmPerSecond * dt;
            var target = state.GetAxis(MotionAxis.ExtraSwayMm);
            var diff = target - this.lastPosition;
            this.lastPosition = Math.Abs(diff) > maxStep ? this.lastPosition + Math.Sign(diff) * maxStep : target;

            if (this.Settings.IsRotatingWithPlatform)
                ret.MotionCompensationTopSwayAxis = this.lastPosition;
            else
                ret.MotionCompensationFloorSwayAxis = this.lastPosition;

            ret.SetAxisPosition(ActuatorRole.SwayAxis, currentSettings.ActuatorStroke, ActuatorMovementUnit.Mm, this.lastPosition / currentSettings.ActuatorStrokeHalf);
            return ret;
        }

        /// <summary>Soft limit ahead of Update: SwayLimit when enabled, else the half stroke when easing is on.</summary>
        public IMotionState Premix(ITimeData timeData, IMotionState state)
        {
            double? bound = this.Settings.SwayLimit.Enabled
                ? Math.Min(this.Settings.SwayLimit.Limit, this.Settings.BoundsEasing ? this.Settings.ActuatorStrokeHalf : double.MaxValue)
                : this.Settings.BoundsEasing ? this.Settings.ActuatorStrokeHalf : null;
            if (bound == null) return state;
            var newState = new MotionState(state);
            newState.SetAxis(MotionAxis.ExtraSwayMm, AxisLimitingHelper.ScaleMedium(bound.Value, newState.GetAxis(MotionAxis.ExtraSwayMm)));
            return newState;
        }

        public override System.Windows.Controls.Control SettingsControl => new SwayAxisSettingsEditor
        {
            Axis = this
        };

        public override void ResetSetupWarnings()
        {
        }

        public override void ResetStatesBeforeStarting()
        {
            this.lastPosition = 0;
        }
    }
}
