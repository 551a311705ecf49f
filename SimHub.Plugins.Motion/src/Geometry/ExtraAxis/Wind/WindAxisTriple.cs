/*
 * Three-fan wind geometry that reads the left, center and right wind inputs and drives one fan
 * output for each. Each channel is normalized independently through NormalizeWind with its own fan
 * settings, so every fan's MaxPercent scales only that fan.
 */
namespace SimHub.Plugins.Motion.Geometry.ExtraAxis.Wind
{
    using Contracts;
    using Core;
    using global::SimHub.Plugins.Motion.Models;
    using Outputs.ActuatorOrdering;
    using System.Collections.Generic;

    public class WindAxisTriple : WindAxisBase
    {
        public override string SettingsResume => "Left + Center + Right channels";

        /// <summary>
        /// Listing all three axes makes WindAxisSettings.AllFans yield all three fan settings, in
        /// left, center, right order.
        /// </summary>
        public override IEnumerable<MotionAxis> GetInputMotionAxis(bool includeConversions = true, bool includeDirects = true)
        {

            yield return MotionAxis.ExtraWindLeftPercent;
            yield return MotionAxis.ExtraWindCenterPercent;
            yield return MotionAxis.ExtraWindRightPercent;

        }

        public override IEnumerable<ActuatorRole> GetOutputAxis()
        {
            yield return ActuatorRole.WindLeft;
            yield return ActuatorRole.WindCenter;
            yield return ActuatorRole.WindRight;
        }

        public override GeometryResult Update(ITimeData timeData, IMotionState state, WindAxisSettings currentSettings, IMotionInputData currentMotionInputData, MotionStateContext motionStateContext)
        {
            var res = new GeometryResult();

            // All three outputs use a stroke of 100 in Percent units. Each reads its matching
            // percent field from the state and its MaxPercent from this.Settings.
            res.SetAxisPosition(ActuatorRole.WindLeft, 100, ActuatorMovementUnit.Percent,
                NormalizeWind(state.ExtraWindLeftPercent, this.Settings.Left), null, false);

            res.SetAxisPosition(ActuatorRole.WindCenter, 100, ActuatorMovementUnit.Percent,
                NormalizeWind(state.ExtraWindCenterPercent, this.Settings.Center), null, false);

            res.SetAxisPosition(ActuatorRole.WindRight, 100, ActuatorMovementUnit.Percent,
                NormalizeWind(state.ExtraWindRightPercent, this.Settings.Right), null, false);

            return res;
        }
    }
}
