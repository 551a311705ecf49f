/*
 * Gives read access to an AvalonDock DockingManager.
 */
using AvalonDock;

namespace SimHub.Plugins.UI
{
    public interface IDockableWindowHost
    {
        DockingManager DockingManager { get; }
    }
}
