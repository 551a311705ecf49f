/*
 * Callback shapes for a dash switch and for a changed last window placement, each receiving the
 * DashWindowController involved.
 */
namespace SimHub.Plugins.OutputPlugins.GraphicalDash
{
    public delegate void DashSwitchDelegate(DashWindowController controller, DashSwitchEventArgs args);

    public delegate void LastPlacementChangedDelegate(DashWindowController controller, WindowPositionSettings positionSettings);
}
