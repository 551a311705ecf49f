/*
 * Fan count in a combination from One to Three, with Unkown as the zero default.
 */
namespace SimHub.Plugins.DataPlugins.ShakeItWind.Outputs.Devices
{
    public enum FanCombo
    {
        Unkown = 0,
        One = 1,
        Two = 2,
        Three = 3
    }
}
