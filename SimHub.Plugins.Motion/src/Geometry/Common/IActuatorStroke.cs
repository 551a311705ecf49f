/*
 * Geometry settings exposing a settable actuator stroke and an OnStrokeChanged event.
 */
using System;

namespace SimHub.Plugins.Motion.Geometry.Common;

public interface IActuatorStroke : IGeometrySettings
{
    double ActuatorsStroke { get; set; }

    event EventHandler OnStrokeChanged;
}
