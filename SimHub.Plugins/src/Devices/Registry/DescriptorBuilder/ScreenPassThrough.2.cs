/*
 * Screen pass-through interface whose fixed type is kept out of JSON; it allows multiple instances
 * unconditionally.
 */
using Newtonsoft.Json;
using SimHub.Plugins.Devices.Registry.DescriptorBuilder.ScreenDrivers;

namespace SimHub.Plugins.Devices.Registry.DescriptorBuilder
{
    public class ScreenPassThrough : HardwareInterfaceBase
    {
        [JsonIgnore]
        public override HardwareInterfaceType HardwareInterfaceType => HardwareInterfaceType.ScreenPassThrough;
        public override bool CanHaveMultipleInstances()
        {
            return true;
        }
    }
}
