/*
 * Provider for a Simsonn device that keeps the three default pedal channels. Because DisplaySerial
 * is false, the base always passes a null serial, and reversing is off.
 */
using LanleLio;
using SimHub.Plugins.OutputPlugins.CommonDevices.Devices;
using SimHub.Plugins.OutputPlugins.GraphicalDash.PSE;

namespace SimHub.Plugins.DataPlugins.ShakeItV3.Device.HapticDevices;

public class SimsonnWithFrequencyChannelsSettingsProvider : MotorsWithFrequencyChannelsSettingsProvider<SimagicHapticSettings>
{
    public override bool CanReverse => false;
    public override bool ShowNativeSupportWarning => false;
    public override bool DisplaySerial => false;

    protected override IUSBGenericManagerSerial<MotorStates> CreateManager()
    {
        return new SimsonnHapticManager();
    }
}
