/*
 * Exposes a read-only VariablesContainer named Variables for items that hold variables.
 */
namespace SimHub.Plugins.OutputPlugins.GraphicalDash.Models
{
    public interface IVariablesContainer
    {
        VariablesContainer Variables { get; }
    }
}
