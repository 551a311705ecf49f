/*
 * Holds four strings that describe a USB device, all set through the constructor. Name,
 * PnpDeviceID and Description have private setters, so they stay fixed after construction.
 * DeviceID has a public setter and can be reassigned by any caller.
 */
namespace USBLib
{
    public class USBDeviceInfo
    {
        /// <summary>
        /// Arguments are stored as given, with no null or format checks, so any of the four may be
        /// null.
        /// </summary>
        public USBDeviceInfo(string name, string deviceID,
            string pnpDeviceID, string description)
        {
            Name = name;
            DeviceID = deviceID;
            PnpDeviceID = pnpDeviceID;
            Description = description;
        }

        /// <summary>
        /// Each property only reads or writes its private backing field, with no validation or
        /// change notification.
        /// </summary>
        public string Name
        {
            get
            {
                return name;
            }
            private set
            {
                name = value;
            }
        }
        private string name;

        public string DeviceID
        {
            get
            {
                return deviceId;
            }
            set
            {
                deviceId = value;
            }
        }
        private string deviceId;

        public string PnpDeviceID
        {
            get
            {
                return pnpDeviceId;
            }
            private set
            {
                pnpDeviceId = value;
            }
        }
        private string pnpDeviceId;

        public string Description
        {
            get
            {
                return description;
            }
            private set
            {
                description = value;
            }
        }
        private string description;
    }
}
