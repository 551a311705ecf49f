/*
 * Three close reasons; None is value 0, so it is the default.
 */
namespace SimHub.Plugins.OutputPlugins.GraphicalDash
{
    public enum CloseReason
    {
        None,
        MonitorLoss,
        External
    }
}
