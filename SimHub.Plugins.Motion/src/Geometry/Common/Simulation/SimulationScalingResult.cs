/*
 * Bundles an adjusted SixDofInput with a Scale value and an optional UpdatedInputScale that is
 * null when unset.
 */
namespace SimHub.Plugins.Motion.Geometry.Common.Simulation
{
    public class SimulationScalingResult
    {
        public SixDofInput AdjustedInput { get; set; }

        public double Scale { get; set; }

        public double? UpdatedInputScale { get; set; }
    }
}
