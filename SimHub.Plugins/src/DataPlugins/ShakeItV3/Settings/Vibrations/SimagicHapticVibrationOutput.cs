/*
 * Drives Simagic haptic motors through a USBGenericManager supplied by each subclass, along with
 * its motor count. Each Apply first gives way, closing the USB link, while a device with
 * ReplacementDeviceId is registered with the plugin manager. Otherwise it builds one MotorStates
 * frame, taking each motor's frequency from its channel map and its gain from the channel value,
 * and sends it.
 */
using LanleLio;
using SimHub.Plugins.DataPlugins.ShakeItV3.Settings.Common;
using SimHub.Plugins.OutputPlugins.GraphicalDash.PSE;
using System.Linq;

namespace SimHub.Plugins.DataPlugins.ShakeItV3.Settings.Vibrations
{
    public abstract class SimagicHapticVibrationOutput : VibrationOutput
    {
        protected override void Close()
        {
            Manager.Dispose();
        }

        private USBGenericManager<SimagicHaptic, MotorStates> Manager { get; }

        private readonly int motorscount;

        public abstract string ReplacementDeviceId { get; }

        protected abstract USBGenericManager<SimagicHaptic, MotorStates> GetManager();

        public SimagicHapticVibrationOutput(VibrationChannelSettings output, int motorscount) : base(output)
        {
            // GetManager runs inside the base constructor, before any subclass constructor body,
            // so overrides must not use subclass fields.
            Manager = GetManager();
            this.motorscount = motorscount;
        }

        #region Override
        protected override void Apply(double[] values)
        {
            if (PluginManager.GetInstance().GetAllDevices(false).Where(i => i.DeviceDescriptor.DeviceTypeID == ReplacementDeviceId).Any())
            {
                (output as SimagicChannelSettings).ErrorMessage = "In use as a device";
                Manager?.Close();
                return;
            }
            (output as SimagicChannelSettings).ErrorMessage = null;
            var mapStore = output.GlobalChannelsSettingsEx.MapsStore;
            var state = new MotorStates();
            var inverted = (output as SimagicChannelSettings).IsInverted;
            for (var i = 0; i < motorscount; i++)
            {
                // Picks the axis state paired with motor i. When inverted with three motors, motor
                // 0 reads axis 2 and motor 2 reads axis 0. A null anywhere in the chain counts as
                // 1, which passes the 0.02 test.
                var value = Manager?.Device?.AxisStates?.ElementAtOrDefault(!inverted ? i : 2 - i);
                // Zeroing values[i] also changes what UpdateOutput then records as the channel's
                // last output.
                if (value.GetValueOrDefault(1) > 0.02 || !mapStore[i].OnlyWhenPressed)
                    SetState(ref state.States[i], values[i], mapStore[i]);
                else
                    values[i] = 0;
            }
            Manager.Display(state);
            (output as SimagicChannelSettings).Connected = IsOpen;
        }
        #endregion

        #region Status
        public bool IsOpen => Manager.IsConnected();
        #endregion

        #region Display
        private void SetState(ref MotorState motorState, double value, EffectToChannel effectToChannel)
        {
            motorState.Frequency = effectToChannel.Frequency;
            // Example: a value of 50 becomes a gain of 0.5.
            motorState.Gain = value / 100;
        }
        #endregion
    }
}
