using LanleLio.Mapper;

namespace SimHub.Plugins.Devices.Registry.DescriptorBuilder.LEDS
{
    /// <summary>
    /// Holds the logical led sections and the physical mapping that feeds them; all are created once
    /// in the constructor and never replaced.
    /// </summary>
    public class LedsFeature : FeatureBase
    {
        private bool isIndividualLedsSectionEnabled;

        public LedsFeature(DescriptorContent descriptor) : base(descriptor)
        {
            LogicalTelemetryLeds = new LedSection(descriptor);
            LogicalExtraSection = new LedSection(descriptor);
            LogicalButtonsSection = new ButtonsSection(descriptor);
            Matrix8x8Section = new Matrix8x8Section(descriptor);
            PhysicalLedsMappings = new PhysicalMappings(descriptor);
        }

        public bool IsIndividualLedsSectionEnabled
        {
            get => isIndividualLedsSectionEnabled;
            set
            {
                if (isIndividualLedsSectionEnabled == value)
                {
                    return;
                }

                isIndividualLedsSectionEnabled = value;
                RaisePropertyChanged(this, nameof(IsIndividualLedsSectionEnabled));
            }
        }

        /// <summary>
        /// Physical leds and the logical led each one shows.
        /// </summary>
        public PhysicalMappings PhysicalLedsMappings { get; }

        public LedSection LogicalTelemetryLeds { get; }

        public LedSection LogicalExtraSection { get; }

        public ButtonsSection LogicalButtonsSection { get; }

        public Matrix8x8Section Matrix8x8Section { get; }

        /// <summary>
        /// True when the matrix is the only enabled led section.
        /// </summary>
        public bool IsMatrixOnly()
        {
            return Matrix8x8Section.IsEnabled
                   && !LogicalTelemetryLeds.IsEnabled
                   && !LogicalExtraSection.IsEnabled
                   && !LogicalButtonsSection.IsEnabled;
        }

        public PhysicalMapper GetPhysicalMapper()
        {
            return PhysicalLedsMappings.GetPhysicalMapper();
        }
    }
}
