/*
 * Shows the latest reading from the Bluetooth heart rate device found through the plugin manager,
 * in Bpm under the Health Sensor category. Passing false for decimals keeps it a whole number.
 * IsActive reports false when no device is registered or the device has no measurement yet, and
 * true otherwise. The default text is a dash rather than a formatted zero.
 */
using SimHub.Plugins.OutputPlugins.BluetoothHeartRate;
using GameReaderCommon;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash.Behaviors.DoubleText.Imp {
    public class HeartRate : DoubleBehaviorBase {

        public HeartRate()
            : base("Health Sensor", "Heart rate", 120, (a) => {
                IBluetoothHeartRateDevice device = PluginManager.Instance.GetDevice<IBluetoothHeartRateDevice>();
                var heartRate = device?.GetLastMeasurement()?.HeartRateValue;
                return heartRate.Value;
            }, () => "Bpm", false)
        {
        }

        public override bool IsActive(GameData data) {
            IBluetoothHeartRateDevice device = PluginManager.Instance.GetDevice<IBluetoothHeartRateDevice>();
            if (device == null) return false;
            var lastMeasurement = device.GetLastMeasurement();
            if (lastMeasurement == null) return false;
            var rate = lastMeasurement.HeartRateValue;
            return true;
        }

        public override string GetDefaultText()
        {
            return "-";
        }
    }
}
