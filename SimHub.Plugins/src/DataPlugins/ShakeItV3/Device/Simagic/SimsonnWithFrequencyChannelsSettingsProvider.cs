/*
 * Simsonn variant of the Simagic provider: it keeps the inherited channels, turns off reversing,
 * the native-support warning and the serial display, and drives the hardware through the Simsonn
 * haptic manager.
 */
using SimHub.Plugins.OutputPlugins.GraphicalDash.PSE;

namespace SimHub.Plugins.DataPlugins.ShakeItV3.Device.Simagic
{
    public class SimsonnWithFrequencyChannelsSettingsProvider : SimagicMotorsWithFrequencyChannelsSettingsProvider
    {
        public override bool CanReverse => false;
        public override bool ShowNativeSupportWarning => false;
        public override bool DisplaySerial => false;
        protected override IUSBGenericManagerSerial<LanleLio.MotorStates> CreateManager()
        {
            return new OutputPlugins.SymProjects.Devices.SimsonnHapticManager();
        }
    }
}
