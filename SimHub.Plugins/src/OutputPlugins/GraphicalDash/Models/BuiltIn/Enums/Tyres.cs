/*
 * Four tyre positions, front before rear and left before right, numbered 0 to 3.
 */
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
