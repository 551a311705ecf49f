/*
 * Three target location modes; Monitor is value 0, so it is the default.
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
