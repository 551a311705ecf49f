namespace SimHub.Plugins.OutputPlugins.GraphicalDash.Models
{
    public interface IVariablesContainer
    {
        VariablesContainer Variables { get; }
    }
}
