/*
 * Internal contract exposing the BitmapDisplayBase instance behind an external display.
 */
namespace SimHub.Plugins.OutputPlugins.GraphicalDash.BitmapDisplay
{
    internal interface IExternalDisplay
    {
        BitmapDisplayBase BitmapDisplayInstance { get; }
    }
}
