/*
 * Resolves which wireless wheel sits behind a hub by walking a device topology reported by a
 * watcher. Each device with the wheel role is followed upward through parent ids until a hub with
 * USB is reached. If that hub's vendor and product ids match the hub constants, the wheel's name
 * is stored under the hub's packed USB key. The new map swaps in under a lock only when it
 * differs, and VariantChanged fires after the lock is released. If the watcher cannot be created,
 * the error is logged at debug level and the map stays empty.
 */
using SimHub.BitmapDisplay.Valravo;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace SimHub.Plugins.OutputPlugins.ControlRemapper.Variants
{
    /// <summary>
    /// Provides variant names for Valravo 3 wheels connected through an SC-Link hub.
    /// </summary>
    public sealed class Valravo3VariantProvider : IVariantProvider, IDisposable
    {
        private const int VendorId = 0x16D0;
        private const int ScLinkHubProductId = 0xD66;
        private ValravoTopologyWatcher topologyWatcher;
        private readonly object variantsSync = new object();
        private Dictionary<long, string> variants = new Dictionary<long, string>();

        public Valravo3VariantProvider()
        {
            try
            {
                topologyWatcher = new ValravoTopologyWatcher();
                topologyWatcher.DevicesChanged += TopologyWatcher_DevicesChanged;
                UpdateVariants();
            }
            catch (Exception ex)
            {
                Logging.Current.Debug("Control mapper : Valravo 3 topology watcher unavailable: " + ex.Message);
            }
        }

        public event EventHandler VariantChanged;

        public string GetVariant(int vendorId, int productId)
        {
            if (vendorId != VendorId || productId != ScLinkHubProductId)
            {
                return null;
            }

            lock (variantsSync)
            {
                // For the matching hub with no resolved wheel, this returns "Unknown wheel" rather
                // than null.
                return variants.TryGetValue(GetUsbKey(vendorId, productId), out var variantName) ? variantName : "Unknown wheel";
            }
        }

        private void TopologyWatcher_DevicesChanged(object sender, EventArgs e)
        {
            UpdateVariants();
        }

        private void UpdateVariants()
        {
            var devices = topologyWatcher?.Devices ?? new ValravoTopologyDeviceInfo[0];
            // The Uid lookup ignores case, keeps the first device when Uids repeat, and excludes
            // blank Uids so they can never be found as parents.
            var deviceByUid = devices
                .Where(device => !string.IsNullOrWhiteSpace(device.Uid))
                .GroupBy(device => device.Uid, StringComparer.OrdinalIgnoreCase)
                .ToDictionary(group => group.Key, group => group.First(), StringComparer.OrdinalIgnoreCase);
            var next = new Dictionary<long, string>();

            foreach (var wheel in devices.Where(device => string.Equals(device.Role, "wheel", StringComparison.OrdinalIgnoreCase)))
            {
                var current = wheel;
                // visited ends the walk if parent links loop back, because Add returns false on a
                // Uid already seen.
                var visited = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
                while (!string.IsNullOrWhiteSpace(current?.ParentUid) && visited.Add(current.Uid))
                {
                    if (!deviceByUid.TryGetValue(current.ParentUid, out current)) break;
                    // Parents that are not hubs, and hubs without USB, are passed over; since
                    // current is now that parent, the walk continues from it.
                    if (!string.Equals(current.Role, "hub", StringComparison.OrdinalIgnoreCase) || !current.HasUsb) continue;
                    var usbKey = GetUsbKey(current);
                    // The first USB hub reached decides the outcome: any other hub ends the walk
                    // for this wheel without an entry.
                    if (usbKey != GetUsbKey(VendorId, ScLinkHubProductId)) break;
                    // The name falls back to ProductId and then to Uid; every wheel behind the hub
                    // shares one key, so a later wheel overwrites an earlier one.
                    next[usbKey] = !string.IsNullOrWhiteSpace(wheel.ProductName) ? wheel.ProductName
                        : (!string.IsNullOrWhiteSpace(wheel.ProductId) ? wheel.ProductId : wheel.Uid);
                    break;
                }
            }

            var changed = false;
            lock (variantsSync)
            {
                if (variants.Count != next.Count ||
                    variants.Any(pair => !next.TryGetValue(pair.Key, out var value) || value != pair.Value))
                {
                    variants = next;
                    changed = true;
                }
            }

            if (changed) VariantChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Places the vendor id in the upper 32 bits and the product id in the lower 32. For
        /// example, 0x16D0 and 0xD66 give 0x16D000000D66. The uint casts keep negative ids from
        /// sign-extending into the upper half.
        /// </summary>
        private static long GetUsbKey(int vendorId, int productId) => ((long)(uint)vendorId << 32) | (uint)productId;

        private static long GetUsbKey(ValravoTopologyDeviceInfo device)
        {
            int vendorId = device.UsbVendorId;
            int productId = device.UsbProductId;

            // Ids parsed from the HID device path override the reported USB ids, but only when
            // both the VID_ and PID_ markers can be read.
            if (TryReadUsbId(device.HidDevicePath, "VID_", out var hidVendorId) && TryReadUsbId(device.HidDevicePath, "PID_", out var hidProductId))
            {
                vendorId = hidVendorId;
                productId = hidProductId;
            }

            return GetUsbKey(vendorId, productId);
        }

        private static bool TryReadUsbId(string path, string marker, out int value)
        {
            value = 0;
            if (string.IsNullOrWhiteSpace(path)) return false;

            var index = path.IndexOf(marker, StringComparison.OrdinalIgnoreCase);
            // Reads exactly four hex digits after the first marker match. For example, "VID_16D0"
            // gives 0x16D0. A tail shorter than four characters, or non-hex text, returns false
            // with value 0.
            return index >= 0 && index + marker.Length + 4 <= path.Length &&
                int.TryParse(path.Substring(index + marker.Length, 4), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out value);
        }

        public void Dispose()
        {
            // Does nothing when the watcher was never created or has already been disposed.
            if (topologyWatcher == null) return;
            topologyWatcher.DevicesChanged -= TopologyWatcher_DevicesChanged;
            topologyWatcher.Dispose();
            topologyWatcher = null;
        }
    }
}
