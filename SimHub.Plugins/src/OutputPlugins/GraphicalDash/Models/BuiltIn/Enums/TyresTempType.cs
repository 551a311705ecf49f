/*
 * Which tyre temperature to read; Default is 0, then inner, middle and outer.
 */
namespace SimHub.Plugins.OutputPlugins.GraphicalDash.Models.BuiltIn.Enums
{
    public enum TyresTempType
    {
        Default,

        Inner,

        Middle,

        Outer
    }
}
