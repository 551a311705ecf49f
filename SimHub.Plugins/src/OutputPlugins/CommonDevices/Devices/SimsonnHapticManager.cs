/*
 * Serial manager for Simsonn haptics that can match any of several product IDs. The constructor
 * fixes a motor count and a private copy of the IDs. Both GetDriver and GetSerialNumbers reuse
 * those fields, so one instance always opens and lists the same device set.
 */
namespace SimHub.Plugins.OutputPlugins.CommonDevices.Devices
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    using LanleLio;

    using TaltaZa.Serial;

    using SimHub.Plugins.OutputPlugins.GraphicalDash.PSE;

    /// <summary>
    /// Manager for Simsonn haptics
    /// </summary>
    public class SimsonnHapticManager : USBGenericManagerSerial<SimsonnHaptic, MotorStates>
    {
        /// <summary>
        /// Used by the parameterless constructor, giving five product IDs to match by default.
        /// </summary>
        private static readonly int[] DefaultProductIds = new int[] { 0x6011, 0x5008, 0x6012, 0x6019, 0x6020 };

        private readonly int[] productIds;
        private readonly int motorsCount;

        /// <summary>
        /// Default setup is three motors with the default product IDs.
        /// </summary>
        public SimsonnHapticManager()
            : this(3, DefaultProductIds)
        {
        }

        public SimsonnHapticManager(int motorsCount, params int[] productIds)
        {
            // Null and empty are rejected, so every instance has at least one ID to search.
            if (productIds == null || productIds.Length == 0)
            {
                throw new ArgumentException("At least one product ID must be specified.", nameof(productIds));
            }

            // Negative counts clamp to zero, so -2 becomes 0, while 4 stays 4.
            this.motorsCount = Math.Max(0, motorsCount);
            // The copy keeps later changes to the caller's array from altering this manager.
            this.productIds = (int[])productIds.Clone();
        }

        public override SimsonnHaptic GetDriver()
        {
            // Motor count, requested serial and the full ID list all go to the lookup.
            return SimsonnHaptic.GetDevice(motorsCount, requestedSerialNumber, productIds);
        }

        protected override bool DisplayCore(SimsonnHaptic device, MotorStates data, bool force)
        {
            return device.Motors(data, force);
        }

        public override IEnumerable<string> GetSerialNumbers()
        {
            var knownSerialNumbers = new List<SerialPortRequest>();
            // Builds one request per product ID with vendor 0xDDFD. The defaults yield five
            // requests.
            foreach (var productId in productIds)
            {
                knownSerialNumbers.Add(new SerialPortRequest(0xDDFD, productId));
            }

            return SerialNumbersStore.GetKnownSerialNumbers(knownSerialNumbers.ToArray());
        }
    }
}
