/*
 * Declares a three degrees of freedom rotary motion geometry and its settings contract. The
 * geometry exposes the settings through two properties and can show a configuration dialog hosted
 * in a WPF element. The settings combine safety range, simulation and speed-limit contracts with
 * top link spacing, platform, seat and floor offsets, the center of rotation offset, an observable
 * list of hit boxes, input bounds, axis limiting and the last rotation matrix and scale, and raise
 * events when the center of rotation, motor positions or seat offset change.
 */
using SimHub.Plugins.Motion.Core.Maths;
using SimHub.Plugins.Motion.Geometry.AxisLimitingV2;
using SimHub.Plugins.Motion.Geometry.Common.Actuators;
using SimHub.Plugins.Motion.Geometry.Common.HitBoxes;
using SimHub.Plugins.Motion.Geometry.Common.Simulation;
using SimHub.Plugins.Motion.MotionCompensation._6DofData;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Windows;

namespace SimHub.Plugins.Motion.Geometry.Common.ThreeDofsRotarys
{
    public interface IThreeDofsRotaryGeometry : IMotionGeometry
    {

        IThreeDofsRotarySettings ThreeDofsRotarySimulationSettings { get; }

        Task ShowConfigurationDialog(FrameworkElement frameworkElement);

        IThreeDofsRotarySettings ThreeDofsRotarySettings { get; }
    }


    public interface IThreeDofsRotarySettings : 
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
        /// Overload of ISimulationGeometry.RunSimulation that takes only optional time data and
        /// returns nothing, unlike the SixDofInput version that reports unreachable input.
        /// </summary>
        void RunSimulation(SimHub.Plugins.Motion.Contracts.ITimeData timeData = null);
        void AssignPositionsCore();
        double PlatformDefaultZOffset { get; }
        double SeatZOffset { get; set; }
        DMatrix4x4 LastRotationMatrix { get;  }
        double TopMotorToMotorLinksSpacing { get; set; }
        double TopLinksSpacing { get; set; }
        IActuator GetActuator(int idx);
        int GetActuatorCount();
        SixDofsMotionCompensationSettings MotionCompensationSettings { get; }
        SixDofInput SixDofInput { get; }
        double FloorOffset { get; }
        double LastScale { get; }
        CenterOfRotationOffsetBase CenterOfRotationOffset { get; }
        double SeatYOffset { get; set; }
        SixDofInput SixDofInputLowBound { get; }
        SixDofInput SixDofInputHighBound { get; }
        
        bool UseAsync { get; set; }
        ObservableCollection<HitBox> HitBoxes { get; }
        bool ConfigurationError { get;  }
        string ConfigurationErrorMessage { get;  }
        AxisLimitingSettingsV2 AxisLimitingSettings { get; }
    }
}
