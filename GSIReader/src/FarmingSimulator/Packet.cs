/*
 * Defines the Farming Simulator packet. PacketBase holds the typed fields the manager reads, and
 * Packet adds a Telemetry dictionary of every key/value received, which GetValues exposes as one
 * entry per key.
 */
using GameReaderCommon;
using System.Collections.Generic;
using TaltaZa.Extensions;

namespace GSIReader.FarmingSimulator
{
    /// <summary>
    /// These property names double as the default key set: the manager serializes a default
    /// PacketBase to seed TelemetryKeys.json.
    /// </summary>
    public class PacketBase
    {
        public long Money { get; set; }
        public long DayTime { get; set; }
        public long PlayTime { get; set; }
        public bool IsInVehicle { get; set; }
        public bool IsMotorStarted { get; set; }
        public string VehicleName { get; set; }
        public long MaxRpm { get; set; }
        public long MinRpm { get; set; }
        public long Rpm { get; set; }
        public long Speed { get; set; }
        public long FuelLevel { get; set; }
        public long FuelCapacity { get; set; }
        public long MotorTemperature { get; set; }
        public bool MotorFanEnabled { get; set; }
        public long CruiseControlMaxSpeed { get; set; }
        public bool CruiseControlActive { get; set; }
        public long VehiclePrice { get; set; }
        public long VehicleSellPrice { get; set; }
        public string PluginVersion { get; set; }
        public bool isReverseDriving { get; set; }
        public bool isReverseDirection { get; set; }
        public bool leftTurnIndicator { get; set; }
        public bool rightTurnIndicator { get; set; }
        public bool beaconLightsActive { get; set; }
    }

    public class Packet : PacketBase, IExposable
    {

        /// <summary>
        /// Each getter captures its own key and reads it from whichever Packet is passed in at read
        /// time, so a list built from one sample serves every later packet.
        /// </summary>
        public IEnumerable<ExposableObject> GetValues()
        {
            foreach (var kv in Telemetry)
            {
                string k = kv.Key;
                yield return new ExposableObject(k, (o) => (o as Packet).Telemetry.GetValueOrDefault(k));
            }
        }

        public Dictionary<string, object> Telemetry { get; set; } = new Dictionary<string, object>();
    }
}
