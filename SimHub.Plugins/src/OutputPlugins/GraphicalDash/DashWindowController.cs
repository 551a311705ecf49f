/*
 * Declares four delegate types whose first parameter is a DashWindowController, for closing, dash
 * switching, placement changes and the end of layout editing.
 */
namespace SimHub.Plugins.OutputPlugins.GraphicalDash
{
    public delegate void ClosedDelegate(DashWindowController controller, CloseReason reason);

    public delegate void DashSwitchDelegate(DashWindowController controller, DashSwitchEventArgs args);

    public delegate void LastPlacementChangedDelegate(DashWindowController controller, WindowPositionSettings positionSettings);

    public delegate void StopLayoutEditionDelegate(DashWindowController controller);
}
