/*
 * Five dash start modes; SimHubStart is value 0, so it is the default.
 */
namespace SimHub.Plugins.OutputPlugins.GraphicalDash.MonitorDevice
{
    public enum DashStartMode
    {
        SimHubStart,
        GameProcessDetected,
        GameConnected,
        Manual,
        Computed
    }
}
