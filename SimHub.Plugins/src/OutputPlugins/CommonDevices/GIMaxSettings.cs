/*
 * Serializable, change-notifying settings for the GIMax indicator: a redline blink flag and a
 * brightness preset. The obsolete Brightness property reads and writes through the preset.
 */
namespace SimHub.Plugins.OutputPlugins.CommonDevices
{
    using System;
    using System.ComponentModel;
    using System.Runtime.CompilerServices;

    using SimHub.Plugins.BrightnessControl;

    [Serializable]
    public class GIMaxSettings : INotifyPropertyChanged
    {
        /// <summary>
        /// Keeps event subscribers out of binary serialization of the settings.
        /// </summary>
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        private bool _BlinkOnRedline;
        public bool BlinkOnRedline
        {
            get => _BlinkOnRedline;
            set
            {
                // An unchanged value raises no notification.
                if (_BlinkOnRedline == value)
                    return;

                _BlinkOnRedline = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Forwards to BrightnessPreset, so a Brightness value present in deserialized data ends up
        /// in the preset.
        /// </summary>
        [Obsolete]
        public int Brightness
        {
            get => BrightnessPreset.Brightness;
            set
            {
                if (Brightness == value)
                    return;

                BrightnessPreset.Brightness = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Getter-only, so the preset instance stays the same for the life of the settings object.
        /// </summary>
        public IntBrightnessPreset BrightnessPreset { get; } = new IntBrightnessPreset(5);
    }
}
