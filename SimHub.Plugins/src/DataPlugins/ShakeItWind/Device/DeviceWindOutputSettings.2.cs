/*
 * Holds a chosen serial number that GetSerialNumber reports only while UseSerialNumber is set,
 * returning null otherwise.
 */
namespace SimHub.Plugins.DataPlugins.ShakeItWind.Device
{
    public class DeviceWindOutputSettings
    {
        public string SerialNumber { get; set; }

        public bool UseSerialNumber { get; set; } = false;

        public string GetSerialNumber()
        {
            if(!UseSerialNumber)
                return null;

            return SerialNumber;
        }  
    }
}
