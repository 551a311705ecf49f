/*
 * Defines the two spreading directions a model can use: clockwise and anticlockwise.
 */
namespace SimHub.Plugins.SimuLight.Models
{
    public enum SpreadingDirection
    {
        Clockwise,
        AntiClockwise
    }
}
