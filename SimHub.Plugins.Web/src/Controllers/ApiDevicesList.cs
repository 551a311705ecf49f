using System.Collections.Generic;
using System.Linq;
using SimHub.Plugins.Devices;

namespace SimHub.Plugins.Web.Controllers
{
    /// <summary>The devices of the devices plugin, as the devices API lists them.</summary>
    public class ApiDevicesList
    {
        public ApiDevicesList(IEnumerable<DeviceInstance> devices)
        {
            Devices = devices.Select(i => new ApiDeviceDetails(i)).ToList();
        }

        public List<ApiDeviceDetails> Devices { get; }
    }
}
