/*
 * Generic plugin device over ShakeITV3PluginBase for output manager type T, whose settings control
 * is always visible.
 */
namespace SimHub.Plugins.DataPlugins.ShakeItV3.Device
{
    public class ShakeITV3PluginDevice<T>: ShakeITV3PluginBase<T> , ISubPlugin where T:IDeviceOutputManager, new()
    {
        public ShakeITV3PluginDevice(string settingsPrefix, string channelsControlTitle, bool fromDevice = false) : base(settingsPrefix, channelsControlTitle, fromDevice)
        {
        }




        public override bool SettingsControlIsVisible => true;
    }
}
