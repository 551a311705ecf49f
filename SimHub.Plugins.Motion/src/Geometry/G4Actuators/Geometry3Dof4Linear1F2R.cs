/*
 * Adapts the four-actuator three-DOF linear geometry to a layout with one front-center and two
 * rear-corner actuators. Update turns off SeparateWidth, runs the base computation, then folds the
 * two front-corner roles into the front-center role. GetOutputAxis lists the three output roles.
 * UpdateUISimulatorActuators drives the four preview positions from the last IK displacements,
 * with both front positions showing their shared average.
 */
using System.Collections.Generic;
using System.Windows.Controls;
using Newtonsoft.Json;
using SimHub.Plugins.Motion.Contracts;
using SimHub.Plugins.Motion.Core;
using SimHub.Plugins.Motion.Geometry.G4Actuators.UI;
using SimHub.Plugins.Motion.Outputs.ActuatorOrdering;

namespace SimHub.Plugins.Motion.Geometry.G4Actuators
{
    public class Geometry3Dof4Linear1F2R : Geometry3Dof4Linear
    {
        public Geometry3Dof4Linear1F2R()
        {
            // Width separation stays locked because Update clears SeparateWidth on every call
            // anyway.
            Settings.LockSeparateWidth = true;
        }

        [JsonIgnore]
        public override string Name => "3 DOFs, 1 front, 2 rears";

        [JsonIgnore]
        public override string PreviewIcon => @"/SimHub.Plugins.Motion;component/Ressources/3Dof1F2RPreview.png"
            ;

        public override string DimensionsPicture => "/SimHub.Plugins.Motion;component/Ressources/PlateformDimensions1F2R.png"
            ;

        public override IEnumerable<ActuatorRole> GetOutputAxis()
        {
            yield return ActuatorRole.LinearFrontCenter;
            yield return ActuatorRole.LinearCornerRearLeft;
            yield return ActuatorRole.LinearCornerRearRight;
        }

        public override string GeometryComment =>
            "This geometry uses 3 linear actuators to produce 3 DOFs motion. Two actuators are placed at the rear corners of the platform, and one single actuator is placed at the center front of the platform.";

        public override GeometryResult Update(ITimeData timeData, IMotionState state,
            Geometry3Dof4LinearSettings currentSettings, IMotionInputData currentMotionInputData,
            MotionStateContext motionStateContext)
        {
            // This writes to the caller's settings object, so the base computation never sees
            // separate width, whatever the caller set.
            currentSettings.SeparateWidth = false;
            var result = base.Update(timeData, state, currentSettings, currentMotionInputData, motionStateContext);

            // The front-corner values computed by the base are merged into the single front-center
            // role named first.
            result.AverageAndReplace(ActuatorRole.LinearFrontCenter, ActuatorRole.LinearCornerFrontLeft,
                ActuatorRole.LinearCornerFrontRight);

            return result;
        }

        protected override void UpdateUISimulatorActuators()
        {
            // Positions 0 and 1 both get the average of displacements 0 and 1, scaled as d *
            // stroke/2 + stroke/2, so -1 maps to 0, 0 to mid-stroke and 1 to full stroke. With a
            // stroke of 100 and displacements 0.2 and 0.6, both become 0.4 * 50 + 50 = 70. With no
            // IK result or array, the sum is null, ?? yields 0, and the position is mid-stroke.
            SimulatorModel.Positions[0] = (lastIKResult?.displacements?[0] + lastIKResult?.displacements?[1] ?? 0) / 2 *
                                          Settings.ActuatorStrokeLimitAndOffset.ActuatorsStroke / 2 +
                                          Settings.ActuatorStrokeLimitAndOffset.ActuatorsStroke / 2;
            SimulatorModel.Positions[1] = (lastIKResult?.displacements?[0] + lastIKResult?.displacements?[1] ?? 0) / 2 *
                                          Settings.ActuatorStrokeLimitAndOffset.ActuatorsStroke / 2 +
                                          Settings.ActuatorStrokeLimitAndOffset.ActuatorsStroke / 2;

            // The rear positions use their own displacement with the same scaling and mid-stroke
            // fallback.
            SimulatorModel.Positions[2] = (lastIKResult?.displacements?[2] ?? 0) *
                                          Settings.ActuatorStrokeLimitAndOffset.ActuatorsStroke / 2 +
                                          Settings.ActuatorStrokeLimitAndOffset.ActuatorsStroke / 2;
            SimulatorModel.Positions[3] = (lastIKResult?.displacements?[3] ?? 0) *
                                          Settings.ActuatorStrokeLimitAndOffset.ActuatorsStroke / 2 +
                                          Settings.ActuatorStrokeLimitAndOffset.ActuatorsStroke / 2;
        }

        public override Control Get3DView()
        {
            // Each call creates a new view control with this geometry assigned to it.
            return new G3Dof4Linear1F2RSimulator { Geometry3Dof4Linear = this };
        }
    }
}
