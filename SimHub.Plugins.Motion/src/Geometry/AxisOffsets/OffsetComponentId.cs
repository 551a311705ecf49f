/*
 * Identifies the heave, pitch or roll offset component.
 */
namespace SimHub.Plugins.Motion.Geometry.AxisOffsets;

public enum OffsetComponentId
{
    Heave,
    Pitch,
    Roll
}
