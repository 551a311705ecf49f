/*
 * Holds a snapshot of one display: its identity strings, geometry, DPI and flags. MonitorHelper
 * builds it from native queries, or Newtonsoft.Json restores it through the private constructor
 * and the private setters marked JsonProperty. Value equality compares the stored identity and
 * geometry. IsSameMonitor and IsSameMonitorApproximate hand off to MonitorHelper's looser matching
 * rules. DisplayName and DisplaySerialNumber derive readable text from the stored fields, with
 * fallbacks.
 */
using System;
using System.Drawing;
using System.Globalization;
using Newtonsoft.Json;
using TaltaZa.MonitorExtendedInfos.Native;

namespace TaltaZa.MonitorExtendedInfos
{
    public class Monitor : IEquatable<Monitor>
    {
        /// <summary>
        /// Only Newtonsoft.Json calls this constructor. The JsonProperty setters then fill the
        /// fields, and Handle keeps its zero default.
        /// </summary>
        [JsonConstructor]
        private Monitor()
        {
        }

        internal Monitor(bool isPrimary, IntPtr handle, string deviceName, string locationIdentifier, string serialNumber,
                         string friendlyName, Rectangle bounds, Rectangle workingArea, uint dpiX, uint dpiY, bool isRemote, string edidFriendlyName)
        {
            IsPrimary = isPrimary;
            Handle = handle;
            DeviceName = deviceName;
            // Strips the adapter prefix and parses the remaining digits, so "\\.\DISPLAY2" gives
            // Number 2. NumberStyles.None rejects signs and spaces, so a DeviceName of any other
            // shape makes int.Parse throw, and no Monitor is built.
            Number =
                int.Parse(deviceName.Replace("\\\\.\\DISPLAY", string.Empty), NumberStyles.None,
                          CultureInfo.InvariantCulture);
            LocationIdentifier = locationIdentifier;
            // A blank or whitespace-only serial is stored as null, so equality, hashing and
            // IsSameMonitorApproximate all treat it as a missing serial.
            SerialNumber = !string.IsNullOrWhiteSpace(serialNumber) ? serialNumber : null;
            Bounds = bounds;
            WorkingArea = workingArea;
            HorizontalDpi = dpiX;
            VerticalDpi = dpiY;
            IsRemote = isRemote;

            FriendlyName = friendlyName;
            EdidFriendlyName = edidFriendlyName;
        }

        /// <summary>
        /// Case-insensitive substring test on DisplayName for the fixed marker text. The marker
        /// counts at any position.
        /// </summary>
        public bool IsNvidiaSurround => DisplayName?.IndexOf("NV Surround", StringComparison.InvariantCultureIgnoreCase) >= 0;

        /// <summary>
        /// Falls back from the EDID model name to the joined adapter-reported names, then to
        /// DeviceName, then to "N/A". Blank strings are skipped the same way as nulls.
        /// </summary>
        public string DisplayName
        {
            get
            {
                if (!string.IsNullOrWhiteSpace(EdidFriendlyName))
                    return EdidFriendlyName;
                if (!string.IsNullOrWhiteSpace(FriendlyName))
                    return FriendlyName;
                return DeviceName ?? "N/A";
            }
        }

        /// <summary>
        /// Rectangle of the virtual screen covering all monitors, read from system metrics on every
        /// access rather than from the cached list. Left and Top can be negative when a monitor
        /// sits left of or above the primary one.
        /// </summary>
        public static Rectangle DesktopBounds => new Rectangle(NativeMethods.GetSystemMetrics(SystemMetric.VirtualScreenLeft),
                                                               NativeMethods.GetSystemMetrics(SystemMetric.VirtualScreenTop),
                                                               NativeMethods.GetSystemMetrics(SystemMetric.VirtualScreenWidth),
                                                               NativeMethods.GetSystemMetrics(SystemMetric.VirtualScreenHeight));

        [JsonProperty]
        public string DeviceName { get; private set; }

        [JsonProperty]
        public int Number { get; private set; }

        /// <summary>
        /// The native handle is only meaningful in the running session, so it stays out of JSON.
        /// </summary>
        [JsonIgnore]
        public IntPtr Handle { get; private set; }

        [JsonProperty]
        public string LocationIdentifier { get; private set; }

        [JsonProperty]
        public string SerialNumber { get; private set; }

        /// <summary>
        /// Used only for display. The "N/A" text is never written back into SerialNumber.
        /// </summary>
        [JsonIgnore]
        public string DisplaySerialNumber => string.IsNullOrWhiteSpace(SerialNumber) ? "N/A" : SerialNumber;

        [JsonProperty]
        public string FriendlyName { get; private set; }

        [JsonProperty]
        public string EdidFriendlyName { get; private set; }

        [JsonProperty]
        public bool IsPrimary { get; private set; }

        [JsonProperty]
        public bool IsRemote { get; private set; }

        [JsonProperty]
        public Rectangle Bounds { get; private set; }

        [JsonProperty]
        public Rectangle WorkingArea { get; private set; }

        [JsonProperty]
        public uint HorizontalDpi { get; private set; }

        [JsonProperty]
        public uint VerticalDpi { get; private set; }

        /// <summary>
        /// Compares every identity and geometry field except EdidFriendlyName, Number and Handle.
        /// Two snapshots from separate enumerations therefore compare equal when none of these
        /// values differ. MonitorHelper.CheckChanges uses this to decide when to raise Changed.
        /// </summary>
        public bool Equals(Monitor other)
        {
            if (other == null) return false;
            if (ReferenceEquals(this, other))
                return true;

            return string.Equals(DeviceName, other.DeviceName) && string.Equals(LocationIdentifier, other.LocationIdentifier) && string.Equals(SerialNumber, other.SerialNumber) && string.Equals(FriendlyName, other.FriendlyName) && IsPrimary == other.IsPrimary && IsRemote == other.IsRemote && Bounds.Equals(other.Bounds) && WorkingArea.Equals(other.WorkingArea) && HorizontalDpi == other.HorizontalDpi && VerticalDpi == other.VerticalDpi;
        }

        public bool IsSameMonitor(Monitor other)
        {
            // A null argument never matches. Otherwise the strict rule in MonitorHelper applies:
            // equal DeviceName, serial and location.
            if (other == null) return false;
            return MonitorHelper.IsSameMonitor(this, other);
        }

        public bool IsSameMonitorApproximate(Monitor other)
        {
            if (other == null) return false;
            return MonitorHelper.IsSameMonitorApproximate(this, other);
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj))
                return false;
            
            if (ReferenceEquals(this, obj))
                return true;

            // Requires an exact type match, so an instance of a derived type never equals a plain
            // Monitor, even with identical fields.
            if (obj.GetType() != GetType())
                return false;

            return Equals((Monitor) obj);
        }

        public override int GetHashCode()
        {
            // Mixes exactly the fields Equals compares, so equal monitors hash alike. Multiplying
            // by 397 before each XOR spreads the bits, and unchecked lets the product wrap on
            // overflow instead of throwing.
            unchecked
            {
                var hashCode = DeviceName != null ? DeviceName.GetHashCode() : 0;
                hashCode = (hashCode * 397) ^ (LocationIdentifier != null ? LocationIdentifier.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (SerialNumber != null ? SerialNumber.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (FriendlyName != null ? FriendlyName.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ IsPrimary.GetHashCode();
                hashCode = (hashCode * 397) ^ IsRemote.GetHashCode();
                hashCode = (hashCode * 397) ^ Bounds.GetHashCode();
                hashCode = (hashCode * 397) ^ WorkingArea.GetHashCode();
                hashCode = (hashCode * 397) ^ (int) HorizontalDpi;
                hashCode = (hashCode * 397) ^ (int) VerticalDpi;
                return hashCode;
            }
        }
    }
}
