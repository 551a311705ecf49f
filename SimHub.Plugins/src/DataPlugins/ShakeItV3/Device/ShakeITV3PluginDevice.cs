/*
 * Generic ShakeIt plugin used as a device sub-plugin. T must be both an IDeviceOutputManager and
 * an IOutputManager with a parameterless constructor, and TSettings must derive from
 * ShakeItDeviceSettings<T>. Constructor arguments pass straight to the base, and the settings
 * control is always visible.
 */
using SimHub.Plugins;
using SimHub.Plugins.DataPlugins.ShakeItV3.Settings;
using System.Windows.Controls;
using SimHub.Plugins.Devices;

namespace SimHub.Plugins.DataPlugins.ShakeItV3.Device
{
    public class ShakeITV3PluginDevice<T, TSettings> : ShakeITV3PluginBase<T, TSettings>, ISubPlugin
    where T : IDeviceOutputManager, IOutputManager, new()
    where TSettings : ShakeItDeviceSettings<T>, new()
    {
        public ShakeITV3PluginDevice(string settingsPrefix, string channelsControlTitle, bool fromDevice = false) : base(settingsPrefix, channelsControlTitle, fromDevice)            
        { 
        }

        public override bool SettingsControlIsVisible => true;                
    }
}
