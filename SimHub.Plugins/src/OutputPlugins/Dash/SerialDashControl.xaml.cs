/*
 * Defines two mapping modes, a data source or a formula.
 */
namespace SimHub.Plugins.OutputPlugins.Dash
{
    public enum MappingMode
    {
        DataSource,
        Formula,
    }
}
