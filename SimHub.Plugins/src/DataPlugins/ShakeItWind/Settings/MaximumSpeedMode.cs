/*
 * Whether the maximum speed is automatic, the zero default, or set manually.
 */
namespace SimHub.Plugins.DataPlugins.ShakeItWind.Settings
{
    public enum MaximumSpeedMode
    {
        Automatic = 0,
        Manual = 1
    }
}
