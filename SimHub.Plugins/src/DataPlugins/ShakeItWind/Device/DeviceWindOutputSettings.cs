/*
 * Holds a device serial number and hands it out only while UseSerialNumber is on, otherwise null.
 */
namespace SimHub.Plugins.DataPlugins.ShakeItWind.Device
{
    public class DeviceWindOutputSettings
    {
        public string? SerialNumber { get; set; }
        public bool UseSerialNumber { get; set; }

        public string? GetSerialNumber()
        {
            if (!UseSerialNumber) return null;
            return SerialNumber;
        }
    }
}
