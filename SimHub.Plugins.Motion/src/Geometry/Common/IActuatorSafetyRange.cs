/*
 * Geometry settings with two percentages: safety range and predicted safety range.
 */
namespace SimHub.Plugins.Motion.Geometry.Common;

public interface IActuatorSafetyRange: IGeometrySettings
{
    double ActuatorSafetyRangePercent { get; set; }

    double ActuatorSafetyRangePredictionPercent { get; set; }
}
