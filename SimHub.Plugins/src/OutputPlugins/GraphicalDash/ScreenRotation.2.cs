/*
 * Four screen rotations; Landscape is 0, and each reversed form follows its plain one.
 */
namespace SimHub.Plugins.OutputPlugins.GraphicalDash
{
    public enum ScreenRotation
    {
        Landscape, Portrait, LandscapeReversed, PortraitReversed
    }
}
