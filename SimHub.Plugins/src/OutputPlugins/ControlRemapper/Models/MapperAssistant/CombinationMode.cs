namespace SimHub.Plugins.OutputPlugins.ControlRemapper.Models.MapperAssistant
{
    /// <summary>
    /// How several inputs are merged into one value.
    /// </summary>
    public enum CombinationMode
    {
        Max,
        Average,
        Sum,
        /// <summary>An axis written on its own, in no combination group.</summary>
        NoCombination
    }
}
