namespace LanleLio.Reports
{
    /// <summary>
    /// Defines the USB transmission mode of a device report
    /// </summary>
    public enum ReportSendMode
    {
        /// <summary>
        /// The report have to be sent as HID feature to the device
        /// </summary>
        SetFeature,

        /// <summary>
        /// The report have to be sent as HID write command to the device
        /// </summary>
        Write
    }
}
