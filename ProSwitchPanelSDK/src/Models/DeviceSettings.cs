/*
 * Plain data holder for a device's firmware name, firmware version and group quantity.
 */
namespace ProSwitchPanelSDK.Models
{
    public class DeviceSettings
    {
        public string FirmwareName { get; set; }

        public string FirmwareVersion { get; set; }

        public int GroupQuantity { get; set; }
    }
}
