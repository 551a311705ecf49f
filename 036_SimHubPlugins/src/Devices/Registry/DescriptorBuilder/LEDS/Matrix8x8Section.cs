namespace SimHub.Plugins.Devices.Registry.DescriptorBuilder.LEDS
{
    /// <summary>
    /// Led section for an 8x8 matrix; it only carries the descriptor reference from the base class.
    /// </summary>
    public class Matrix8x8Section : FeatureBase
    {
        public Matrix8x8Section(DescriptorContent descriptor) : base(descriptor)
        {
        }
    }
}
