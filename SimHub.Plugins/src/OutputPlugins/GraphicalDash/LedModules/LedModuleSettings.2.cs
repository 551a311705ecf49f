/*
 * Three enums for LED module settings: buttons mode, matrix rotation and potentiometer use.
 */
namespace SimHub.Plugins.OutputPlugins.GraphicalDash.LedModules
{
    public enum LedModuleSettingsButtonsMode
    {
        AlwaysOn,
        OnWhenInGame,
    }

    public enum MatrixRotation
    {
        /// <summary>
        /// None is implicitly 0, so values run 0, 90, 180, 270 and each named one equals its
        /// number.
        /// </summary>
        None,
        Rotation90 = 90,
        Rotation180 = 180,
        Rotation270 = 270
    }

    public enum PotentiometerMode
    {
        RGBBrightness,
        ButtonsBrightness,
        Disabled
    }
}
