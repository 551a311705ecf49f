/*
 * Definition part carrying a hardware interface that starts as a standard serial protocol and,
 * having no setter, cannot be replaced after construction.
 */
using Newtonsoft.Json;
using SimHub.Plugins.Devices.Registry.DescriptorBuilder.LEDS;
using SimHub.Plugins.SettingsBuilderModule;

namespace SimHub.Plugins.Devices.Registry.DescriptorBuilder
{
    public class DeviceDriverSettings : DescriptorItem
    {
        public HardwareInterfaceBase HardwareInterface { get; } = new LedsStandardSerialProtocol();

        public DeviceDriverSettings(DescriptorContent descriptor) : base(descriptor)
        {
        }
    }
}
