/*
 * Holds one parsed heart-rate notification: the rate, an optional energy value, and its local
 * receipt time. ToString gives, for example, "72 bpm @ " followed by the timestamp.
 */
using Windows.Devices.Bluetooth;
using Windows.Devices.Bluetooth.Advertisement;
using Windows.Devices.Bluetooth.GenericAttributeProfile;
using Windows.Devices.Enumeration;
using Windows.Storage.Streams;

using System;

namespace SimHub.Bluetooth
{
    public class HeartRateMeasurement
    {
        public ushort HeartRateValue { get; set; }
        public bool HasExpendedEnergy { get; set; }
        /// <summary>
        /// Stays 0 when HasExpendedEnergy is false.
        /// </summary>
        public ushort ExpendedEnergy { get; set; }
        public DateTime Timestamp { get; set; }

        public override string ToString()
        {
            return HeartRateValue.ToString() + " bpm @ " + Timestamp.ToString();
        }
    }
}
