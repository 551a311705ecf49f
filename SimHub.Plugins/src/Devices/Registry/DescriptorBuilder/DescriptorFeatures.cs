using System;

namespace SimHub.Plugins.Devices.Registry.DescriptorBuilder
{
    /// <summary>
    /// Flags enum: Screen and LEDs are separate bits, so Screen | LEDs is 6; the value 1 is not
    /// assigned. Haptics, fans and the data link come above LEDs, so any of them makes the set
    /// greater than LEDs (the descriptor's test for needing a hardware interface).
    /// </summary>
    [Flags]
    public enum DescriptorFeatures
    {
        None = 0,
        Screen = 2,
        LEDs = 4,
        Haptics = 8,
        Fans = 16,
        DataCommunication = 32
    }
}
