/*
 * Exposes the id of the dashboard device definition in the current context.
 */
namespace SimHub.Plugins.OutputPlugins.GraphicalDash.UI
{
    public interface IDashboardDeviceContext
    {
        string DashboardDeviceDefinitionId { get; }
    }
}
