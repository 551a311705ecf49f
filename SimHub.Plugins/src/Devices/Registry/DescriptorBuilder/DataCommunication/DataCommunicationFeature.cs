namespace SimHub.Plugins.Devices.Registry.DescriptorBuilder.DataCommunication
{
    /// <summary>
    /// The data link part of a user-built device: when enabled, the device takes custom serial messages,
    /// which needs a hardware interface able to receive them (standard serial). Older definitions kept
    /// it as a flag of the standard serial protocol, moved here when they are read.
    /// </summary>
    public class DataCommunicationFeature : FeatureBase
    {
        public DataCommunicationFeature(DescriptorContent descriptor) : base(descriptor)
        {
        }
    }
}
