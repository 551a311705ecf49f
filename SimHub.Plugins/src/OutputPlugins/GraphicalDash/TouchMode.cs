/*
 * Touch handling, simplified or regular; Simplified is 0, the default.
 */
namespace SimHub.Plugins.OutputPlugins.GraphicalDash
{
    public enum TouchMode
    {
        Simplified,
        Regular
    }
}
