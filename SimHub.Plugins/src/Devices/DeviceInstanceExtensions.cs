/*
 * A fluent helper that turns off an instance's secondary name and returns the same instance for
 * chaining.
 */
namespace SimHub.Plugins.Devices;

public static class DeviceInstanceExtensions
{
    public static T DisableSecondaryName<T>(this T instance) where T : DeviceInstance
    {
        instance.ShowSecondaryName = false;
        return instance;
    }
}
