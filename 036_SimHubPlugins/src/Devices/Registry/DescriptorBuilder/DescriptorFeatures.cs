using System;

namespace SimHub.Plugins.Devices.Registry.DescriptorBuilder
{
    /// <summary>
    /// Flags enum: Screen and LEDs are separate bits, so Screen | LEDs is 6; the value 1 is not
    /// assigned.
    /// </summary>
    [Flags]
    public enum DescriptorFeatures
    {
        None = 0,
        Screen = 2,
        LEDs = 4
    }
}
