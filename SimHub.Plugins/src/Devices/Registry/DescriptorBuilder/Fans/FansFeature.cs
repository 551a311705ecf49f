namespace SimHub.Plugins.Devices.Registry.DescriptorBuilder.Fans
{
    /// <summary>
    /// The fans part of a user-built device: how many fans the board drives. A device with fans needs
    /// a hardware interface; the fans device extension built from it drives 1 to 3 fans.
    /// </summary>
    public class FansFeature : FeatureBase
    {
        private int fansCount = 1;

        public FansFeature(DescriptorContent descriptor) : base(descriptor)
        {
        }

        public int FansCount
        {
            get => fansCount;
            set
            {
                if (fansCount == value)
                {
                    return;
                }

                fansCount = value;
                RaisePropertyChanged(this, nameof(FansCount));
            }
        }
    }
}
