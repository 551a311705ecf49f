// Written for SimHub.Plugins: the base of the device-scanner listers (BluetoothLister here, the light listers of 038); no file declared it.
using System;
using System.Collections.Generic;
using System.Linq;

namespace SimHub.Plugins.UI.DeviceScannerModels
{
    /// <summary>
    /// Raises the scanner events for its subclass; a device whose UniqueId is among the addresses
    /// already in use is reported as in use.
    /// </summary>
    public abstract class ListerBase : ILister
    {
        private readonly HashSet<string> existingAddresses;

        protected ListerBase(IEnumerable<string> existingAddresses)
        {
            this.existingAddresses = new HashSet<string>((existingAddresses ?? Enumerable.Empty<string>()).Where(i => i != null), StringComparer.OrdinalIgnoreCase);
        }

        public event EventHandler<ListedDevice> DeviceAdded;
        public event EventHandler<ListedDevice> DeviceRemoved;
        public event EventHandler<ListedDevice> DeviceScanned;

        protected void OnDeviceAdded(ListedDevice device) => DeviceAdded?.Invoke(this, device);
        protected void OnDeviceRemoved(ListedDevice device) => DeviceRemoved?.Invoke(this, device);
        protected void OnDeviceScanned(ListedDevice device) => DeviceScanned?.Invoke(this, device);

        public virtual bool IsAlreadyInUse(ListedDevice device) => device?.UniqueId != null && existingAddresses.Contains(device.UniqueId);

        public abstract object GetAllFoundDevices();
        public abstract void Start();
        public abstract string GetHeaderMessage();
        public abstract void Dispose();
    }
}
