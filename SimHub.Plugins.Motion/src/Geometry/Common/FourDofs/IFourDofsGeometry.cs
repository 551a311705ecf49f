/*
 * Declares a four degrees of freedom motion geometry and its settings contract. The geometry hands
 * out its settings through two properties and can open a configuration dialog inside a WPF
 * element. The settings merge safety range, simulation and linear and angular speed-limit
 * contracts with front and rear actuator spacing, seat and floor offsets, the center of rotation
 * offset, input bounds, axis limiting, and the last rotation matrix, scale and surge and sway
 * corrections.
 */
using SimHub.Plugins.Motion.Core.Maths;
using SimHub.Plugins.Motion.Geometry.AxisLimitingV2;
using SimHub.Plugins.Motion.Geometry.Common.Actuators;
using SimHub.Plugins.Motion.Geometry.Common.Simulation;
using SimHub.Plugins.Motion.MotionCompensation._6DofData;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media.Media3D;

namespace SimHub.Plugins.Motion.Geometry.Common.FourDofs
{
    public interface IFourDofsGeometry : IMotionGeometry
    {
        IFourDofsettings FourDofsimulationSettings { get; }

        Task ShowConfigurationDialog(FrameworkElement frameworkElement);

        IFourDofsettings FourDofsettings { get; }
    }


    public interface IFourDofsettings : 
        IActuatorSafetyRange,
        IGeometrySettings,
        ISimulationGeometry,
        ILinearSpeedLimit,
        ISpeedLimitSettings,
        IAngularSpeedLimit
    {
        event System.EventHandler CORUpdated;
        event System.EventHandler MotorPositionUpdated;
        event System.EventHandler SeatOffsetUpdated;

        /// <summary>
        /// Differs from the ISimulationGeometry RunSimulation overload, which takes a SixDofInput
        /// and returns true when it cannot be reached; this one takes optional time data and
        /// returns nothing.
        /// </summary>
        void RunSimulation(SimHub.Plugins.Motion.Contracts.ITimeData timeData = null);
        void AssignPositionsCore();
         double SeatZOffset { get; set; }
        DMatrix4x4 LastRotationMatrix { get; }
        /// <summary>
        /// Use together with GetActuatorCount to walk the actuators.
        /// </summary>
        IActuator GetActuator(int idx);
        int GetActuatorCount();
        Point3D TransformAbsolutePoint3D(Point3D p1);
        SixDofsMotionCompensationSettings MotionCompensationSettings { get; }
        SixDofInput SixDofInput { get; }
        double FloorOffset { get; }
        double LastScale { get; }
        CenterOfRotationOffsetBase CenterOfRotationOffset { get; }
        double SeatYOffset { get; set; }
        SixDofInput SixDofInputLowBound { get; }
        SixDofInput SixDofInputHighBound { get; }
        
        bool UseAsync { get; set; }
        bool ConfigurationError { get; }
        string ConfigurationErrorMessage { get; }
        double FrontToRearBottomActuatorsDistance { get; set; }
        double FrontActuatorsBottomSpacing { get; set; }
        double RearActuatorsBottomSpacing { get; set; }
        double FrontActuatorsTopSpacing { get; set; }
        double LastSurgeCorrection { get; set; }
        double LastSwayCorrection { get; set; }
        double FrontToRearTopActuatorsDistance { get; set; }
        AxisLimitingSettingsV2 AxisLimitingSettings { get; }
    }
}
