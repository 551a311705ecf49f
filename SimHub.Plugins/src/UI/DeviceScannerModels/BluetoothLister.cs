// Written for SimHub.Plugins: the scanner lister over a Bluetooth device lister that BluetoothPicker (and 038's light list) open; no file declared it.
using SimHub.Bluetooth;
using System.Collections.Generic;

namespace SimHub.Plugins.UI.DeviceScannerModels
{
    /// <summary>
    /// Shows what a Bluetooth DeviceLister finds; a device is listed under its address, which is
    /// what the callers pass as the addresses already in use.
    /// </summary>
    public class BluetoothLister : ListerBase
    {
        private readonly DeviceLister lister;

        public BluetoothLister(DeviceLister lister, IEnumerable<string> existingAddresses) : base(existingAddresses)
        {
            this.lister = lister;
            lister.DeviceAdded += (s, e) => OnDeviceAdded(ToListedDevice(e));
            lister.DeviceScanned += (s, e) => OnDeviceScanned(ToListedDevice(e));
        }

        private static ListedDevice<BTDevice> ToListedDevice(BTDevice device)
        {
            return new ListedDevice<BTDevice>
            {
                Device = device,
                Name = device.Name,
                Description = device.AddressDescription,
                UniqueId = device.AddressDescription
            };
        }

        public override string GetHeaderMessage()
        {
            return "Please make sure that the device is powered on, in range and not connected to another application.";
        }

        public override object GetAllFoundDevices() => lister.GetAllFoundDevices();

        public override void Start() => lister.Start();

        public override void Dispose() => lister.Dispose();
    }
}
