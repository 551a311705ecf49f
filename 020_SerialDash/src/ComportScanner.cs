using System;

namespace SerialDash
{
    /// <summary>
    /// The serial port scan shared by the plugins: before a port is scanned for a dash, every listener is asked
    /// (CanBeScanned) and may mark the port busy as its own device's port.
    /// </summary>
    public class ComportScanner
    {
        public static ComportScanner Instance { get; } = new ComportScanner();

        public event EventHandler<SerialDashController.ScanArgs> CanBeScanned;

        /// <summary>
        /// Set while a window uses the serial ports itself (the firmware builder while flashing), so that
        /// the scan leaves the ports alone.
        /// </summary>
        public bool Suspend { get; set; }
    }
}
