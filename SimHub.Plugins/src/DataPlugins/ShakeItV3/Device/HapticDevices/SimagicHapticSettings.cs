/*
 * Distinct settings type used as TSettings by the Simsonn providers, adding no members to
 * DefaultHapticsSettings<PedalSettings>.
 */
namespace SimHub.Plugins.DataPlugins.ShakeItV3.Device.HapticDevices
{
    public class SimagicHapticSettings : DefaultHapticsSettings<PedalSettings>
    {
    }
}
