/*
 * Holds the four settings shared by the USB screen descriptors: default rotation, touch disabling,
 * hub tie and rotation lock. The Dalratra and USBD480 descriptors read them in Create to build
 * their display settings. They also read them in GetScreenDetection to decide whether the
 * detection request is tied to a hub.
 */
using Newtonsoft.Json;
using SimHub.Plugins.SettingsBuilderModule;

namespace SimHub.Plugins.Devices.Registry.DescriptorBuilder.Screens
{
    [JsonConverter(typeof(AbstractConverter<ScreenDescriptorBase, NoScreen>))]
    public abstract class USBScreenDescriptorBase : ScreenDescriptorBase
    {
        private ScreenRotation defaultScreenRotation;
        public ScreenRotation DefaultScreenRotation
        {
            get => defaultScreenRotation;
            set
            {
                // Each setter here returns early when the value is unchanged, so a change
                // notification means the value really changed.
                if (defaultScreenRotation == value) return;
                defaultScreenRotation = value;
                NotifyPropertyChanged(nameof(DefaultScreenRotation));
            }
        }

        private bool disableTouch;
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

        private bool tiedWithUSBHub;
        public bool TiedWithUSBHub
        {
            get => tiedWithUSBHub;
            set
            {
                if (tiedWithUSBHub == value) return;
                tiedWithUSBHub = value;
                NotifyPropertyChanged(nameof(TiedWithUSBHub));
            }
        }

        private bool lockRotation;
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
