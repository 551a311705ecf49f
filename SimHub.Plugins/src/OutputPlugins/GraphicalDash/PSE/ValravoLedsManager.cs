/*
 * Drives the LEDs on Valravo devices found by ValravoDeviceDiscovery. ValravoLedsManager
 * enumerates devices, keeps those that have LEDs and match the optional manufacturer and product
 * filters, and picks the requested uid or else the first match. It then opens a
 * ValravoLedController for that device. ValravoLedsAdapter turns each LedDeviceState into one
 * color per device LED through the physical mapper and sends them to the controller. When no
 * device is found, the device is in use or an exception occurs, the result is a null driver
 * instead of an exception.
 */
using LanleLio.Interfaces;
using LanleLio.Mapper;
using SimHub.BitmapDisplay.Valravo;
// using SimHub.Plugins.OutputPlugins.GraphicalDash.BitmapDisplay.MMF.Hid;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash.PSE
{
    internal class ValravoLedsManager : LedsGenericManager<ILedButtonsDriver>, ISerialNumberManager, ILedDeviceManager
    {
        private readonly string manufacturerId;
        private readonly string productId;
        private string requestedUid;

        /// <summary>
        /// Null filters make Matches accept any manufacturer and product ID.
        /// </summary>
        public ValravoLedsManager() : this(null, null, new NeutralLedsMapper()) { }

        public ValravoLedsManager(string manufacturerId, string productId, IPhysicalMapper mapper)
        {
            this.manufacturerId = manufacturerId;
            this.productId = productId;
            // A null mapper falls back to NeutralLedsMapper, so Mapper is never null.
            Mapper = mapper ?? new NeutralLedsMapper();
        }

        public IPhysicalMapper Mapper { get; }

        public override double ReConnectIntervalSeconds => 1.0;

        public override int? ReConnectAttempts => null;

        /// <summary>
        /// Runs a full discovery on every call and returns the Uid of each matching device.
        /// </summary>
        public IEnumerable<string> GetKnownSerialNumbers() => Discover()
            .Select(device => device.Uid)
            .ToList();

        public void SetRequestedSerialNumber(string uid)
        {
            // The comparison ignores case, so a repeated uid returns early and ResetDetection runs
            // only on a real change. For example, "ab12" after "AB12" does nothing.
            if (string.Equals(requestedUid, uid, StringComparison.OrdinalIgnoreCase))
            {
                return;
            }

            requestedUid = uid;
            ResetDetection();
        }

        public override ILedButtonsDriver GetDriver()
        {
            try
            {
                var devices = Discover();
                // A blank requested uid takes the first discovered device. Otherwise the uid must
                // match, ignoring case, or selected stays null.
                var selected = string.IsNullOrWhiteSpace(requestedUid)
                    ? devices.FirstOrDefault()
                    : devices.FirstOrDefault(device => string.Equals(device.Uid, requestedUid, StringComparison.OrdinalIgnoreCase));

                if (selected == null)
                {
                    return null;
                }

                var controller = new ValravoLedController(selected.Uid, 5000);
                // A controller whose device is already in use is disposed before returning null,
                // so it is not left open.
                if (controller.IsInUse)
                {
                    Logging.Current.Debug($"Valravo LED device '{selected.Uid}' is already in use");
                    controller.Dispose();
                    return null;
                }

                return new ValravoLedsAdapter(controller, Mapper);
            }
            catch (Exception e)
            {
                // Any exception during discovery or opening is logged and turned into a null
                // driver.
                Logging.Current.Error("Valravo LED connection failed: " + e);
                return null;
            }
        }

        private List<ValravoDeviceInfo> Discover()
        {
            var result = ValravoDeviceDiscovery.Enumerate(3000);
            // Without an available tuner the list is empty, so GetDriver returns null and
            // GetKnownSerialNumbers yields nothing.
            if (!result.IsTunerAvailable)
            {
                return new List<ValravoDeviceInfo>();
            }
            // Devices reporting no LEDs are dropped before the ID filters run.
            return result.Devices
                .Where(device => device.LedCount > 0)
                .Where(device => Matches(device.ManufacturerId, manufacturerId))
                .Where(device => Matches(device.ProductId, productId))
                .ToList();
        }

        private static bool Matches(string actual, string expected)
        {
            // A blank expected value matches anything. For example, expected null matches "X1" and
            // expected "x1" matches "X1", but expected "X2" does not.
            return string.IsNullOrWhiteSpace(expected) ||
                   string.Equals(actual, expected, StringComparison.OrdinalIgnoreCase);
        }
    }

    /// <summary>
    /// Owns the controller it is given and releases it on Dispose.
    /// </summary>
    internal sealed class ValravoLedsAdapter : ILedButtonsDriver
    {
        private readonly IPhysicalMapper mapper;
        private ValravoLedController controller;

        public ValravoLedsAdapter(ValravoLedController controller, IPhysicalMapper mapper)
        {
            // A null controller is rejected at once, so the controller only becomes null through
            // Dispose.
            this.controller = controller ?? throw new ArgumentNullException(nameof(controller));
            this.mapper = mapper ?? new NeutralLedsMapper();
        }

        /// <summary>
        /// Becomes false after Dispose, because the controller is then null.
        /// </summary>
        public bool IsConnected => controller != null && controller.IsConnected;

        public string SerialNumber => controller?.Uid;

        public string FirmwareVersion => null;

        public IPhysicalMapper GetPhysicalMapper() => mapper;

        public bool SendLeds(LedDeviceState state, bool forceRefresh)
        {
            if (!IsConnected)
            {
                // Nothing is sent to a disconnected or disposed controller.
                return false;
            }

            // Builds one color per controller LED, each index taken from the mapper. For example,
            // a 12-LED device gets colors for indexes 0 through 11.
            var colors = new System.Drawing.Color[controller.LedCount];
            for (var i = 0; i < colors.Length; i++)
            {
                colors[i] = mapper.GetColor(i, state, false);
            }

            controller.UpdateLeds(colors);
            return true;
        }

        public void Clear() => controller?.ClearLeds();

        public void Dispose()
        {
            controller?.Dispose();
            // Clearing the reference makes a repeated Dispose or Clear do nothing and makes
            // SendLeds return false.
            controller = null;
        }
    }
}
