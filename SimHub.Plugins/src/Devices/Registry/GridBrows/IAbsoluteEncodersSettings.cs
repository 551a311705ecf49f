/*
 * Pair of settings: whether absolute encoder lights are used, and an integer offset applied to
 * them.
 */
namespace SimHub.Plugins.Devices.Registry.GridBrows
{
    public interface IAbsoluteEncodersSettings
    {
        bool UseAbsoluteEncodersLights { get; set; }
        int AbsoluteEncodersLightsOffset { get; set; }
    }
}
