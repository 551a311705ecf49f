using System.Collections.Generic;
using System.Linq;
using SimHub.Plugins.Devices;

namespace SimHub.Plugins
{
    public partial class PluginManager
    {
        /// <summary>
        /// The added devices: the root devices, or with subDevices every instance inside them too;
        /// empty while the devices plugin is not running.
        /// </summary>
        public IEnumerable<DeviceInstance> GetAllDevices(bool subDevices)
        {
            var plugin = GetPlugin<DevicesPlugin>();
            if (plugin?.DevicesPluginSettings == null)
                return Enumerable.Empty<DeviceInstance>();
            return subDevices ? plugin.GetDevices() : plugin.GetRootDevices();
        }

        /// <summary>
        /// The first added device (or sub-device) of type T, or default.
        /// </summary>
        public T GetDevice<T>() => GetAllDevices(true).OfType<T>().FirstOrDefault();
    }
}
