/*
 * Six overlay statuses; WaitingForGame is value 0, so it is the default.
 */
namespace SimHub.Plugins.OutputPlugins.GraphicalDash.Overlays
{
    public enum OverlayStatus
    {
        WaitingForGame,
        ForceHidden,
        ForceVisible,
        GameConnected,
        Editing,
        AlwaysVisible
    }
}
