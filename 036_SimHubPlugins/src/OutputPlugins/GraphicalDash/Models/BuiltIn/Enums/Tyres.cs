namespace SimHub.Plugins.OutputPlugins.GraphicalDash.Models.BuiltIn.Enums
{
    public enum Tyres
    {
        FrontLeft,
        FrontRight,
        RearLeft,
        RearRight
    }
}
