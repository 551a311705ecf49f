/*
 * Implemented by items that can report whether a role is assigned.
 */
namespace SimHub.Plugins.OutputPlugins.ControlRemapper.Models
{
    public interface IRoleAssignable
    {
        bool HasRoleAssigned { get; }
    }
}
