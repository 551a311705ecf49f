/*
 * Device status values; Connected is first, so it is also the default 0.
 */
namespace SimHub.Plugins.OutputPlugins.GraphicalDash
{
    public enum Status {
        Connected,
        IdleOff,
        IdleDash,
        Disconnected,
        SearchingDevice, NotFound
    }
}
