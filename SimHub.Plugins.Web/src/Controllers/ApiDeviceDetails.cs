using SimHub.Plugins.Devices;

namespace SimHub.Plugins.Web.Controllers
{
    /// <summary>A device of the devices plugin, as the devices API sends it.</summary>
    public class ApiDeviceDetails
    {
        public ApiDeviceDetails(DeviceInstance device)
        {
            this.device = device;
        }

        private readonly DeviceInstance device;

        public string DeviceInstanceId => device.InstanceId.ToString();
        public string Name => device.MainDisplayName;
        /// <summary>
        /// Null when the device has no descriptor.
        /// </summary>
        public string DeviceTypeId => device.DeviceDescriptor?.DeviceTypeID;
        public bool Enabled => device.Enabled;
        public bool Suspended => device.Suspended;
        public bool IsConnected => device.IsConnected;
        /// <summary>
        /// Sent as the text of GetDeviceState's result.
        /// </summary>
        public string State => device.GetDeviceState().ToString();
    }
}
