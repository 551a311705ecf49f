/*
 * Two measurement methods; Projection is the default value.
 */
namespace SimHub.Plugins.Motion.Core;

public enum MeasurementMethod { Projection, Distance }
