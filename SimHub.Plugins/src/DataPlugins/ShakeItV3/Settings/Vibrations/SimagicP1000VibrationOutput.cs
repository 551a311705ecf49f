/*
 * Sets up the Simagic haptic output with three motors and a SimagicP1000Manager, and yields to any
 * registered device whose type ID equals ReplacementDeviceId.
 */
using LanleLio;
using SimHub.Plugins.OutputPlugins.CommonDevices.Devices;
using SimHub.Plugins.OutputPlugins.GraphicalDash.PSE;

namespace SimHub.Plugins.DataPlugins.ShakeItV3.Settings.Vibrations
{
    public class SimagicP1000VibrationOutput : SimagicHapticVibrationOutput
    {
        /// <summary>
        /// 3 is the motor count that Apply loops over.
        /// </summary>
        public SimagicP1000VibrationOutput(VibrationChannelSettings output) : base(output, 3)
        {
        }

        protected override USBGenericManager<SimagicHaptic, MotorStates> GetManager()
        {
            return new SimagicP1000Manager();
        }

        public override string ReplacementDeviceId => "A974E20A-A714-467D-B55A-7DEE2BA3896C";
    }
}
