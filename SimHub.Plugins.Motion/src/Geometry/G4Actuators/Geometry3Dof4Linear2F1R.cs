/*
 * Adapts the four-actuator three-DOF linear geometry to a layout with two front-corner actuators
 * and one rear-center actuator. It mirrors the one-front variant. Update turns off SeparateWidth,
 * runs the base computation, then folds the two rear-corner roles into the rear-center role.
 * GetOutputAxis lists the three output roles. The preview shows both rear positions at the average
 * of their displacements and shows each front position on its own.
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
    public class Geometry3Dof4Linear2F1R : Geometry3Dof4Linear
    {
        public Geometry3Dof4Linear2F1R()
        {
            // Width separation stays locked because Update clears SeparateWidth before every base
            // computation.
            Settings.LockSeparateWidth = true;
        }

        [JsonIgnore]
        public override string Name => "3 DOFs, 2 fronts, 1 rear";

        [JsonIgnore]
        public override string PreviewIcon => @"/SimHub.Plugins.Motion;component/Ressources/3Dof2F1RPreview.png";

        public override string DimensionsPicture => "/SimHub.Plugins.Motion;component/Ressources/PlateformDimensions2F1R.png"
            ;

        public override string GeometryComment =>
            "This geometry uses 3 linear actuators to produce 3 DOFs motion (Pitch/Roll/Heave). Two vertical actuators are placed at the front corners of the platform, and one single vertical actuator is placed at the center rear of the platform.";

        public override IEnumerable<ActuatorRole> GetOutputAxis()
        {
            yield return ActuatorRole.LinearCornerFrontLeft;
            yield return ActuatorRole.LinearCornerFrontRight;
            yield return ActuatorRole.LinearRearCenter;
        }

        public override GeometryResult Update(ITimeData timeData, IMotionState state,
            Geometry3Dof4LinearSettings currentSettings, IMotionInputData currentMotionInputData,
            MotionStateContext motionStateContext)
        {
            // The caller's settings object is modified here, so the base computation always runs
            // without separate width.
            currentSettings.SeparateWidth = false;
            var result = base.Update(timeData, state, currentSettings, currentMotionInputData, motionStateContext);

            // The rear-corner values from the base result are merged into the single rear-center
            // role named first.
            result.AverageAndReplace(ActuatorRole.LinearRearCenter, ActuatorRole.LinearCornerRearLeft,
                ActuatorRole.LinearCornerRearRight);

            return result;
        }

        protected override void UpdateUISimulatorActuators()
        {
            // Positions 2 and 3 share the average of displacements 2 and 3, mapped by d * stroke/2
            // + stroke/2. For example, a stroke of 80 with displacements -0.5 and 0.1 gives -0.2 *
            // 40 + 40 = 32. If there is no IK result or array, the sum is null, falls back to 0,
            // and the position sits at mid-stroke (40).
            SimulatorModel.Positions[2] = (lastIKResult?.displacements?[2] + lastIKResult?.displacements?[3] ?? 0) / 2 *
                                          Settings.ActuatorStrokeLimitAndOffset.ActuatorsStroke / 2 +
                                          Settings.ActuatorStrokeLimitAndOffset.ActuatorsStroke / 2;
            SimulatorModel.Positions[3] = (lastIKResult?.displacements?[2] + lastIKResult?.displacements?[3] ?? 0) / 2 *
                                          Settings.ActuatorStrokeLimitAndOffset.ActuatorsStroke / 2 +
                                          Settings.ActuatorStrokeLimitAndOffset.ActuatorsStroke / 2;

            // Each front position takes its own displacement, with the same scaling and fallback
            // as the rear pair.
            SimulatorModel.Positions[0] = (lastIKResult?.displacements?[0] ?? 0) *
                                          Settings.ActuatorStrokeLimitAndOffset.ActuatorsStroke / 2 +
                                          Settings.ActuatorStrokeLimitAndOffset.ActuatorsStroke / 2;
            SimulatorModel.Positions[1] = (lastIKResult?.displacements?[1] ?? 0) *
                                          Settings.ActuatorStrokeLimitAndOffset.ActuatorsStroke / 2 +
                                          Settings.ActuatorStrokeLimitAndOffset.ActuatorsStroke / 2;
        }

        public override Control Get3DView()
        {
            // A fresh preview control is built on every call and given this geometry.
            return new G3Dof4Linear2F1RSimulator { Geometry3Dof4Linear = this };
        }
    }
}
