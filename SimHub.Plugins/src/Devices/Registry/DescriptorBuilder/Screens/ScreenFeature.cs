using Newtonsoft.Json;

namespace SimHub.Plugins.Devices.Registry.DescriptorBuilder.Screens
{
    /// <summary>
    ///     Editor model facet for the "Screen" device category. Wraps the
    ///     polymorphic ScreenDescriptorBase — which itself decides which physical
    ///     hardware (DALRATRA, USBD480, MMF, etc.) this device presents as.
    /// </summary>
    public class ScreenFeature : FeatureBase
    {
        private string legacyInformationMessage;
        /// <summary>
        /// Starts as NoScreen so ScreenDescriptor is non-null before deserialization or a model
        /// choice.
        /// </summary>
        private ScreenDescriptorBase screenDescriptor = new NoScreen();

        public ScreenFeature(DescriptorContent descriptor) : base(descriptor)
        {
        }

        public ScreenDescriptorBase ScreenDescriptor
        {
            get => screenDescriptor;
            set
            {
                if (Equals(screenDescriptor, value)) return;

                screenDescriptor = value;

                // OnScreenDescriptorChanged runs before the ScreenDescriptor notification.
                // Listeners therefore see the new descriptor with its back-reference and any
                // legacy message already applied.
                NotifyPropertyChanged(nameof(ScreenModel));
                NotifyPropertyChanged(nameof(HasLedsPassThrough));
                OnScreenDescriptorChanged();
                NotifyPropertyChanged(nameof(ScreenDescriptor));
            }
        }

        /// <summary>
        ///     Re-bind the descriptor's back-ref and migrate older flat-JSON state into
        ///     the new typed bag. Called whenever the descriptor instance is swapped.
        /// </summary>
        public void OnScreenDescriptorChanged()
        {
            if (ScreenDescriptor == null) return;
            ScreenDescriptor.Descriptor = Descriptor;

            // Only a non-blank legacy message is transferred. It is cleared afterwards, so it is
            // applied to one descriptor only.
            if (!string.IsNullOrWhiteSpace(legacyInformationMessage))
            {
                ScreenDescriptor.InformationMessage = legacyInformationMessage;
                legacyInformationMessage = null;
            }
        }

        /// <summary>
        ///     Read/write view used by the wizard for the editorial screen list.
        /// </summary>
        [JsonIgnore]
        public ScreenModel ScreenModel
        {
            // Undefined only when no descriptor is bound.
            get => ScreenDescriptor?.ScreenModel ?? ScreenModel.Undefined;
            set
            {
                // Choosing the current model again keeps the existing descriptor and its settings.
                // A different model replaces it with a fresh instance, so rotation, touch and hub
                // choices are not carried over.
                if (ScreenModel == value) return;

                switch (value)
                {
                    case ScreenModel.Dalratra:
                        ScreenDescriptor = new DalratraScreen();
                        break;
                    case ScreenModel.USBD480:
                        ScreenDescriptor = new USBD480Screen();
                        break;
                    case ScreenModel.USBD480NX:
                        ScreenDescriptor = new USBD480NXScreen();
                        break;
                    case ScreenModel.RemoteHTML:
                        ScreenDescriptor = new RemoteHTMLScreen();
                        break;
                    case ScreenModel.HDMI:
                        ScreenDescriptor = new HDMIScreen();
                        break;
                    case ScreenModel.MMF:
                        ScreenDescriptor = new MMFScreen();
                        break;
                    case ScreenModel.Syvatia:
                        ScreenDescriptor = new SyvatiaScreen();
                        break;
                    case ScreenModel.Valravo:
                        ScreenDescriptor = new ValravoScreen();
                        break;
                    // Undefined, and any model not listed above, fall back to NoScreen.
                    default:
                        ScreenDescriptor = new NoScreen();
                        break;
                }
                NotifyPropertyChanged(nameof(ScreenModel));
            }
        }

        /// <summary>
        ///     Legacy InformationMessage shim: older files wrote it at root level
        ///     rather than inside the ScreenDescriptor block. The value is drained into
        ///     the typed ScreenDescriptor as soon as one is bound.
        /// </summary>
        [JsonProperty("InformationMessage")]
        private string LegacyInformationMessage
        {
            // Has no getter, so Newtonsoft reads the root-level value from files but never writes
            // it back.
            set
            {
                if (string.Equals(legacyInformationMessage, value)) return;

                legacyInformationMessage = value;
                NotifyPropertyChanged(nameof(LegacyInformationMessage));

                // If a descriptor is bound, the value moves into it at once and the pending copy
                // is cleared. Otherwise it waits for OnScreenDescriptorChanged.
                if (ScreenDescriptor != null && !string.IsNullOrWhiteSpace(value))
                {
                    ScreenDescriptor.InformationMessage = value;
                    legacyInformationMessage = null;
                    NotifyPropertyChanged(nameof(LegacyInformationMessage));
                }
            }
        }

        /// <summary>
        /// False whenever the feature is disabled, whatever the descriptor reports.
        /// </summary>
        [JsonIgnore]
        public bool HasLedsPassThrough => ScreenDescriptor.HasLedsPassThrough && IsEnabled;

        public override bool IsEnabled => base.IsEnabled;

        // Suppress serialization of the entire screen descriptor (and its contents)
        // if the screen has been disabled.
        public bool ShouldSerializeScreenDescriptor() => IsEnabled;
    }
}
