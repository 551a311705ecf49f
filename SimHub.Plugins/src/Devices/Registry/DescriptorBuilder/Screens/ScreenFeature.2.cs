/*
 * Holds the screen part of a device descriptor and swaps in a new screen descriptor object
 * whenever the screen model changes. Setting ScreenModel creates a fresh descriptor of the
 * matching type. The ScreenDescriptor setter then links that object back to the owning descriptor
 * and announces the properties derived from it.
 */
using Newtonsoft.Json;

namespace SimHub.Plugins.Devices.Registry.DescriptorBuilder.Screens
{
    public class ScreenFeature : FeatureBase
    {
        private string informationMessage;

        public ScreenFeature(DescriptorContent descriptor) : base(descriptor)
        {
        }

        /// <summary>
        /// Starts as NoScreen, so ScreenModel and HasLedsPassThrough have a descriptor to read
        /// before one is assigned.
        /// </summary>
        private ScreenDescriptorBase screenDescriptor = new NoScreen();

        public ScreenDescriptorBase ScreenDescriptor
        {
            get => screenDescriptor;
            set
            {
                if (Equals(screenDescriptor, value)) return;
                screenDescriptor = value;
                NotifyPropertyChanged(nameof(ScreenModel));
                NotifyPropertyChanged(nameof(HasLedsPassThrough));
                // Runs before the ScreenDescriptor change event, so the new screen already points
                // at the owning descriptor when listeners see it.
                OnScreenDescriptorChanged();
                NotifyPropertyChanged(nameof(ScreenDescriptor));
            }
        }

        public void OnScreenDescriptorChanged()
        {
            if (ScreenDescriptor != null) ScreenDescriptor.Descriptor = Descriptor;
        }

        [JsonIgnore]
        public ScreenModel ScreenModel
        {
            get => ScreenDescriptor?.ScreenModel ?? ScreenModel.Undefined;
            set
            {
                // Choosing the model already in use keeps the current object and its settings. Any
                // other choice replaces them with a new default-valued descriptor, and models not
                // listed below get NoScreen.
                if (ScreenModel == value) return;
                ScreenDescriptor = value switch
                {
                    ScreenModel.Dalratra => new DalratraScreen(),
                    ScreenModel.USBD480 => new USBD480Screen(),
                    ScreenModel.USBD480NX => new USBD480NXScreen(),
                    ScreenModel.RemoteHTML => new RemoteHTMLScreen(),
                    ScreenModel.HDMI => new HDMIScreen(),
                    ScreenModel.MMF => new MMFScreen(),
                    _ => new NoScreen(),
                };
                NotifyPropertyChanged(nameof(ScreenModel));
            }
        }

        public string InformationMessage
        {
            get => informationMessage;
            set
            {
                if (string.Equals(informationMessage, value, System.StringComparison.Ordinal)) return;
                informationMessage = value;
                NotifyPropertyChanged(nameof(InformationMessage));
            }
        }

        [JsonIgnore]
        public bool HasLedsPassThrough => ScreenDescriptor.HasLedsPassThrough && IsEnabled;

        public override bool IsEnabled => base.IsEnabled;

        /// <summary>
        /// Json.NET calls this by naming convention, so the screen descriptor is written only while
        /// the feature is enabled.
        /// </summary>
        public bool ShouldSerializeScreenDescriptor()
        {
            return IsEnabled;
        }
    }
}
