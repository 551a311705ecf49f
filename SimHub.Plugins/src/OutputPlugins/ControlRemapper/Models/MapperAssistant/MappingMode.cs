/*
 * Declares four mapping kinds; None is value 0, so it is the default.
 */
namespace SimHub.Plugins.OutputPlugins.ControlRemapper.Models.MapperAssistant
{
    public enum MappingMode
    {
        None,
        POV,
        Button,
        Axis,
    }
}
