/*
 * Six device statuses; Connected is value 0, so an unset Status reads as Connected.
 */
namespace SimHub.Plugins.OutputPlugins.GraphicalDash
{
    public enum Status
    {
        Connected,
        IdleOff,
        IdleDash,
        Disconnected,
        SearchingDevice,
        NotFound
    }
}
