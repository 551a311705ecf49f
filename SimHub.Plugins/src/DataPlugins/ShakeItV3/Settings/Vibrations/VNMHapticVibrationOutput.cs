/*
 * Drives a three-motor VNM haptic device. The constructor creates the USB manager once. Each Apply
 * turns the first three channel values into motor states and sends them to the device. It then
 * copies the manager's connection state into the settings' Connected flag, so the UI follows the
 * device on every update. Close disposes the manager.
 */
using LanleLio;
using log4net;
using SimHub.Plugins.DataPlugins.ShakeItV3.Settings.Common;
using SimHub.Plugins.OutputPlugins.CommonDevices.Devices;
using SimHub.Plugins.OutputPlugins.GraphicalDash.PSE;

namespace SimHub.Plugins.DataPlugins.ShakeItV3.Settings.Vibrations
{
    public class VNMHapticVibrationOutput : VibrationOutput
    {
        protected override void Close()
        {
            Manager.Dispose();
        }

        /// <summary>
        /// Called once from the constructor, and always returns a VNMHapticManager.
        /// </summary>
        protected USBGenericManager<VNMHaptic, MotorStates> GetManager()
        {
            return new VNMHapticManager();
        }

        private USBGenericManager<VNMHaptic, MotorStates> Manager { get; }
        private readonly int motorscount = 3;
        public VNMHapticVibrationOutput(VibrationChannelSettings output) : base(output)
        {
            Manager = GetManager();
        }

        /// <summary>
        /// Motor i takes values[i] and the i-th entry of the maps store, so both need at least
        /// three entries.
        /// </summary>
        protected override void Apply(double[] values)
        {
            var effectMappings = output.GlobalChannelsSettingsEx.MapsStore;
            var motorStates = new MotorStates();
            for (var i = 0; i < motorscount; i++)
                SetState(ref motorStates.States[i], values[i], effectMappings[i]);
            Manager.Display(motorStates);

            (output as VNMChannelSettings).Connected = IsOpen;
        }

        /// <summary>
        /// Frequency comes only from the mapping, while gain scales the 0–100 value to 0–1; for
        /// example, 75 gives 0.75.
        /// </summary>
        private void SetState(ref MotorState motorState, double value, EffectToChannel effectToChannel)
        {
            motorState.Frequency = effectToChannel.Frequency;
            motorState.Gain = value / 100d;
        }

        /// <summary>
        /// Read after every Display, so Connected reflects the latest write attempt.
        /// </summary>
        public bool IsOpen => Manager.IsConnected();
    }
}
