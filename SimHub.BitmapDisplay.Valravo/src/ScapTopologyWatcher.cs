//
// ScapTopologyWatcher.cs
//
// .NET wrapper for the SCAP two-phase topology enumeration surface.
//

using Microsoft.Win32.SafeHandles;
using static SimHub.Logging;
using System;
using System.Collections.Generic;

namespace SimHub.BitmapDisplay.Valravo
{
    /// <summary>
    /// Metadata for a device in the Valravo two-phase topology.
    /// </summary>
    public sealed class ValravoTopologyDeviceInfo
    {
        /// <summary>Gets or sets the stable native device UID string.</summary>
        public string Uid { get; set; }

        /// <summary>Gets or sets the parent UID, or an empty string for logical root devices.</summary>
        public string ParentUid { get; set; }

        /// <summary>Gets or sets the logical role, such as base or steering_wheel.</summary>
        public string Role { get; set; }

        /// <summary>Gets or sets the manufacturer identifier.</summary>
        public string ManufacturerId { get; set; }

        /// <summary>Gets or sets the manufacturer display name.</summary>
        public string ManufacturerName { get; set; }

        /// <summary>Gets or sets the product identifier.</summary>
        public string ProductId { get; set; }

        /// <summary>Gets or sets the product display name.</summary>
        public string ProductName { get; set; }

        /// <summary>Gets or sets a value indicating whether the device is currently attached over USB.</summary>
        public bool HasUsb { get; set; }

        /// <summary>Gets or sets the USB vendor identifier associated with the HID path.</summary>
        public ushort UsbVendorId { get; set; }

        /// <summary>Gets or sets the USB product identifier associated with the HID path.</summary>
        public ushort UsbProductId { get; set; }

        /// <summary>Gets or sets the OS-native HID path associated with the current USB interface.</summary>
        public string HidDevicePath { get; set; }
    }
}

namespace SimHub.BitmapDisplay.Valravo
{
    /// <summary>
    /// Observes Valravo device arrival and removal events using the native two-phase SCAP topology API.
    /// </summary>
    public sealed class ValravoTopologyWatcher : IDisposable
    {
        /// <summary>
        /// Guards only the snapshot reference. Native enumeration runs outside this lock.
        /// </summary>
        private readonly Object sync = new Object();
        /// <summary>
        /// Kept in a field so the delegate whose function pointer native code holds stays
        /// reachable. If it were collected, a later notification would call into freed memory.
        /// </summary>
        private readonly ScapDeviceNative.TopologyChangedCallback nativeChangedCallback;

        private ScapDeviceNative.SafeTopologyWatcherHandle handle;
        private bool disposed;
        private IReadOnlyList<ValravoTopologyDeviceInfo> devices = new ValravoTopologyDeviceInfo[0];

        /// <summary>
        /// Initializes native topology observation and retains the current snapshot.
        /// </summary>
        public ValravoTopologyWatcher()
        {
            // The delegate is stored before creation so that the instance passed to native code is
            // the one retained.
            this.nativeChangedCallback = this.OnNativeChanged;
            ScapDeviceResult result = ScapDeviceNative.SCAP_Topology_Create(
                out this.handle,
                this.nativeChangedCallback,
                IntPtr.Zero);
            // A non-Ok result or an invalid handle counts as failure. The constructor throws
            // instead of returning a watcher that cannot enumerate.
            if (result != ScapDeviceResult.Ok || this.handle == null || this.handle.IsInvalid)
            {
                throw new InvalidOperationException("SCAP_Topology_Create failed: " + result);
            }

            // The first snapshot is taken without notifying, since nothing can have subscribed
            // while the constructor is still running.
            this.Refresh(false);
        }

        /// <summary>Raised when topology has changed; subscribers should request a full library refresh.</summary>
        public event EventHandler DevicesChanged;

        /// <summary>Gets the most recently confirmed two-phase topology snapshot.</summary>
        public IReadOnlyList<ValravoTopologyDeviceInfo> Devices
        {
            get
            {
                lock (this.sync)
                {
                    return this.devices;
                }
            }
        }

        /// <summary>
        /// Called from native code on its own thread. No exception may escape back into native
        /// code, so every failure is swallowed or logged here.
        /// </summary>
        private void OnNativeChanged(IntPtr userData)
        {
            try
            {
                this.Refresh(true);
            }
            catch (ObjectDisposedException)
            {
                // Dispose can race with a native notification while the wrapper is shutting down.
            }
            catch (Exception ex)
            {
                Logging.Current.Debug("Valravo topology callback failed: " + ex.Message);
            }
        }

        /// <summary>
        /// Builds a complete new list, replaces the snapshot only when it differs, and raises
        /// DevicesChanged only when notify is set and something changed. Once disposed, it returns
        /// without doing anything.
        /// </summary>
        private void Refresh(bool notify)
        {
            if (this.disposed || this.handle == null || this.handle.IsInvalid)
            {
                return;
            }

            List<ValravoTopologyDeviceInfo> next = new List<ValravoTopologyDeviceInfo>();
            // Native strings are copied into managed strings while the callback runs. The list is
            // local until it is published as the snapshot.
            ScapDeviceNative.EnumTopologyDeviceCallback callback = delegate (
                IntPtr uid,
                IntPtr parentUid,
                IntPtr role,
                IntPtr manufacturerId,
                IntPtr manufacturerName,
                IntPtr productId,
                IntPtr productName,
                int hasUsb,
                ushort usbVendorId,
                ushort usbProductId,
                IntPtr hidDevicePath,
                IntPtr unusedUserData)
            {
                next.Add(new ValravoTopologyDeviceInfo
                {
                    Uid = ScapDeviceNative.StringFromPointer(uid),
                    ParentUid = ScapDeviceNative.StringFromPointer(parentUid),
                    Role = ScapDeviceNative.StringFromPointer(role),
                    ManufacturerId = ScapDeviceNative.StringFromPointer(manufacturerId),
                    ManufacturerName = ScapDeviceNative.StringFromPointer(manufacturerName),
                    ProductId = ScapDeviceNative.StringFromPointer(productId),
                    ProductName = ScapDeviceNative.StringFromPointer(productName),
                    HasUsb = hasUsb != 0,
                    UsbVendorId = usbVendorId,
                    UsbProductId = usbProductId,
                    HidDevicePath = ScapDeviceNative.StringFromPointer(hidDevicePath)
                });
            };

            ScapDeviceResult result = ScapDeviceNative.SCAP_Topology_Enumerate(this.handle, callback, IntPtr.Zero);
            // Keeps the enumeration delegate reachable until the native call has returned.
            GC.KeepAlive(callback);
            // NoDevice is a normal result. The empty list replaces the old snapshot, so unplugging
            // the last device still raises a change.
            if (result != ScapDeviceResult.Ok && result != ScapDeviceResult.NoDevice)
            {
                throw new InvalidOperationException("SCAP_Topology_Enumerate failed: " + result);
            }

            bool changed;
            lock (this.sync)
            {
                changed = !TopologyEquals(this.devices, next);
                if (changed)
                {
                    // The list is never modified after this point, so readers of Devices see a
                    // stable snapshot.
                    this.devices = next.AsReadOnly();
                }
            }

            if (notify && changed)
            {
                // Raised outside the lock so that subscriber code never runs while sync is held.
                this.DevicesChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// The comparison depends on order. The same devices reported in a different order count as
        /// a change and trigger a refresh.
        /// </summary>
        private static bool TopologyEquals(
            IReadOnlyList<ValravoTopologyDeviceInfo> left,
            IReadOnlyList<ValravoTopologyDeviceInfo> right)
        {
            if (left.Count != right.Count)
            {
                return false;
            }

            for (int index = 0; index < left.Count; index++)
            {
                ValravoTopologyDeviceInfo a = left[index];
                ValravoTopologyDeviceInfo b = right[index];
                if (a.Uid != b.Uid ||
                    a.ParentUid != b.ParentUid ||
                    a.Role != b.Role ||
                    a.ManufacturerId != b.ManufacturerId ||
                    a.ManufacturerName != b.ManufacturerName ||
                    a.ProductId != b.ProductId ||
                    a.ProductName != b.ProductName ||
                    a.HasUsb != b.HasUsb ||
                    a.UsbVendorId != b.UsbVendorId ||
                    a.UsbProductId != b.UsbProductId ||
                    a.HidDevicePath != b.HidDevicePath)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Releases native topology watcher resources.
        /// </summary>
        public void Dispose()
        {
            // The flag is set first so that a native notification arriving during shutdown makes
            // Refresh return early. A race past that check ends in the ObjectDisposedException
            // that OnNativeChanged ignores.
            this.disposed = true;
            this.handle?.Dispose();
            this.handle = null;
            // Keeps the change callback reachable until the native watcher has been closed.
            GC.KeepAlive(this.nativeChangedCallback);
            GC.SuppressFinalize(this);
        }
    }
}
