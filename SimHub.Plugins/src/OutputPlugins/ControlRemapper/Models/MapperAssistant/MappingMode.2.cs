/*
 * Kind of input being mapped: None, POV, Button or Axis.
 */
namespace SimHub.Plugins.OutputPlugins.ControlRemapper.Models.MapperAssistant
{
    public enum MappingMode
    {
        None,
        POV,
        Button,
        Axis
    }
}
