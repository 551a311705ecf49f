/*
 * Belt tensioner modes: follow live data, release all, or go to zero.
 */
namespace SimHub.Plugins.OutputPlugins.BeltTensionner
{
    public enum BeltTensionnerMode
    {
        Live,
        ReleaseAll,
        Zero
    }
}
