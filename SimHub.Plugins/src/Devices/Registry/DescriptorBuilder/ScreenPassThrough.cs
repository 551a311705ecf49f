/*
 * A screen pass-through hardware interface with no settings of its own; any number of instances
 * may be added.
 */
namespace SimHub.Plugins.Devices.Registry.DescriptorBuilder
{
    public class ScreenPassThrough : HardwareInterfaceBase
    {
        [Newtonsoft.Json.JsonIgnore]
        public override HardwareInterfaceType HardwareInterfaceType => HardwareInterfaceType.ScreenPassThrough;
        public override bool CanHaveMultipleInstances() => true;
    }
}
