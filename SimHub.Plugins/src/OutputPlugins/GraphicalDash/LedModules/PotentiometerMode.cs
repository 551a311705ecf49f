/*
 * Three potentiometer modes; RGBBrightness is value 0, so it is the default.
 */
namespace SimHub.Plugins.OutputPlugins.GraphicalDash.LedModules
{
    public enum PotentiometerMode
    {
        RGBBrightness,
        ButtonsBrightness,
        Disabled
    }
}
