/*
 * Turns PitchAxis into a roll axis by overriding the actuator role, motion channel, compensation
 * fields, icon, name and editor. Speed clipping, limiting, normalisation and the settings type all
 * come from PitchAxis unchanged. Each instance has its own lastPosition, so pitch and roll are
 * clipped independently.
 */
namespace SimHub.Plugins.Motion.Geometry.ExtraAxis.PitchRoll
{
    using Models;
    using Outputs.ActuatorOrdering;

    public class RollAxis : PitchAxis
    {
        public override string PreviewIcon => "/SimHub.Plugins.Motion;component/Ressources/Icons/MotionRoll.png";

        public override string Name => "Roll";

        public override System.Windows.Controls.Control SettingsControl => new PitchRollAxisSettingsEditor
        {
            Axis = this
        };

        protected override ActuatorRole GetActuator()
        {
            return ActuatorRole.RollAxis;
        }

        protected override MotionAxis GetMotionAxis()
        {
            return MotionAxis.ExtraRollDegrees;
        }

        /// <summary>
        /// Writes the roll slots instead of the pitch ones, with the same seat-to-pivot rotation
        /// centre.
        /// </summary>
        protected override void FillMotionCompensation(GeometryResult res, double axisVal)
        {
            if (this.Settings.IsRotatingWithPlatform)
            {
                res.MotionCompensationTopRollAxis = axisVal;
                res.MotionCompensationTopRollAxisRotationCenter = this.GetMotionCompensationPivot();
            }
            else
            {
                res.MotionCompensationFloorRollAxis = axisVal;
                res.MotionCompensationFloorRollAxisRotationCenter = this.GetMotionCompensationPivot();
            }
        }
    }
}
