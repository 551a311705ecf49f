/*
 * Drives a three-motor Syvatia haptic device through a USB manager that is built in the
 * constructor and disposed in Close. On each apply, every motor's frequency is taken from its
 * effect mapping and its gain from the channel value. The resulting MotorStates is sent through
 * Display, and the manager's connection state is then copied into the channel settings.
 */
using LanleLio;
using System.Linq;
using SimHub.Plugins.OutputPlugins.GraphicalDash.PSE;
using SimHub.Plugins.OutputPlugins.CommonDevices.Devices;

namespace SimHub.Plugins.DataPlugins.ShakeItV3.Settings.Vibrations
{
    /// <summary>
    /// Output sending values to Syvatia haptic vibration devices.
    /// </summary>
    public class SyvatiaHapticVibrationOutput : VibrationOutput
    {
        private USBGenericManager<SyvatiaHaptic, MotorStates> Manager { get; }

        /// <summary>
        /// Apply reads values and MapsStore at indexes 0 to 2, so both need at least three entries.
        /// </summary>
        private readonly int motorscount = 3;

        protected override void Close()
        {
            Manager.Dispose();
        }

        protected USBGenericManager<SyvatiaHaptic, MotorStates> GetManager()
        {
            return new SyvatiaManager();
        }
        public SyvatiaHapticVibrationOutput(VibrationChannelSettings output) : base(output)
        {
            Manager = GetManager();
        }
        protected override void Apply(double[] values)
        {
            var effectToChannels = output.GlobalChannelsSettingsEx.MapsStore;
            var vibration = values[0];
            var to_send = new MotorStates();
            var inverted = false;
            for (int i = 0; i< motorscount; ++i)
            {
                // A motor is driven when its axis state is above 0.02 or its mapping is not
                // OnlyWhenPressed. A missing manager, device or axis entry falls back to 1.0,
                // which counts as pressed. Because inverted is false, motor i reads axis i. For
                // example, an axis at 0.01 with OnlyWhenPressed set leaves that motor idle.
                if (((Manager?.Device?.AxisStates)?.ElementAtOrDefault(inverted ? (motorscount - 1 - i) : i) ?? 1.0) > 0.02 || !effectToChannels[i].OnlyWhenPressed)
                {
                    SetState(ref to_send.States[i], values[i],   effectToChannels[i]);
                }
                else
                {
                    // This writes zero back into the caller's array, and the motor state keeps its
                    // default values.
                    values[i] = 0;
                }
            }
            Manager.Display(to_send);
            (output as SyvatiaChannelSettings).Connected = IsOpen;
        }

        /// <summary>
        /// Because the state is passed by ref, the array element inside to_send is updated
        /// directly.
        /// </summary>
        private void SetState(ref MotorState motorState, double value,  Common.EffectToChannel effectToChannel)
        {
            motorState.Frequency = effectToChannel.Frequency;
            // Gain is the 0 to 100 value scaled to 0 to 1; for example, 75 becomes 0.75.
            motorState.Gain = value / 100;
        }
         public bool IsOpen => Manager.IsConnected();
    }
}
