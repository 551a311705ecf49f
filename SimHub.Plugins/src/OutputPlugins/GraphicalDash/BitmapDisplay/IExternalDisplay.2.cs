/*
 * Internal contract, since it has no access modifier, exposing the BitmapDisplayBase instance
 * behind an external display.
 */
namespace SimHub.Plugins.OutputPlugins.GraphicalDash.BitmapDisplay
{
    interface IExternalDisplay
    {
        BitmapDisplayBase BitmapDisplayInstance { get; }
    }
}
