/*
 * Configures generic frequency-channel motors and pedals driven by a SyvatiaManager, with a
 * hardware frequency range of 0 to 50.
 */
using LanleLio;
using SimHub.Plugins.DataPlugins.ShakeItV3.Device.HapticDevices;
using SimHub.Plugins.DataPlugins.ShakeItV3.EffectsContainers;
using SimHub.Plugins.OutputPlugins.CommonDevices.Devices;
using SimHub.Plugins.OutputPlugins.GraphicalDash.PSE;

namespace SimHub.Plugins.DataPlugins.ShakeItV3.Device.GenericMotors
{
    public class ConsiptMotorsSettingsProvider : MotorsWithFrequencyChannelsSettingsProvider<DefaultHapticsSettings<PedalSettings>>
    {
        /// <summary>
        /// Supplies the SyvatiaManager that this provider uses to drive its motors.
        /// </summary>
        protected override IUSBGenericManagerSerial<MotorStates> CreateManager()
            => new SyvatiaManager();

        /// <summary>
        /// Frequency bounds 0 to 50, passed with raw set to false.
        /// </summary>
        public override FrequencyRange HardwareFrequencyRange() => new FrequencyRange(0, 50, raw: false);
    }
}
