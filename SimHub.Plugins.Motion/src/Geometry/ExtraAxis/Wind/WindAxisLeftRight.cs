/*
 * Two-fan wind geometry that reads the left and right wind inputs and drives the matching left and
 * right fan outputs. The two channels are normalized independently, each with its own fan's
 * MaxPercent.
 */
namespace SimHub.Plugins.Motion.Geometry.ExtraAxis.Wind
{
    using Contracts;
    using Core;
    using global::SimHub.Plugins.Motion.Models;
    using Outputs.ActuatorOrdering;
    using System.Collections.Generic;

    public class WindAxisLeftRight : WindAxisBase
    {
        public override string SettingsResume => "Left + Right channels";

        /// <summary>
        /// Because only left and right appear here, WindAxisSettings.AllFans yields just the Left
        /// and Right fan settings for this geometry.
        /// </summary>
        public override IEnumerable<MotionAxis> GetInputMotionAxis(bool includeConversions = true, bool includeDirects = true)
        {

            yield return MotionAxis.ExtraWindLeftPercent;
            yield return MotionAxis.ExtraWindRightPercent;

        }

        public override IEnumerable<ActuatorRole> GetOutputAxis()
        {
            yield return ActuatorRole.WindLeft;
            yield return ActuatorRole.WindRight;
        }

        public override GeometryResult Update(ITimeData timeData, IMotionState state, WindAxisSettings currentSettings, IMotionInputData currentMotionInputData, MotionStateContext motionStateContext)
        {
            var res = new GeometryResult();

            // Each side uses its own WindFanSettings, so limiting one fan's MaxPercent does not
            // affect the other.
            res.SetAxisPosition(ActuatorRole.WindLeft, 100, ActuatorMovementUnit.Percent,
                NormalizeWind(state.ExtraWindLeftPercent, this.Settings.Left), null, false);

            res.SetAxisPosition(ActuatorRole.WindRight, 100, ActuatorMovementUnit.Percent,
                NormalizeWind(state.ExtraWindRightPercent, this.Settings.Right), null, false);

            return res;
        }
    }
}
