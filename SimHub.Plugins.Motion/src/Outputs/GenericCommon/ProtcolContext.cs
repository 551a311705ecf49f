using System;
using System.Collections.Generic;
using SimHub.Plugins.Motion.Geometry;
using SimHub.Plugins.Motion.Models;
using SimHub.Plugins.Motion.Outputs.ActuatorOrdering;

namespace SimHub.Plugins.Motion.Outputs.GenericCommon
{
    /// <summary>
    /// What a command's parts read while a command is formatted: the output's axis values (by axis index, as the output
    /// maps them), the geometry result (actuator positions and poses) and the protocol's setting values.
    /// Written from its callers (the generic serial/UDP outputs and the command parser parts). Start/stop commands are
    /// formatted with no geometry: their axis values are then 0 and their actuator positions missing.
    /// </summary>
    public class ProtcolContext
    {
        private readonly Func<int, double> axisValue;

        public ProtcolContext(Func<int, double> axisValue = null, CompositeGeometryResult geometry = null, List<KeyValuePair<string, object>> settings = null)
        {
            this.axisValue = axisValue;
            Geometry = geometry;
            Settings = settings ?? new List<KeyValuePair<string, object>>();
        }

        public CompositeGeometryResult Geometry { get; }

        public List<KeyValuePair<string, object>> Settings { get; }

        public double GetAxisValue(int index) => axisValue?.Invoke(index) ?? 0;

        /// <summary>The position of the target's actuator of that role, or null when it has none.</summary>
        public double? GetActuatorPosition((MotionTarget target, ActuatorRole role) actuator)
        {
            var result = Geometry?.GetTarget(actuator.target);
            if (result == null || !result.Axis.TryGetValue(actuator.role, out var position) || position == null) return null;
            return position.Position;
        }
    }
}
