/*
 * Declares a seat mover geometry, which exposes only its settings, and that settings contract. The
 * settings combine safety range and geometry contracts with pivot, link and motor offsets and
 * spacing, whether motors sit in front, seat and floor offsets, and the simulation state: an error
 * flag, the last accepted input, rotation matrix and scale. Events report simulation, motor
 * position and seat offset updates.
 */
using SimHub.Plugins.Motion.Core.Maths;
using SimHub.Plugins.Motion.Geometry.Common.Actuators;
using SimHub.Plugins.Motion.MotionCompensation._6DofData;
using System.Windows;

namespace SimHub.Plugins.Motion.Geometry.Common.SeatMovers
{
    public interface ISeatMoverGeometry
    {

        ISeatMoverSettings SeatMoverSimulationSettings { get; }
    }

    public interface ISeatMoverSettings : IActuatorSafetyRange, IGeometrySettings
    {
        event System.EventHandler MotorPositionUpdated;
        event System.EventHandler SimulationUpdated;
        event System.EventHandler SeatOffsetUpdated;

        void RunSimulation();
        double PlatformDefaultZOffset { get; }
        double SeatZOffset { get; set; }
        DMatrix4x4 LastRotationMatrix { get;  }
        IActuator GetActuator(int idx);
        int GetActuatorCount();
        SixDofsMotionCompensationSettings MotionCompensationSettings { get; }
        SixDofInput SixDofInput { get; }
        bool SimulationError { get;  }
        double FloorOffset { get; }
        double LastScale { get; }
        SixDofInput LastAcceptedInput { get; }
        /// <summary>
        /// Declared here directly because these settings do not extend ISimulationGeometry, which
        /// carries its own RunScaler.
        /// </summary>
        bool RunScaler { get; set; }
        double SeatYOffset { get; set; }
        double PivotToLinkYOffset { get; set; }
        double PivotToMotorYOffset { get; set; }
        double TopLinkSpacing { get; set; }
        double MotorsSpacing { get; set; }
        bool MotorsAreInFront { get; set; }
        double PivotToLinkZOffset { get; set; }
    }
}
