using SimHub.Plugins.Motion.MotionCompensation._6DofData;

namespace SimHub.Plugins.Motion.Geometry.Common.Simulation
{
    /// <summary>
    /// Simulation contract used by the platform settings to score candidate inputs.
    /// </summary>
    public interface ISimulationGeometry
    {
        double ActuatorSafetyRangePercent { get; set; }
        /// <summary>
        /// Safety range used for predicted positions, kept separate from the live safety range.
        /// </summary>
        double ActuatorSafetyRangePredictionPercent { get; set; }
        bool RunScaler { get; set;  }

        double GetMotorsUsage();
        double GetSingularityScore();
        /// <summary>
        /// Returns true when the geometry cannot reach the scaled input.
        /// </summary>
        bool RunSimulation(SixDofInput scaledInput);
        double GetHitBoxScore();
        SimulationRunner SimulationRunner { get;  }
    }
}
