/*
 * Holds the haptics settings of a user-built device definition as change-notifying properties,
 * each raising its own name through the inherited RaisePropertyChanged so bound editors refresh.
 */
namespace SimHub.Plugins.Devices.Registry.DescriptorBuilder.Haptics
{
    /// <summary>
    /// The haptics part of a user-built device: how many motors the board drives and whether they take
    /// a frequency, in which range. The defaults are those of the motors device extension built from it.
    /// </summary>
    public class HapticsFeature : FeatureBase
    {
        /// <summary>
        /// A new feature starts with six motors taking a frequency from 1 to 255.
        /// </summary>
        private int motorsCount = 6;
        private bool hasFrequency = true;
        private int minimumFrequency = 1;
        private int maximumFrequency = 255;

        /// <summary>
        /// The descriptor goes to FeatureBase; the constructor sets no fields, so the defaults
        /// above stand.
        /// </summary>
        public HapticsFeature(DescriptorContent descriptor) : base(descriptor)
        {
        }

        public int MotorsCount
        {
            get => motorsCount;
            set
            {
                // Setting the value already held returns early, so listeners see only real changes
                // and no event fires.
                if (motorsCount == value)
                {
                    return;
                }

                motorsCount = value;
                RaisePropertyChanged(this, nameof(MotorsCount));
            }
        }

        public bool HasFrequency
        {
            get => hasFrequency;
            set
            {
                if (hasFrequency == value)
                {
                    return;
                }

                hasFrequency = value;
                RaisePropertyChanged(this, nameof(HasFrequency));
            }
        }

        /// <summary>
        /// Both frequency bounds are stored and notified whether or not HasFrequency is set, and
        /// neither setter reads the other bound.
        /// </summary>
        public int MinimumFrequency
        {
            get => minimumFrequency;
            set
            {
                if (minimumFrequency == value)
                {
                    return;
                }

                minimumFrequency = value;
                RaisePropertyChanged(this, nameof(MinimumFrequency));
            }
        }

        public int MaximumFrequency
        {
            get => maximumFrequency;
            set
            {
                if (maximumFrequency == value)
                {
                    return;
                }

                maximumFrequency = value;
                RaisePropertyChanged(this, nameof(MaximumFrequency));
            }
        }
    }
}
