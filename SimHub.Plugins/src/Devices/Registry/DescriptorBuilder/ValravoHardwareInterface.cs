/*
 * Finds wheel bases through the Valravo API for the device definition builder and records, per
 * device, which criteria it meets. ValravoHardwareInterface holds the IDs to look for and caches
 * the scan in DetectedDevices, and changing either ID discards that cache. ValravoDeviceScanner
 * enumerates devices and wraps each one in a ValravoDeviceMatch, including devices that fail, so
 * every entry carries its per-criterion results. Rescan refills the cached collection in place
 * instead of replacing it.
 */
using log4net;
using Newtonsoft.Json;
using SimHub.BitmapDisplay.Valravo;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using TaltaZa.Extensions;
namespace SimHub.Plugins.Devices.Registry.DescriptorBuilder
{
    /// <summary>
    /// Wheel bases found through the Valravo API. A device needs matching manufacturer and product
    /// IDs and at least one LED; a screen is not required.
    /// </summary>
    public class ValravoHardwareInterface : HardwareInterfaceBase
    {
        private ObservableCollection<ValravoDeviceMatch> detectedDevices;
        private string manufacturerId;
        private string productId;

        /// <summary>
        /// the Valravo manufacturer ID to detect
        /// </summary>
        public string ManufacturerId
        {
            get => manufacturerId;
            set
            {
                // Cleared before SetProperty, so even assigning the current ID drops the cached
                // list and the next read of DetectedDevices scans again.
                detectedDevices = null;
                SetProperty(ref manufacturerId, value, nameof(ManufacturerId), nameof(DetectedDevices));
            }
        }

        /// <summary>
        /// the Valravo product ID to detect
        /// </summary>
        public string ProductId
        {
            get => productId;
            set
            {
                detectedDevices = null;
                SetProperty(ref productId, value, nameof(ProductId), nameof(DetectedDevices));
            }
        }

        [JsonIgnore]
        public ObservableCollection<ValravoDeviceMatch> DetectedDevices => detectedDevices ?? (detectedDevices = ValravoDeviceScanner.Scan(ManufacturerId, ProductId, false, true));

        [JsonIgnore]
        public override HardwareInterfaceType HardwareInterfaceType => HardwareInterfaceType.Valravo;

        public override bool CanHaveMultipleInstances() => true;

        /// <summary>
        /// Refilling the existing collection keeps the same object, so bindings get Clear and Add
        /// notifications rather than a new collection. If nothing is cached yet, reading
        /// DetectedDevices scans once before Refresh scans again.
        /// </summary>
        public override void Rescan()
        {
            ValravoDeviceScanner.Refresh(DetectedDevices, ManufacturerId, ProductId, requiresScreen: false, requiresLeds: true);
        }
    }

    /// <summary>
    /// Keeps each criterion separately; IsMatch needs all four to hold.
    /// </summary>
    public sealed class ValravoDeviceMatch
    {
        internal ValravoDeviceMatch(ValravoDeviceInfo device, string manufacturerId, string productId, bool requiresScreen, bool requiresLeds)
        {
            Device = device;
            ManufacturerMatch = Matches(device.ManufacturerId, manufacturerId);
            ProductMatch = Matches(device.ProductId, productId);
            // A criterion that is not required counts as met, e.g. with requiresScreen false a
            // device without a screen still gets true.
            ScreenMatch = !requiresScreen || device.HasScreen;
            LedsMatch = !requiresLeds || device.LedCount > 0;
        }

        public ValravoDeviceInfo Device { get; }
        public bool ManufacturerMatch { get; }
        public bool ProductMatch { get; }
        public bool ScreenMatch { get; }
        public bool LedsMatch { get; }
        public bool IsMatch => ManufacturerMatch && ProductMatch && ScreenMatch && LedsMatch;

        /// <summary>
        /// A blank expected ID never matches; otherwise both sides are trimmed and compared
        /// ignoring case, so ' ab12 ' matches 'AB12' and a null actual ID fails.
        /// </summary>
        private static bool Matches(string actual, string expected) =>
            !string.IsNullOrWhiteSpace(expected) &&
            string.Equals(actual?.Trim(), expected.Trim(), StringComparison.OrdinalIgnoreCase);
    }

    internal static class ValravoDeviceScanner
    {
        internal static ObservableCollection<ValravoDeviceMatch> Scan(string manufacturerId, string productId, bool requiresScreen, bool requiresLeds)
        {
            var matches = new ObservableCollection<ValravoDeviceMatch>();
            Refresh(matches, manufacturerId, productId, requiresScreen, requiresLeds);
            return matches;
        }

        internal static void Refresh(ICollection<ValravoDeviceMatch> target, string manufacturerId, string productId, bool requiresScreen, bool requiresLeds)
        {
            // Cleared first, so when the tuner is unavailable the target ends up empty rather than
            // holding the previous scan.
            target.Clear();
            var result = ValravoDeviceDiscovery.Enumerate(3000);
            if (!result.IsTunerAvailable)
            {
                // Only the Error status is logged. Other unavailable states return with an empty
                // list and no log entry.
                if (result.TunerStatus == ValravoTunerStatus.Error)
                {
                    Logging.Current.Debug("Valravo API device scan failed in Device Definition Builder: " + result.ErrorMessage);
                }
                return;
            }

            // Every enumerated device is added whether or not it matches.
            foreach (var device in result.Devices)
            {
                target.Add(new ValravoDeviceMatch(device, manufacturerId, productId, requiresScreen, requiresLeds));
            }
        }
    }
}
