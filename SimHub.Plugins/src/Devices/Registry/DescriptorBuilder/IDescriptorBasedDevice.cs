namespace SimHub.Plugins.Devices.Registry.DescriptorBuilder
{
    /// <summary>
    /// A device descriptor built from a user-made device definition (a DescriptorContent saved in a directory),
    /// as the devices plugin and the definition editor find it among the descriptors and the added devices.
    /// </summary>
    internal interface IDescriptorBasedDevice
    {
        DescriptorContent GetDescriptorContent();

        bool IsSameSource(string directory);

        bool IsSameDescriptorContentGuid(string deviceId);

        void AfterDefinitionChange(DeviceInstance instance);
    }
}
