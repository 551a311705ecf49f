namespace TaltaZa.DeviceInformations
{
    /// <summary>
    /// Kind of a USB device node.
    /// </summary>
    public enum UsbDeviceType
    {
        /// <summary>
        /// Zero is the default, so an unassigned value reads as Unknown.
        /// </summary>
        Unknown = 0,
        Controller = 1,
        Hub = 2,
        Device = 3
    }
}
