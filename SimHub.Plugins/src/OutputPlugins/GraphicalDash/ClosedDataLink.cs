/*
 * Close reasons, None first as default 0, and a callback receiving the closing
 * DashWindowController and its reason.
 */
namespace SimHub.Plugins.OutputPlugins.GraphicalDash
{
    public enum CloseReason {
        None,
        MonitorLoss,
        External,
    }

    public delegate void ClosedDelegate(DashWindowController controller, CloseReason reason);



}
