/*
 * Where a dash window goes: a monitor, given coordinates, or the last coordinates.
 */
namespace SimHub.Plugins.OutputPlugins.GraphicalDash.MonitorDevice
{
    public enum TargetLocationMode
    {
        Monitor,
        SpecificCoordinates,
        LastCoordinates
    }
}
