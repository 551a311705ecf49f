namespace LanleLio.Interfaces
{
    /// <summary>
    /// Gives the id of the hardware a driver is connected to (for HID devices, the device path); null when
    /// nothing is connected.
    /// </summary>
    public interface IHardwareIdProvider
    {
        string GetConnectedHardwareId();
    }
}
