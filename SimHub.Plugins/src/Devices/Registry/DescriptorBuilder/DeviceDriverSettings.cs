/*
 * A descriptor item whose hardware interface starts as a standard serial LED protocol and cannot
 * be replaced.
 */
namespace SimHub.Plugins.Devices.Registry.DescriptorBuilder
{
    public class DeviceDriverSettings : DescriptorItem
    {
        public HardwareInterfaceBase HardwareInterface { get;  } = new LedsStandardSerialProtocol();

        public DeviceDriverSettings(DescriptorContent descriptor) : base(descriptor)
        {
        }
    }
}
