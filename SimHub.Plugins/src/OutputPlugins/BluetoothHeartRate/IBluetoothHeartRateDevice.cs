/*
 * Heart-rate device exposing its latest measurement and a simulated blood-pressure value.
 */
using SimHub.Bluetooth;

namespace SimHub.Plugins.OutputPlugins.BluetoothHeartRate
{
    public interface IBluetoothHeartRateDevice
    {
        HeartRateMeasurement GetLastMeasurement();
        double GetBloodPressureSimulation();
    }
}
