/*
 * Sets up the Simagic haptic output with one motor and a SimagicTBRSManager, and yields to any
 * registered device whose type ID equals ReplacementDeviceId.
 */
using LanleLio;
using SimHub.Plugins.OutputPlugins.CommonDevices.Devices;
using SimHub.Plugins.OutputPlugins.GraphicalDash.PSE;

namespace SimHub.Plugins.DataPlugins.ShakeItV3.Settings.Vibrations
{
    public class SimagicTBRSVibrationOutput : SimagicHapticVibrationOutput
    {
        /// <summary>
        /// 1 is the motor count, so only channel 0 is driven.
        /// </summary>
        public SimagicTBRSVibrationOutput(VibrationChannelSettings output) : base(output, 1)
        {
        }

        protected override USBGenericManager<SimagicHaptic, MotorStates> GetManager()
        {
            return new SimagicTBRSManager();
        }

        public override string ReplacementDeviceId => "E07560D8-893F-4822-93BE-F87A347E6845";
    }
}
