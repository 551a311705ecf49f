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
