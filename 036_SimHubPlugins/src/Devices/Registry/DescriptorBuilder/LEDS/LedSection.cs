using System;

namespace SimHub.Plugins.Devices.Registry.DescriptorBuilder.LEDS
{
    /// <summary>
    /// A section of rgb leds
    /// </summary>
    public class LedSection : FeatureBase
    {
        private string titleOverride;

        /// <summary>
        /// New sections default to 10 leds.
        /// </summary>
        private int ledCount = 10;

        public LedSection(DescriptorContent descriptor) : base(descriptor)
        {
        }

        /// <summary>
        /// Change title found in translations, when null or whitespace, translation is used
        /// </summary>
        public string TitleOverride
        {
            get => titleOverride;
            set
            {
                if (string.Equals(titleOverride, value, StringComparison.Ordinal))
                {
                    return;
                }

                titleOverride = value;
                RaisePropertyChanged(this, nameof(TitleOverride));
            }
        }

        /// <summary>
        /// Gets or sets the number of leds in the section
        /// </summary>
        public virtual int LedCount
        {
            get => ledCount;
            set
            {
                if (ledCount == value)
                {
                    return;
                }

                ledCount = value;
                RaisePropertyChanged(this, nameof(LedCount));
            }
        }
    }
}
