/*
 * Two providers for single-channel Simagic handbrake devices. Each exposes one Handbrake channel,
 * disables reversing and differs from the other only in the manager it creates.
 */
using System.Collections.Generic;
using LanleLio;
using SimHub.Plugins.DataPlugins.ShakeItV3.Device.MotorsWithFrequency;
using SimHub.Plugins.OutputPlugins.CommonDevices.Devices;
using SimHub.Plugins.OutputPlugins.GraphicalDash.PSE;

namespace SimHub.Plugins.DataPlugins.ShakeItV3.Device.HapticDevices;

public class SimagicTBRSWithFrequencyChannelsSettingsProvider : MotorsWithFrequencyChannelsSettingsProvider<SimagicHapticSettings>
{
    /// <summary>
    /// Runs from the base constructor, which works because it reads no instance state.
    /// </summary>
    protected override List<ChannelInformation> GetChannelsList()
    {
        return new List<ChannelInformation>
        {
            new() { Name = "Handbrake" },
        };
    }

    /// <summary>
    /// With one channel, reversing is off, so the base never maps channel 0 to axis 2.
    /// </summary>
    public override bool CanReverse => false;

    protected override IUSBGenericManagerSerial<MotorStates> CreateManager()
    {
        return new SimagicTBRSManager();
    }
}

public class SimagicTBNeoWithFrequencyChannelsSettingsProvider : MotorsWithFrequencyChannelsSettingsProvider<SimagicHapticSettings>
{
    protected override List<ChannelInformation> GetChannelsList()
    {
        return new List<ChannelInformation>
        {
            new() { Name = "Handbrake" },
        };
    }

    public override bool CanReverse => false;

    protected override IUSBGenericManagerSerial<MotorStates> CreateManager()
    {
        return new SimagicTBNeoManager();
    }
}
