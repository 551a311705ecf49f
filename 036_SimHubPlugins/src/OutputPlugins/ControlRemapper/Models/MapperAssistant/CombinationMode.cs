namespace SimHub.Plugins.OutputPlugins.ControlRemapper.Models.MapperAssistant
{
    public enum CombinationMode
    {
        Max,
        Average,
        Sum,
    }
}
