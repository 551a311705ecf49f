/*
 * Three overlay display modes; Auto is value 0, so it is the default.
 */
namespace SimHub.Plugins.OutputPlugins.GraphicalDash.Overlays
{
    public enum OverlayDisplayMode
    {
        Auto,
        ForceHide,
        ForceShow
    }
}
