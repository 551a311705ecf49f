/*
 * Holds the rotation, touch, hub and rotation-lock options shared by the USB screens. Each setter
 * stores the value and raises change notification only when it differs. Subclasses read these
 * options in Create and GetScreenDetection.
 */
using Newtonsoft.Json;
using SimHub.Plugins.SettingsBuilderModule;

namespace SimHub.Plugins.Devices.Registry.DescriptorBuilder.Screens
{
    /// <summary>
    ///     Shared descriptor base for USB-based display devices. Houses the
    ///     orientation / touch / USB-hub settings these screens have in common.
    /// </summary>
    [JsonConverter(typeof(AbstractConverter<ScreenDescriptorBase, NoScreen>))]
    public abstract class USBScreenDescriptorBase : ScreenDescriptorBase
    {
        /// <summary>
        /// The backing fields start at their defaults, so a new screen has touch enabled, no hub
        /// tie and an unlocked rotation.
        /// </summary>
        private ScreenRotation defaultScreenRotation;
        private bool disableTouch;
        private bool tiedWithUsbHub;
        private bool lockRotation;

        /// <summary>
        /// ValravoScreen overrides this to false.
        /// </summary>
        [JsonIgnore]
        public virtual bool SupportsUsbHubAssociation => true;

        public ScreenRotation DefaultScreenRotation
        {
            get => defaultScreenRotation;
            set
            {
                if (defaultScreenRotation == value) return;

                defaultScreenRotation = value;
                NotifyPropertyChanged(nameof(DefaultScreenRotation));
            }
        }

        /// <summary>
        /// When this is true, subclass Create methods switch to their no-touch settings types.
        /// </summary>
        public bool DisableTouch
        {
            get => disableTouch;
            set
            {
                if (disableTouch == value) return;

                disableTouch = value;
                NotifyPropertyChanged(nameof(DisableTouch));
            }
        }

        /// <summary>
        /// DalratraScreen and SyvatiaScreen use this only for non-standalone detection, while
        /// USBD480Screen uses it regardless.
        /// </summary>
        public bool TiedWithUSBHub
        {
            get => tiedWithUsbHub;
            set
            {
                if (tiedWithUsbHub == value) return;

                tiedWithUsbHub = value;
                NotifyPropertyChanged(nameof(TiedWithUSBHub));
            }
        }

        public bool LockRotation
        {
            get => lockRotation;
            set
            {
                if (lockRotation == value) return;

                lockRotation = value;
                NotifyPropertyChanged(nameof(LockRotation));
            }
        }
    }
}
