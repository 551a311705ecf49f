/*
 * Four screen rotations; Landscape is value 0, so it is the default.
 */
namespace SimHub.Plugins.OutputPlugins.GraphicalDash
{
    public enum ScreenRotation
    {
        Landscape,
        Portrait,
        LandscapeReversed,
        PortraitReversed
    }
}
