namespace SerialDash
{
    /// <summary>
    /// A port being tried for a dash, and the dash name looked for (null: any).
    /// </summary>
    public class ScanStatus
    {
        public ScanStatus(string portName, string deviceName)
        {
            PortName = portName;
            DeviceName = deviceName;
        }

        public string PortName { get; }
        public string DeviceName { get; }
    }
}
