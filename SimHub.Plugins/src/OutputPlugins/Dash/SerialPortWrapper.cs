// Written for SimHub.Plugins: a serial port of the scan white list, as SerialPortWrapperCollection lists it and
// SerialPortScanSettings shows it (by Name); no file of this assembly declared it (028's SerialPortWrapper is another class).
namespace ACSerialDash.Core
{
    /// <summary>
    /// One serial port, by its name (e.g. COM3).
    /// </summary>
    public class SerialPortWrapper
    {
        public SerialPortWrapper(string name)
        {
            Name = name;
        }

        public string Name { get; }
    }
}
