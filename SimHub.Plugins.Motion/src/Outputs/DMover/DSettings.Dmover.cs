/*
 * Velocity modes for DMover output; Smooth is 0, so it is the default.
 */
namespace SimHub.Plugins.Motion.Outputs.DMover
{
    public enum DMoverVelocityMode
    {
        Smooth = 0,
        Hyper,
    }
}
