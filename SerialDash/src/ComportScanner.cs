using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using ArqSerialLib;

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
        /// A port is being tried for a dash.
        /// </summary>
        public event EventHandler<ScanStatus> ScanSarted;

        /// <summary>
        /// Every free port has been tried once.
        /// </summary>
        public event EventHandler<EventArgs> FullScanEnded;

        /// <summary>
        /// A port did not answer as a dash; the argument is its name.
        /// </summary>
        public event EventHandler<string> ScanFailed;

        public delegate void DebugMessageDelegate(DeviceDetails details, string message);

        public event DebugMessageDelegate DebugMessageArrived;

        /// <summary>
        /// Failed tries after which a port is left alone until the scans are cancelled.
        /// </summary>
        public int MaximumFailures { get; set; } = 3;

        /// <summary>
        /// While set (firmware upload), no port is opened.
        /// </summary>
        public bool Suspend { get; set; }

        internal Func<string[]> PortNames = SerialPortHelper.GetPortNames;
        internal Func<string, int, ArqSerial> OpenPort = (port, baudRate) => new ArqSerial(port, baudRate);

        private readonly ConcurrentDictionary<string, int> failures = new ConcurrentDictionary<string, int>(StringComparer.OrdinalIgnoreCase);
        private readonly ConcurrentDictionary<string, SerialDashController> inUse = new ConcurrentDictionary<string, SerialDashController>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Tries each free port for the dash the settings name (any dash when no name is set, else the same
        /// name and unique id). Returns the connected controller, or null.
        /// </summary>
        internal SerialDashController Scan(DashSettings settings)
        {
            if (Suspend)
                return null;
            foreach (var port in PortNames())
            {
                if (inUse.ContainsKey(port) || failures.TryGetValue(port, out int failed) && failed >= MaximumFailures)
                    continue;
                var args = new SerialDashController.ScanArgs(port);
                CanBeScanned?.Invoke(this, args);
                if (args.PortIsBusy)
                    continue;

                ScanSarted?.Invoke(this, new ScanStatus(port, settings.deviceName));
                var controller = new SerialDashController(settings, OpenPort(port, SerialDashController.GetSpeedModes()[Math.Max(0, Math.Min(settings.speedLevel, 7))]));
                if (!controller.Connect())
                {
                    failures.AddOrUpdate(port, 1, (k, v) => v + 1);
                    ScanFailed?.Invoke(this, port);
                    continue;
                }
                failures.TryRemove(port, out _);
                var device = controller.ConnectedDevice;
                if (settings.deviceName != null && (device.DeviceName != settings.deviceName || settings.deviceUniqueId != null && device.UniqueId != settings.deviceUniqueId))
                {
                    controller.End();
                    continue;
                }
                inUse[port] = controller;
                DebugMessageArrived?.Invoke(device, "Connected " + device.NamePortAndSpeedDescription);
                return controller;
            }
            FullScanEnded?.Invoke(this, EventArgs.Empty);
            return null;
        }

        /// <summary>
        /// The controller's port is free again.
        /// </summary>
        internal void Release(SerialDashController controller)
        {
            foreach (var entry in inUse.Where(i => i.Value == controller).ToList())
                inUse.TryRemove(entry.Key, out _);
        }

        /// <summary>
        /// Forgets the failed ports, so that the next scans try them all again.
        /// </summary>
        public void CancelAllScans()
        {
            failures.Clear();
        }
    }
}
