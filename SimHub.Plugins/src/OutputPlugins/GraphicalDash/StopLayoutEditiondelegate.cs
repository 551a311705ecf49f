/*
 * Callback for ending layout edition, given the affected DashWindowController.
 */
namespace SimHub.Plugins.OutputPlugins.GraphicalDash
{
    public delegate void StopLayoutEditionDelegate(DashWindowController controller);
}
