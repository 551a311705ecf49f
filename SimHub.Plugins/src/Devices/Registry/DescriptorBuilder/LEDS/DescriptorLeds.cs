using LanleLio.Mapper;
using Newtonsoft.Json;

namespace SimHub.Plugins.Devices.Registry.DescriptorBuilder.LEDS
{
    /// <summary>
    /// Members of the led classes of Descriptor.cs that the descriptor content, the physical mappings and the device
    /// builders call.
    /// </summary>
    public partial class LedsFeature
    {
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

    public partial class PhysicalMapping
    {
        private bool showZeroBasedPhysicalIndices;
        private bool isEncoderPointer;
        private int encoderIndex;
        private int encoderPositionIndex;
        private int encoderPointerSourceButtonIndex;

        /// <summary>
        /// Display flag copied from PhysicalMappings: physical leds are numbered from 0 instead of 1.
        /// </summary>
        [JsonIgnore]
        public bool ShowZeroBasedPhysicalIndices
        {
            get => showZeroBasedPhysicalIndices;
            set
            {
                if (showZeroBasedPhysicalIndices == value)
                {
                    return;
                }

                showZeroBasedPhysicalIndices = value;
                Notify(nameof(ShowZeroBasedPhysicalIndices));
            }
        }

        /// <summary>
        /// A button led that shows one position of an encoder, lit from the given source button.
        /// </summary>
        public bool IsEncoderPointer
        {
            get => isEncoderPointer;
            set
            {
                if (isEncoderPointer == value)
                {
                    return;
                }

                isEncoderPointer = value;
                Notify(nameof(IsEncoderPointer));
            }
        }

        public int EncoderIndex
        {
            get => encoderIndex;
            set
            {
                if (encoderIndex == value)
                {
                    return;
                }

                encoderIndex = value;
                Notify(nameof(EncoderIndex));
            }
        }

        public int EncoderPositionIndex
        {
            get => encoderPositionIndex;
            set
            {
                if (encoderPositionIndex == value)
                {
                    return;
                }

                encoderPositionIndex = value;
                Notify(nameof(EffectiveEncoderPositionIndex));
                Notify(nameof(EncoderPositionIndex));
            }
        }

        /// <summary>
        /// Encoder position of the run's source, moved by this led's place in the run like EffectiveSourceIndex.
        /// </summary>
        [JsonIgnore]
        public int EffectiveEncoderPositionIndex => EffectiveMapping.EncoderPositionIndex + GetRepeatOffset();

        public int EncoderPointerSourceButtonIndex
        {
            get => encoderPointerSourceButtonIndex;
            set
            {
                if (encoderPointerSourceButtonIndex == value)
                {
                    return;
                }

                encoderPointerSourceButtonIndex = value;
                Notify(nameof(EncoderPointerSourceButtonIndex));
            }
        }
    }
}
