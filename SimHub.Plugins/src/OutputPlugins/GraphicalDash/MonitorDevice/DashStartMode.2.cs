/*
 * Five dash start triggers; the first member is the default 0 and Computed is 4.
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
